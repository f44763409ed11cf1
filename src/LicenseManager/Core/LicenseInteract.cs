/*
 * Wraps the native LSLicenseInteract library through P/Invoke and exposes it as a LicenseBase
 * implementation. Most public overrides call the matching native export, write the return code to
 * LogFile and pass that code back unchanged. Text results come back through fixed-size unmanaged
 * buffers that the native side fills, which are read as null-terminated UTF-16 and then freed.
 * Init, CheckLicenseAsync and AskTrialLicense store the caller's callback in a static field and
 * hand the native side a static forwarding method, which later runs the stored callback on a new
 * thread. All state is static, so every instance shares it, and registering a callback again
 * replaces the earlier one.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LicenseManager.Core
{
    /// <summary>
    /// Every member below forwards to the native export of the same role; the managed layer adds
    /// logging, buffer handling and thread hand-off for callbacks, not license logic.
    /// </summary>
    internal class LicenseInteract : LicenseBase
    {
        /// <summary>
        /// A 64-character hex string, the width of a SHA-256 digest; it is passed with the DLL file
        /// name to GARTATRO.CheckSum.ControlModuleChecksum in ControlLibraryChecksum.
        /// </summary>
        private static readonly string m_KeySHA256 = "e0f687220a032873b466dcd508e7e023043b52f75cb227f43e203b5a68e71070";
        /// <summary>
        /// Prefix written at the start of every log line from this class.
        /// </summary>
        private static string m_licenseName = "INTERACT";
        /// <summary>
        /// Set by Init and read by LicenseExpired when the native side reports expiry; null means
        /// expiry notifications are dropped.
        /// </summary>
        private static LicenseExpiredCallback m_licenseExpired = null;
        /// <summary>
        /// Set by CheckLicenseAsync and read when the native side delivers a result, so the value
        /// at delivery time decides who is notified.
        /// </summary>
        private static CheckLicenseCallback m_checkLicenseCallback = null;
        /// <summary>
        /// Reason from the last trial expiry; written by TrialLicenseExpired and read on the worker
        /// thread by CallTrialLicenseExpiredCallback, starting as Undefined.
        /// </summary>
        private static TrialExpiredReason m_trialExpiredReason = TrialExpiredReason.Undefined;
        /// <summary>
        /// Set by AskTrialLicense; both trial-expiry methods check it for null before doing
        /// anything.
        /// </summary>
        private static TrialLicenseExpiredCallback m_trialLicenseExpired = null;

        /// <summary>
        /// An int-backed enum with a single member, run_server.
        /// </summary>
        public enum TotpService : int
        {
            run_server
        }

        /// <summary>
        /// Every import uses the cdecl convention and CharSet.Unicode, so managed string arguments
        /// cross as UTF-16 pointers.
        /// </summary>
        [DllImport("LSLicenseInteract", EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalInit(LicenseMode p_licenseMode, LicenseExpiredCallbackInternal p_callback);

        [DllImport("LSLicenseInteract", EntryPoint = "Release", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void InternalRelease();

        /// <summary>
        /// The message is written into memory the caller owns; the wrapper supplies that buffer.
        /// </summary>
        [DllImport("LSLicenseInteract", EntryPoint = "LicenceErrorCodeToUserMessage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void InternalLicenceErrorCodeToUserMessage(int p_errorCode, IntPtr p_message);

        [DllImport("LSLicenseInteract", EntryPoint = "GetLicenseMode", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern LicenseMode InternalGetLicenseMode();

        /// <summary>
        /// The native side fills both structures directly through the out pointers.
        /// </summary>
        [DllImport("LSLicenseInteract", EntryPoint = "CheckLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

        [DllImport("LSLicenseInteract", EntryPoint = "CheckLicenseAsync", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal p_callback);

        [DllImport("LSLicenseInteract", EntryPoint = "VerifyGenuineOnline", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalVerifyGenuineOnline();

        [DllImport("LSLicenseInteract", EntryPoint = "SaveProductKey", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalSaveProductKey(LicenseStorage p_storage, string p_productKey);

        [DllImport("LSLicenseInteract", EntryPoint = "GetProductKey", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalGetProductKey(IntPtr p_productKey);

        [DllImport("LSLicenseInteract", EntryPoint = "IsProductKeyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalIsProductKeyValid();

        [DllImport("LSLicenseInteract", EntryPoint = "ActivateLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalActivateLicense();

        [DllImport("LSLicenseInteract", EntryPoint = "ActivationRequestToFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalActivationRequestToFile(string p_requestFile);

        [DllImport("LSLicenseInteract", EntryPoint = "ActivateFromFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalActivateFromFile(string p_activationFile);

        /// <summary>
        /// The flag is marshalled as a single byte (I1) rather than the default four-byte Win32
        /// BOOL.
        /// </summary>
        [DllImport("LSLicenseInteract", EntryPoint = "DeactivateLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool p_eraseProductKey);

        [DllImport("LSLicenseInteract", EntryPoint = "DeactivateLicenseRequestToFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalDeactivateLicenseRequestToFile(string p_requestFile, [MarshalAs(UnmanagedType.I1)] bool p_eraseProductKey);

        /// <summary>
        /// The installation mode is written through the out pointer, while the two names go into
        /// caller-supplied buffers.
        /// </summary>
        [DllImport("LSLicenseInteract", EntryPoint = "GetExtraData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalGetExtraData(out LicenseInstallationMode p_installationMode, IntPtr p_computerName, IntPtr p_userName);

        /// <summary>
        /// The managed delegate is passed straight through; the native side invokes
        /// TrialLicenseExpired with the reason.
        /// </summary>
        [DllImport("LSLicenseInteract", EntryPoint = "AskTrialLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

        [DllImport("LSLicenseInteract", EntryPoint = "GetTrialDaysRemaining", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);

        [DllImport("LSLicenseInteract", EntryPoint = "SetLicenseServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalSetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer);

        [DllImport("LSLicenseInteract", EntryPoint = "DropLeaseToServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalDropLeaseToServer();

        /// <summary>
        /// The service name goes in as UTF-16 and the result is written into the caller's buffer.
        /// </summary>
        [DllImport("LSLicenseInteract", EntryPoint = "GetTOTP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalGetTOTP(string p_service, IntPtr p_signature);

        [DllImport("LSLicenseInteract", EntryPoint = "GenerateModuleSignature", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalGenerateModuleSignature(string p_module, IntPtr p_signature);

        [DllImport("LSLicenseInteract", EntryPoint = "CheckModuleSignature", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalCheckModuleSignature(string p_module, string p_signature);

        /// <summary>
        /// Passed to native Init as the expiry hook; Thread.Start returns at once, so the native
        /// caller does not wait for the user's handler to finish.
        /// </summary>
        private static void LicenseExpired()
        {
            if (m_licenseExpired != null)
            {
                Thread thread = null;
                thread = new Thread(m_licenseExpired.Invoke);
                thread.Start();
            }
        }

        /// <summary>
        /// Stores the callback before the native init, so an expiry reported while init is running
        /// already finds it. The static LicenseExpired method is converted to the internal delegate
        /// type for the native call.
        /// </summary>
        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            m_licenseExpired = p_callback;
            LogFile.Write(m_licenseName + " - InternalInit");
            int rc = InternalInit(p_licenseMode, LicenseExpired);
            LogFile.Write(string.Format("{0} - InternalInit : {1}", m_licenseName, rc));

            return rc;
        }

        public override void Release()
        {
            LogFile.Write(m_licenseName + " - InternalRelease");
            InternalRelease();
        }

        /// <summary>
        /// The 512-byte buffer holds up to 255 UTF-16 characters plus the terminator;
        /// PtrToStringUni copies up to the first null character, and the buffer is freed only after
        /// that copy.
        /// </summary>
        public override void LicenceErrorCodeToUserMessage(int p_errorCode, out string p_message)
        {
            IntPtr p1 = Marshal.AllocHGlobal(512);

            LogFile.Write(m_licenseName + " - InternalLicenceErrorCodeToUserMessage");

            InternalLicenceErrorCodeToUserMessage(p_errorCode, p1);
            p_message = Marshal.PtrToStringUni(p1);

            Marshal.FreeHGlobal(p1);
        }

        /// <summary>
        /// Delegates the file check to GARTATRO.CheckSum with the fixed DLL name and the stored hex
        /// digest, then logs the boolean result.
        /// </summary>
        public override bool ControlLibraryChecksum()
        {
            bool ret = GARTATRO.CheckSum.ControlModuleChecksum("LSLicenseInteract.dll", m_KeySHA256);

            LogFile.Write(string.Format("{0} - ControlModuleChecksum : {1}", m_licenseName, ret));

            return ret;
        }

        public override LicenseMode GetLicenseMode()
        {
            LicenseMode lm = InternalGetLicenseMode();

            LogFile.Write(string.Format("{0} - InternalGetLicenseMode : {1}", m_licenseName, lm));

            return lm;
        }

        /// <summary>
        /// The structures come back from the native call. Full license details are logged for every
        /// return code except 6; for 6, only the "InternalCheckLicense" line written before the
        /// call appears.
        /// </summary>
        public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
        {
            LogFile.Write(m_licenseName + " - InternalCheckLicense");
            int ret = InternalCheckLicense(out p_rc, out p_licenseDefinition);            
            if (ret != 6)
            {
                LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
            }

            return ret;
        }

        /// <summary>
        /// Runs when the native side completes an async check. The result and the callback current
        /// at this moment are packed into a CheckLicenseWork. If no callback is registered, it
        /// returns without logging; otherwise wk.Work runs on a new thread, so this native-invoked
        /// method returns promptly.
        /// </summary>
        private static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, 
                LicenseDefinition p_licenseDefinition)
        {
            CheckLicenseWork wk = new CheckLicenseWork(
                p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);

            if (m_checkLicenseCallback == null)
            {
                return;
            }
            LogFile.Write(m_licenseName + " - CheckLicenseCallbackFunction");
            LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
            
            Thread thread = new Thread(wk.Work);
            thread.Start();

            return;
        }

        /// <summary>
        /// The callback is stored before the native call, because the result may arrive at any time
        /// afterwards. A later call replaces the field, so a result delivered after that goes to
        /// the newer callback.
        /// </summary>
        public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            m_checkLicenseCallback = p_callback;

            int ret = InternalCheckLicenseAsync(CheckLicenseCallbackFunction);
            
            LogFile.Write(string.Format("{0} - CheckLicenseAsync : {1}", m_licenseName, ret));

            return ret;
        }

        public override int VerifyGenuineOnline()
        {
            int ret = InternalVerifyGenuineOnline();

            LogFile.Write(string.Format("{0} - InternalVerifyGenuineOnline : {1}", m_licenseName, ret));

            return ret;
        }

        /// <summary>
        /// The key string is marshalled as UTF-16; p_storage chooses where the native side keeps
        /// it.
        /// </summary>
        public override int SaveProductKey(LicenseStorage p_storage, string p_productKey)
        {
            int ret = InternalSaveProductKey(p_storage, p_productKey);

            LogFile.Write(string.Format("{0} - InternalSaveProductKey : {1}", m_licenseName, ret));

            return ret;
        }

        /// <summary>
        /// Same buffer pattern as LicenceErrorCodeToUserMessage: 512 bytes allows at most 255
        /// characters, and the string is copied before the buffer is freed.
        /// </summary>
        public override int GetProductKey(out string p_productKey)
        {
            IntPtr p1 = Marshal.AllocHGlobal(512);

            int ret = InternalGetProductKey(p1);
            p_productKey = Marshal.PtrToStringUni(p1);

            Marshal.FreeHGlobal(p1);

            LogFile.Write(string.Format("{0} - GetProductKey : {1}", m_licenseName, ret));

            return ret;
        }

        public override int IsProductKeyValid()
        {
            int ret = InternalIsProductKeyValid();

            LogFile.Write(string.Format("{0} - IsProductKeyValid : {1}", m_licenseName, ret));

            return ret;
        }

        public override int ActivateLicense()
        {
            int ret = InternalActivateLicense();

            LogFile.Write(string.Format("{0} - InternalActivateLicense : {1}", m_licenseName, ret));

            return ret;
        }

        public override int ActivationRequestToFile(string p_requestFile)
        {
            int ret = InternalActivationRequestToFile(p_requestFile);

            LogFile.Write(string.Format("{0} - InternalActivationRequestToFile : {1}", m_licenseName, ret));

            return ret;
        }

        public override int ActivateFromFile(string p_activationFile)
        {
            int ret = InternalActivateFromFile(p_activationFile);

            LogFile.Write(string.Format("{0} - InternalActivateFromFile : {1}", m_licenseName, ret));

            return ret;
        }

        public override int DeactivateLicense(bool p_eraseProductKey)
        {
            int ret = InternalDeactivateLicense(p_eraseProductKey);

            LogFile.Write(string.Format("{0} - InternalDeactivateLicense : {1}", m_licenseName, ret));

            return ret;
        }

        /// <summary>
        /// The path and erase flag go straight to the native export, which produces the request
        /// file.
        /// </summary>
        public override int DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey)
        {
            IntPtr p1 = Marshal.AllocHGlobal(512);

            int ret = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);

            Marshal.FreeHGlobal(p1);

            LogFile.Write(string.Format("{0} - DeactivateLicenseRequestToFile : {1}", m_licenseName, ret));

            return ret;
        }

        /// <summary>
        /// Two separate 512-byte buffers, so each name can hold up to 255 characters. Each is
        /// copied to a managed string and freed right after.
        /// </summary>
        public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName,
                out string p_userName)
        {
            IntPtr p1 = Marshal.AllocHGlobal(512);
            IntPtr p2 = Marshal.AllocHGlobal(512);

            int ret = InternalGetExtraData(out p_installationMode, p1, p2);
            p_computerName = Marshal.PtrToStringUni(p1);
            Marshal.FreeHGlobal(p1);

            p_userName = Marshal.PtrToStringUni(p2);
            Marshal.FreeHGlobal(p2);

            LogFile.Write(string.Format("{0} - GetExtraData : {1}", m_licenseName, ret));

            return ret;
        }

        /// <summary>
        /// Runs on the thread started by TrialLicenseExpired. A ThreadStart delegate takes no
        /// argument, so the reason is read from the static field.
        /// </summary>
        private static void CallTrialLicenseExpiredCallback()
        {
            if (m_trialLicenseExpired != null)
            {
                LogFile.Write(m_licenseName + " - m_trialLicenseExpired");
                m_trialLicenseExpired(m_trialExpiredReason);
            }
        }

        /// <summary>
        /// Passed to the native AskTrialLicense. The reason is stored even when no callback is
        /// registered; a thread is started only when one is registered.
        /// </summary>
        private static void TrialLicenseExpired(TrialExpiredReason reason)
        {
            m_trialExpiredReason = reason;

            if (m_trialLicenseExpired != null)
            {
                LogFile.Write(m_licenseName + " - TrialLicenseExpired");
                Thread thread = new Thread(CallTrialLicenseExpiredCallback);
                thread.Start();
            }
        }

        /// <summary>
        /// p_trialDays is set to 0 first, so the out value is defined on every path. The remaining
        /// days are queried only when the native ask returns 1; any other code is returned at once,
        /// without the final log line. For example, an ask that returns 1 followed by a days query
        /// that returns 5 makes the method return 5, not 1.
        /// </summary>
        public override int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback,
            out uint p_trialDays)
        {
            LogFile.Write(m_licenseName + " - AskTrialLicense");
            m_trialLicenseExpired = p_callback;
            p_trialDays = 0;
            int ret = InternalAskTrialLicense(p_storage, TrialLicenseExpired);
            if (ret != 1)
            {
                return ret;
            }
            ret = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);

            LogFile.Write(string.Format("{0} - AskTrialLicense : {1}", m_licenseName, ret));

            return ret;
        }

        /// <summary>
        /// Only the call itself is logged; the native return code goes back to the caller without
        /// being logged.
        /// </summary>
        public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer)
        {
            LogFile.Write(m_licenseName + " - SetLicenseServer");

            return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
        }

        public override int DropLeaseToServer()
        {
            int ret = InternalDropLeaseToServer();

            LogFile.Write(string.Format("{0} - DropLeaseToServer : {1}", m_licenseName, ret));

            return ret;
        }

        /// <summary>
        /// 128 bytes allows at most 63 UTF-16 characters plus the terminator for the returned
        /// value.
        /// </summary>
        public override int GetTOTP(string p_service, out string p_signature)
        {
            IntPtr p1 = Marshal.AllocHGlobal(128);

            int ret = InternalGetTOTP(p_service, p1);
            p_signature = Marshal.PtrToStringUni(p1);
            Marshal.FreeHGlobal(p1);

            LogFile.Write(string.Format("{0} - GetTOTP : {1}", m_licenseName, ret));

            return ret;
        }

        /// <summary>
        /// 192 bytes allows at most 95 UTF-16 characters plus the terminator for the signature.
        /// </summary>
        public override int GenerateModuleSignature(string p_module, out string p_signature)
        {
            IntPtr p1 = Marshal.AllocHGlobal(192);

            int ret = InternalGenerateModuleSignature(p_module, p1);
            p_signature = Marshal.PtrToStringUni(p1);
            Marshal.FreeHGlobal(p1);

            LogFile.Write(string.Format("{0} - GenerateModuleSignature : {1}", m_licenseName, ret));

            return ret;
        }

        /// <summary>
        /// Both strings go to the native side, which compares the signature against the module;
        /// only the resulting code is logged.
        /// </summary>
        public override int CheckModuleSignature(string p_module, string p_signature)
        {
            int ret = InternalCheckModuleSignature(p_module, p_signature);

            LogFile.Write(string.Format("{0} - CheckModuleSignature : {1}", m_licenseName, ret));

            return ret;
        }

        /// <summary>
        /// Identifies this implementation as LicenseName.Interact; the getter-only property is set
        /// once, when the object is created.
        /// </summary>
        public override LicenseName License { get; } = LicenseName.Interact;
    }
}
