/*
 * Wraps the native LSLicenseStipple library behind the LicenseBase contract: each override calls a
 * matching P/Invoke entry point, logs the call or its return code through LogFile, and returns the
 * native integer code unchanged. When the native side returns text, the wrapper allocates an
 * unmanaged UTF-16 buffer, lets the native call fill it, copies it into a managed string and frees
 * it. License expiry, the asynchronous check and trial expiry share one pattern: the public method
 * stores the integrator's delegate in a static field and gives the native library a private static
 * relay, which starts a new thread to invoke the stored delegate. Because those fields are static,
 * the latest registration applies to every instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LicenseManager.Core
{
    /// <summary>
    /// Every public member overrides a LicenseBase member and delegates to the P/Invoke
    /// declarations below, adding logging and string marshalling.
    /// </summary>
    internal class LicenseStipple : LicenseBase                       // Inherits LicenseBase class
    {
        /// <summary>
        /// Expected SHA-256 of the native library file, as a hex string. ControlLibraryChecksum
        /// passes it, with the DLL file name, to the checksum routine.
        /// </summary>
        private static readonly string m_KeySHA256 = "2eeff41a3af67455b22903035b7a80e7b0e05be7fe57deebad811ca417f4b594";

        /// <summary>
        /// All imports use Cdecl and CharSet.Unicode, so string arguments reach the native side as
        /// UTF-16. The callback parameter receives the managed LicenseExpired relay, not the
        /// integrator's delegate.
        /// </summary>
        [DllImport("LSLicenseStipple", EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalInit(LicenseMode licenseMode,
                                               LicenseExpiredCallbackInternal callback
                                              );


        [DllImport("LSLicenseStipple", EntryPoint = "Release", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void InternalRelease();


        /// <summary>
        /// The message is written into a caller-supplied buffer rather than returned, so the
        /// managed side owns the memory and must size and free it.
        /// </summary>
        [DllImport("LSLicenseStipple", EntryPoint = "LicenceErrorCodeToUserMessage", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void InternalLicenceErrorCodeToUserMessage(int p_errorCode, 
                                                                         IntPtr p_message
                                                                        );


        [DllImport("LSLicenseStipple", EntryPoint = "GetLicenseMode", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern LicenseMode InternalGetLicenseMode();


        /// <summary>
        /// Both results come back through out parameters, and the int return is a separate error
        /// code.
        /// </summary>
        [DllImport("LSLicenseStipple", EntryPoint = "CheckLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalCheckLicense(out LicenseReturn p_rc, 
                                                       out LicenseDefinition p_licenseDefinition
                                                      );


        [DllImport("LSLicenseStipple", EntryPoint = "CheckLicenseAsync", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);


        [DllImport("LSLicenseStipple", EntryPoint = "VerifyGenuineOnline", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalVerifyGenuineOnline();


        [DllImport("LSLicenseStipple", EntryPoint = "SaveProductKey", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalSaveProductKey(LicenseStorage storage, string productKey);


        [DllImport("LSLicenseStipple", EntryPoint = "GetProductKey", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalGetProductKey(IntPtr productKey);


        [DllImport("LSLicenseStipple", EntryPoint = "IsProductKeyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalIsProductKeyValid();


        [DllImport("LSLicenseStipple", EntryPoint = "ActivateLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalActivateLicense();


        [DllImport("LSLicenseStipple", EntryPoint = "ActivationRequestToFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalActivationRequestToFile(string requestFile);


        [DllImport("LSLicenseStipple", EntryPoint = "ActivateFromFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalActivateFromFile(string activationFile);


        /// <summary>
        /// The bool is marshalled as a single byte (I1) instead of the default four-byte Win32
        /// BOOL, so the native side receives 0 or 1 in one byte.
        /// </summary>
        [DllImport("LSLicenseStipple", EntryPoint = "DeactivateLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool eraseProductKey);


        [DllImport("LSLicenseStipple", EntryPoint = "DeactivateLicenseRequestToFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalDeactivateLicenseRequestToFile(string requestFile,
                                                                         [MarshalAs(UnmanagedType.I1)] bool eraseProductKey
                                                                        );


        /// <summary>
        /// The two IntPtr parameters are output buffers that the caller allocates, one for the
        /// computer name and one for the user name.
        /// </summary>
        [DllImport("LSLicenseStipple", EntryPoint = "GetExtraData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalGetExtraData(out LicenseInstallationMode installationMode,
                                                       IntPtr computerName, IntPtr userName
                                                      );


        /// <summary>
        /// The native library keeps the TrialLicenseExpired relay passed here and calls it when the
        /// trial ends, passing a TrialExpiredReason.
        /// </summary>
        [DllImport("LSLicenseStipple", EntryPoint = "AskTrialLicense", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalAskTrialLicense(LicenseStorage p_storage,
                                                          TrialLicenseExpiredCallback p_callback
                                                         );


        [DllImport("LSLicenseStipple", EntryPoint = "GetTrialDaysRemaining", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage,
                                                                out uint p_trialDays);

        [DllImport("LSLicenseStipple", EntryPoint = "SetLicenseServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalSetLicenseServer(LicenseStorage storage, string ipServer, ushort portServer);

        [DllImport("LSLicenseStipple", EntryPoint = "DropLeaseToServer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalDropLeaseToServer();

        [DllImport("LSLicenseStipple", EntryPoint = "GetTOTP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalGetTOTP(string p_service, IntPtr p_signature);

        [DllImport("LSLicenseStipple", EntryPoint = "GenerateModuleSignature", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalGenerateModuleSignature(string p_module, IntPtr p_signature);

        [DllImport("LSLicenseStipple", EntryPoint = "CheckModuleSignature", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int InternalCheckModuleSignature(string p_module, string p_signature);

        /// <summary>
        /// Integrator's expiry delegate, set by Init and read by the LicenseExpired relay. It is
        /// static, so a later Init on any instance replaces it.
        /// </summary>
        private static LicenseExpiredCallback m_licenseExpired = null;

        /// <summary>
        /// Relay handed to the native library in Init. It invokes the integrator's delegate on a
        /// new thread, so the native call returns without waiting for integrator code. If no
        /// delegate was registered, the notification is dropped.
        /// </summary>
        private static void LicenseExpired()
        {
            if (m_licenseExpired != null)
            {
                // Call integrator's callback
                new Thread(m_licenseExpired.Invoke).Start();
            }
        }

        /// <summary>
        /// Used only as the prefix of every log line written by this class.
        /// </summary>
        private static string m_licenseName = "Stipple";

        public override LicenseName License { get; } = LicenseName.Stipple;


        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            // The delegate is stored before InternalInit runs. An expiry reported during the
            // native call therefore already finds it, instead of seeing null and being dropped.
            m_licenseExpired = p_callback;
            LogFile.Write(m_licenseName + " - InternalInit");
            int errorCode = InternalInit(p_licenseMode, LicenseExpired);
            LogFile.Write(string.Format("{0} - InternalInit : {1}", m_licenseName, errorCode));
            return errorCode;
        }

        public override void Release()
        {
            LogFile.Write(m_licenseName + " - InternalRelease");
            InternalRelease();
        }

        public override void LicenceErrorCodeToUserMessage(int p_errorCode, out string p_message)
        {
            // 256 UTF-16 chars at 2 bytes each gives 512 bytes. PtrToStringUni copies up to the
            // first null char, and the buffer is then freed, because the managed string no longer
            // refers to it.
            IntPtr ptrMessage = Marshal.AllocHGlobal(256 * sizeof(Char));
            LogFile.Write(m_licenseName + " - InternalLicenceErrorCodeToUserMessage");
            InternalLicenceErrorCodeToUserMessage(p_errorCode, ptrMessage);
            p_message = Marshal.PtrToStringUni(ptrMessage);
            Marshal.FreeHGlobal(ptrMessage);
        }

        public override bool ControlLibraryChecksum()
        {
            // The verdict comes entirely from GARTATRO.CheckSum.ControlModuleChecksum, given the
            // DLL file name and m_KeySHA256. It is logged and returned unchanged.
            bool result = GARTATRO.CheckSum.ControlModuleChecksum("LSLicenseStipple.dll", m_KeySHA256);
            LogFile.Write(string.Format("{0} - ControlModuleChecksum : {1}", m_licenseName, result));
            return result;
        }

        public override LicenseMode GetLicenseMode()
        {
            LicenseMode licenseMode = InternalGetLicenseMode();
            LogFile.Write(string.Format("{0} - InternalGetLicenseMode : {1}", m_licenseName, licenseMode));
            return licenseMode;
        }

        public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
        {
            LogFile.Write(m_licenseName + " - InternalCheckLicense");
            // The out values come straight from the native call, and WriteLicInfo logs them after
            // it returns. The method's result is the native error code, not p_rc.
            int rc = InternalCheckLicense(out p_rc, out p_licenseDefinition);
            LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
            return rc;
        }

        /// <summary>
        /// Integrator's delegate for the asynchronous check, read by CheckLicenseCallbackFunction.
        /// It is static and replaced on every CheckLicenseAsync call, so a result that arrives late
        /// goes to the most recently registered delegate.
        /// </summary>
        private static CheckLicenseCallback m_checkLicenseCallback = null;

        /// <summary>
        /// Relay the native library calls with the check result. It packs the error code, license
        /// values and current delegate into a CheckLicenseWork and runs its Work method on a new
        /// thread. The object is built in every case, but the thread is started only when a
        /// delegate is registered.
        /// </summary>
        private static void CheckLicenseCallbackFunction(int p_errorCode,
                                                         LicenseReturn p_rc,
                                                         LicenseDefinition p_licenseDefinition)
        {
            CheckLicenseWork checkLicenseWork = new CheckLicenseWork(p_errorCode,
                                                                     p_rc,
                                                                     p_licenseDefinition,
                                                                     m_checkLicenseCallback);
            if (m_checkLicenseCallback != null)
            {
                LogFile.Write(m_licenseName + " - CheckLicenseCallbackFunction");
                LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
                Thread t = new Thread(checkLicenseWork.Work);
                t.Start();
            }
        }

        public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            // The delegate is assigned before the native call, so a result reported during
            // InternalCheckLicenseAsync already has a target. The rc returned here reports only
            // the start of the check; the outcome arrives later through the relay.
            m_checkLicenseCallback = p_callback;
            int rc = InternalCheckLicenseAsync(CheckLicenseCallbackFunction);
            LogFile.Write(string.Format("{0} - CheckLicenseAsync : {1}", m_licenseName, rc));
            return rc;
        }

        public override int VerifyGenuineOnline()
        {
            int rc = InternalVerifyGenuineOnline();
            LogFile.Write(string.Format("{0} - InternalVerifyGenuineOnline : {1}", m_licenseName, rc));
            return rc;
        }

        public override int SaveProductKey(LicenseStorage p_storage, string p_productKey)
        {
            int rc = InternalSaveProductKey(p_storage, p_productKey);
            LogFile.Write(string.Format("{0} - InternalSaveProductKey : {1}", m_licenseName, rc));
            return rc;
        }

        public override int GetProductKey(out string p_productKey)
        {
            // A 512-byte buffer (256 chars) receives the key. It is converted and freed before
            // logging, so the buffer is released whatever rc is.
            IntPtr ptrProductKey = Marshal.AllocHGlobal(256 * sizeof(Char));
            int rc = InternalGetProductKey(ptrProductKey);
            p_productKey = Marshal.PtrToStringUni(ptrProductKey);
            Marshal.FreeHGlobal(ptrProductKey);
            LogFile.Write(string.Format("{0} - GetProductKey : {1}", m_licenseName, rc));
            return rc;
        }

        public override int IsProductKeyValid()
        {
            int rc = InternalIsProductKeyValid();
            LogFile.Write(string.Format("{0} - IsProductKeyValid : {1}", m_licenseName, rc));
            return rc;
        }

        public override int ActivateLicense()
        {
            int rc = InternalActivateLicense();
            LogFile.Write(string.Format("{0} - InternalActivateLicense : {1}", m_licenseName, rc));
            return rc;
        }

        public override int ActivationRequestToFile(string p_requestFile)
        {
            int rc = InternalActivationRequestToFile(p_requestFile);
            LogFile.Write(string.Format("{0} - InternalActivationRequestToFile : {1}", m_licenseName, rc));
            return rc;
        }

        public override int ActivateFromFile(string p_activationFile)
        {
            int rc = InternalActivateFromFile(p_activationFile);
            LogFile.Write(string.Format("{0} - InternalActivateFromFile : {1}", m_licenseName, rc));
            return rc;
        }

        public override int DeactivateLicense(bool p_eraseProductKey)
        {
            int rc = InternalDeactivateLicense(p_eraseProductKey);
            LogFile.Write(string.Format("{0} - InternalDeactivateLicense : {1}", m_licenseName, rc));
            return rc;
        }

        public override int DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey)
        {
            IntPtr ptrLogDigitalFootprint = Marshal.AllocHGlobal(256 * sizeof(Char));
            // The target path and the erase flag go to the native call as they are. The flag is
            // marshalled as a one-byte bool per the import.
            int rc = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
            Marshal.FreeHGlobal(ptrLogDigitalFootprint);
            LogFile.Write(string.Format("{0} - DeactivateLicenseRequestToFile : {1}", m_licenseName, rc));
            return rc;
        }

        public override int GetExtraData(out LicenseInstallationMode p_installationMode,
                                         out string p_computerName,
                                         out string p_userName)
        {
            // Each name gets its own 256-char (512-byte) buffer. Each one is copied to its out
            // string and freed right after, and installationMode is filled directly through the
            // out parameter.
            IntPtr ptrComputerName = Marshal.AllocHGlobal(256 * sizeof(Char));
            IntPtr ptrUserName = Marshal.AllocHGlobal(256 * sizeof(Char));
            int rc = InternalGetExtraData(out p_installationMode,
                                            ptrComputerName, ptrUserName);
            p_computerName = Marshal.PtrToStringUni(ptrComputerName);
            Marshal.FreeHGlobal(ptrComputerName);
            p_userName = Marshal.PtrToStringUni(ptrUserName);
            Marshal.FreeHGlobal(ptrUserName);
            LogFile.Write(string.Format("{0} - GetExtraData : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Integrator's trial-expiry delegate, set by AskTrialLicense.
        /// </summary>
        private static TrialLicenseExpiredCallback m_trialLicenseExpired = null;

        /// <summary>
        /// Holds the reason passed by the native relay until the worker thread reads it. A
        /// ThreadStart delegate takes no arguments, so the reason travels through this static
        /// field.
        /// </summary>
        private static TrialExpiredReason m_trialExpiredReason = TrialExpiredReason.Undefined;

        /// <summary>
        /// Thread body started by TrialLicenseExpired. It checks for null again and calls the
        /// integrator's delegate with the stored reason.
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
        /// Relay passed to InternalAskTrialLicense. It records the reason first, so the reason is
        /// in place before the thread that reads it is started.
        /// </summary>
        private static void TrialLicenseExpired(TrialExpiredReason reason)
        {
            m_trialExpiredReason = reason;
            if (m_trialLicenseExpired != null)
            {
                LogFile.Write(m_licenseName + " - TrialLicenseExpired");
                new Thread(CallTrialLicenseExpiredCallback).Start();
            }
        }

        public override int AskTrialLicense(LicenseStorage p_storage,
                                   TrialLicenseExpiredCallback p_callback,
                                   out uint p_trialDays)
        {
            LogFile.Write(m_licenseName + " - AskTrialLicense");
            m_trialLicenseExpired = p_callback;
            // p_trialDays is set to 0 up front, so it has a defined value when the native request
            // does not return 1 and the days query is skipped.
            p_trialDays = 0;
            int rc = InternalAskTrialLicense(p_storage, TrialLicenseExpired);
            // Only a return of 1 leads to the days query. In that case the result becomes the days
            // query's code, not 1. Example: the request returns 1, then GetTrialDaysRemaining
            // fills p_trialDays and its code is returned. If the request returns 3, the method
            // returns 3 with p_trialDays still 0.
            if (rc == 1)
            {
                rc = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);
            } else
            {
                return rc;
            }
            return rc;
        }

        public override int SetLicenseServer(LicenseStorage p_storage,
                                             string p_ipServer, ushort p_portServer)
        {
            LogFile.Write(m_licenseName + " - SetLicenseServer");
            // Unlike most wrappers here, this logs before the call and returns the native code
            // without logging it.
            return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
        }

        public override int DropLeaseToServer()
        {
            int rc = InternalDropLeaseToServer();
            LogFile.Write(string.Format("{0} - DropLeaseToServer : {1}", m_licenseName, rc));
            return rc;
        }

        public override int GetTOTP(string p_service, out string p_signature)
        {
            // The signature buffer holds 64 UTF-16 chars, which is 128 bytes. It is copied with
            // PtrToStringUni and freed before logging.
            IntPtr ptrSignature = Marshal.AllocHGlobal(64 * sizeof(Char));
            int rc = InternalGetTOTP(p_service, ptrSignature);
            p_signature = Marshal.PtrToStringUni(ptrSignature);
            Marshal.FreeHGlobal(ptrSignature);
            LogFile.Write(string.Format("{0} - GetTOTP : {1}", m_licenseName, rc));
            return rc;
        }

        public override int GenerateModuleSignature(string p_module, out string p_signature)
        {
            // The module signature buffer holds 96 chars, which is 192 bytes. It is converted and
            // freed in the same way as the other output buffers.
            IntPtr ptrSignature = Marshal.AllocHGlobal(96 * sizeof(Char));
            int rc = InternalGenerateModuleSignature(p_module, ptrSignature);
            p_signature = Marshal.PtrToStringUni(ptrSignature);
            Marshal.FreeHGlobal(ptrSignature);
            LogFile.Write(string.Format("{0} - GenerateModuleSignature : {1}", m_licenseName, rc));
            return rc;
        }

        public override int CheckModuleSignature(string p_module, string p_signature)
        {
            // Both strings go straight to the native call as UTF-16, so no buffer is allocated
            // here.
            int rc = InternalCheckModuleSignature(p_module, p_signature);
            LogFile.Write(string.Format("{0} - CheckModuleSignature : {1}", m_licenseName, rc));
            return rc;
        }
    }
}
