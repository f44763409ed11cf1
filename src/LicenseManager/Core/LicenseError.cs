namespace LicenseManager.Core
{
    internal static class LicenseError
    {
        // turbofloat error codes

        public const int S_OK = 0x00000000;
        public const int E_FAIL = 0x00000001;
        /// <summary>
        /// Each library's codes are offset into its own range so they cannot collide: 0x400 for
        /// activation, 0x800 for floating, 0x1000 for the server.
        /// </summary>
        private const int m_errorCodeShiftTA = 0x400; // Turboactivate ERR_CODES_BASE_TA
        private const int m_errorCodeShiftTF = 0x800; // Turbofloat ERR_CODES_BASE_TF
        public const int m_errorCodeShiftCS = 0x1000; // Server ERR_CODES_BASE_CS

        // checks and errors
        public const int LS_E_TF_LIBRARY_CORRUPTED = 0x2;
        public const int LS_E_TA_LIBRARY_CORRUPTED = 0x3;
        public const int LS_E_TF_PRODUCT_GUID = 0x4;
        public const int LS_E_TA_PRODUCT_GUID = 0x5;
        public const int LS_E_LIBRARY_NOT_INITIALIZED = 0x6;
        public const int LS_E_LICENSE_MODE_NOT_SERVER = 0x7;
        public const int LS_E_LICENSE_MODE_NOT_NODELOCK = 0x8;
        public const int LS_E_TF_LIBRARY_NOT_INITIALIZED = 0x9;
        public const int LS_E_TA_LIBRARY_NOT_INITIALIZED = 0xA;
        public const int LS_E_START_DATE = 0xB;
        public const int LS_E_START_DATE_NOT_REACH = 0xC;
        public const int LS_E_END_DATE = 0xD;
        public const int LS_E_LICENSE_EXPIRED = 0xE;
        public const int LS_W_TA_FAILED_VERIFY_WITH_SERVER = 0xF;
        public const int LS_E_TA_FAILED_VERIFY_WITH_SERVER = 0x10;
        public const int LS_E_TA_LICENSE_NOT_ACTIVATED = 0x11;
        public const int LS_E_TA_EXTRA_DATA_NOT_DEFINED = 0x12;
        public const int LS_E_UNKNOWN_TOTP_SERVICE = 0x13;
        public const int LS_E_CHECK_SAVE_KEY = 0x14;

        // Turboactivate error codes TA_ERR_CODES
        public const int TA_E_PKEY = m_errorCodeShiftTA + 0x2; // 0x402 Product key has not specified
        public const int TA_E_ACTIVATE = m_errorCodeShiftTA + 0x3; // 0x403 Activation failed because of unknown reasons
        public const int TA_E_INET = m_errorCodeShiftTA + 0x4; // 0x404 A network error has occurred
        public const int TA_E_INUSE = m_errorCodeShiftTA + 0x5; // 0x405 Product key has been used before
        public const int TA_E_REVOKED = m_errorCodeShiftTA + 0x6; // 0x406 Activation has been revoked
        public const int TA_E_PDETS = m_errorCodeShiftTA + 0x8; // 0x408 Fingerprint data has been changed
        public const int TA_E_TRIAL = m_errorCodeShiftTA + 0x9; // 0x409 Failed the trial activation because of unknown reasons
        public const int TA_E_TRIAL_EUSED = m_errorCodeShiftTA + 0xC; // 0x40C Tried to activate expired trial
        public const int TA_E_EXPIRED = m_errorCodeShiftTA + 0xD; // 0x40D the trial has expired
        /// <summary>
        /// Shares the value 0x40D with TA_E_EXPIRED, so a switch over these constants cannot list
        /// both.
        /// </summary>
        public const int TA_E_TRIAL_EEXP = m_errorCodeShiftTA + 0xD; // 0x40D the trial has expired and applock is enabled
        public const int TA_E_COM = m_errorCodeShiftTA + 0xB; // 0x40B There was a problem while enumerating over COM objects
        public const int TA_E_INSUFFICIENT_BUFFER = m_errorCodeShiftTA + 0xE; // 0x40E Provided buffer is insufficient
        public const int TA_E_PERMISSION = m_errorCodeShiftTA + 0xF; // 0x40F Do not have the permission to perform the action
        public const int TA_E_INVALID_FLAGS = m_errorCodeShiftTA + 0x10; // 0x410 Invalid flag or mask
        public const int TA_E_IN_VM = m_errorCodeShiftTA + 0x11; // 0x411 Running under virtual machine
        public const int TA_E_EDATA_LONG = m_errorCodeShiftTA + 0x12; // 0x412 Extra data parameter value is long etc...
        public const int TA_E_INVALID_ARGS = m_errorCodeShiftTA + 0x13; // 0x413 Passed invalid arguments to API
        public const int TA_E_KEY_FOR_TURBOFLOAT = m_errorCodeShiftTA + 0x14; // 0x414 You should use Turbofloat Library APIs
        public const int TA_E_INET_DELAYED = m_errorCodeShiftTA + 0x15; // 0x415 Provided grace period (delay) has expired without any success of contacting to the activation server.
        public const int TA_E_FEATURES_CHANGED = m_errorCodeShiftTA + 0x16; // 0x416 License Features have changed after checking the license.
        public const int TA_E_ANDROID_NOT_INIT = m_errorCodeShiftTA + 0x17; // 0x417 TurboActivate Library does not initialized on Android
        public const int TA_E_NO_MORE_DEACTIVATIONS = m_errorCodeShiftTA + 0x18; // 0x418 Deactivation limit has reached for specified product key.
        public const int TA_E_ACCOUNT_CANCELED = m_errorCodeShiftTA + 0x19; // 0x419 Account has cancelled or suspended
        public const int TA_E_ALREADY_ACTIVATED = m_errorCodeShiftTA + 0x1A; // 0x41A Product has already been activated
        public const int TA_E_INVALID_HANDLE = m_errorCodeShiftTA + 0x1B; // 0x41B Provided handle is invalid
        public const int TA_E_ENABLE_NETWORK_ADAPTERS = m_errorCodeShiftTA + 0x1C; // 0x41C Some computers may require to enable network adapters
        public const int TA_E_ALREADY_VERIFIED_TRIAL = m_errorCodeShiftTA + 0x1D; // 0x41D You already used trial and you cannot verify anymore
        public const int TA_E_TRIAL_EXPIRED = m_errorCodeShiftTA + 0x1E; // 0x41E Your trial has been expired
        public const int TA_E_MUST_SPECIFY_TRIAL_TYPE = m_errorCodeShiftTA + 0x1F; // 0x41f You haven't specify trial type
        public const int TA_E_MUST_USE_TRIAL = m_errorCodeShiftTA + 0x20; // 0x420 You haven't start trial with TAT_V2 flag
        public const int TA_E_NO_MORE_TRIALS_ALLOWED = m_errorCodeShiftTA + 0x21; // 0x421 You reached today's trial limit
        public const int TA_E_BROKEN_WMI = m_errorCodeShiftTA + 0x22; // 0x422 Can not complete the WMI query, the WMI subsystem may be broken
        public const int TA_E_INET_TIMEOUT = m_errorCodeShiftTA + 0x23; // 0x423 A network connection timeout has occurred
        public const int TA_E_INET_TLS = m_errorCodeShiftTA + 0x24; // 0x424 Secure connection was failed, could not verify the server's authenticity

        // Turbofloat error codes
        public const int TF_E_SERVER = m_errorCodeShiftTF + 0x2; // 0x802 Server does not permit activation
        public const int TF_E_NO_CALLBACK = m_errorCodeShiftTF + 0x3; // 0x803 No callback function was registered
        public const int TF_E_INET = m_errorCodeShiftTF + 0x4; // 0x804 A network error was encountered
        public const int TF_E_NO_FREE_LEASES = m_errorCodeShiftTF + 0x5; // 0x805 No leases are available
        public const int TF_E_LEASE_EXISTS = m_errorCodeShiftTF + 0x6; // 0x806 An active lease already exists
        public const int TF_E_WRONG_TIME = m_errorCodeShiftTF + 0x7; // 0x807 Timers indicate possibility of roll back
        public const int TF_E_PDETS = m_errorCodeShiftTF + 0x8; // 0x808 Underlying Turbofloat data has changed
        public const int TF_E_INVALID_HANDLE = m_errorCodeShiftTF + 0x9; // 0x809 Handle provided to Turbofloat is invalid
        public const int TF_E_NO_LEASE = m_errorCodeShiftTF + 0xA; // 0x80A No active lease to drop
        public const int TF_E_COM = m_errorCodeShiftTF + 0xB; // 0x80B There was a problem while enumerating over COM objects
        public const int TF_E_INSUFFICIENT_BUFFER = m_errorCodeShiftTF + 0xC; // 0x80C Provided buffer is insufficient
        public const int TF_E_PERMISSION = m_errorCodeShiftTF + 0xD; // 0x80D Do not have the permission to perform the action
        public const int TF_E_INVALID_FLAGS = m_errorCodeShiftTF + 0xE; // 0x80E Invalid flag or mask
        public const int TF_E_WRONG_SERVER_PRODUCT = m_errorCodeShiftTF + 0xF; // 0x80F Connected server is serving different product
        public const int TF_E_INET_TIMEOUT = m_errorCodeShiftTF + 0x10; // 0x810 A network connection timeout has occurred
        public const int TF_E_UPGRADE_LIBRARY = m_errorCodeShiftTF + 0x11; // 0x811 Please update the Turbofloat library to the latest version for this activation server
        public const int TF_E_USERNAME_NOT_ALLOWED = m_errorCodeShiftTF + 0x12; // 0x812 You cannot send empty username
        public const int TF_E_BAD_HOST_ADDRESS = m_errorCodeShiftTF + 0x13; // 0x813 Bad host address
        public const int TF_E_CLIENT_IPC = m_errorCodeShiftTF + 0x14; // 0x814 IPC error occurred when Turbofloat Server and Client communicate
        public const int TF_E_SERVER_UUID_MISMATCH = m_errorCodeShiftTF + 0x1B; // 0x81B Server's UUID does not match
        public const int TF_E_ENABLE_NETWORK_ADAPTERS = m_errorCodeShiftTF + 0x1C; // 0x81C Some computers may require to enable network adapters
        public const int TF_E_BROKEN_WMI = m_errorCodeShiftTF + 0x22; // 0x822 Can not complete the WMI query, the WMI subsystem may be broken
        public const int TF_E_INET_TLS = m_errorCodeShiftTF + 0x24; // 0x824 Secure connection was failed, could not verify the server's authenticity

        // Turbofloat Callback Error Codes
        public const int TF_CB_EXPIRED = m_errorCodeShiftTF + 0x0; // 0x800 License is no longer valid
        public const int TF_CB_EXPIRED_INET = m_errorCodeShiftTF + 0x1; // 0x801 License is no longer valid, might be caused by internet error
        public const int TF_CB_FEATURES_CHANGED = m_errorCodeShiftTF + 0x2; // 0x802 Feature values have changed after checking the license
        public const int TF_CB_LEASE_DROPPED = m_errorCodeShiftTF + 0x3; // 0x803 License lease is dropped by the server
        public const int TF_CB_LEASE_DROPPED_SLEEP = m_errorCodeShiftTF + 0x4; // 0x804 License lease is dropped after resuming from suspend
        public const int TF_CB_LEASE_REGAINED = m_errorCodeShiftTF + 0x5; // 0x805 License lease is regained by the server
    }
}
