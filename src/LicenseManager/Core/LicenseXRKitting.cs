using LicenseManager.Core;
using UnityEngine;
using System.Threading;
using System;
using System.Runtime.InteropServices;

namespace LicenseManager.Core
{
    /// <summary>
    /// This is the managed front end for the LSLicenseXRKitting native library. All state is
    /// static, so every instance shares one set of callbacks.
    /// </summary>
    internal class LicenseXRKitting : LicenseBase
    {
        /// <summary>
        /// This is the expected SHA-256 digest of LSLicenseXRKitting.dll, given as lowercase hex.
        /// It must be updated whenever the native library is replaced, or ControlLibraryChecksum
        /// returns false.
        /// </summary>
        private static readonly string m_KeySHA256 = "32b2960a3d3efb70f6e2cd9de41da10c46cbdbaa4f4360bfd674b6bf8b5451b0";
        /// <summary>
        /// The client expiry handler is stored statically so the static trampoline can reach it.
        /// Each call to Init replaces it.
        /// </summary>
        private static LicenseExpiredCallback m_licenseExpired = null;
        private static string m_licenseName = "XRKitting";
        /// <summary>
        /// The last callback given to CheckLicenseAsync is kept here, and a later call replaces it.
        /// </summary>
        private static CheckLicenseCallback m_checkLicenseCallback = null;
        /// <summary>
        /// This holds the reason handed to the trial callback thread. It stays Undefined until the
        /// native library reports an expiry.
        /// </summary>
        private static TrialExpiredReason m_trialExpiredReason = TrialExpiredReason.Undefined;
        private static TrialLicenseExpiredCallback m_trialLicenseExpired = null;

        /// <summary>
        /// This static trampoline is handed to the native library. When no client handler is
        /// registered, the notice is dropped.
        /// </summary>
        static void LicenseExpired()
        {
            if (m_licenseExpired != null)
            {
                // The handler runs on a new thread so the native caller is not held up by client
                // code, and the client must not assume it runs on the Unity main thread.
                new Thread(m_licenseExpired.Invoke).Start();
            }
        }

