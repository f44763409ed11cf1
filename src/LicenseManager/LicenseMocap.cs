/*
 * Wraps the native LSLicenseMocap library for the Mocap license: each LicenseBase override calls a
 * matching Cdecl export, logs the call or its return code through LogFile, and passes the native
 * result back unchanged. Text results come back through unmanaged buffers that each method
 * allocates, lets the native side fill with UTF-16 text, copies into a managed string and frees.
 * The native side reports license expiry, asynchronous check results and trial expiry to static
 * handlers in this class. Those handlers read caller delegates kept in static fields and run them
 * on a new thread. Because that state is static, every instance shares it, and each Init,
 * CheckLicenseAsync or AskTrialLicense call replaces the delegate stored by the previous one.
 */
using System;
using System.Runtime.InteropServices;

namespace LicenseManager
{
    namespace Core
    {
        /// <summary>
        /// Mocap license backend whose managed callback state lives in static fields, so separate
        /// instances are not isolated from one another.
        /// </summary>
        internal class LicenseMocap : LicenseBase
        {

            #region Delegate/Callbacks

            /// <summary>
            /// Identifies this backend as the Mocap license; it is fixed at construction and has no
            /// setter.
            /// </summary>
            public override LicenseName License { get; } = LicenseName.Mocap;

            /// <summary>
            /// Every import below targets the same LSLicenseMocap library with Cdecl and
            /// CharSet.Unicode, so string parameters are marshalled as UTF-16 and the caller cleans
            /// the stack. Init also receives a managed handler that the native side can call back
            /// later.
            /// </summary>
            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "Init")]
            static extern int InternalInit(LicenseMode licenseMode, LicenseExpiredCallbackInternal callback);

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "Release")]
            static extern void InternalRelease();

            /// <summary>
            /// The message is written into a buffer passed as a raw pointer; the managed wrapper
            /// owns allocating and releasing that buffer.
            /// </summary>
            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "LicenceErrorCodeToUserMessage")]
            static extern void InternalLicenceErrorCodeToUserMessage(int p_errorCode, IntPtr p_message);

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "GetLicenseMode")]
            static extern LicenseMode InternalGetLicenseMode();

            /// <summary>
            /// Both structures are filled by the native side through out parameters, separately
            /// from the int return code.
            /// </summary>
            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "CheckLicense")]
            static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

            /// <summary>
            /// Returns a code straight away; the error code, license return and definition arrive
            /// later through the supplied callback.
            /// </summary>
            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "CheckLicenseAsync")]
            static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal callback);

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "VerifyGenuineOnline")]
            static extern int InternalVerifyGenuineOnline();

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "SaveProductKey")]
            static extern int InternalSaveProductKey(LicenseStorage storage, string productKey);

            /// <summary>
            /// As with the other pointer-taking imports, the product key is written as UTF-16 into
            /// memory the caller allocates.
            /// </summary>
            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "GetProductKey")]
            static extern int InternalGetProductKey(IntPtr productKey);

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "IsProductKeyValid")]
            static extern int InternalIsProductKeyValid();

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "ActivateLicense")]
            static extern int InternalActivateLicense();

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "ActivationRequestToFile")]
            static extern int InternalActivationRequestToFile(string requestFile);

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "ActivateFromFile")]
            static extern int InternalActivateFromFile(string activationFile);

            /// <summary>
            /// MarshalAs I1 passes the bool as a single byte instead of the default four-byte Win32
            /// BOOL.
            /// </summary>
            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "DeactivateLicense")]
            static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "DeactivateLicenseRequestToFile")]
            static extern int InternalDeactivateLicenseRequestToFile(string requestFile, [MarshalAs(UnmanagedType.I1)] bool eraseProductKey);

            /// <summary>
            /// The installation mode comes back by value, while the computer and user names are
            /// written into two separate caller buffers.
            /// </summary>
            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "GetExtraData")]
            static extern int InternalGetExtraData(out LicenseInstallationMode installationMode, IntPtr computerName, IntPtr userName);

            /// <summary>
            /// The trial expiry callback is registered in the same call that requests the trial.
            /// </summary>
            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "AskTrialLicense")]
            static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

            /// <summary>
            /// The day count is reported through an unsigned out parameter, so it cannot be
            /// negative.
            /// </summary>
            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "GetTrialDaysRemaining")]
            static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "SetLicenseServer")]
            static extern int InternalSetLicenseServer(LicenseStorage storage, string ipServer, ushort portServer);

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "DropLeaseToServer")]
            static extern int InternalDropLeaseToServer();

            /// <summary>
            /// This import and the module signature import both write text into a caller buffer,
            /// whereas CheckModuleSignature takes both strings as input only.
            /// </summary>
            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "GetTOTP")]
            static extern int InternalGetTOTP(string p_service, IntPtr p_signature);

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "GenerateModuleSignature")]
            static extern int InternalGenerateModuleSignature(string p_module, IntPtr p_signature);

            [DllImport("LSLicenseMocap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "CheckModuleSignature")]
            static extern int InternalCheckModuleSignature(string p_module, string p_signature);

            #endregion

            #region Variables

            /// <summary>
            /// Expected value handed, together with the library file name, to the checksum routine
            /// in ControlLibraryChecksum.
            /// </summary>
            private readonly static string m_KeySHA256 = @"6a3d99a542ddda4b8226cece0c205ee823cc079d97e0d91a0d49733254d3dd89";

            /// <summary>
            /// Caller's expiry delegate from the latest Init; LicenseExpired reads it, and it stays
            /// null until Init runs.
            /// </summary>
            static LicenseExpiredCallback m_licenseExpired = null;
            /// <summary>
            /// Prefix for every log line this class writes.
            /// </summary>
            static string m_licenseName = "Mocap";

            /// <summary>
            /// Caller's delegate from the latest CheckLicenseAsync, read when an asynchronous
            /// result arrives.
            /// </summary>
            static CheckLicenseCallback m_checkLicenseCallback = null;

            /// <summary>
            /// Carries the reason from TrialLicenseExpired to CallTrialLicenseExpiredCallback,
            /// because a ThreadStart delegate takes no arguments.
            /// </summary>
            static TrialExpiredReason m_trialExpiredReason = TrialExpiredReason.Undefined;
            /// <summary>
            /// Caller's delegate from the latest AskTrialLicense, used on trial expiry.
            /// </summary>
            static TrialLicenseExpiredCallback m_trialLicenseExpired = null;

            #endregion

            #region Functions

            /// <summary>
            /// Handler given to the native Init; it forwards an expiry notice to the stored caller
            /// delegate.
            /// </summary>
            static void LicenseExpired()
            {
                // If Init was given null, an expiry notice is dropped without logging.
                if (m_licenseExpired != null)
                {
                    // The caller's delegate runs on a new thread, so the native thread that raised
                    // the callback returns without waiting for it.
                    new System.Threading.Thread(new System.Threading.ThreadStart(m_licenseExpired)).Start();
                }
            }

            // -----------------------------------------------------------------------------------------------------

            public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
            {
                // Stored before the native call, so an expiry reported during or right after
                // InternalInit already finds the new delegate.
                m_licenseExpired = p_callback;

                LogFile.Write(m_licenseName + " - InternalInit");
                // The static LicenseExpired method is passed instead of p_callback itself, so the
                // native side calls back into this class, which then dispatches to the stored
                // delegate.
                int l_rc = InternalInit(p_licenseMode, LicenseExpired);
                LogFile.Write(string.Format("{0} - InternalInit : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override void Release()
            {
                // Logged before the call, since the native release returns nothing to log
                // afterwards.
                LogFile.Write(m_licenseName + " - InternalRelease");
                InternalRelease();
            }

            // -----------------------------------------------------------------------------------------------------

            public override void LicenceErrorCodeToUserMessage(int p_errorCode, out string p_message)
            {
                // 512 bytes hold 256 UTF-16 code units, so the message can be at most 255
                // characters plus its terminating null.
                IntPtr l_ptrString = Marshal.AllocHGlobal(512);

                LogFile.Write(m_licenseName + " - InternalLicenceErrorCodeToUserMessage");
                InternalLicenceErrorCodeToUserMessage(p_errorCode, l_ptrString);

                // Reads UTF-16 text up to the first null character into a managed string, so
                // freeing the buffer on the next line leaves p_message valid.
                p_message = Marshal.PtrToStringUni(l_ptrString);
                Marshal.FreeHGlobal(l_ptrString);
            }

            // -----------------------------------------------------------------------------------------------------

            public override bool ControlLibraryChecksum()
            {
                // Passes the library file name and the stored expected value to the checksum
                // routine; the boolean it returns is logged and returned as is.
                bool l_rc = GARTATRO.CheckSum.ControlModuleChecksum("LSLicenseMocap.dll", m_KeySHA256);
                LogFile.Write(string.Format("{0} - ControlModuleChecksum : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override LicenseMode GetLicenseMode()
            {
                // Asks the native library for its current mode instead of remembering the value
                // passed to Init.
                LicenseMode l_rc = InternalGetLicenseMode();
                LogFile.Write(string.Format("{0} - InternalGetLicenseMode : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
            {
                LogFile.Write(m_licenseName + " - InternalCheckLicense");
                // The native call fills both out structures, which are logged together before the
                // return code is handed back.
                int l_rc = InternalCheckLicense(out p_rc, out p_licenseDefinition);
                LogFile.WriteLicInfo( m_licenseName, p_rc, p_licenseDefinition);
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
            {
                // The work item is built from the native results and the callback as stored at
                // this moment.
                var wk = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);
                // With no stored callback the result is discarded and nothing is logged.
                if (m_checkLicenseCallback != null)
                {
                    LogFile.Write(m_licenseName + " - CheckLicenseCallbackFunction");
                    LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);
                    // Delivery runs on a new thread, so the native thread that called back is
                    // released at once.
                    new System.Threading.Thread(new System.Threading.ThreadStart(wk.Work)).Start();
                }
            }

            // -----------------------------------------------------------------------------------------------------

            public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
            {
                // Stored first, so a result delivered quickly still finds the delegate; a later
                // call replaces it for any result that arrives afterwards.
                m_checkLicenseCallback = p_callback;

                // The static handler is passed, not the caller's delegate; the int returned here
                // is logged and returned, and the license details arrive later through
                // CheckLicenseCallbackFunction.
                int l_rc = InternalCheckLicenseAsync(CheckLicenseCallbackFunction);
                LogFile.Write(string.Format("{0} - CheckLicenseAsync : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int VerifyGenuineOnline()
            {
                // The result code comes straight from the native library and is logged before
                // being returned, the same pattern as the pass-through wrappers below.
                int l_rc = InternalVerifyGenuineOnline();
                LogFile.Write(string.Format("{0} - InternalVerifyGenuineOnline : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int SaveProductKey(LicenseStorage p_storage, string p_productKey)
            {
                // Only the return code is logged, so the product key itself never reaches the log
                // file.
                int l_rc = InternalSaveProductKey(p_storage, p_productKey);
                LogFile.Write(string.Format("{0} - InternalSaveProductKey : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int GetProductKey(out string p_productKey)
            {
                // Same 512-byte size as the error message buffer: up to 255 UTF-16 characters plus
                // a null terminator.
                IntPtr l_pProductKey = Marshal.AllocHGlobal(512);
                var l_rc = InternalGetProductKey(l_pProductKey);

                // The buffer is copied and freed before logging, so it does not outlive the
                // method.
                p_productKey = Marshal.PtrToStringUni(l_pProductKey);
                Marshal.FreeHGlobal(l_pProductKey);

                // Only the code is logged, which keeps the key out of the log file.
                LogFile.Write(string.Format("{0} - GetProductKey : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int IsProductKeyValid()
            {
                int l_rc = InternalIsProductKeyValid();
                LogFile.Write(string.Format("{0} - IsProductKeyValid : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int ActivateLicense()
            {
                int l_rc = InternalActivateLicense();
                LogFile.Write(string.Format("{0} - InternalActivateLicense : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int ActivationRequestToFile(string p_requestFile)
            {
                // The request file path goes to the native library as a UTF-16 string, and the
                // library does the file writing.
                int l_rc = InternalActivationRequestToFile(p_requestFile);
                LogFile.Write(string.Format("{0} - InternalActivationRequestToFile : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int ActivateFromFile(string p_activationFile)
            {
                // The activation file path is passed as UTF-16; the native result code is logged
                // and returned unchanged.
                int l_rc = InternalActivateFromFile(p_activationFile);
                LogFile.Write(string.Format("{0} - InternalActivateFromFile : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int DeactivateLicense(bool p_eraseProductKey)
            {
                // p_eraseProductKey reaches native code as a one-byte flag because of the I1
                // marshalling on the import.
                int l_rc = InternalDeactivateLicense(p_eraseProductKey);
                LogFile.Write(string.Format("{0} - InternalDeactivateLicense : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey)
            {
                IntPtr l_ptrString = Marshal.AllocHGlobal(512);
                // The request file path and erase flag are passed straight through, and the int
                // returned is what gets logged.
                int l_rc = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);
                Marshal.FreeHGlobal(l_ptrString);

                LogFile.Write(string.Format("{0} - DeactivateLicenseRequestToFile : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
            {
                // There is one 512-byte buffer per name, each holding up to 255 UTF-16 characters
                // plus a null terminator.
                IntPtr l_strComputerName = Marshal.AllocHGlobal(512);
                IntPtr l_strUserName = Marshal.AllocHGlobal(512);
                int l_rc = InternalGetExtraData(out p_installationMode, l_strComputerName, l_strUserName);
                // Each name is copied and its buffer freed in turn, and both buffers are freed
                // after the native call whatever l_rc is.
                p_computerName = Marshal.PtrToStringUni(l_strComputerName);
                Marshal.FreeHGlobal(l_strComputerName);

                p_userName = Marshal.PtrToStringUni(l_strUserName);
                Marshal.FreeHGlobal(l_strUserName);

                LogFile.Write(string.Format("{0} - GetExtraData : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            static void CallTrialLicenseExpiredCallback()
            {
                // Checked again on the worker thread, because a later AskTrialLicense may have
                // replaced the delegate with null after the thread was started.
                if (m_trialLicenseExpired != null)
                {
                    LogFile.Write(string.Format("{0} - m_trialLicenseExpired", m_licenseName));
                    // The reason comes from the static field instead of a parameter, so it is the
                    // value last stored by TrialLicenseExpired.
                    m_trialLicenseExpired(m_trialExpiredReason);
                }
            }

            // -----------------------------------------------------------------------------------------------------

            static void TrialLicenseExpired(TrialExpiredReason p_reason)
            {
                // The reason is stored even when no delegate is registered.
                m_trialExpiredReason = p_reason;
                if (m_trialLicenseExpired != null)
                {
                    LogFile.Write(string.Format("{0} - TrialLicenseExpired", m_licenseName));
                    // Runs the caller's delegate on a new thread so the native caller is not held
                    // up.
                    new System.Threading.Thread(new System.Threading.ThreadStart(CallTrialLicenseExpiredCallback)).Start();
                }
            }

            // -----------------------------------------------------------------------------------------------------

            public override int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays)
            {
                LogFile.Write(string.Format("{0} - AskTrialLicense", m_licenseName));
                // Replaces any earlier trial delegate before the native request is made.
                m_trialLicenseExpired = p_callback;
                // Gives the out parameter a defined value for the early-return path, where the
                // days query is never called.
                p_trialDays = 0;
                int l_rc = InternalAskTrialLicense(p_storage, TrialLicenseExpired);
                // Only a native result of exactly 1 leads on to the days query; any other code,
                // for example 0 or -1, is returned at once without the closing log line and with
                // p_trialDays still 0.
                if (l_rc == 1)
                {
                    // The days query's code overwrites l_rc, so the method returns that code
                    // instead of 1; for instance, if the query returns 0, the caller sees 0 even
                    // though the trial request returned 1.
                    l_rc = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);
                }
                else
                    return l_rc;
                LogFile.Write(string.Format("{0} - AskTrialLicense : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer)
            {
                LogFile.Write(string.Format("{0} - SetLicenseServer", m_licenseName));
                // Unlike most wrappers here, the log line is written before the call and the
                // return code is not logged.
                return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
            }

            // -----------------------------------------------------------------------------------------------------

            public override int DropLeaseToServer()
            {
                // The lease drop result is logged after the call with its code and returned
                // unchanged.
                int l_rc = InternalDropLeaseToServer();
                LogFile.Write(string.Format("{0} - DropLeaseToServer : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int GetTOTP(string p_service, out string p_signature)
            {
                // 128 bytes hold 64 UTF-16 code units, so the TOTP text can be at most 63
                // characters plus its null terminator.
                IntPtr l_ptrSignature = Marshal.AllocHGlobal(128);
                var result = InternalGetTOTP(p_service, l_ptrSignature);

                // Only the native result code is logged, never the returned TOTP text.
                p_signature = Marshal.PtrToStringUni(l_ptrSignature);
                Marshal.FreeHGlobal(l_ptrSignature);

                LogFile.Write(string.Format("{0} - GetTOTP : {1}", m_licenseName, result));
                return result;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int GenerateModuleSignature(string p_module, out string p_signature)
            {
                // 192 bytes hold 96 UTF-16 code units, so the signature can be at most 95
                // characters plus a null terminator.
                IntPtr l_ptrSignature = Marshal.AllocHGlobal(192);
                var result = InternalGenerateModuleSignature(p_module, l_ptrSignature);

                p_signature = Marshal.PtrToStringUni(l_ptrSignature);
                Marshal.FreeHGlobal(l_ptrSignature);

                LogFile.Write(string.Format("{0} - GenerateModuleSignature : {1}", m_licenseName, result));
                return result;
            }

            // -----------------------------------------------------------------------------------------------------

            public override int CheckModuleSignature(string p_module, string p_signature)
            {
                // Both strings go in as UTF-16 input; no buffer is needed because nothing is
                // written back.
                int l_rc = InternalCheckModuleSignature(p_module, p_signature);
                LogFile.Write(string.Format("{0} - CheckModuleSignature : {1}", m_licenseName, l_rc));
                return l_rc;
            }

            #endregion

        }
    }
}
