/*
 * Defines the abstract contract for a license manager, together with the structs, enums and
 * delegates it exchanges with native code. The structs use sequential layout with Unicode
 * fixed-width strings and one-byte booleans, so they can be marshaled as flat native records.
 * Internal delegates are marked for cdecl native callbacks, while the public delegates are the
 * ones callers supply. CheckLicenseWork holds one check result together with a caller callback, so
 * the callback can be run later through Work. Subclasses implement every operation, and most of
 * them report an int code that LicenceErrorCodeToUserMessage turns into text.
 */
namespace LicenseManager.Core {
internal abstract class LicenseBase {
    /// <summary>
    /// Used as SizeConst for every ByValTStr string in LicenseDefinition; the marshaler reserves
    /// one of the 256 characters for the terminator, so at most 255 characters survive and longer
    /// text is truncated.
    /// </summary>
    public const int  STRING_LENGTH                 = 256;
    /// <summary>
    /// Fixes the Tokens array at 20 entries in the native layout, whatever TokensNumber holds.
    /// </summary>
    public const int  MAX_TOKEN_NB                  = 20;
    public const int  STRING_TOTP_LENGTH            = 64;
    public const int  STRING_SIGNATURE_LENGTH       = 96;

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public struct                                   Token {
        /// <summary>
        /// Uses the literal 256 instead of STRING_LENGTH; the values match today, but changing the
        /// constant does not resize this field.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr,SizeConst=256)] public string Name;
        /// <summary>
        /// I1 marshals the bool as a single byte rather than the default four-byte BOOL, which
        /// keeps the native struct offsets aligned with a one-byte flag.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] public bool Enabled;
        public Token(string p_name, bool p_enabled)    {
            Name=p_name;
            Enabled=p_enabled;
        }
    }

    public enum TrialExpiredReason : int            {
        Undefined,
        TrialPeriodExpired,
        TrialExpiredTimeFraud,
    }

    public enum LicenseInstallationMode : int       {
        Online,
        Offline,
        /// <summary>
        /// Alias of Online with value 0, so both names compare equal and cannot be told apart at
        /// run time.
        /// </summary>
        LicenseInstalledOnline = Online,
    }

    /// <summary>
    /// Holds raw calendar numbers with no validation; they only become a real date in
    /// GetValidityTime.
    /// </summary>
    public struct Date                              {
        public int Year,Month,Day;

        public Date(int p_y, int p_m, int p_d) {
            this.Year=p_y;
            this.Month=p_m;
            this.Day=p_d;
        }
    }

    public enum LicenseMode : int                   {
        Nodelock,
        Server,
    }

    public enum LicenseName : int                   {
        Interact,
        Mocap,
        OverTools,
        Stipple,
        XRErgo,
        XRKitting,
        XRPaint,
        XRTwin,
    }

    public enum LicenseReturn : int                 {
        LicenseActivated                    = 0,
        /// <summary>
        /// OK shares value 0 with LicenseActivated, so a success test can use either name.
        /// </summary>
        OK                                  = LicenseActivated,
        LicenseActivatedButWarning          = 1,

        /// <summary>
        /// The sign splits outcomes: 0 and 1 mean the license is active, and every negative value
        /// means it is not usable.
        /// </summary>
        Error                               =-1,
        LicenseActivatedButInvalid          =-2,
        LicenseNotActivated                 =-3
    }

