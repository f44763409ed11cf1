/*
 * Binds the LicenseBase contract to the native LSLicenseXRTwin library through P/Invoke. Each
 * public override calls the matching native export, logs the outcome under the XRTwin name and
 * returns the native status code unchanged. Exports that write text receive a buffer from
 * AllocHGlobal, which is read back as a UTF-16 string and freed after the call. Native callbacks
 * land on static methods that forward to the caller's delegate on a new thread. Each delegate is
 * kept in a static field, so each callback kind has one handler shared by all instances, and every
 * new registration replaces the previous one.
 */
using System;
using System.Windows.Forms;
using System.Threading;

// Import DLLs procedures
using System.Runtime.InteropServices;
namespace LicenseManager.Core
{
    internal class LicenseXRTwin : LicenseBase
    {
        /// <summary>
        /// Expected SHA-256 hex digest of LSLicenseXRTwin.dll, compared by ControlLibraryChecksum.
        /// </summary>
        private static readonly string m_KeySHA256 = "021e8d232b134521a551ec397021cf10e0013091fcb37d3b44a99de4c5bef8de";
        /// <summary>
        /// User handler for license expiry; Init stores it and LicenseExpired reads it.
        /// </summary>
        private static LicenseExpiredCallback m_licenseExpired = null;
        /// <summary>
        /// Every import uses the cdecl convention and Unicode marshaling, so strings cross as
        /// UTF-16, matching the PtrToStringUni reads below.
        /// </summary>
        [DllImport("LSLicenseXRTwin", EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalInit(LicenseBase.LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);
        [DllImport("LSLicenseXRTwin", EntryPoint = "Release", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void InternalRelease();
        [DllImport("LSLicenseXRTwin", EntryPoint = "LicenceErrorCodeToUserMessage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern void InternalLicenceErrorCodeToUserMessage(Int32 p_errorCode, IntPtr p_message);
        [DllImport("LSLicenseXRTwin", EntryPoint = "GetLicenseMode", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern LicenseBase.LicenseMode InternalGetLicenseMode();
        /// <summary>
        /// The status code is returned separately from the two structures that the native call
        /// fills through out parameters.
        /// </summary>
        [DllImport("LSLicenseXRTwin", EntryPoint = "CheckLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalCheckLicense(out LicenseBase.LicenseReturn p_rc, out LicenseBase.LicenseDefinition p_licenseDefinition);
        [DllImport("LSLicenseXRTwin", EntryPoint = "CheckLicenseAsync", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);
        [DllImport("LSLicenseXRTwin", EntryPoint = "VerifyGenuineOnline", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalVerifyGenuineOnline();
        [DllImport("LSLicenseXRTwin", EntryPoint = "SaveProductKey", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalSaveProductKey(LicenseBase.LicenseStorage storage, string productKey);
        [DllImport("LSLicenseXRTwin", EntryPoint = "GetProductKey", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalGetProductKey(IntPtr productKey);
        [DllImport("LSLicenseXRTwin", EntryPoint = "IsProductKeyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalIsProductKeyValid();
        [DllImport("LSLicenseXRTwin", EntryPoint = "ActivateLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalActivateLicense();
        [DllImport("LSLicenseXRTwin", EntryPoint = "ActivationRequestToFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalActivationRequestToFile(string requestFile);
        [DllImport("LSLicenseXRTwin", EntryPoint = "ActivateFromFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalActivateFromFile(string activationFile);
        /// <summary>
        /// I1 marshals the bool as a single byte instead of the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport("LSLicenseXRTwin", EntryPoint = "DeactivateLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool eraseProductKey);
        [DllImport("LSLicenseXRTwin", EntryPoint = "DeactivateLicenseRequestToFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalDeactivateLicenseRequestToFile(string requestFile, [MarshalAs(UnmanagedType.I1)] bool eraseProductKey);
        /// <summary>
        /// The two IntPtr arguments are buffers owned by the caller that the native side writes
        /// into; GetExtraData allocates and frees them.
        /// </summary>
        [DllImport("LSLicenseXRTwin", EntryPoint = "GetExtraData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalGetExtraData(out LicenseBase.LicenseInstallationMode installationMode, IntPtr computerName, IntPtr userName);
        [DllImport("LSLicenseXRTwin", EntryPoint = "AskTrialLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalAskTrialLicense(LicenseBase.LicenseStorage p_storage, LicenseBase.TrialLicenseExpiredCallback p_callback);
        [DllImport("LSLicenseXRTwin", EntryPoint = "GetTrialDaysRemaining", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalGetTrialDaysRemaining(LicenseBase.LicenseStorage p_storage, out UInt32 p_trialDays);
        [DllImport("LSLicenseXRTwin", EntryPoint = "SetLicenseServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalSetLicenseServer(LicenseBase.LicenseStorage storage, string ipServer, UInt16 portServer);
        [DllImport("LSLicenseXRTwin", EntryPoint = "DropLeaseToServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalDropLeaseToServer();
        [DllImport("LSLicenseXRTwin", EntryPoint = "GetTOTP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalGetTOTP(string p_service, IntPtr p_signature);
        [DllImport("LSLicenseXRTwin", EntryPoint = "GenerateModuleSignature", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalGenerateModuleSignature(string p_module, IntPtr p_signature);
        [DllImport("LSLicenseXRTwin", EntryPoint = "CheckModuleSignature", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern Int32 InternalCheckModuleSignature(string p_module, string p_signature);
        private static string m_licenseName = "XRTwin";
        /// <summary>
        /// Called from native code. The user handler runs on a new thread, so this method returns
        /// as soon as the thread has started instead of waiting for the handler.
        /// </summary>
        private static void LicenseExpired()
        {
            if (m_licenseExpired != null)
            {
                Thread w = null;
                w = new Thread(m_licenseExpired.Invoke);
                w.Start();
            }
        }
        public override Int32 Init(LicenseBase.LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            // The handler is stored before InternalInit, so an expiry signalled from then on finds
            // it already set.
            m_licenseExpired = p_callback;
            LogFile.Write(m_licenseName + " - InternalInit");
            Int32 returned = InternalInit(p_licenseMode, LicenseExpired);
            LogFile.Write(string.Format("{0} - InternalInit : {1}", m_licenseName, returned));
            return returned;
        }
        public override void Release()
        {
            LogFile.Write(m_licenseName + " - InternalRelease");
            InternalRelease();
        }
        public override void LicenceErrorCodeToUserMessage(int p_errorCode, out string p_message)
        {
            // 512 bytes hold up to 255 UTF-16 characters plus the terminator; PtrToStringUni reads
            // up to the first null character.
            IntPtr ip = Marshal.AllocHGlobal(512);
            LogFile.Write(m_licenseName + " - InternalLicenceErrorCodeToUserMessage");
            InternalLicenceErrorCodeToUserMessage(p_errorCode, ip);
            p_message = Marshal.PtrToStringUni(ip);
            Marshal.FreeHGlobal(ip);
        }
        /// <summary>
        /// Hashes LSLicenseXRTwin.dll through the CheckSum helper and compares the result with
        /// m_KeySHA256; LicenseManager disposes the license when this returns false.
        /// </summary>
        public override bool ControlLibraryChecksum()
        {
            bool retourne = GARTATRO.CheckSum.ControlModuleChecksum(string.Format("{0}.dll", "LSLicenseXRTwin"), m_KeySHA256);
            LogFile.Write(string.Format("{0} - ControlModuleChecksum : {1}", m_licenseName, retourne));
            return retourne;
        }
        public override LicenseBase.LicenseMode GetLicenseMode()
        {
            LicenseBase.LicenseMode returned = InternalGetLicenseMode();
            LogFile.Write(string.Format("{0} - InternalGetLicenseMode : {1}", m_licenseName, returned));
            return returned;
        }
        public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
        {
            LogFile.Write(m_licenseName + " - InternalCheckLicense");
            Int32 returned = InternalCheckLicense(out p_rc, out p_licenseDefinition);
            // Logged after the call, so the log shows the values the native side filled in.
            LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
            return returned;
        }
        /// <summary>
        /// Native completion callback for CheckLicenseAsync. It wraps the results and the stored
        /// user callback in a CheckLicenseWork and runs Work on a new thread. When no callback is
        /// stored, the work object is built but never run.
        /// </summary>
        private static void CheckLicenseCallbackFunction(Int32 p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
        {
            CheckLicenseWork work = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);
            if (m_checkLicenseCallback != null)
            {
                LogFile.Write(m_licenseName + " - CheckLicenseCallbackFunction");
                LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
                Thread workerThread = new Thread(work.Work);
                workerThread.Start();
            }
        }
        /// <summary>
        /// One static slot: if CheckLicenseAsync is called again before the first result arrives,
        /// that result goes to the newer callback.
        /// </summary>
        private static CheckLicenseCallback m_checkLicenseCallback = null;
        public override Int32 CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            m_checkLicenseCallback = p_callback;
            // The license result is delivered through CheckLicenseCallbackFunction when the native
            // side calls it, not through this return value.
            Int32 returned = InternalCheckLicenseAsync(CheckLicenseCallbackFunction);
            LogFile.Write(string.Format("{0} - CheckLicenseAsync : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 VerifyGenuineOnline()
        {
            Int32 returned = InternalVerifyGenuineOnline();
            LogFile.Write(string.Format("{0} - InternalVerifyGenuineOnline : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 SaveProductKey(LicenseBase.LicenseStorage p_storage, string p_productKey)
        {
            Int32 returned = InternalSaveProductKey(p_storage, p_productKey);
            LogFile.Write(string.Format("{0} - InternalSaveProductKey : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 GetProductKey(out string p_productKey)
        {
            // Same 512-byte buffer as above, enough for 255 characters plus the terminator.
            IntPtr productKey = Marshal.AllocHGlobal(512);
            Int32 returned = InternalGetProductKey(productKey);
            p_productKey = Marshal.PtrToStringUni(productKey);
            Marshal.FreeHGlobal(productKey);
            LogFile.Write(string.Format("{0} - GetProductKey : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 IsProductKeyValid()
        {
            Int32 returned = InternalIsProductKeyValid();
            LogFile.Write(string.Format("{0} - IsProductKeyValid : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 ActivateLicense()
        {
            Int32 returned = InternalActivateLicense();
            LogFile.Write(string.Format("{0} - InternalActivateLicense : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 ActivationRequestToFile(string p_requestFile)
        {
            Int32 returned = InternalActivationRequestToFile(p_requestFile);
            LogFile.Write(string.Format("{0} - InternalActivationRequestToFile : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 ActivateFromFile(string p_activationFile)
        {
            Int32 returned = InternalActivateFromFile(p_activationFile);
            LogFile.Write(string.Format("{0} - InternalActivateFromFile : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 DeactivateLicense(bool p_eraseProductKey)
        {
            Int32 returned = InternalDeactivateLicense(p_eraseProductKey);
            LogFile.Write(string.Format("{0} - InternalDeactivateLicense : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey)
        {
            IntPtr productKey = Marshal.AllocHGlobal(512);
            Int32 returned = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
            Marshal.FreeHGlobal(productKey);
            LogFile.Write(string.Format("{0} - DeactivateLicenseRequestToFile : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 GetExtraData(out LicenseBase.LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
        {
            // Two separate 512-byte buffers, one per name; each is read into a string before it is
            // freed.
            IntPtr computerName = Marshal.AllocHGlobal(512);
            IntPtr userName = Marshal.AllocHGlobal(512);
            Int32 returned = InternalGetExtraData(out p_installationMode, computerName, userName);
            p_computerName = Marshal.PtrToStringUni(computerName);
            Marshal.FreeHGlobal(computerName);
            p_userName = Marshal.PtrToStringUni(userName);
            Marshal.FreeHGlobal(userName);
            LogFile.Write(string.Format("{0} - GetExtraData : {1}", m_licenseName, returned));
            return returned;
        }
        /// <summary>
        /// Reason passed by the last native trial-expiry call. It is kept in a static field because
        /// the ThreadStart used in TrialLicenseExpired cannot pass arguments.
        /// </summary>
        private static TrialExpiredReason m_trialExpiredReason = TrialExpiredReason.Undefined;
        private static TrialLicenseExpiredCallback m_trialLicenseExpired = null;
        private static void CallTrialLicenseExpiredCallback()
        {
            if (m_trialLicenseExpired != null)
            {
                LogFile.Write(m_licenseName + " - m_trialLicenseExpired");
                m_trialLicenseExpired(m_trialExpiredReason);
            }
        }
        /// <summary>
        /// Native callback: it records the reason first and then hands the user handler call to a
        /// new thread, which reads that reason.
        /// </summary>
        private static void TrialLicenseExpired(TrialExpiredReason reason)
        {
            m_trialExpiredReason = reason;
            if (m_trialLicenseExpired != null)
            {
                LogFile.Write(m_licenseName + " - TrialLicenseExpired");
                Thread w = new Thread(CallTrialLicenseExpiredCallback);
                w.Start();
            }
        }
        /// <summary>
        /// Stores the handler, then asks the native side for a trial. Only a return of 1 leads to a
        /// second call that reads the remaining days, and that call's status becomes the result.
        /// Any other code is returned at once, unlogged, with p_trialDays left at 0.
        /// </summary>
        public override Int32 AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out UInt32 p_trialDays)
        {
            LogFile.Write(m_licenseName + " - AskTrialLicense");
            m_trialLicenseExpired = p_callback;
            p_trialDays = 0;
            Int32 returned = InternalAskTrialLicense(p_storage, TrialLicenseExpired);
            // Obligé de faire un 2ième appel pour avoir le retour p_trialDays
            if (returned == 1)
                returned = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);
            else
                return returned;
            LogFile.Write(string.Format("{0} - AskTrialLicense : {1}", m_licenseName, returned));
            return returned;
        }
        /// <summary>
        /// The port travels as an unsigned 16-bit value, the same type as ServerActivation.Port;
        /// unlike the other wrappers, the result is not logged.
        /// </summary>
        public override Int32 SetLicenseServer(LicenseBase.LicenseStorage p_storage, string p_ipServer, UInt16 p_portServer)
        {
            LogFile.Write(m_licenseName + " - SetLicenseServer");
            return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
        }
        public override Int32 DropLeaseToServer()
        {
            Int32 returned = InternalDropLeaseToServer();
            LogFile.Write(string.Format("{0} - DropLeaseToServer : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 GetTOTP(string p_service, out string p_signature)
        {
            // 128 bytes hold up to 63 UTF-16 characters plus the terminator.
            IntPtr signature = Marshal.AllocHGlobal(128);
            Int32 returned = InternalGetTOTP(p_service, signature);
            p_signature = Marshal.PtrToStringUni(signature);
            Marshal.FreeHGlobal(signature);
            LogFile.Write(string.Format("{0} - GetTOTP : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 GenerateModuleSignature(string p_module, out string p_signature)
        {
            // 192 bytes hold up to 95 UTF-16 characters plus the terminator.
            IntPtr signature = Marshal.AllocHGlobal(192);
            Int32 returned = InternalGenerateModuleSignature(p_module, signature);
            p_signature = Marshal.PtrToStringUni(signature);
            Marshal.FreeHGlobal(signature);
            LogFile.Write(string.Format("{0} - GenerateModuleSignature : {1}", m_licenseName, returned));
            return returned;
        }
        public override Int32 CheckModuleSignature(string p_module, string p_signature)
        {
            Int32 returned = InternalCheckModuleSignature(p_module, p_signature);
            LogFile.Write(string.Format("{0} - CheckModuleSignature : {1}", m_licenseName, returned));
            return returned;
        }
        /// <summary>
        /// LicenseManager uses this value's ToString() as licenseName when it loads the
        /// configuration.
        /// </summary>
        public override LicenseBase.LicenseName License { get; } = LicenseBase.LicenseName.XRTwin;
    }
}
