using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace LicenseManager.Core
{
    /// <summary>
    /// This class defines methods that are used with the dynamic link library LSLicenseInteract.
    /// Interact is the main license used. It defines the set of platform features.
    /// </summary>
    internal class LicenseInteract : LicenseBase
    {
        /// <summary>
        /// Identifies this wrapper as the Interact licence among the LicenseBase implementations.
        /// </summary>
        public override LicenseName License
        {
            get
            {
                return LicenseName.Interact;
            }
        }

        #region GENERAL

        /// <summary>
        /// Initialize license
        /// </summary>
        /// <param name="p_licenseMode">License mode</param>
        /// <param name="p_callback">Callback function called when License is expired</param>
        /// <returns>0 or error code</returns>
        public override int Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback)
		{
			// The user callback is stored before InternalInit so that LicenseExpired can find it
			// if the library reports expiry during or right after initialisation. Only the
			// internal LicenseExpired wrapper is passed to native code, never the user delegate.
			m_licenseExpired = p_callback;

			LogFile.Write(m_licenseName + " - InternalInit");
			int l_ret = InternalInit(p_licenseMode, new LicenseExpiredCallbackInternal(LicenseExpired));
			LogFile.Write(string.Format("{0} - InternalInit : {1}", m_licenseName, l_ret));

			return l_ret;

		}

        /// <summary>
        /// Release all data associated with license (API and database)
        /// </summary>
        public override void Release()
		{
			LogFile.Write(m_licenseName + " - InternalRelease");
			InternalRelease();
		}

        /// <summary>
        /// Get error message from error code
        /// </summary>
        /// <param name="p_errorCode">Error code</param>
        /// <param name="p_message">Corresponding error message</param>
        public override void LicenceErrorCodeToUserMessage(int p_errorCode, out string p_message)
        {
            // The native side writes a UTF-16 string into this block. 512 bytes hold 256 UTF-16
            // code units including the terminator, so at most 255 characters.
            IntPtr ptrMessage = Marshal.AllocHGlobal(512);

            LogFile.Write(m_licenseName + " - InternalLicenceErrorCodeToUserMessage");
            InternalLicenceErrorCodeToUserMessage(p_errorCode, ptrMessage);

            // PtrToStringUni reads up to the first null character and copies it into a managed
            // string. That is why the buffer can be freed on the next line.
            p_message = Marshal.PtrToStringUni(ptrMessage);

            Marshal.FreeHGlobal(ptrMessage);
        }

        /// <summary>
        /// Checksum of the file which implements License 
        /// </summary>
        /// <returns>True if checksum is OK</returns>
        public override bool ControlLibraryChecksum()
        {
            // The library file name and the expected SHA-256 hex digest must be kept in step with
            // the DLL that is shipped. Any rebuild of the DLL changes the digest.
            bool ret = GARTATRO.CheckSum.ControlModuleChecksum("LSLicenseInteract.dll", m_KeySHA256);
            LogFile.Write(string.Format("{0} - ControlModuleChecksum : {1}", m_licenseName, ret));
            return ret;
        }

        /// <summary>
        /// Get License mode
        /// </summary>
        /// <returns>License mode</returns>
        public override LicenseMode GetLicenseMode()
        {
            LicenseMode l_ret = InternalGetLicenseMode();
            LogFile.Write(string.Format("{0} - InternalGetLicenseMode : {1}", m_licenseName, l_ret));
            return l_ret;
        }

        #endregion

        #region CHECKLICENSE

        /// <summary>
        /// Synchronous function to return license
        /// </summary>
        /// <param name="p_rc">Output error code (rc : return code)</param>
        /// <param name="p_licenseDefinition">License Full Description</param>
        /// <returns>License Status</returns>
        public override int CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition)
		{
			LogFile.Write(m_licenseName + " - InternalCheckLicense");
			int l_ret = InternalCheckLicense(out p_rc, out p_licenseDefinition);

			// A status of 6 skips the licence details log. Any other status logs the return code
			// and definition filled in by the native call.
			if (l_ret != 6)
				LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);

			return l_ret;
		}

		
		/// <summary>
		/// Callback to return License value
		/// </summary>
		static void CheckLicenseCallbackFunction(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition)
		{
			// Callback called in main thread => call will be blocked 
			// => create working thread to call the final callback

			CheckLicenseWork l_checkLicenseWork = new CheckLicenseWork(p_errorCode, p_rc, p_licenseDefinition, m_checkLicenseCallback);

			// The work object is always built, but a thread only starts when a callback is set. If
			// the callback is null, the asynchronous result is dropped without being logged.
			if (m_checkLicenseCallback != null)
			{
				LogFile.Write(m_licenseName + " - CheckLicenseCallbackFunction");
				LogFile.WriteLicInfo(m_licenseName, p_rc, p_licenseDefinition);

				new System.Threading.Thread(l_checkLicenseWork.Work).Start();
			}
		}

        /// <summary>
        /// Asynchronous function to ask License value
        /// </summary>
        /// <param name="p_callback">Callback function to send license value</param>
        /// <returns>If not 0 => error from Dynamic library</returns>
        public override int CheckLicenseAsync(CheckLicenseCallback p_callback)
        {
            // The callback must be stored before the native call, because
            // CheckLicenseCallbackFunction reads this static field when the result arrives. The
            // field is shared, so a second CheckLicenseAsync call replaces the callback that any
            // pending result will use.
            m_checkLicenseCallback = p_callback;
            int l_ret = InternalCheckLicenseAsync(new CheckLicenseCallbackInternal(CheckLicenseCallbackFunction));

			LogFile.Write(string.Format("{0} - CheckLicenseAsync : {1}", m_licenseName, l_ret));

			return l_ret;
        }

        #endregion

        #region ACTIVATION

        /// <summary>
        /// Check client side if computer is genuine
        /// </summary>
        /// <returns>0 or error code</returns>
        public override int VerifyGenuineOnline()
		{
			int l_ret = InternalVerifyGenuineOnline();
			LogFile.Write(string.Format("{0} - InternalVerifyGenuineOnline : {1}", m_licenseName, l_ret));
			return l_ret;
		}

		/// <summary>
		/// Save product key in database
		/// </summary>
		/// <param name="p_productKey">Production key</param>
		/// <returns>0 or error code</returns>
		public override int SaveProductKey(LicenseStorage p_storage, string p_productKey)
		{
			int l_ret = InternalSaveProductKey(p_storage, p_productKey);
			LogFile.Write(string.Format("{0} - InternalSaveProductKey : {1}", m_licenseName, l_ret));
			return l_ret;
		}

		/// <summary>
		/// Get Product Key from database
		/// </summary>
		/// <param name="p_productKey">Product Key</param>
		/// <returns>0 or error code</returns>
		public override int GetProductKey(out string p_productKey)
		{
			// Same layout as the error message buffer: 512 bytes, which is 256 UTF-16 code units
			// including the terminator.
			IntPtr ptrPK = Marshal.AllocHGlobal(512);

			int l_ret = InternalGetProductKey(ptrPK);

			// The string is read even when l_ret is non-zero, so on failure it holds whatever the
			// buffer contains.
			p_productKey = Marshal.PtrToStringUni(ptrPK);

			Marshal.FreeHGlobal(ptrPK);

			LogFile.Write(string.Format("{0} - GetProductKey : {1}", m_licenseName, l_ret));
			return l_ret;
		}

		/// <summary>
		/// Check Product Key validity with License
		/// </summary>
		/// <returns>0 or error code</returns>
		public override int IsProductKeyValid()
		{
			int l_ret = InternalIsProductKeyValid();
			LogFile.Write(string.Format("{0} - IsProductKeyValid : {1}", m_licenseName, l_ret));
			return l_ret;
		}

		/// <summary>
		/// Generate Activation Request and activate product in ARR doc
		/// </summary>
		/// <returns>0 or error code</returns>
		public override int ActivateLicense()
		{
			int l_ret = InternalActivateLicense();
			LogFile.Write(string.Format("{0} - InternalActivateLicense : {1}", m_licenseName, l_ret));
			return l_ret;
		}

		/// <summary>
		/// Generate Activation Request : xml file with computer fingerprint, limitation and Product Key 
		/// </summary>
		/// <param name="p_requestFile">Activation Request file to send to the license server</param>
		/// <returns>0 or error code</returns>
		public override int ActivationRequestToFile(string p_requestFile)
		{
			int l_ret = InternalActivationRequestToFile(p_requestFile);
			LogFile.Write(string.Format("{0} - InternalActivationRequestToFile : {1}", m_licenseName, l_ret));
			return l_ret;
		}

		/// <summary>
		/// Activate license from Activation File returned after an Activation Request
		/// </summary>
		/// <param name="p_activationFile">Activation file returned after an Activation Request</param>
		/// <returns>0 or error code</returns>
		public override int ActivateFromFile(string p_activationFile)
		{
			int l_ret = InternalActivateFromFile(p_activationFile);
			LogFile.Write(string.Format("{0} - InternalActivateFromFile : {1}", m_licenseName, l_ret));
			return l_ret;
		}

		/// <summary>
		/// Deactivate License
		/// </summary>
		/// <param name="p_eraseProductKey">If true erase product key in database</param>
		/// <returns>0 or error code</returns>
		public override int DeactivateLicense(bool p_eraseProductKey)
		{ 
			int l_ret = InternalDeactivateLicense(p_eraseProductKey);
			LogFile.Write(string.Format("{0} - InternalDeactivateLicense : {1}", m_licenseName, l_ret));
			return l_ret;
		}

		/// <summary>
		/// Generate Deactivation Request : xml file with computer fingerprint and Product Key
		/// </summary>
		/// <param name="p_requestFile">Deactivation Request file to send to the license server</param>
		/// <param name="p_eraseProductKey">If true erase product key is XML and in database</param>
		/// <returns>0 or error code</returns>
		public override int DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey)
		{
			IntPtr ptrPK = Marshal.AllocHGlobal(512);

			int l_ret = InternalDeactivateLicenseRequestToFile(p_requestFile, p_eraseProductKey);

			Marshal.FreeHGlobal(ptrPK);

			LogFile.Write(string.Format("{0} - DeactivateLicenseRequestToFile : {1}", m_licenseName, l_ret));
			return l_ret;
		}

		/// <summary>
		/// Get extra data about the installation
		/// </summary>
		/// <param name="p_installationMode">Installation Mode</param>
		/// <param name="p_computerName">Computer Name</param>
		/// <param name="p_userName">User Name</param>
		/// <returns>0 or error code</returns>
		public override int GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName)
		{
			// Each name gets its own 512-byte UTF-16 buffer, which is 256 code units including the
			// terminator. Both buffers are freed only after their strings are copied.
			IntPtr ptrComputerName = Marshal.AllocHGlobal(512);
			IntPtr ptrUserName = Marshal.AllocHGlobal(512);

			int l_ret = InternalGetExtraData(out p_installationMode, ptrComputerName, ptrUserName);

			p_computerName = Marshal.PtrToStringUni(ptrComputerName);
			Marshal.FreeHGlobal(ptrComputerName);

			p_userName = Marshal.PtrToStringUni(ptrUserName);
			Marshal.FreeHGlobal(ptrUserName);

			LogFile.Write(string.Format("{0} - GetExtraData : {1}", m_licenseName, l_ret));
			return l_ret;
		}

		#endregion

		#region TRIAL

		/// <summary>
		/// Callback to end-user software when trial license expired
		/// </summary>
		private static void CallTrialLicenseExpiredCallback()
		{
			// The callback is checked again here because this runs on a separate thread, some time
			// after TrialLicenseExpired checked it.
			if (m_trialLicenseExpired != null)
			{
				LogFile.Write(m_licenseName + " - m_trialLicenseExpired");
				 m_trialLicenseExpired(m_trialExpiredReason);
			}
		}

		/// <summary>
		/// Callback sent by dynamic library to AskTrialLicense when trial license expired
		/// </summary>
		private static void TrialLicenseExpired(TrialExpiredReason reason)
		{
			// The reason is kept in a static field because CallTrialLicenseExpiredCallback takes
			// no arguments and reads it later on the new thread. If a second expiry arrives before
			// that thread runs, it overwrites the first reason.
			m_trialExpiredReason = reason;

			if (m_trialLicenseExpired != null)
			{
				LogFile.Write(m_licenseName + " - TrialLicenseExpired");
				// Callback called in main thread => call could be blocked 
                // => create working thread to call the final callback

                new System.Threading.Thread(CallTrialLicenseExpiredCallback).Start();
			}
		}

        /// <summary>
        /// Ask user to generate trial license. This function work with CheckLicense and CheckLicenseAsync to retrieve license
        /// </summary>
        /// <param name="p_storage">Where to store trial</param>
        /// <param name="p_callback">Callback for trial expired : it is send by dynamic library in theard base</param>
        /// <returns>If not 0 => error from Dynamic library</returns>
        public override int AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays)
		{
            LogFile.Write(m_licenseName + " - AskTrialLicense");

			m_trialLicenseExpired = p_callback;

			// Set first so the out parameter has a value on the early-return path when the trial
			// request does not return 1.
			p_trialDays = 0;

			// The static TrialLicenseExpired wrapper is passed to native code. The user callback
			// is only called from it, on a separate thread.
			int l_trialRet = InternalAskTrialLicense(p_storage, new TrialLicenseExpiredCallback(TrialLicenseExpired));

			// Days remaining are only queried when AskTrialLicense returns 1. The method then
			// returns the result of GetTrialDaysRemaining, not the 1. Any other value is returned
			// at once and the final log line is skipped.
			if (l_trialRet == 1)
				l_trialRet = InternalGetTrialDaysRemaining(p_storage, out p_trialDays);
			else
				return l_trialRet;

            LogFile.Write(string.Format("{0} - AskTrialLicense : {1}", m_licenseName, l_trialRet));

			return l_trialRet;
		}

		#endregion

		#region NETWORK

		/// <summary>
		/// Configuration for floating license
		/// </summary>
		/// <param name="p_ipServer">Ip Server</param>
		/// <param name="p_portServer">Port Number</param>
		/// <returns>If not 0 => error from Dynamic library</returns>
		public override int SetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer)
		{
			LogFile.Write(m_licenseName + " - SetLicenseServer");
			// The native result is returned without being logged; only the call itself is logged.
			return InternalSetLicenseServer(p_storage, p_ipServer, p_portServer);
		}

		/// <summary>
		/// Update expires date which corresponds to current date plus read periodicity define in License Definition and Server configuration
		/// </summary>
		/// <returns>If not 0 => error from Dynamic library</returns>
		public override int DropLeaseToServer()
		{
			int l_ret = InternalDropLeaseToServer();
			LogFile.Write(string.Format("{0} - DropLeaseToServer : {1}", m_licenseName, l_ret));
			return l_ret;
		}

		#endregion

		#region AUTHENTICATION

		/// <summary>
		/// Calculate a Time-Base One Time Password from computer initial license informations
		/// </summary>
		/// <param name="p_service">Type of Service : run_server, use_plugin</param>
		/// <param name="p_signature">Generated signature</param>
		/// <returns>If not 0 => error from Dynamic library</returns>
		public override int GetTOTP(string p_service, out string p_signature)
        {
			// 128 bytes hold 64 UTF-16 code units, so the TOTP signature can be at most 63
			// characters plus its terminator.
			IntPtr l_signature = Marshal.AllocHGlobal(128);
			int    l_ret       = InternalGetTOTP(p_service, l_signature);
		
			p_signature = Marshal.PtrToStringUni(l_signature);
			Marshal.FreeHGlobal(l_signature);

			LogFile.Write(string.Format("{0} - GetTOTP : {1}", m_licenseName, l_ret));
			return l_ret;
		}

		/// <summary>
		/// Calculate a module access request from computer initial license informations
		/// </summary>
		/// <param name="p_signature">Uniq module access request</param>
		/// <returns>If not 0 => error from Dynamic library</returns>
		public override int GenerateModuleSignature(string p_module, out string p_signature)
		{
			// 192 bytes hold 96 UTF-16 code units, so the module signature can be at most 95
			// characters plus its terminator.
			IntPtr l_signature = Marshal.AllocHGlobal(192);
			int    l_ret       = InternalGenerateModuleSignature(p_module, l_signature);

			p_signature = Marshal.PtrToStringUni(l_signature);
			Marshal.FreeHGlobal(l_signature);

			LogFile.Write(string.Format("{0} - GenerateModuleSignature : {1}", m_licenseName, l_ret));
			return l_ret;
		}

        /// <summary>
        /// Check access right from a module access request
        /// </summary>
        /// <param name="p_module">Module name</param>
        /// <param name="p_signature">Module access request</param>
        /// <returns>If not 0 => error from Dynamic library</returns>
        public override int CheckModuleSignature(string p_module, string p_signature)
        {
            int ret = InternalCheckModuleSignature(p_module, p_signature);
            LogFile.Write(string.Format("{0} - CheckModuleSignature : {1}", m_licenseName, ret));
            return ret;
        }

        #endregion

        #region DLLIMPORT

        /// <summary>
        /// All imports use Cdecl and Unicode. These must match the native exports, or the stack and
        /// string layout will not agree.
        /// </summary>
        [DllImport("LSLicenseInteract", EntryPoint = "Init", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalInit(LicenseMode p_licenseMode, LicenseExpiredCallbackInternal p_callback);

        [DllImport("LSLicenseInteract", EntryPoint = "Release", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern void InternalRelease();

        [DllImport("LSLicenseInteract", EntryPoint = "LicenceErrorCodeToUserMessage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern void InternalLicenceErrorCodeToUserMessage(int p_errorCode, IntPtr p_message);

        [DllImport("LSLicenseInteract", EntryPoint = "GetLicenseMode", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern LicenseMode InternalGetLicenseMode();

        // LICENSE

        [DllImport("LSLicenseInteract", EntryPoint = "CheckLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalCheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);

        [DllImport("LSLicenseInteract", EntryPoint = "CheckLicenseAsync", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalCheckLicenseAsync(CheckLicenseCallbackInternal p_callback);

        [DllImport("LSLicenseInteract", EntryPoint = "VerifyGenuineOnline", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalVerifyGenuineOnline();

        // ACTIVATION

        [DllImport("LSLicenseInteract", EntryPoint = "SaveProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalSaveProductKey(LicenseStorage p_storage, string p_productKey);

        [DllImport("LSLicenseInteract", EntryPoint = "GetProductKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGetProductKey(IntPtr productKey);

        [DllImport("LSLicenseInteract", EntryPoint = "IsProductKeyValid", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalIsProductKeyValid();

        [DllImport("LSLicenseInteract", EntryPoint = "ActivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalActivateLicense();

        [DllImport("LSLicenseInteract", EntryPoint = "ActivationRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalActivationRequestToFile(string p_requestFile);

        [DllImport("LSLicenseInteract", EntryPoint = "ActivateFromFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalActivateFromFile(string p_activationFile);

        /// <summary>
        /// Marshalled as a one-byte bool (I1). The default would be a four-byte Win32 BOOL.
        /// </summary>
        [DllImport("LSLicenseInteract", EntryPoint = "DeactivateLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalDeactivateLicense([MarshalAs(UnmanagedType.I1)] bool p_eraseProductKey);

        /// <summary>
        /// Same one-byte bool marshalling as DeactivateLicense.
        /// </summary>
        [DllImport("LSLicenseInteract", EntryPoint = "DeactivateLicenseRequestToFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalDeactivateLicenseRequestToFile(string p_requestFile, [MarshalAs(UnmanagedType.I1)] bool p_eraseProductKey);

        [DllImport("LSLicenseInteract", EntryPoint = "GetExtraData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGetExtraData(out LicenseInstallationMode p_installationMode, IntPtr p_computerName, IntPtr p_userName);



        // TRIAL
        [DllImport("LSLicenseInteract", EntryPoint = "AskTrialLicense", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalAskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback);

        /// <summary>
        /// Trial days come back as an unsigned 32-bit value through an out parameter.
        /// </summary>
        [DllImport("LSLicenseInteract", EntryPoint = "GetTrialDaysRemaining", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalGetTrialDaysRemaining(LicenseStorage p_storage, out uint p_trialDays);


        // NETWORK


        [DllImport("LSLicenseInteract", EntryPoint = "SetLicenseServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalSetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer);

        [DllImport("LSLicenseInteract", EntryPoint = "DropLeaseToServer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern int InternalDropLeaseToServer();
		
		// AUTHENTICATION

		[DllImport("LSLicenseInteract", EntryPoint = "GetTOTP", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalGetTOTP(string p_service, IntPtr p_signature);

		[DllImport("LSLicenseInteract", EntryPoint = "GenerateModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalGenerateModuleSignature(string p_module, IntPtr p_signature);

		[DllImport("LSLicenseInteract", EntryPoint = "CheckModuleSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int InternalCheckModuleSignature(string p_module, string p_signature);

		#endregion

        #region HIDDEN

        #region GENERAL

        /// <summary>
        /// Runs when the native library reports that the licence has expired. The user callback is
        /// started on its own thread so the native caller is not held up. If no callback was passed
        /// to Init, nothing happens.
        /// </summary>
        static void LicenseExpired()
        {
            if (m_licenseExpired != null)
			    new System.Threading.Thread(m_licenseExpired.Invoke).Start();
        }

        #endregion

        #endregion

        #region MEMBER

        /// <summary>
        /// SHA-256 hex digest compared by ControlLibraryChecksum. It is 64 hex characters, which is
        /// 32 bytes.
        /// </summary>
        static readonly string m_KeySHA256 = "e0f687220a032873b466dcd508e7e023043b52f75cb227f43e203b5a68e71070";

        /// <summary>
        /// Prefix used on every log line written by this class.
        /// </summary>
        static string m_licenseName = "INTERACT";

        // GENERAL

        static LicenseExpiredCallback    m_licenseExpired       = null;

        // LICENSE

        static CheckLicenseCallback m_checkLicenseCallback = null;

        // TRIAL

        static TrialExpiredReason m_trialExpiredReason = TrialExpiredReason.Undefined;

        /// <summary>
        /// The delegate fields are static, so every LicenseInteract instance shares the same
        /// callbacks, and the last caller to set one wins.
        /// </summary>
        static TrialLicenseExpiredCallback m_trialLicenseExpired = null;

        #endregion

        #region ENUM
        /// <summary>
        /// Type of service used to ask Time-Based One Time Password
        /// </summary>
        public enum TotpService
        {
			/// <summary>
			/// The lower-case member name matches the service text described for GetTOTP, such as
			/// run_server.
			/// </summary>
			run_server
        }
		#endregion

	}
}
