/*
 * Wraps one product's native license library through P/Invoke. Most public overrides call their
 * native entry point, log the call, and return the native integer unchanged. Native callbacks for
 * license expiry, async checks and trial expiry go into static fields, and each user callback is
 * started on a new thread so the native caller gets control back at once. Text returned from
 * native code is written into fixed-size unmanaged buffers from AllocHGlobal, read as UTF-16 up to
 * the first null, then freed. Because the callback fields are static, only the most recent
 * registration of each kind is kept.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using BBCPROITool;

namespace LicenseManager.Core
{

    internal class LicenseXRTwin : LicenseBase
    {
        /// <summary>
        /// Expected SHA-256 text for the native DLL, passed to the checksum check in
        /// ControlLibraryChecksum.
        /// </summary>
        private static readonly string m_KeySHA256 = "021e8d232b134521a551ec397021cf10e0013091fcb37d3b44a99de4c5bef8de";

        override public LicenseName License { get; } = LicenseName.XRTwin;

        /// <summary>
        /// The user's expiry callback; each Init call replaces it.
        /// </summary>
        private static LicenseExpiredCallback m_licenseExpired = null;

        /// <summary>
        /// Used only as a prefix in log lines.
        /// </summary>
        private static string m_licenseName = "XRTwin";
        #region External DLL function declaration
        /// <summary>
        /// Every entry point uses the Cdecl convention and Unicode, so strings marshal as UTF-16
        /// pointers. Integer returns are native status codes that the overrides pass through
        /// unchanged.
        /// </summary>
        [DllImport("LSLicenseXRTwin", EntryPoint = "Init", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);

        [DllImport("LSLicenseXRTwin", EntryPoint = "Release", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private void InternalRelease();

        /// <summary>
        /// The caller allocates the message buffer and the native side fills it.
        /// </summary>
        [DllImport("LSLicenseXRTwin", EntryPoint = "LicenceErrorCodeToUserMessage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private void InternalLicenceErrorCodeToUserMessage(int p_errorCode, IntPtr p_message);

        [DllImport("LSLicenseXRTwin", EntryPoint = "GetLicenseMode", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private LicenseMode InternalGetLicenseMode();

        /// <summary>
        /// Both out structures are filled by the native side.
        /// </summary>
        [DllImport("LSLicenseXRTwin", EntryPoint = "CheckLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

        [DllImport("LSLicenseXRTwin", EntryPoint = "CheckLicenseAsync", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);

        [DllImport("LSLicenseXRTwin", EntryPoint = "VerifyGenuineOnline", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalVerifyGenuineOnline();

        [DllImport("LSLicenseXRTwin", EntryPoint = "SaveProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalSaveProductKey(LicenseStorage storage, [MarshalAs(UnmanagedType.LPWStr)] string productKey);

        [DllImport("LSLicenseXRTwin", EntryPoint = "GetProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalGetProductKey(IntPtr productKey);

        [DllImport("LSLicenseXRTwin", EntryPoint = "IsProductKeyValid", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalIsProductKeyValid();

        [DllImport("LSLicenseXRTwin", EntryPoint = "ActivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalActivateLicense();

        [DllImport("LSLicenseXRTwin", EntryPoint = "ActivationRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalActivationRequestToFile(string requestFile);

        [DllImport("LSLicenseXRTwin", EntryPoint = "ActivateFromFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalActivateFromFile(string activationFile);

        /// <summary>
        /// I1 marshals the bool as a single byte instead of the four-byte default.
        /// </summary>
        [DllImport("LSLicenseXRTwin", EntryPoint = "DeactivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

        [DllImport("LSLicenseXRTwin", EntryPoint = "DeactivateLicenseRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalDeactivateLicenseRequestToFile(string requestFile, [MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

        [DllImport("LSLicenseXRTwin", EntryPoint = "GetExtraData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalGetExtraData(out LicenseInstallationMode installationMode, IntPtr computerName, IntPtr userName);

        [DllImport("LSLicenseXRTwin", EntryPoint = "AskTrialLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

        [DllImport("LSLicenseXRTwin", EntryPoint = "GetTrialDaysRemaining", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);

        [DllImport("LSLicenseXRTwin", EntryPoint = "SetLicenseServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalSetLicenseServer(LicenseStorage storage, [MarshalAs(UnmanagedType.LPWStr)] string ipServer, ushort portServer);

        [DllImport("LSLicenseXRTwin", EntryPoint = "DropLeaseToServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalDropLeaseToServer();

        [DllImport("LSLicenseXRTwin", EntryPoint = "GetTOTP", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalGetTOTP([MarshalAs(UnmanagedType.LPWStr)] string p_service, IntPtr p_signature);

        [DllImport("LSLicenseXRTwin", EntryPoint = "GenerateModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalGenerateModuleSignature([MarshalAs(UnmanagedType.LPWStr)] string p_module, IntPtr p_signature);

        [DllImport("LSLicenseXRTwin", EntryPoint = "CheckModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern private int InternalCheckModuleSignature([MarshalAs(UnmanagedType.LPWStr)] string p_module, [MarshalAs(UnmanagedType.LPWStr)] string p_signature);
        #endregion

        /// <summary>
        /// Invoked from native code; starting a thread lets this method return immediately while
        /// the user callback runs separately.
        /// </summary>
        private static void LicenseExpired() {
            if (m_licenseExpired != null)
                (new Thread(m_licenseExpired.Invoke)).Start();
        }

        /// <summary>
        /// The callback is stored before InternalInit, so an expiry reported during init already
        /// finds it.
        /// </summary>
        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback) {
            m_licenseExpired = p_callback;
            LogFile.Write(m_licenseName + " - InternalInit");
            int rc = InternalInit(p_licenseMode, LicenseExpired);
            LogFile.Write(String.Format("{0} - InternalInit : {1}", m_licenseName, rc));
            return rc;
        }

        public override void Release() {
            LogFile.Write(m_licenseName + " - InternalRelease");
            InternalRelease();
        }

        public override void LicenceErrorCodeToUserMessage(int p_errorCode, out string p_message) {
            // 512 bytes hold 256 UTF-16 characters including the terminator; the native text must
            // end within that size for PtrToStringUni to stop at its null.
            IntPtr ptr = Marshal.AllocHGlobal(512);

            LogFile.Write(m_licenseName + " - InternalLicenceErrorCodeToUserMessage");
            InternalLicenceErrorCodeToUserMessage(p_errorCode, ptr);
            p_message = Marshal.PtrToStringUni(ptr);
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// The result comes from GARTATRO.CheckSum.ControlModuleChecksum, given the DLL file name
        /// and m_KeySHA256. LicenseManager disposes the license when this returns false.
        /// </summary>
        public override bool ControlLibraryChecksum() {
            bool rc = GARTATRO.CheckSum.ControlModuleChecksum("LSLicenseXRTwin.dll", m_KeySHA256);
            LogFile.Write(String.Format("{0} - ControlModuleChecksum : {1}", m_licenseName, rc));
            return rc;
        }

        public override LicenseMode GetLicenseMode() {
            LicenseMode rc = InternalGetLicenseMode();
            LogFile.Write(String.Format("{0} - InternalGetLicenseMode : {1}", m_licenseName, rc));
            return rc;
        }

        public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition) {
            LogFile.Write(m_licenseName + " - InternalCheckLicense");
            int rc = InternalCheckLicense(out p_rc, out p_licenseDefinition);
            // Logged after the call, so the log shows the values the native side filled in.
            LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);

            return rc;
        }

        /// <summary>
        /// Only one async callback is held. A second CheckLicenseAsync before the first result
        /// replaces it, and the field is read when the native result arrives.
        /// </summary>
        private static CheckLicenseCallback m_checkLicenseCallback = null;

        private static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition) {
            // The work object captures the callback current at this moment; Work then runs on a
            // new thread, away from the native caller.
            var checkLicenseWork = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);

            if (m_checkLicenseCallback != null) {
                LogFile.Write(m_licenseName + " - CheckLicenseCallbackFunction");
                LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
                (new Thread(checkLicenseWork.Work)).Start();
            }
        }

        public override int CheckLicenseAsync(CheckLicenseCallback p_callback) {
            m_checkLicenseCallback = p_callback;

            // The result later reaches CheckLicenseCallbackFunction, which forwards it to
            // m_checkLicenseCallback.
            int rc = InternalCheckLicenseAsync(CheckLicenseCallbackFunction);
            LogFile.Write(String.Format("{0} - CheckLicenseAsync : {1}", m_licenseName, rc));
            return rc;
        }

        public override int VerifyGenuineOnline() {
            int rc = InternalVerifyGenuineOnline();
            LogFile.Write(String.Format("{0} - InternalVerifyGenuineOnline : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// The key is marshalled as a UTF-16 string; the storage choice is passed through
        /// unchanged.
        /// </summary>
        public override int SaveProductKey(LicenseStorage p_storage, string p_productKey) {
            int rc = InternalSaveProductKey(p_storage, p_productKey);
            LogFile.Write(String.Format("{0} - InternalSaveProductKey : {1}", m_licenseName, rc));
            return rc;
        }

        public override int GetProductKey(out string p_productKey) {
            // Same 512-byte, 256-character limit as the error message buffer.
            IntPtr ptr = Marshal.AllocHGlobal(512);

            int rc = InternalGetProductKey(ptr);
            p_productKey = Marshal.PtrToStringUni(ptr);
            Marshal.FreeHGlobal(ptr);
            LogFile.Write(String.Format("{0} - GetProductKey : {1}", m_licenseName, rc));
            return rc;
        }

        public override int IsProductKeyValid() {
            int rc = InternalIsProductKeyValid();
            LogFile.Write(String.Format("{0} - IsProductKeyValid : {1}", m_licenseName, rc));
            return rc;
        }

        public override int ActivateLicense() {
            int rc = InternalActivateLicense();
            LogFile.Write(String.Format("{0} - InternalActivateLicense : {1}", m_licenseName, rc));
            return rc;
        }

        public override int ActivationRequestToFile(string p_requestFile) {
            int rc = InternalActivationRequestToFile(p_requestFile);
            LogFile.Write(String.Format("{0} - InternalActivationRequestToFile : {1}", m_licenseName, rc));
            return rc;
        }

        public override int ActivateFromFile(string p_activationFile) {
            int rc = InternalActivateFromFile(p_activationFile);
            LogFile.Write(String.Format("{0} - InternalActivateFromFile : {1}", m_licenseName, rc));
            return rc;
        }

        public override int DeactivateLicense(bool p_eraseProductKey) {
            int rc = InternalDeactivateLicense(p_eraseProductKey);
            LogFile.Write(String.Format("{0} - InternalDeactivateLicense : {1}", m_licenseName, rc));
            return rc;
        }

        public override int DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey) {
            IntPtr ptr = Marshal.AllocHGlobal(512);

            int rc = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
            Marshal.FreeHGlobal(ptr);
            LogFile.Write(String.Format("{0} - DeactivateLicenseRequestToFile : {1}", m_licenseName, rc));
            return rc;
        }

        public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName) {
            // Two separate 512-byte buffers; each string is read before its own buffer is freed.
            IntPtr computerNamePTR = Marshal.AllocHGlobal(512);
            IntPtr userNamePTR = Marshal.AllocHGlobal(512);

            int rc = InternalGetExtraData(out p_installationMode, computerNamePTR, userNamePTR);
            p_computerName = Marshal.PtrToStringUni(computerNamePTR);
            Marshal.FreeHGlobal(computerNamePTR);
            p_userName = Marshal.PtrToStringUni(userNamePTR);
            Marshal.FreeHGlobal(userNamePTR);
            LogFile.Write(String.Format("{0} - GetExtraData : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// The reason is kept in a field because the thread started in TrialLicenseExpired runs a
        /// parameterless method that must read it later.
        /// </summary>
        private static TrialExpiredReason m_trialExpiredReason = TrialExpiredReason.Undefined;
        private static TrialLicenseExpiredCallback m_trialLicenseExpired = null;

        /// <summary>
        /// Thread entry point; it reads the reason saved by TrialLicenseExpired.
        /// </summary>
        private static void CallTrialLicenseExpiredCallback() {
            if (m_trialLicenseExpired != null) {
                LogFile.Write(m_licenseName + " - m_trialLicenseExpired");
                m_trialLicenseExpired(m_trialExpiredReason);
            }
        }

        /// <summary>
        /// Called by native code: it saves the reason first and then starts the user callback on
        /// its own thread.
        /// </summary>
        private static void TrialLicenseExpired(TrialExpiredReason reason) {
            m_trialExpiredReason = reason;
            if (m_trialLicenseExpired != null) {
                LogFile.Write(m_licenseName + " - TrialLicenseExpired");
                (new Thread(CallTrialLicenseExpiredCallback)).Start();
            }
        }

        /// <summary>
        /// p_trialDays is set to 0 first so it is assigned on every path. Only when the trial
        /// request returns 1 are the remaining days queried, and rc then becomes that call's
        /// result. Any other code is returned at once, without the result log line.
        /// </summary>
        public override int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays) {
            LogFile.Write(m_licenseName + " - AskTrialLicense");
            m_trialLicenseExpired = p_callback;
            p_trialDays = 0;
            int rc = InternalAskTrialLicense(p_storage, TrialLicenseExpired);
            if (rc == 1) {
                rc = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);
            }
            else { return rc; }
            LogFile.Write(String.Format("{0} - AskTrialLicense : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Logs before the call and returns the native result without logging it.
        /// </summary>
        public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer) {
            LogFile.Write(m_licenseName + " - SetLicenseServer");
            return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
        }

        public override int DropLeaseToServer() {
            int rc = InternalDropLeaseToServer();
            LogFile.Write(String.Format("{0} - DropLeaseToServer : {1}", m_licenseName, rc));
            return rc;
        }

        public override int GetTOTP(string p_service, out string p_signature) {
            // 128 bytes hold 64 UTF-16 characters including the terminator.
            IntPtr ptr = Marshal.AllocHGlobal(128);

            int rc = InternalGetTOTP(p_service, ptr);
            p_signature = Marshal.PtrToStringUni(ptr);
            Marshal.FreeHGlobal(ptr);
            LogFile.Write(String.Format("{0} - GetTOTP : {1}", m_licenseName, rc));
            return rc;
        }

        public override int GenerateModuleSignature(string p_module, out string p_signature) {
            // 192 bytes hold 96 UTF-16 characters including the terminator.
            IntPtr ptr = Marshal.AllocHGlobal(192);

            int rc = InternalGenerateModuleSignature(p_module, ptr);
            p_signature = Marshal.PtrToStringUni(ptr);
            Marshal.FreeHGlobal(ptr);
            LogFile.Write(String.Format("{0} - GenerateModuleSignature : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Module name and signature are both passed as UTF-16 strings; the native result is
        /// returned as is.
        /// </summary>
        public override int CheckModuleSignature(string p_module, string p_signature) {
            int rc = InternalCheckModuleSignature(p_module, p_signature);
            LogFile.Write(String.Format("{0} - CheckModuleSignature : {1}", m_licenseName, rc));
            return rc;
        }
    }
}
