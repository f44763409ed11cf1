/*
 * Wraps the native LSLicenseXRErgo library behind the LicenseBase overrides, so callers can
 * initialise licensing, check and activate a license, and manage product keys, trials, a license
 * server and module signatures. Most public methods forward their arguments to a matching P/Invoke
 * entry point and write the native return code to LogFile, prefixed with the license name. String
 * results come back through fixed-size unmanaged buffers that the wrapper allocates, reads as
 * UTF-16 and then frees. Native callbacks for license expiry, the asynchronous check and trial
 * expiry land in static methods. Those methods read the caller's delegate from static fields and
 * run it on a new thread, so Init, CheckLicenseAsync and AskTrialLicense store that delegate
 * before calling into native code.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LicenseManager.Core
{
    /// <summary>
    /// All callback state lives in static fields, so every instance shares one set of registered
    /// delegates. A later call to Init, CheckLicenseAsync or AskTrialLicense replaces the delegate
    /// stored by an earlier one.
    /// </summary>
    class LicenseXRErgo
        : LicenseBase
    {
        #region P/Invokes

        /// <summary>
        /// Every entry point uses Cdecl and Unicode. String inputs marked LPWStr go across as
        /// null-terminated UTF-16, which matches the PtrToStringUni reads used for the buffer
        /// outputs.
        /// </summary>
        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Init")]
        static private extern Int32 InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Release")]
        static private extern void InternalRelease();

        /// <summary>
        /// The native side writes the message into a buffer owned by the caller and receives no
        /// length, so the buffer size is set only by the managed wrapper.
        /// </summary>
        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LicenceErrorCodeToUserMessage")]
        static private extern void InternalLicenceErrorCodeToUserMessage(Int32 p_errorCode, IntPtr p_message);

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetLicenseMode")]
        static private extern LicenseMode InternalGetLicenseMode();

        /// <summary>
        /// Both structs are filled by the native call and marshalled back by value into the out
        /// parameters.
        /// </summary>
        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CheckLicense")]
        static private extern Int32 InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CheckLicenseAsync")]
        static private extern Int32 InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "VerifyGenuineOnline")]
        static private extern Int32 InternalVerifyGenuineOnline();

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SaveProductKey")]
        static private extern Int32 InternalSaveProductKey(
            LicenseStorage storage,
            [MarshalAs(UnmanagedType.LPWStr)] String productKey);

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetProductKey")]
        static private extern Int32 InternalGetProductKey(IntPtr productKey);

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "IsProductKeyValid")]
        static private extern Int32 InternalIsProductKeyValid();

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ActivateLicense")]
        static private extern Int32 InternalActivateLicense();

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ActivationRequestToFile")]
        static private extern Int32 InternalActivationRequestToFile([MarshalAs(UnmanagedType.LPWStr)] String requestFile);

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ActivateFromFile")]
        static private extern Int32 InternalActivateFromFile([MarshalAs(UnmanagedType.LPWStr)] String activationFile);

        /// <summary>
        /// UnmanagedType.I1 marshals the Boolean as a single byte instead of the default four-byte
        /// BOOL.
        /// </summary>
        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DeactivateLicense")]
        static private extern Int32 InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] Boolean eraseProductKey);

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DeactivateLicenseRequestToFile")]
        static private extern Int32 InternalDeactivateLicenseRequestToFile([MarshalAs(UnmanagedType.LPWStr)] String requestFile, [MarshalAs(UnmanagedType.I1)] Boolean eraseProductKey);

        /// <summary>
        /// The installation mode comes back as an out enum, while the computer and user names are
        /// written into two caller-allocated buffers.
        /// </summary>
        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetExtraData")]
        static private extern Int32 InternalGetExtraData(out LicenseInstallationMode installationMode, IntPtr computerName, IntPtr userName);

        /// <summary>
        /// The native side keeps this delegate and calls it later, when the trial ends.
        /// </summary>
        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AskTrialLicense")]
        static private extern Int32 InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetTrialDaysRemaining")]
        static private extern Int32 InternalGetTrialDaysRemaining(LicenseStorage p_storage, out UInt32 p_trialDays);

        /// <summary>
        /// The port is a UInt16, so only values 0 to 65535 can be passed.
        /// </summary>
        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetLicenseServer")]
        static private extern Int32 InternalSetLicenseServer(LicenseStorage storage, [MarshalAs(UnmanagedType.LPWStr)] String ipServer, UInt16 portServer);

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DropLeaseToServer")]
        static private extern Int32 InternalDropLeaseToServer();

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetTOTP")]
        static private extern Int32 InternalGetTOTP([MarshalAs(UnmanagedType.LPWStr)] String p_service, IntPtr p_signature);

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GenerateModuleSignature")]
        static private extern Int32 InternalGenerateModuleSignature([MarshalAs(UnmanagedType.LPWStr)] String p_module, IntPtr p_signature);

        [DllImport("LSLicenseXRErgo", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CheckModuleSignature")]
        static private extern Int32 InternalCheckModuleSignature([MarshalAs(UnmanagedType.LPWStr)] String p_module, [MarshalAs(UnmanagedType.LPWStr)] String p_signature);
        #endregion

        /// <summary>
        /// Identifies this implementation as LicenseName.XRErgo. The property is get-only and fixed
        /// by its initialiser.
        /// </summary>
        public override LicenseName License { get; } = LicenseName.XRErgo;

        /// <summary>
        /// Target handed to the native Init as the expiry callback. It starts a new thread, so the
        /// caller's handler runs off the native thread and the native call returns without waiting
        /// for it. If no delegate is registered, the event is dropped.
        /// </summary>
        static private void LicenseExpired()
        {
            if (m_licenseExpired != null)
            {
                new Thread(m_licenseExpired.Invoke).Start();
            }
        }

        /// <summary>
        /// The delegate is stored before InternalInit, so an expiry raised during or right after
        /// initialisation finds it. The static LicenseExpired method group is converted to the
        /// internal delegate type that the native code receives.
        /// </summary>
        public override Int32 Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            m_licenseExpired = p_callback;
            LogFile.Write(m_licenseName + " - InternalInit");
            Int32 returnValue = InternalInit(p_licenseMode, LicenseExpired);
            LogFile.Write(String.Format("{0} - InternalInit : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        public override void Release()
        {
            LogFile.Write(m_licenseName + " - InternalRelease");
            InternalRelease();
        }

        /// <summary>
        /// 512 bytes hold up to 256 UTF-16 characters including the terminator. PtrToStringUni
        /// copies up to the first null, and only then is the buffer freed.
        /// </summary>
        public override void LicenceErrorCodeToUserMessage(Int32 p_errorCode, out String p_message)
        {
            IntPtr messagePtr = Marshal.AllocHGlobal(512);
            LogFile.Write(m_licenseName + " - InternalLicenceErrorCodeToUserMessage");
            InternalLicenceErrorCodeToUserMessage(p_errorCode, messagePtr);
            p_message = Marshal.PtrToStringUni(messagePtr);
            Marshal.FreeHGlobal(messagePtr);
        }

        /// <summary>
        /// Compares the library file against the stored m_KeySHA256 string through
        /// GARTATRO.CheckSum.ControlModuleChecksum, then logs and returns the Boolean result.
        /// </summary>
        public override Boolean ControlLibraryChecksum()
        {
            Boolean returnValue = GARTATRO.CheckSum.ControlModuleChecksum("LSLicenseXRErgo.dll", m_KeySHA256);
            LogFile.Write(String.Format("{0} - ControlModuleChecksum : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        public override LicenseMode GetLicenseMode()
        {
            LicenseMode returnValue = InternalGetLicenseMode();
            LogFile.Write(String.Format("{0} - InternalGetLicenseMode : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        /// <summary>
        /// WriteLicInfo logs the status and definition filled by the native call; the integer
        /// return code is passed back but not logged.
        /// </summary>
        public override Int32 CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
        {
            LogFile.Write(m_licenseName + " - InternalCheckLicense");
            Int32 returnValue = InternalCheckLicense(out p_rc, out p_licenseDefinition);
            LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
            return returnValue;
        }

        /// <summary>
        /// Called by native code when the asynchronous check finishes. It bundles the error code,
        /// status, definition and registered callback into a CheckLicenseWork and runs its Work
        /// method on a new thread. When no callback is registered, the object is built but never
        /// run.
        /// </summary>
        static private void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
        {
            CheckLicenseWork checkLicenseWork = new CheckLicenseWork(
                p_errorCode,
                p_rc,
                p_licenseDefinition,
                m_checkLicenseCallback);

            if (m_checkLicenseCallback != null)
            {
                LogFile.Write(m_licenseName + " - CheckLicenseCallbackFunction");
                LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
                new System.Threading.Thread(checkLicenseWork.Work).Start();
            }
        }

        /// <summary>
        /// The callback is stored before the native call because the native code may finish and
        /// invoke CheckLicenseCallbackFunction on another thread before this method returns.
        /// </summary>
        public override Int32 CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            m_checkLicenseCallback = p_callback;
            Int32 returnValue = InternalCheckLicenseAsync(CheckLicenseCallbackFunction);
            LogFile.Write(String.Format("{0} - CheckLicenseAsync : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        public override Int32 VerifyGenuineOnline()
        {
            Int32 returnValue = InternalVerifyGenuineOnline();
            LogFile.Write(String.Format("{0} - InternalVerifyGenuineOnline : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        public override Int32 SaveProductKey(LicenseStorage p_storage, String p_productKey)
        {
            Int32 returnValue = InternalSaveProductKey(p_storage, p_productKey);
            LogFile.Write(String.Format("{0} - InternalSaveProductKey : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        /// <summary>
        /// Uses the same 512-byte pattern as the error message, so the key can hold at most 255
        /// characters plus its terminator. The buffer is freed only after the string has been
        /// copied out.
        /// </summary>
        public override Int32 GetProductKey(out String p_productKey)
        {
            IntPtr productKeyPtr = Marshal.AllocHGlobal(512);
            Int32 returnValue = InternalGetProductKey(productKeyPtr);
            p_productKey = Marshal.PtrToStringUni(productKeyPtr);
            Marshal.FreeHGlobal(productKeyPtr);
            LogFile.Write(String.Format("{0} - GetProductKey : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        public override Int32 IsProductKeyValid()
        {
            Int32 returnValue = InternalIsProductKeyValid();
            LogFile.Write(String.Format("{0} - IsProductKeyValid : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        public override Int32 ActivateLicense()
        {
            Int32 returnValue = InternalActivateLicense();
            LogFile.Write(String.Format("{0} - InternalActivateLicense : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        public override Int32 ActivationRequestToFile(String p_requestFile)
        {
            Int32 returnValue = InternalActivationRequestToFile(p_requestFile);
            LogFile.Write(String.Format("{0} - InternalActivationRequestToFile : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        public override Int32 ActivateFromFile(String p_activationFile)
        {
            Int32 returnValue = InternalActivateFromFile(p_activationFile);
            LogFile.Write(String.Format("{0} - InternalActivateFromFile : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        public override Int32 DeactivateLicense(Boolean p_eraseProductKey)
        {
            Int32 returnValue = InternalDeactivateLicense(p_eraseProductKey);
            LogFile.Write(String.Format("{0} - InternalDeactivateLicense : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        /// <summary>
        /// The native side writes the deactivation request to p_requestFile; only the return code
        /// comes back to managed code.
        /// </summary>
        public override Int32 DeactivateLicenseRequestToFile(String p_requestFile, Boolean p_eraseProductKey)
        {
            IntPtr data = Marshal.AllocHGlobal(512);
            Int32 returnValue = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
            Marshal.FreeHGlobal(data);
            LogFile.Write(String.Format("{0} - DeactivateLicenseRequestToFile : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        /// <summary>
        /// Each name has its own 512-byte buffer. Each buffer is copied to a managed string before
        /// it is freed, and the installation mode arrives through the out parameter.
        /// </summary>
        public override Int32 GetExtraData(out LicenseInstallationMode p_installationMode, out String p_computerName, out String p_userName)
        {
            IntPtr computerNamePtr = Marshal.AllocHGlobal(512);
            IntPtr userNamePtr = Marshal.AllocHGlobal(512);
            Int32 returnValue = InternalGetExtraData(out p_installationMode, computerNamePtr, userNamePtr);
            p_computerName = Marshal.PtrToStringUni(computerNamePtr);
            Marshal.FreeHGlobal(computerNamePtr);
            p_userName = Marshal.PtrToStringUni(userNamePtr);
            Marshal.FreeHGlobal(userNamePtr);
            LogFile.Write(String.Format("{0} - GetExtraData : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        /// <summary>
        /// Runs on the thread that TrialLicenseExpired starts. It reads the reason from
        /// m_trialExpiredReason because the thread is started with a parameterless method.
        /// </summary>
        static private void CallTrialLicenseExpiredCallback()
        {
            if (m_trialLicenseExpired != null)
            {
                LogFile.Write(m_licenseName + " - m_trialLicenseExpired");
                m_trialLicenseExpired(m_trialExpiredReason);
            }
        }

        /// <summary>
        /// Native trial-expiry callback. The reason is stored before the thread starts so that
        /// CallTrialLicenseExpiredCallback reads the current value. The reason is stored even when
        /// no delegate is registered.
        /// </summary>
        static private void TrialLicenseExpired(TrialExpiredReason reason)
        {
            m_trialExpiredReason = reason;
            if (m_trialLicenseExpired != null)
            {
                LogFile.Write(m_licenseName + " - TrialLicenseExpired");
                new System.Threading.Thread(CallTrialLicenseExpiredCallback).Start();
            }
        }

        /// <summary>
        /// The callback is stored and the native trial request is made. Only when that request
        /// returns 1 are the remaining days queried, and the method then returns the code from
        /// GetTrialDaysRemaining. For example, a first call returning 1 and a second filling 14
        /// gives p_trialDays 14. Any other first result is returned at once, skipping the final log
        /// line.
        /// </summary>
        public override Int32 AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out UInt32 p_trialDays)
        {
            LogFile.Write(m_licenseName + " - AskTrialLicense");
            m_trialLicenseExpired = p_callback;
            // An out parameter must be set on every path, so 0 is the value left when the trial
            // request does not return 1.
            p_trialDays = 0;
            Int32 returnValue = InternalAskTrialLicense(p_storage, TrialLicenseExpired);
            if(returnValue == 1)
            {
                returnValue = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);
            }
            else
            {
                return returnValue;
            }
            
            LogFile.Write(String.Format("{0} - AskTrialLicense : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        /// <summary>
        /// The call is logged before it is made, and its return code is returned directly without a
        /// second log entry.
        /// </summary>
        public override Int32 SetLicenseServer(LicenseStorage p_storage, String p_ipServer, UInt16 p_portServer)
        {
            LogFile.Write(m_licenseName + " - SetLicenseServer");
            return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
        }

        public override Int32 DropLeaseToServer()
        {
            Int32 returnValue = InternalDropLeaseToServer();
            LogFile.Write(String.Format("{0} - DropLeaseToServer : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        /// <summary>
        /// 128 bytes hold at most 63 UTF-16 characters plus the terminator for the returned code.
        /// </summary>
        public override Int32 GetTOTP(String p_service, out String p_signature)
        {
            IntPtr signaturePtr = Marshal.AllocHGlobal(128);
            Int32 returnValue = InternalGetTOTP(p_service, signaturePtr);
            p_signature = Marshal.PtrToStringUni(signaturePtr);
            Marshal.FreeHGlobal(signaturePtr);
            LogFile.Write(String.Format("{0} - GetTOTP : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        /// <summary>
        /// 192 bytes hold at most 95 UTF-16 characters plus the terminator for the signature.
        /// </summary>
        public override Int32 GenerateModuleSignature(String p_module, out String p_signature)
        {
            IntPtr signaturePtr = Marshal.AllocHGlobal(192);
            Int32 returnValue = InternalGenerateModuleSignature(p_module, signaturePtr);
            p_signature = Marshal.PtrToStringUni(signaturePtr);
            Marshal.FreeHGlobal(signaturePtr);
            LogFile.Write(String.Format("{0} - GenerateModuleSignature : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        /// <summary>
        /// Both the module and the signature are passed as UTF-16 strings, and only the native
        /// return code reports the outcome.
        /// </summary>
        public override Int32 CheckModuleSignature(String p_module, String p_signature)
        {
            Int32 returnValue = InternalCheckModuleSignature(p_module, p_signature);
            LogFile.Write(String.Format("{0} - CheckModuleSignature : {1}", m_licenseName, returnValue));
            return returnValue;
        }

        /// <summary>
        /// Expected value checked by ControlLibraryChecksum against the LSLicenseXRErgo.dll file.
        /// </summary>
        private readonly static String m_KeySHA256 = "d5ab6e07ca3ff2707f5b0a6ec5ee5ee7399273e1bf3b8012a4c614d21b0a5406";
        /// <summary>
        /// Set by Init and read by LicenseExpired, which native code calls on its own thread.
        /// </summary>
        private static LicenseExpiredCallback m_licenseExpired = null;
        /// <summary>
        /// Prefix for every log line written by this class.
        /// </summary>
        private static String m_licenseName = "XRErgo";
        private static CheckLicenseCallback m_checkLicenseCallback = null;
        /// <summary>
        /// Holds Undefined until the first native trial-expiry callback stores a reason.
        /// </summary>
        private static TrialExpiredReason m_trialExpiredReason = TrialExpiredReason.Undefined;
        private static TrialLicenseExpiredCallback m_trialLicenseExpired = null;
    }
}
