/*
 * Wraps the native LSLicenseOverTools library as a LicenseBase implementation. Each public
 * override forwards to a P/Invoke entry point, writes the call or its return code to LogFile, and
 * returns the native result unchanged. Strings that come back from native code are read from
 * fixed-size unmanaged buffers: the method allocates the buffer, passes it, reads it with
 * PtrToStringUni and frees it. License expiry, asynchronous check results and trial expiry arrive
 * through native callbacks, each routed through a static handler that starts a new thread to run
 * the caller's delegate. That delegate is held in a static field, so a later registration replaces
 * an earlier one for every instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using GARTATRO;

namespace LicenseManager.Core
{
    internal class LicenseOverTools : LicenseBase
    {
        /// <summary>
        /// Hex-encoded SHA-256 digest that ControlLibraryChecksum passes to the checksum routine
        /// together with the DLL file name.
        /// </summary>
        private static readonly string m_KeySHA256 = "2f30a72c75eacb2d34cac391d80dab9edb91e3c8cfc7156a4e1f0ba5b3075a62";

        /// <summary>
        /// The caller's expiry delegate, set by Init and read each time the native side signals
        /// expiry, so a second Init replaces the first delegate.
        /// </summary>
        private static LicenseExpiredCallback m_licenseExpired = null;
        private static string m_licenseName = "OverTools";

        /// <summary>
        /// Handler passed to the native Init. It gives the caller's delegate to a new thread and
        /// returns at once, so the native caller neither waits for nor runs the managed callback
        /// itself. When no delegate is registered, the signal is dropped.
        /// </summary>
        private static void LicenseExpired()
        {
            if (m_licenseExpired != null)
            {
                Thread t = new Thread(m_licenseExpired.Invoke);
                t.Start();
            }
        }

        public override LicenseName License { get; } = LicenseName.OverTools;

        /// <summary>
        /// Every entry point in this class uses the same module name, the cdecl convention and
        /// UTF-16 strings. Delegate arguments are marshalled to native function pointers.
        /// </summary>
        [DllImport("LSLicenseOverTools", EntryPoint = "Init", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);

        /// <summary>
        /// Stores the callback before calling native Init, so the handler already sees it if expiry
        /// is signalled during initialisation. The native code is logged and returned as is.
        /// </summary>
        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            m_licenseExpired = p_callback;
            LogFile.Write(m_licenseName + " - InternalInit");
            int rc = InternalInit(p_licenseMode, LicenseExpired);
            LogFile.Write(String.Format("{0} - InternalInit : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "Release", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void InternalRelease();

        /// <summary>
        /// Release returns nothing, so only the call itself is logged, before control passes to
        /// native code.
        /// </summary>
        public override void Release()
        {
            LogFile.Write(m_licenseName + " - InternalRelease");
            InternalRelease();
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "LicenceErrorCodeToUserMessage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void InternalLicenceErrorCodeToUserMessage(int p_errorCode, IntPtr p_message);

        /// <summary>
        /// The 512-byte buffer holds up to 256 UTF-16 characters, including the terminator. The
        /// message is read up to the first null character, and the buffer is freed before the
        /// method returns.
        /// </summary>
        public override void LicenceErrorCodeToUserMessage(int p_errorCode, out string p_message)
        {
            IntPtr ptrMessage = Marshal.AllocHGlobal(512);
            LogFile.Write(m_licenseName + " - InternalLicenceErrorCodeToUserMessage");
            InternalLicenceErrorCodeToUserMessage(p_errorCode, ptrMessage);
            p_message = Marshal.PtrToStringUni(ptrMessage);
            Marshal.FreeHGlobal(ptrMessage);
        }

        /// <summary>
        /// Passes the DLL file name and the stored digest to the checksum routine, then logs and
        /// returns its boolean result.
        /// </summary>
        public override bool ControlLibraryChecksum()
        {
            Boolean rc = GARTATRO.CheckSum.ControlModuleChecksum("LSLicenseOverTools.dll", m_KeySHA256);
            LogFile.Write(String.Format("{0} - ControlModuleChecksum : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "GetLicenseMode", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern LicenseMode InternalGetLicenseMode();

        /// <summary>
        /// The mode is logged through String.Format, which writes the enum member's name for a
        /// defined value and the number otherwise.
        /// </summary>
        public override LicenseMode GetLicenseMode()
        {
            LicenseMode licenseMode = InternalGetLicenseMode();
            LogFile.Write(String.Format("{0} - InternalGetLicenseMode : {1}", m_licenseName, licenseMode));
            return licenseMode;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "CheckLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

        /// <summary>
        /// Both out values come straight from native code. They are logged together with the
        /// license name before the native return code is handed back.
        /// </summary>
        public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
        {
            LogFile.Write(m_licenseName + " - InternalCheckLicense");
            int rc = InternalCheckLicense(out p_rc, out p_licenseDefinition);
            LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
            return rc;
        }

        /// <summary>
        /// The caller's delegate for CheckLicenseAsync. It is static so the static native handler
        /// can reach it, and each new async request replaces it.
        /// </summary>
        private static LicenseBase.CheckLicenseCallback m_checkLicenseCallback = null;

        /// <summary>
        /// Native completion handler. It packs the error code, result and definition, together with
        /// the delegate current at this moment, into a CheckLicenseWork. Only when a delegate is
        /// set does it log the result and run the work on a new thread, so the native caller
        /// returns without waiting.
        /// </summary>
        private static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
        {
            CheckLicenseWork work = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);
            if (m_checkLicenseCallback != null)
            {
                LogFile.Write(m_licenseName + " - CheckLicenseCallbackFunction");
                LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);

                Thread t = new Thread(work.Work);
                t.Start();
            }
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "CheckLicenseAsync", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);

        /// <summary>
        /// Stores the delegate first, then starts the native async check. The log records only the
        /// start code; the actual result arrives later through CheckLicenseCallbackFunction.
        /// </summary>
        public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            m_checkLicenseCallback = p_callback;
            int rc = InternalCheckLicenseAsync(CheckLicenseCallbackFunction);
            LogFile.Write(String.Format("{0} - CheckLicenseCallback : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "VerifyGenuineOnline", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalVerifyGenuineOnline();

        /// <summary>
        /// Plain pass-through: the native code is logged and returned without interpretation.
        /// </summary>
        public override int VerifyGenuineOnline()
        {
            int rc = InternalVerifyGenuineOnline();
            LogFile.Write(String.Format("{0} - InternalVerifyGenuineOnline : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "SaveProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalSaveProductKey(LicenseStorage storage, string productKey);

        /// <summary>
        /// The storage choice and the product key go to native code as an enum value and a UTF-16
        /// string.
        /// </summary>
        public override int SaveProductKey(LicenseStorage p_storage, string p_productKey)
        {
            int rc = InternalSaveProductKey(p_storage, p_productKey);
            LogFile.Write(String.Format("{0} - InternalSaveProductKey : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "GetProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalGetProductKey(IntPtr productKey);

        public override int GetProductKey(out string p_productKey)
        {
            // The 512-byte buffer has room for 256 UTF-16 characters, including the terminator.
            // The key is read before the buffer is freed, and only then is the return code logged.
            IntPtr ptrProductKey = Marshal.AllocHGlobal(512);
            int rc = InternalGetProductKey(ptrProductKey);
            p_productKey = Marshal.PtrToStringUni(ptrProductKey);
            Marshal.FreeHGlobal(ptrProductKey);
            LogFile.Write(String.Format("{0} - GetProductKey : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "IsProductKeyValid", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalIsProductKeyValid();

        public override int IsProductKeyValid()
        {
            int rc = InternalIsProductKeyValid();
            LogFile.Write(String.Format("{0} - IsProductKeyValid : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "ActivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalActivateLicense();

        /// <summary>
        /// Online activation needs no arguments here; the native library works from its own stored
        /// key and state.
        /// </summary>
        public override int ActivateLicense()
        {
            int rc = InternalActivateLicense();
            LogFile.Write(String.Format("{0} - InternalActivateLicense : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "ActivationRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalActivationRequestToFile(string requestFile);

        /// <summary>
        /// The request file path is passed as a UTF-16 string; the native return code is logged and
        /// returned.
        /// </summary>
        public override int ActivationRequestToFile(string p_requestFile)
        {
            int rc = InternalActivationRequestToFile(p_requestFile);
            LogFile.Write(String.Format("{0} - InternalActivationRequestToFile : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "ActivateFromFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalActivateFromFile(string activationFile);

        /// <summary>
        /// The activation file path is passed as a UTF-16 string; the native return code is logged
        /// and returned.
        /// </summary>
        public override int ActivateFromFile(string p_activationFile)
        {
            int rc = InternalActivateFromFile(p_activationFile);
            LogFile.Write(String.Format("{0} - InternalActivateFromFile : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// I1 marshals the flag as a single byte instead of the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport("LSLicenseOverTools", EntryPoint = "DeactivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] Boolean eraseProductKey);

        public override int DeactivateLicense(Boolean p_eraseProductKey)
        {
            int rc = InternalDeactivateLicense(p_eraseProductKey);
            LogFile.Write(String.Format("{0} - InternalDeactivateLicense : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "DeactivateLicenseRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalDeactivateLicenseRequestToFile(string requestFile, [MarshalAs(UnmanagedType.I1)] Boolean eraseProductKey);

        public override int DeactivateLicenseRequestToFile(string p_requestFile, Boolean p_eraseProductKey)
        {
            IntPtr ptrRequestFile = Marshal.AllocHGlobal(512);            
            // The path string and the one-byte erase flag go straight to native code; its return
            // code is logged and returned.
            int rc = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
            Marshal.FreeHGlobal(ptrRequestFile);
            LogFile.Write(String.Format("{0} - DeactivateLicenseRequestToFile : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "GetExtraData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalGetExtraData(out LicenseInstallationMode installationMode, IntPtr computerName, IntPtr userName);

        /// <summary>
        /// Uses one 512-byte buffer per name, each with room for 256 UTF-16 characters. Each buffer
        /// is read before it is freed, while the installation mode is filled directly through the
        /// out parameter.
        /// </summary>
        public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
        {
            IntPtr ptrComputerName = Marshal.AllocHGlobal(512);
            IntPtr ptrUserName = Marshal.AllocHGlobal(512);

            int rc = InternalGetExtraData(out p_installationMode, ptrComputerName, ptrUserName);
            p_computerName = Marshal.PtrToStringUni(ptrComputerName);
            Marshal.FreeHGlobal(ptrComputerName);
            p_userName = Marshal.PtrToStringUni(ptrUserName);
            Marshal.FreeHGlobal(ptrUserName);

            LogFile.Write(String.Format("{0} - GetExtraData : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Trial-expiry delegate set by AskTrialLicense, plus the reason from the latest native
        /// signal. The reason is kept in a field because the thread entry point below takes no
        /// arguments.
        /// </summary>
        private static LicenseBase.TrialLicenseExpiredCallback m_trialLicenseExpired = null;
        private static TrialExpiredReason m_trialExpiredReason = TrialExpiredReason.Undefined;

        /// <summary>
        /// Thread entry point. It reads the delegate and the reason from the static fields when the
        /// thread runs, not when it was started.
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
        /// Native trial-expiry handler. It records the reason first so the thread can read it, then
        /// starts a thread to call the delegate if one is set, leaving the native caller unblocked.
        /// </summary>
        private static void TrialLicenseExpired(TrialExpiredReason reason)
        {
            m_trialExpiredReason = reason;
            if (m_trialLicenseExpired != null)
            {
                LogFile.Write(m_licenseName + " - TrialLicenseExpired");
                Thread t = new Thread(CallTrialLicenseExpiredCallback);
                t.Start();
            }
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "AskTrialLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

        /// <summary>
        /// The out value is zeroed first so it is set on every path. Only a native result of 1
        /// leads to the day-count query, whose code then replaces the 1; for example, an ask result
        /// of 1 followed by a query code of 0 returns 0. Any other ask result returns at once with
        /// 0 days and no result log.
        /// </summary>
        public override int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays)
        {
            LogFile.Write(m_licenseName + " - AskTrialLicense");
            m_trialLicenseExpired = p_callback;
            p_trialDays = 0;

            int rc = InternalAskTrialLicense(p_storage, TrialLicenseExpired);
            if (rc == 1)
            {
                rc = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);
            }
            else
            {
                return rc;
            }

            LogFile.Write(String.Format("{0} - AskTrialLicense : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "GetTrialDaysRemaining", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);

        [DllImport("LSLicenseOverTools", EntryPoint = "SetLicenseServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalSetLicenseServer(LicenseStorage storage, string ipServer, UInt16 portServer);

        /// <summary>
        /// Logs before the call. The native return code is passed back without being logged.
        /// </summary>
        public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, UInt16 p_portServer)
        {
            LogFile.Write(m_licenseName + " - SetLicenseServer");
            return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "DropLeaseToServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalDropLeaseToServer();

        /// <summary>
        /// The native return code is logged and returned unchanged.
        /// </summary>
        public override int DropLeaseToServer()
        {
            int rc = InternalDropLeaseToServer();
            LogFile.Write(String.Format("{0} - DropLeaseToServer : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "GetTOTP", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalGetTOTP(string p_service, IntPtr p_signature);

        /// <summary>
        /// The 128-byte buffer has room for 64 UTF-16 characters, including the terminator. The
        /// service name is passed in as a UTF-16 string.
        /// </summary>
        public override int GetTOTP(string p_service, out string p_signature)
        {
            var ptrSignature = Marshal.AllocHGlobal(128);
            int rc = InternalGetTOTP(p_service, ptrSignature);
            p_signature = Marshal.PtrToStringUni(ptrSignature);
            Marshal.FreeHGlobal(ptrSignature);
            LogFile.Write(String.Format("{0} - GetTOTP : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "GenerateModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalGenerateModuleSignature(string p_module, IntPtr p_signature);

        /// <summary>
        /// The 192-byte buffer has room for 96 UTF-16 characters, including the terminator. The
        /// signature is read before the buffer is freed.
        /// </summary>
        public override int GenerateModuleSignature(string p_module, out string p_signature)
        {
            var ptrSignature = Marshal.AllocHGlobal(192);
            int rc = InternalGenerateModuleSignature(p_module, ptrSignature);
            p_signature = Marshal.PtrToStringUni(ptrSignature);
            Marshal.FreeHGlobal(ptrSignature);
            LogFile.Write(String.Format("{0} - GenerateModuleSignature : {1}", m_licenseName, rc));
            return rc;
        }

        [DllImport("LSLicenseOverTools", EntryPoint = "CheckModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalCheckModuleSignature(string p_module, string p_signature);

        /// <summary>
        /// The module and signature both go to native code as UTF-16 strings; the check's return
        /// code is logged and returned.
        /// </summary>
        public override int CheckModuleSignature(string p_module, string p_signature)
        {
            int rc = InternalCheckModuleSignature(p_module, p_signature);
            LogFile.Write(String.Format("{0} - CheckModuleSignature : {1}", m_licenseName, rc));
            return rc;
        }
    }
}
