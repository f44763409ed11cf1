/*
 * Wraps one native licensing library behind the LicenseBase overrides. Each public method calls
 * one imported entry point, logs through LogFile, and returns the native int code unchanged.
 * Strings coming back from native code are written into unmanaged buffers that the method
 * allocates with AllocHGlobal, reads with PtrToStringUni and frees before returning. Callers'
 * callbacks are kept in static fields, and the native side is handed private static handlers that
 * start a new Thread to run them. Because those fields are static, every instance shares the
 * callback most recently registered through Init, CheckLicenseAsync or AskTrialLicense.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace LicenseManager.Core
{
    internal class LicenseXRPaint : LicenseBase
    {
        /// <summary>
        /// A 64-character hex reference value, passed with the DLL file name to
        /// GARTATRO.CheckSum.ControlModuleChecksum in ControlLibraryChecksum.
        /// </summary>
        private static readonly string m_KeySHA256 = "f3e51c8d508b768d6387ae3f731e90ba52435e2d74174b5a016e164ed7f47667";
        #region Attributes
        /// <summary>
        /// Set by Init and read by LicenseExpired when the native side reports expiry; while it is
        /// null, those reports are dropped.
        /// </summary>
        private static LicenseBase.LicenseExpiredCallback m_licenseExpired = null;
        /// <summary>
        /// Prefix of every log line written here, and the name given to LogFile.WriteLicInfo.
        /// </summary>
        private static string m_licenseName = "XRPaint";
        /// <summary>
        /// Set by CheckLicenseAsync and handed to each CheckLicenseWork. A later CheckLicenseAsync
        /// call replaces it, so a pending completion is delivered to whichever callback is stored
        /// when it arrives.
        /// </summary>
        private static CheckLicenseCallback m_checkLicenseCallback = null;
        /// <summary>
        /// Holds the reason from the last TrialLicenseExpired call, because the thread started
        /// there runs a parameterless method that reads it back. It stays Undefined until the
        /// native side reports a reason.
        /// </summary>
        private static TrialExpiredReason m_trialExpiredReason = TrialExpiredReason.Undefined;
        /// <summary>
        /// Set by AskTrialLicense; both trial handlers check it for null before using it.
        /// </summary>
        private static TrialLicenseExpiredCallback m_trialLicenseExpired = null;
        #endregion

        #region DllImports
        /// <summary>
        /// Every import binds to the same module with Cdecl and Unicode. The int results are the
        /// library's own codes, and the wrappers pass them on without interpreting them.
        /// </summary>
        [DllImport("LSLicenseXRPaint", EntryPoint = "Init", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);
        [DllImport("LSLicenseXRPaint", EntryPoint = "Release", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void InternalRelease();
        /// <summary>
        /// The native side writes a UTF-16 string into the buffer the wrapper supplies and receives
        /// no size argument.
        /// </summary>
        [DllImport("LSLicenseXRPaint", EntryPoint = "LicenceErrorCodeToUserMessage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void InternalLicenceErrorCodeToUserMessage(int p_errorCode, IntPtr p_message);
        [DllImport("LSLicenseXRPaint", EntryPoint = "GetLicenseMode", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern LicenseMode InternalGetLicenseMode();
        /// <summary>
        /// Synchronous check that fills both structs through out parameters.
        /// </summary>
        [DllImport("LSLicenseXRPaint", EntryPoint = "CheckLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);
        /// <summary>
        /// Returns a start code at once; the check result comes later through the delegate, into
        /// CheckLicenseCallbackFunction.
        /// </summary>
        [DllImport("LSLicenseXRPaint", EntryPoint = "CheckLicenseAsync", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);
        [DllImport("LSLicenseXRPaint", EntryPoint = "VerifyGenuineOnline", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalVerifyGenuineOnline();
        [DllImport("LSLicenseXRPaint", EntryPoint = "SaveProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalSaveProductKey(LicenseStorage storage, [MarshalAs(UnmanagedType.LPWStr)] string productKey);
        [DllImport("LSLicenseXRPaint", EntryPoint = "GetProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalGetProductKey(IntPtr productKey);
        [DllImport("LSLicenseXRPaint", EntryPoint = "IsProductKeyValid", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalIsProductKeyValid();
        [DllImport("LSLicenseXRPaint", EntryPoint = "ActivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalActivateLicense();
        [DllImport("LSLicenseXRPaint", EntryPoint = "ActivationRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalActivationRequestToFile([MarshalAs(UnmanagedType.LPWStr)] string requestFile);
        [DllImport("LSLicenseXRPaint", EntryPoint = "ActivateFromFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalActivateFromFile([MarshalAs(UnmanagedType.LPWStr)] string activationFile);
        /// <summary>
        /// I1 marshals the bool as a single byte instead of the four-byte default.
        /// </summary>
        [DllImport("LSLicenseXRPaint", EntryPoint = "DeactivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool eraseProductKey);
        [DllImport("LSLicenseXRPaint", EntryPoint = "DeactivateLicenseRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalDeactivateLicenseRequestToFile([MarshalAs(UnmanagedType.LPWStr)] string requestFile, [MarshalAs(UnmanagedType.I1)] bool eraseProductKey);
        /// <summary>
        /// A single call fills the installation mode by out and writes two UTF-16 strings into two
        /// separate buffers.
        /// </summary>
        [DllImport("LSLicenseXRPaint", EntryPoint = "GetExtraData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalGetExtraData(out LicenseInstallationMode installationMode, IntPtr computerName, IntPtr userName);

        /// <summary>
        /// Takes the public TrialLicenseExpiredCallback delegate type directly, where Init and
        /// CheckLicenseAsync pass internal delegate types.
        /// </summary>
        [DllImport("LSLicenseXRPaint", EntryPoint = "AskTrialLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);
        [DllImport("LSLicenseXRPaint", EntryPoint = "GetTrialDaysRemaining", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);
        /// <summary>
        /// The port is marshalled as an unsigned 16-bit value, so it ranges from 0 to 65535.
        /// </summary>
        [DllImport("LSLicenseXRPaint", EntryPoint = "SetLicenseServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalSetLicenseServer(LicenseStorage storage, [MarshalAs(UnmanagedType.LPWStr)] string ipServer, ushort portServer);
        [DllImport("LSLicenseXRPaint", EntryPoint = "DropLeaseToServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalDropLeaseToServer();
        [DllImport("LSLicenseXRPaint", EntryPoint = "GetTOTP", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalGetTOTP([MarshalAs(UnmanagedType.LPWStr)] string p_service, IntPtr p_signature);
        [DllImport("LSLicenseXRPaint", EntryPoint = "GenerateModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalGenerateModuleSignature([MarshalAs(UnmanagedType.LPWStr)] string p_module, IntPtr p_signature);
        [DllImport("LSLicenseXRPaint", EntryPoint = "CheckModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int InternalCheckModuleSignature([MarshalAs(UnmanagedType.LPWStr)] string p_module, [MarshalAs(UnmanagedType.LPWStr)] string p_signature);
        #endregion

        #region Private methods

        /// <summary>
        /// Handler given to the native side by Init. It starts a new thread to run the caller's
        /// callback, so control returns to native code without waiting for that callback. If Init
        /// was given null, nothing runs.
        /// </summary>
        private static void LicenseExpired()
        {
            if(m_licenseExpired != null)
            {
                new Thread(m_licenseExpired.Invoke).Start();
            }
        }
        #endregion

        #region Public methods
        public override LicenseName License { get; } = LicenseName.XRPaint;
        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            // The callback is stored before the native Init call, so an expiry reported during or
            // right after Init already finds it set.
            m_licenseExpired = p_callback;
            LogFile.Write(m_licenseName + " - InternalInit");
            int result = InternalInit(p_licenseMode, new LicenseExpiredCallbackInternal(LicenseExpired));
            LogFile.Write($"{m_licenseName} - InternalInit : {result}");
            return result;
        }

        public override void Release()
        {
            LogFile.Write(m_licenseName + " - InternalRelease");
            InternalRelease();
        }

        public override void LicenceErrorCodeToUserMessage(int p_errorCode, out string p_message)
        {
            // 512 bytes hold 256 UTF-16 code units. PtrToStringUni reads up to the first null, and
            // the buffer is freed as soon as the managed copy exists.
            IntPtr ptrMessage = Marshal.AllocHGlobal(512);
            LogFile.Write(m_licenseName + " - InternalLicenceErrorCodeToUserMessage");
            InternalLicenceErrorCodeToUserMessage(p_errorCode, ptrMessage);
            p_message = Marshal.PtrToStringUni(ptrMessage);
            Marshal.FreeHGlobal(ptrMessage);
        }
        /// <summary>
        /// Compares the DLL file on disk against m_KeySHA256 and logs the outcome. It makes no
        /// native call, so it does not depend on Init having run.
        /// </summary>
        public override bool ControlLibraryChecksum()
        {
            bool result = GARTATRO.CheckSum.ControlModuleChecksum("LSLicenseXRPaint.dll", m_KeySHA256);
            LogFile.Write($"{m_licenseName} - ControlModuleChecksum : {result}");
            return result;

        }
        /// <summary>
        /// Returns the mode the native side reports and logs it.
        /// </summary>
        public override LicenseMode GetLicenseMode()
        {
            LicenseMode licenceMode = InternalGetLicenseMode();
            LogFile.Write($"{m_licenseName} - InternalGetLicenseMode : {licenceMode}");
            return licenceMode;
        }

        public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
        {
            LogFile.Write(m_licenseName + " - InternalCheckLicense");
            int result = InternalCheckLicense(out p_rc, out p_licenseDefinition);
            // Logs the filled p_rc and p_licenseDefinition whatever the returned code is.
            LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
            return result;
        }

        /// <summary>
        /// Completion routine for CheckLicenseAsync. It packs the native results and the stored
        /// callback into a CheckLicenseWork and runs its Work method on a new thread. With no
        /// callback stored, the object is built but it is neither logged nor run.
        /// </summary>
        private static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
        {
            CheckLicenseWork cls = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);
            if (m_checkLicenseCallback != null)
            {
                LogFile.Write(m_licenseName + " - CheckLicenseCallbackFunction");
                LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
                new Thread(cls.Work).Start();
            }
        }

        public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            // The callback is stored before the native call, so a completion that fires
            // immediately still finds it.
            m_checkLicenseCallback = p_callback;
            int result = InternalCheckLicenseAsync(new CheckLicenseCallbackInternal(CheckLicenseCallbackFunction));
            LogFile.Write($"{m_licenseName} - CheckLicenseCallback : {result}");
            return result;
        }

        public override int VerifyGenuineOnline()
        {
            int result = InternalVerifyGenuineOnline();
            LogFile.Write($"{m_licenseName} - InternalVerifyGenuineOnline : {result}");
            return result;
        }

        public override int SaveProductKey(LicenseStorage p_storage, string p_productKey)
        {
            int result = InternalSaveProductKey(p_storage, p_productKey);
            LogFile.Write($"{m_licenseName} - InternalSaveProductKey : {result}");
            return result;
        }

        /// <summary>
        /// Follows the same 512-byte buffer pattern as LicenceErrorCodeToUserMessage. p_productKey
        /// is read from the buffer whatever result reports.
        /// </summary>
        public override int GetProductKey(out string p_productKey)
        {
            IntPtr ptrProductKey = Marshal.AllocHGlobal(512);
            int result = InternalGetProductKey(ptrProductKey);
            p_productKey = Marshal.PtrToStringUni(ptrProductKey);
            Marshal.FreeHGlobal(ptrProductKey);
            LogFile.Write($"{m_licenseName} - GetProductKey : {result}");
            return result;
        }

        public override int IsProductKeyValid()
        {
            int result = InternalIsProductKeyValid();
            LogFile.Write($"{m_licenseName} - IsProductKeyValid : {result}");
            return result;
        }

        public override int ActivateLicense()
        {
            int result = InternalActivateLicense();
            LogFile.Write($"{m_licenseName} - InternalActivateLicense : {result}");
            return result;
        }

        public override int ActivationRequestToFile(string p_requestFile)
        {
            int result = InternalActivationRequestToFile(p_requestFile);
            LogFile.Write($"{m_licenseName} - InternalActivationRequestToFile : {result}");
            return result;
        }

        public override int ActivateFromFile(string p_activationFile)
        {
            int result = InternalActivateFromFile(p_activationFile);
            LogFile.Write($"{m_licenseName} - InternalActivateFromFile : {result}");
            return result;
        }

        /// <summary>
        /// p_eraseProductKey reaches native code as a one-byte bool.
        /// </summary>
        public override int DeactivateLicense(bool p_eraseProductKey)
        {
            int result = InternalDeactivateLicense(p_eraseProductKey);
            LogFile.Write($"{m_licenseName} - InternalDeactivateLicense : {result}");
            return result;
        }

        public override int DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey)
        {
            IntPtr ptrProductKey = Marshal.AllocHGlobal(512);
            int result = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
            Marshal.FreeHGlobal(ptrProductKey);
            LogFile.Write($"{m_licenseName} - DeactivateLicenseRequestToFile : {result}");
            return result;
        }

        public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
        {
            // One native call fills two independent 512-byte buffers. Each is then converted and
            // freed in turn, computer name first and then user name.
            IntPtr ptrComputerName = Marshal.AllocHGlobal(512);
            IntPtr ptrUserName = Marshal.AllocHGlobal(512);
            int result = InternalGetExtraData(out p_installationMode, ptrComputerName, ptrUserName);
            p_computerName = Marshal.PtrToStringUni(ptrComputerName);
            Marshal.FreeHGlobal(ptrComputerName);
            p_userName = Marshal.PtrToStringUni(ptrUserName);
            Marshal.FreeHGlobal(ptrUserName);
            LogFile.Write($"{m_licenseName} - GetExtraData : {result}");
            return result;
        }

        /// <summary>
        /// Runs on the thread started by TrialLicenseExpired and passes the reason saved in
        /// m_trialExpiredReason. It checks the field again because AskTrialLicense may reassign it
        /// between the thread's start and this run.
        /// </summary>
        private static void CallTrialLicenseExpiredCallback()
        {
            if (m_trialLicenseExpired != null)
            {
                LogFile.Write(m_licenseName + " - m_trialLicenseExpired");
                m_trialLicenseExpired.Invoke(m_trialExpiredReason);
            }
        }
        /// <summary>
        /// Trial expiry handler called by native code. It records the reason in a static field
        /// before starting the thread, because a ThreadStart target takes no argument. When no
        /// trial callback is registered, the reason is still stored but no thread starts.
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
        /// <summary>
        /// Registers the callback, requests the trial and, only when the native side returns 1,
        /// asks for the days remaining. Example: if AskTrialLicense returns 1 and
        /// GetTrialDaysRemaining then returns 5, the caller receives 5 rather than 1. Any other
        /// first code is returned at once, without the closing log line, and p_trialDays stays 0.
        /// </summary>
        public override int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays)
        {
            LogFile.Write(m_licenseName + " - AskTrialLicense");
            m_trialLicenseExpired = p_callback;
            // An out parameter has to be assigned on every path, and 0 is the value the caller
            // sees when the trial request fails.
            p_trialDays = 0;
            int result = InternalAskTrialLicense(p_storage, new TrialLicenseExpiredCallback(TrialLicenseExpired));
            if (result == 1)
            {
                result = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);
            }
            else
            {
                return result;
            }

            LogFile.Write($"{m_licenseName} - AskTrialLicense : {result}");
            return result;
        }

        public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer)
        {
            LogFile.Write(m_licenseName + " - SetLicenseServer");
            // Logs only before the call; the native code is returned without being logged.
            return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
        }

        public override int DropLeaseToServer()
        {
            int result = InternalDropLeaseToServer();
            LogFile.Write($"{m_licenseName} - DropLeaseToServer : {result}");
            return result;
        }

        public override int GetTOTP(string p_service, out string p_signature)
        {
            // 128 bytes hold 64 UTF-16 code units, so at most 63 characters fit before the
            // terminating null.
            IntPtr ptrSignature = Marshal.AllocHGlobal(128);
            int result = InternalGetTOTP(p_service, ptrSignature);
            p_signature = Marshal.PtrToStringUni(ptrSignature);
            Marshal.FreeHGlobal(ptrSignature);
            LogFile.Write($"{m_licenseName} - GetTOTP : {result}");
            return result;
        }

        public override int GenerateModuleSignature(string p_module, out string p_signature)
        {
            // 192 bytes hold 96 UTF-16 code units, so at most 95 characters fit before the
            // terminating null.
            IntPtr ptrSignature = Marshal.AllocHGlobal(192);
            int result = InternalGenerateModuleSignature(p_module, ptrSignature);
            p_signature = Marshal.PtrToStringUni(ptrSignature);
            Marshal.FreeHGlobal(ptrSignature);
            LogFile.Write($"{m_licenseName} - GenerateModuleSignature : {result}");
            return result;
        }

        public override int CheckModuleSignature(string p_module, string p_signature)
        {
            // Both strings go in as LPWStr, and the native verdict comes back as an int that is
            // passed on unchanged.
            int result = InternalCheckModuleSignature(p_module, p_signature);
            LogFile.Write($"{m_licenseName} - CheckModuleSignature : {result}");
            return result;
        }
        #endregion
    }
}