        /// <summary>
        /// Initialize the library.
        /// </summary>
        /// <param name="p_licenseMode">The mode for the license(distributed or serverless)</param>
        /// <param name="p_callback">The function to call when the license expire</param>
        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
        {
            // The handler is stored before native Init so that an expiry reported during
            // initialisation can still reach it.
            m_licenseExpired = p_callback;
            LogFile.Write(m_licenseName + " - InternalInit");
            // The native library holds on to this callback for as long as it is initialised.
            int rc = InternalInit(p_licenseMode, LicenseExpired);
            LogFile.Write(String.Format("{0} - InternalInit : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        ///  Destroy the ressources allocated to the library
        /// </summary>
        public override void Release()
        {
            LogFile.Write(m_licenseName + " - InternalRelease");
            InternalRelease();
        }

        /// <summary>
        /// Communicate the external error string to the library client
        /// </summary>
        /// <param name="p_errorCode">external error code</param>
        /// <param name="p_message">Message of the error</param>
        public override void LicenceErrorCodeToUserMessage(int p_errorCode, out string p_message)
        {
            // This is 512 bytes of unmanaged memory, room for 255 UTF-16 characters plus the
            // terminator. PtrToStringUni reads up to the first null character, so the native side
            // must write a terminated string within that size.
            IntPtr intPtr = Marshal.AllocHGlobal(512);
            LogFile.Write(m_licenseName + " - InternalLicenceErrorCodeToUserMessage");
            InternalLicenceErrorCodeToUserMessage(p_errorCode, intPtr);
            // The message is copied into managed memory before the buffer is freed.
            p_message = Marshal.PtrToStringUni(intPtr);
            Marshal.FreeHGlobal(intPtr);
        }

        /// <summary>
        /// Control the checksum of the LS Library
        /// </summary>
        public override bool ControlLibraryChecksum()
        {
            // The library file is checked by name against the stored digest.
            bool isOk = GARTATRO.CheckSum.ControlModuleChecksum("LSLicenseXRKitting.dll", m_KeySHA256);
            LogFile.Write(String.Format("{0} - ControlModuleChecksum : {1}", m_licenseName, isOk));
            return isOk;
        }

        /// <summary>
        /// Get the license mode
        /// </summary>
        public override LicenseMode GetLicenseMode()
        {
            LicenseMode rc = InternalGetLicenseMode();
            LogFile.Write(String.Format("{0} - InternalGetLicenseMode : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Check the user license validity
        /// </summary>
        /// <param name="p_rc">The packet return when retrieving the license</param>
        /// <param name="p_licenseDefinition">Define the type of license used</param>
        public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
        {
            LogFile.Write(m_licenseName + " - InternalCheckLicense");
            int rc = InternalCheckLicense(out p_rc, out p_licenseDefinition);
            // Both the return packet and the licence definition are logged after every synchronous
            // check.
            LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
            return rc;
        }

        /// <summary>
        /// The native library calls this when an asynchronous check completes. If no callback is
        /// registered, the result is discarded.
        /// </summary>
        private static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
        {
            // The work item captures the callback now, so a later CheckLicenseAsync call that
            // replaces the static field does not redirect this result.
            CheckLicenseWork work = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);
            // Only the log entries and the thread start depend on a registered callback.
            if (m_checkLicenseCallback != null)
            {
                LogFile.Write(m_licenseName + " - CheckLicenseCallbackFunction");
                LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
                // The client callback runs on a separate thread, never on the native thread that
                // reported the result and never on the Unity main thread.
                new Thread(work.Work).Start();
            }
        }

        /// <summary>
        /// Check the user license validity. Launch a task. At the end, the callback is called
        /// </summary>
        /// <param name="p_callback">To retrieve the Check result</param>
        public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            // The callback must be stored before the native call starts, because the result may
            // arrive before InternalCheckLicenseAsync returns.
            m_checkLicenseCallback = p_callback;
            int rc = InternalCheckLicenseAsync(CheckLicenseCallbackFunction);
            LogFile.Write(String.Format("{0} - CheckLicenseAsync : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Thread blocking. Donot use it in UI Thread. Check with an online server if the product is authorized.
        /// Do nothing if nolocked key
        /// </summary>
        public override int VerifyGenuineOnline()
        {
            int rc = InternalVerifyGenuineOnline();
            LogFile.Write(String.Format("{0} - InternalVerifyGenuineOnline : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Save the Product key in the specified storage.
        /// </summary>
        /// <param name="p_storage">Where to store the product key</param>
        /// <param name="p_productKey">Product key to save</param>
        public override int SaveProductKey(LicenseStorage p_storage, string p_productKey)
        {
            int rc = InternalSaveProductKey(p_storage, p_productKey);
            LogFile.Write(String.Format("{0} - InternalSaveProductKey : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Retrieve the product key stored in the specified location.
        /// </summary>
        /// <param name="p_productKey">Write the product key in p_productKey</param>
        public override int GetProductKey(out string p_productKey)
        {
            // There is room for 255 UTF-16 characters plus the terminator. The string is copied
            // into managed memory before the buffer is freed.
            IntPtr intPtr = Marshal.AllocHGlobal(512);
            int rc = InternalGetProductKey(intPtr);
            p_productKey = Marshal.PtrToStringUni(intPtr);
            Marshal.FreeHGlobal(intPtr);
            LogFile.Write(String.Format("{0} - GetProductKey : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Verify that the Product key is compatible with this library
        /// </summary>
        public override int IsProductKeyValid()
        {
            int rc = InternalIsProductKeyValid();
            LogFile.Write(String.Format("{0} - IsProductKeyValid : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Activate the license
        /// </summary>
        public override int ActivateLicense()
        {
            int rc = InternalActivateLicense();
            LogFile.Write(String.Format("{0} - InternalActivateLicense : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Write an activation file at the specified path
        /// </summary>
        /// <param name="p_requestFile">path of the request file</param>
        public override int ActivationRequestToFile(string p_requestFile)
        {
            int rc = InternalActivationRequestToFile(p_requestFile);
            LogFile.Write(String.Format("{0} - InternalActivationRequestToFile : {1}", m_licenseName, rc));
            return rc;
        }
        /// <summary>
        /// Write an activation file at the specified full path
        /// </summary>
        public override int ActivateFromFile(string p_activationFile)
        {
            int rc = InternalActivateFromFile(p_activationFile);
            LogFile.Write(String.Format("{0} - InternalActivateFromFile : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Request the license to be deactivated. Do not use it in a UI Thread
        /// </summary>
        public override int DeactivateLicense(bool p_eraseProductKey)
        {
            int rc = InternalDeactivateLicense(p_eraseProductKey);
            LogFile.Write(String.Format("{0} - InternalDeactivateLicense : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Create the file to deactivate a product key locked on a machine
        /// </summary>
        /// <param name="p_requestFile">File where the deactivation request will be written</param>
        public override int DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(512);
            int rc = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
            Marshal.FreeHGlobal(intPtr);
            LogFile.Write(String.Format("{0} - DeactivateLicenseRequestToFile : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Get basic informations about the lock of the product key
        /// </summary>
        /// <param name="p_installationMode">Defines what the user can modify (Setting a different computer or username)</param>
        /// <param name="p_computerName">The computer name where the product lock is performed</param>
        /// <param name="p_userName">The user name where the product lock is performed</param>
        public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
        {
            // The two buffers each hold up to 255 UTF-16 characters plus the terminator. Each one
            // is copied before it is freed.
            IntPtr intPtr = Marshal.AllocHGlobal(512);
            IntPtr intPtr2 = Marshal.AllocHGlobal(512);
            int rc = InternalGetExtraData(out p_installationMode, intPtr, intPtr2);
            p_computerName = Marshal.PtrToStringUni(intPtr);
            Marshal.FreeHGlobal(intPtr);
            p_userName = Marshal.PtrToStringUni(intPtr2);
            Marshal.FreeHGlobal(intPtr2);
            LogFile.Write(String.Format("{0} - GetExtraData : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// This is the thread entry point that delivers the stored trial expiry reason to the
        /// client.
        /// </summary>
        private static void CallTrialLicenseExpiredCallback()
        {
            // The field is checked again because the callback may have been replaced after the
            // thread was queued.
            if (m_trialLicenseExpired != null)
            {
                LogFile.Write(m_licenseName + " - m_trialLicenseExpired");
                m_trialLicenseExpired(m_trialExpiredReason);
            }
        }

        private static void TrialLicenseExpired(TrialExpiredReason reason)
        {
            // The reason is stored in a static field because the thread entry point takes no
            // arguments.
            m_trialExpiredReason = reason;
            if (m_trialLicenseExpired != null)
            {
                LogFile.Write(m_licenseName + " - TrialLicenseExpired");
                // The client handler runs on its own thread rather than inside the native
                // callback. The reason is read back from the static field, so a second expiry
                // arriving before the thread starts overwrites it.
                new Thread(CallTrialLicenseExpiredCallback).Start();
            }
        }

        /// <summary>
        /// Use the Trial Mode. The trial is registered in specified storage
        /// </summary>
        /// <param name="p_storage">Where the trial datas are stored</param>
        /// <param name="p_callback">Callback to call when the trial period is expired</param>
        /// <param name="p_trialDays">Number of day remaining</param>
        public override int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays)
        {
            LogFile.Write(m_licenseName + " - AskTrialLicense");
            // The callback is stored before the native request, since the native side may report
            // expiry through TrialLicenseExpired right away.
            m_trialLicenseExpired = p_callback;
            // The out value is set to 0 so it is defined on every return path.
            p_trialDays = 0;
            int rc = InternalAskTrialLicense(p_storage, TrialLicenseExpired);
            // Only a result of 1 goes on to query the remaining days. Any other code returns at
            // once with p_trialDays left at 0 and nothing logged.
            if (rc == 1)
            {
                // The value returned now comes from the days query and no longer from the trial
                // request.
                rc = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);
            }
            else
            {
                return rc;
            }
            LogFile.Write(String.Format("{0} - AskTrialLicense : {1}", m_licenseName, rc));
            return rc;
        }
        
        /// <summary>
        /// Set the server ip/port where to connect for the license
        /// </summary>
        public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer)
        {
            LogFile.Write(m_licenseName + " - SetLicenseServer");
            // The native result is returned without being logged, unlike most other calls.
            return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
        }

        /// <summary>
        /// Request to drop the server connection and to free the key
        /// </summary>
        public override int DropLeaseToServer()
        {
            int rc = InternalDropLeaseToServer();
            LogFile.Write(String.Format("{0} - DropLeaseToServer : {1}", m_licenseName, rc));
            return rc;
        }
        
        /// <summary>
        /// Retrieve the TOTP
        /// </summary>
        /// <param name="p_service">service surname</param>
        /// <param name="p_signature">Signature retrieving</param>
        public override int GetTOTP(string p_service, out string p_signature)
        {
            // This is 128 bytes, room for 63 UTF-16 characters plus the terminator.
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            int rc = InternalGetTOTP(p_service, intPtr);
            p_signature = Marshal.PtrToStringUni(intPtr);
            Marshal.FreeHGlobal(intPtr);
            LogFile.Write(String.Format("{0} - GetTOTP : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Generate the signature of an input
        /// </summary>
        /// <param name="p_module">input computation</param>
        /// <param name="p_signature">Signature retrieve</param>
        public override int GenerateModuleSignature(string p_module, out string p_signature)
        {
            // This is 192 bytes, room for 95 UTF-16 characters plus the terminator.
            IntPtr intPtr = Marshal.AllocHGlobal(192);
            int rc = InternalGenerateModuleSignature(p_module, intPtr);
            p_signature = Marshal.PtrToStringUni(intPtr);
            Marshal.FreeHGlobal(intPtr);
            LogFile.Write(String.Format("{0} - GenerateModuleSignature : {1}", m_licenseName, rc));
            return rc;
        }

        /// <summary>
        /// Verify the validity of a signature
        /// </summary>
        /// <param name="p_module">input computation</param>
        /// <param name="p_signature">signature checked</param>
        public override int CheckModuleSignature(string p_module, string p_signature)
        {
            int rc = InternalCheckModuleSignature(p_module, p_signature);
            LogFile.Write(String.Format("{0} - CheckModuleSignature : {1}", m_licenseName, rc));
            return rc;
        }

        #region InternalApi
        /// <summary>
        /// Every entry point uses Cdecl and Unicode (UTF-16) strings, and these must match the
        /// native exports.
        /// </summary>
        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "Init")]
        static extern int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "Release")]
        static extern void InternalRelease();

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LicenceErrorCodeToUserMessage")]
        static extern void InternalLicenceErrorCodeToUserMessage(int p_errorCode, IntPtr p_message);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "GetLicenseMode")]
        static extern LicenseMode InternalGetLicenseMode();

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "CheckLicense")]
        static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "CheckLicenseAsync")]
        static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "VerifyGenuineOnline")]
        static extern int InternalVerifyGenuineOnline();

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "SaveProductKey")]
        static extern int InternalSaveProductKey(LicenseStorage storage, string productKey);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "GetProductKey")]
        static extern int InternalGetProductKey(IntPtr productKey);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "IsProductKeyValid")]
        static extern int InternalIsProductKeyValid();

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "ActivateLicense")]
        static extern int InternalActivateLicense();

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "ActivationRequestToFile")]
        static extern int InternalActivationRequestToFile(string requestFile);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "ActivateFromFile")]
        static extern int InternalActivateFromFile(string activationFile);

        /// <summary>
        /// The bool is marshalled as a single byte to match a one-byte native boolean, instead of
        /// the default four-byte BOOL.
        /// </summary>
        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "DeactivateLicense")]
        static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)]bool eraseProductKey);

        /// <summary>
        /// The bool is marshalled as a one-byte native boolean here too.
        /// </summary>
        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "DeactivateLicenseRequestToFile")]
        static extern int InternalDeactivateLicenseRequestToFile(string requestFile, [MarshalAs(UnmanagedType.I1)]bool eraseProductKey);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "GetExtraData")]
        static extern int InternalGetExtraData(out LicenseInstallationMode installationMode, IntPtr computerName, IntPtr userName);

        /// <summary>
        /// The managed delegate passed here is invoked later from native code.
        /// </summary>
        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "AskTrialLicense")]
        static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "GetTrialDaysRemaining")]
        static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "SetLicenseServer")]
        static extern int InternalSetLicenseServer(LicenseStorage storage, string ipServer, UInt16 portServer);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "DropLeaseToServer")]
        static extern int InternalDropLeaseToServer();
        
        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "GetTOTP")]
        static extern int InternalGetTOTP(string p_service, IntPtr p_signature);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "GenerateModuleSignature")]
        static extern int InternalGenerateModuleSignature(string p_module, IntPtr p_signature);

        [DllImport("LSLicenseXRKitting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "CheckModuleSignature")]
        static extern int InternalCheckModuleSignature(string p_module, string p_signature);

        #endregion

        public override LicenseName License => LicenseName.XRKitting;
    }
}
