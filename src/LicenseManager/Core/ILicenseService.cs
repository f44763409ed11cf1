using System.Threading.Tasks;
using UnityEngine;

namespace LicenseManager.Core
{
    /// <summary>
    /// Provides all available methods and properties to interact with the Turbofloat or Turboactivate Library
    /// </summary>
    internal interface ILicenseService
    {
        /// <summary>
        /// Event announcing the successful activation of a product key
        /// </summary>
        event System.Action ProductActivated;

        /// <summary>
        /// Event announcing the failed initialization with configuration file
        /// </summary>
        event System.Action InitWithConfigFailed;

        /// <summary>
        /// Event announcing the status change of the license
        /// </summary>
        event System.Action StatusChanged;

        /// <summary>
        /// Returns License status
        /// </summary>
        bool IsLicenseValid { get; }

        /// <summary>
        /// Returns if a license has be activated or not (not only valid but also invalid)
        /// </summary>
        bool IsLicenseActivated { get; }

        /// <summary>
        /// Returns if license manager has been initialized
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Returns License name
        /// </summary>
        string LicenseName { get; }

        /// <summary>
        /// Returns last license error returned by the Turboactivate Library
        /// </summary>
        LicenseBase.LicenseReturn LicenseState { get; }

        /// <summary>
        /// Returns current license definition
        /// </summary>
        LicenseBase.LicenseDefinition LicenseDefinition { get; }

        /// <summary>
        /// Returns current license mode
        /// </summary>
        LicenseBase.LicenseMode LicenseMode { get; }

        /// <summary>
        /// Returns current license type
        /// </summary>
        LicenseType LicenseType { get; }

        /// <summary>
        /// Return last user readable error
        /// </summary>
        string Error { get; }

        /// <summary>
        /// Returns last license error code
        /// </summary>
        int ErrorCode { get; }

        /// <summary>
        /// Initialize license service without configuration by searching for a nodelock license first, then for a floating license
        /// </summary>
        /// <param name="p_callback">An optional callback to execute in case the license has expired</param>
        /// <returns>The found license type; Undefined if no license could be found</returns>
        LicenseType InitWithoutConfig(LicenseBase.LicenseExpiredCallback p_callback = null);

        /// <summary>
        /// Initialize license service with a configuration file
        /// </summary>
        /// <param name="p_serviceSettings">The service settings to take into account</param>
        /// <param name="p_callback">An optional callback to execute in case the license has expired</param>
        /// <returns>The found license type</returns>
        LicenseType InitWithConfig(ServiceSettings p_serviceSettings, LicenseBase.LicenseExpiredCallback p_callback = null);

        /// <summary>
        /// Initialize the license service with a specific <see cref="LicenseType"/>
        /// </summary>
        /// <param name="p_licenseType">The license type to use to activate and check the license</param>
        /// <param name="p_callback">An optional callback to execute in case the license has expired</param>
        void Init(LicenseType p_licenseType, LicenseBase.LicenseExpiredCallback p_callback = null);

        /// <summary>
        /// Checks library integrity
        /// </summary>
        /// <returns>true if library is secured, false otherwise</returns>
        bool ControlLibraryChecksum();

        /// <summary>
        /// Activate Product and store product key
        /// </summary>
        /// <param name="p_productKey">The product key to save and to use for activation</param>
        /// <returns>
        /// true if successfully saved product key and successfully activated, false otherwise
        /// </returns>
        bool ActivateProduct(string p_productKey);

        /// <summary>
        /// Activates a product from generated UBF (User Binary - File) based on product key, machine fingerprint and activation date
        /// </summary>
        /// <param name="p_fileActivation">The activation file object to use</param>
        /// <returns>true if successfully activated, false otherwise</returns>
        bool ActivateProduct(FileActivation p_fileActivation);

        /// <summary>
        /// Activates a floating license based on product key and floating license server
        /// </summary>
        /// <param name="p_server">The floating license server adress</param>
        /// <param name="p_port">The floating license server port</param>
        /// <returns>true if successfully activated, false otherwise</returns>
        Task<bool> ActivateProductAsync(string p_server, string p_port);