    public enum LicenseStorage : int                {
        System,
        User,
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    public struct                                   LicenseDefinition {
             public Date                                StartDate;
             public Date                                EndDate;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=STRING_LENGTH)] public string CustomerCompany;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=STRING_LENGTH)] public string CustomerName;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=STRING_LENGTH)] public string CustomerEmail;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=STRING_LENGTH)] public string CustomerPhone;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=STRING_LENGTH)] public string CustomerSite;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=STRING_LENGTH)] public string GeneratedBy;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=STRING_LENGTH)] public string Information;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst=STRING_LENGTH)] public string Quotation;
        /// <summary>
        /// Marshaled as a single byte for the same layout reason as Token.Enabled.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] public bool soldLicense;
                         /// <summary>
                         /// Plain int carried next to Tokens; marshaling does not tie it to the
                         /// array length.
                         /// </summary>
                         public int                   TokensNumber;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=MAX_TOKEN_NB, ArraySubType=System.Runtime.InteropServices.UnmanagedType.Struct)] public Token[] Tokens;

        /// <summary>Provide a validity time structure (convenient to compare to a system date).</summary>
	    /// <returns>A validity time structure.</returns>
	    public ValidityTime GetValidityTime()    {
    	    // Builds both DateTime values at midnight straight from the stored fields, so an unset
    	    // Date (0,0,0) or any out-of-range month or day throws ArgumentOutOfRangeException
    	    // here instead of producing a range.
    	    return new ValidityTime(new System.DateTime(this.StartDate.Year,this.StartDate.Month,this.StartDate.Day), new System.DateTime(this.EndDate.Year,this.EndDate.Month,this.EndDate.Day));
    	}
    }

    /// <summary>
    /// Cdecl with Unicode matches how native code calls back into managed code; the managed
    /// delegate instance must stay referenced for as long as native code may call it.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    private delegate void TrialLicenseExpiredCallbackInternal(TrialExpiredReason p_reason);

    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    protected delegate void LicenseExpiredCallbackInternal();

    /// <summary>
    /// Receives LicenseDefinition by value, so the whole marshaled struct, including 20 tokens, is
    /// copied on each callback.
    /// </summary>
    [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
    protected delegate void CheckLicenseCallbackInternal(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition);

    /// <summary>
    /// Captures the three callback arguments together with the target delegate, so the result can
    /// be delivered later through Work, separately from where it was produced.
    /// </summary>
    protected class     CheckLicenseWork {
        public int                  m_errorCode;
        public LicenseReturn        m_rc;
        public LicenseDefinition    m_licenseDefinition;
        /// <summary>
        /// May be null; Work then does nothing.
        /// </summary>
        public CheckLicenseCallback m_callback;

        public        CheckLicenseWork(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition, CheckLicenseCallback p_callback) {
            this.m_errorCode=p_errorCode;
            this.m_rc=p_rc;
            this.m_licenseDefinition=p_licenseDefinition;
            this.m_callback=p_callback;
        }

        /// <summary>
        /// Invokes the stored callback once with the captured values; a null callback is skipped
        /// silently rather than throwing.
        /// </summary>
        public void Work() {
            if (this.m_callback!=null)
                this.m_callback.Invoke(this.m_errorCode,this.m_rc,this.m_licenseDefinition);
        }
    }

    /// <summary>
    /// Public counterpart of the internal delegate, with no marshaling attributes, so callers pass
    /// ordinary managed methods.
    /// </summary>
    public delegate void TrialLicenseExpiredCallback(LicenseBase.TrialExpiredReason p_reason);
    public delegate void LicenseExpiredCallback();
    public delegate void CheckLicenseCallback(int p_errorCode, LicenseReturn p_rc, LicenseDefinition p_licenseDefinition);
    
    public abstract LicenseName         License                     { get; }
    /// <summary>
    /// Takes the mode and an expiry callback; the int result follows the same error-code scheme as
    /// the other operations.
    /// </summary>
    public abstract int                 Init(LicenseMode p_licenseMode, LicenseExpiredCallback p_callback);
    public abstract void                Release();
    public abstract void                LicenceErrorCodeToUserMessage(int p_errorCode, out string p_message);

    public abstract bool                ControlLibraryChecksum();
    public abstract LicenseMode         GetLicenseMode();
    /// <summary>
    /// Returns the same triple that CheckLicenseCallback and CheckLicenseWork carry, split here
    /// into the return code and two out values.
    /// </summary>
    public abstract int                 CheckLicense(out LicenseReturn p_rc, out LicenseDefinition p_licenseDefinition);
    /// <summary>
    /// Asynchronous form of CheckLicense that reports the error code, return code and definition
    /// through the callback instead of out parameters.
    /// </summary>
    public abstract int                 CheckLicenseAsync(CheckLicenseCallback p_callback);
    public abstract int                 VerifyGenuineOnline();
    /// <summary>
    /// Reports the granted trial length through p_trialDays, and the callback receives a
    /// TrialExpiredReason when the trial ends.
    /// </summary>
    public abstract int                 AskTrialLicense(LicenseStorage p_storage, TrialLicenseExpiredCallback p_callback, out uint p_trialDays);
    public abstract int                 SaveProductKey(LicenseStorage p_storage, string p_productKey);
    public abstract int                 GetProductKey(out string p_productKey);
    public abstract int                 IsProductKeyValid();
    public abstract int                 ActivateLicense();
    public abstract int                 ActivationRequestToFile(string p_requestFile);
    public abstract int                 ActivateFromFile(string p_activationFile);
    public abstract int                 DeactivateLicense(bool p_eraseProductKey);
    public abstract int                 DeactivateLicenseRequestToFile(string p_requestFile, bool p_eraseProductKey);
    public abstract int                 GetExtraData(out LicenseInstallationMode p_installationMode, out string p_computerName, out string p_userName);
    /// <summary>
    /// The port is a ushort, which limits it to 0 through 65535.
    /// </summary>
    public abstract int                 SetLicenseServer(LicenseStorage p_storage, string p_ipServer, ushort p_portServer);
    public abstract int                 DropLeaseToServer();
    public abstract int                 GetTOTP(string p_service, out string p_signature);
    public abstract int                 GenerateModuleSignature(string p_module, out string p_signature);
    public abstract int                 CheckModuleSignature(string p_module, string p_signature);
}
}