        /// <summary>
        /// Store provided product key for user
        /// </summary>
        /// <param name="p_productKey">Product key to save</param>
        /// <returns>true if saved successfully, false otherwise</returns>
        bool SaveProductKey(string p_productKey);

        /// <summary>
        /// Get information about license mode, type, installed product and if the program can communicate with the license server (if applicable).
        /// </summary>
        /// <param name="p_path">Generated file path to save license mode, license type, etc</param>
        /// <returns>true if generated file to generated path successfully, false otherwise</returns>
        bool GenerateActivationRequest(string p_path);

        /// <summary>
        /// Deactivates a nodelock license, only works with online license
        /// </summary>
        /// <returns>true if successfully deactivated, false otherwise</returns>
        bool DeactivateNodelockOnlineLicense();

        /// <summary>
        /// Deactivates a nodelock license, only works with offline license
        /// </summary>
        /// <param name="p_path">Generated file path to save license mode, license type, etc</param>
        /// <returns>true if successfully deactivated, false otherwise</returns>
        bool DeactivateNodelockOfflineLicense(string p_path);

        /// <summary>
        /// Deactivates a floating license
        /// </summary>
        /// <returns>true if license successfully deactivate, false otherwise</returns>
        bool DeactivateFloatingLicense();

        /// <summary>
        /// Drop the license, the floating license is back available on the floating server
        /// </summary>
        /// <returns>true if license drop successfully, false otherwise</returns>
        bool DropLease();

        /// <summary>
        /// Disposes activated license and sets the LicenseState to Error
        /// </summary>
        void DisposeLicense();

        /// <summary>
        /// Check installation status
        /// </summary>
        /// <returns>true if license state success, false otherwise</returns>
        bool CheckLicense();

        /// <summary>
        /// Asynchronously checks license state
        /// </summary>
        /// <returns>true if license is valid, false otherwise</returns>
        Task<bool> CheckLicenseAsync();

        /// <summary>
        /// Verifies product performing challenge - response operation with activation server
        /// </summary>
        /// <returns>true if successfully performed, false otherwise</returns>
        bool VerifyGenuineOnline();

        /// <summary>
        /// Implements activate product then check license with VerifyGenuineOnline API with checking production using remote API
        /// </summary>
        /// <returns>true if successfully performed, false otherwise</returns>
        bool CheckGenuineOnline();

        /// <summary>
        /// Verifies whether provided service name is valid. Using valid Access Token, TOTP, calculate TOTP for corresponding service name
        /// </summary>
        /// <param name="p_service">Service name that requests TOTP</param>
        /// <param name="p_signature">API returned signature</param>
        /// <returns>true if successfully performed, false otherwise</returns>
        bool GetTOTP(string p_service, out string p_signature);

        /// <summary>
        /// Generate signature for dynamic module defined by it's path
        /// </summary>
        /// <param name="p_modulePath">Path to module</param>
        /// <param name="p_signature">Generated signature</param>
        bool GenerateModuleSignature(string p_modulePath, out string p_signature);

        /// <summary>
        /// Check signature for dynamic module defined by it's path
        /// </summary>
        /// <param name="p_modulePath">Path to module</param>
        /// <param name="p_signature">Given signature</param>
        bool CheckModuleSignature(string p_modulePath, string p_signature);

        /// <summary>
        /// Checks license state, dates and returns corresponding license
        /// </summary>
        /// <remarks>
        /// Set Error property and return a License object with null properties in case of error
        /// </remarks>
        /// <returns>License</returns>
        License ReadLicense();

        /// <summary>
        /// Gets current product key
        /// </summary>
        /// <returns>current product key</returns>
        string GetLicenseKey();

        /// <summary>
        /// READ ONLY: use LicenseMode property instead
        /// 
        /// Gets current license mode
        /// </summary>
        /// <returns>current license mode</returns>
        LicenseBase.LicenseMode GetLicenseMode();

        /// <summary>
        /// READ ONLY: use LicenseType property instead
        /// 
        /// Gets current license type
        /// </summary>
        /// <returns>current license type</returns>
        LicenseType GetLicenseType();
    }
}
