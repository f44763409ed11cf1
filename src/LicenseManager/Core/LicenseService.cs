/*
 * Wraps a LicenseBase library handle behind ILicenseService. It turns the library's integer result
 * codes into boolean results plus the Error and ErrorCode properties, and caches the license
 * state, definition, mode and type that the library reports. Initialization comes first, through
 * InitWithConfig, Init or the fallback search in InitWithoutConfig, which put the library into
 * nodelock or server mode. Activation, check, verification and deactivation calls then act on that
 * library state, and they clear the error before running so that Error describes only the latest
 * call. CheckLicense and its async form refresh the cached state and raise StatusChanged, while
 * DisposeLicense releases the library and resets everything to the uninitialized values.
 */
using LicenseManager.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Debug = UnityEngine.Debug;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Threading;

namespace LicenseManager.Core
{
    internal class LicenseService : ILicenseService
    {
        #region Variables

        /// <summary>
        /// Every library call goes through this instance, which is set once in the constructor;
        /// LicenseName also reads its License member.
        /// </summary>
        private readonly LicenseBase m_licenseBase;
        /// <summary>
        /// Captured at construction. ActivateProductAsync and CheckLicenseAsync post
        /// ProductActivated and StatusChanged through it, so the service should be created on a
        /// thread that has a synchronization context.
        /// </summary>
        private SynchronizationContext m_mainThreadContext;

        #endregion

        #region Events

        public event Action ProductActivated;
        public event Action InitWithConfigFailed;
        public event Action StatusChanged;

        #endregion

        #region Properties

        public string LicenseName { get { return m_licenseBase.License.ToString(); } }
        public bool IsInitialized { get; private set; }
        public LicenseBase.LicenseReturn LicenseState { get; private set; }
        public LicenseBase.LicenseMode LicenseMode { get; private set; }
        public LicenseBase.LicenseDefinition LicenseDefinition { get; private set; }
        public LicenseType LicenseType { get; private set; }
        /// <summary>
        /// LicenseType &gt;= MachineOnline excludes only Undefined (-1). The state must also sit at
        /// or above OK in the LicenseReturn order.
        /// </summary>
        public bool IsLicenseValid { get { return LicenseState >= LicenseBase.LicenseReturn.OK && LicenseType >= LicenseType.MachineOnline; } }
        /// <summary>
        /// Unlike IsLicenseValid, this is also true for a license that is installed but reported as
        /// LicenseActivatedButInvalid.
        /// </summary>
        public bool IsLicenseActivated { get { return LicenseType >= LicenseType.MachineOnline && (LicenseState >= LicenseBase.LicenseReturn.OK || LicenseState == LicenseBase.LicenseReturn.LicenseActivatedButInvalid); } }
        public string Error { get; private set; }
        public int ErrorCode { get; private set; }

        #endregion

        #region Lifecycle

        internal LicenseService(LicenseBase p_licenseBase)
        {
            // SynchronizationContext.Current belongs to the thread running the constructor, so the
            // posted events later run on that thread's context.
            m_mainThreadContext = SynchronizationContext.Current;
            m_licenseBase = p_licenseBase;
            // Error state and Undefined type make IsLicenseValid and IsLicenseActivated false
            // until a successful check.
            LicenseState = LicenseBase.LicenseReturn.Error;
            LicenseType = LicenseType.Undefined;
            IsInitialized = false;
        }

        #endregion

        #region Initialize

        [Obsolete("This method is equivalent to InitWithConfig(ServiceSettings) if serviceSettings.mode != 2")]
        public LicenseType InitWithoutConfig(LicenseBase.LicenseExpiredCallback p_callback = null)
        {
            // Tries nodelock, then server mode. When neither yields a valid license, LicenseType
            // ends as Undefined and IsInitialized stays false.
            SearchLicenseFallback(p_callback);

            if (LicenseType != LicenseType.Undefined)
            {
                IsInitialized = true;
            }

            return LicenseType;
        }

        public LicenseType InitWithConfig(ServiceSettings p_serviceSettings, LicenseBase.LicenseExpiredCallback p_callback = null)
        {
            // The settings' int mode maps directly onto the enum: -1 Undefined, 0 MachineOnline, 1
            // MachineOffline, 2 Floating. The ServiceSettings constructor defaults it to -1.
            LicenseType = (LicenseType)p_serviceSettings.mode;

            if (LicenseType != LicenseType.Undefined)
            {
                if (LicenseType == LicenseType.Floating)
                {
                    m_licenseBase.Init(LicenseBase.LicenseMode.Server, p_callback);
                    // The server address is applied only when both parts parse. Otherwise the
                    // library stays in server mode with whatever server it already stored.
                    ServerActivation serverActivation = new ServerActivation(p_serviceSettings.server, p_serviceSettings.port);

                    if (serverActivation.IsValid)
                    {
                        m_licenseBase.SetLicenseServer(LicenseBase.LicenseStorage.User, serverActivation.Address, serverActivation.Port);
                    }
                }
                else
                {
                    // Any mode other than Floating and Undefined, including integers outside the
                    // enum, starts the library in nodelock mode.
                    m_licenseBase.Init(LicenseBase.LicenseMode.Nodelock, p_callback);
                }
            }

            if (LicenseType != LicenseType.Undefined)
            {
                IsInitialized = true;
            }
            else
            {
                // Raised only for mode -1. The library is not initialized in that case and
                // IsInitialized is left unchanged.
                InitWithConfigFailed?.Invoke();
            }

            return LicenseType;
        }

        public void Init(LicenseType p_type, LicenseBase.LicenseExpiredCallback p_callback = null)
        {
            // Floating selects the server library mode and every other type selects nodelock.
            // IsInitialized becomes true without checking any license.
            m_licenseBase.Init((p_type == LicenseType.Floating) ? LicenseBase.LicenseMode.Server : LicenseBase.LicenseMode.Nodelock, p_callback);
            this.LicenseType = p_type;

            IsInitialized = true;
        }

        #endregion

        #region Integrity

        public bool ControlLibraryChecksum()
        {
            // Does not clear a previous error, so on success Error keeps whatever the last call
            // left there.
            bool isLibrarySecured = m_licenseBase.ControlLibraryChecksum();

            if (!isLibrarySecured)
            {
                Error = "Something went wrong with license DLL. Please contact support.";
            }

            return isLibrarySecured;
        }

        #endregion

        #region Activation

        public bool ActivateProduct(string p_productKey)
        {
            ClearErrorMessage();

            KeyActivation keyActivation = new KeyActivation(p_productKey);

            // Format is checked locally before any library call, and the service's own
            // LS_E_BAD_KEY_FORMAT code is stored.
            if (!keyActivation.IsValid)
            {
                Error = "Error: Invalid product key format.";
                ErrorCode = ServiceError.LS_E_BAD_KEY_FORMAT;
                return false;
            }

            // The key must be stored before ActivateLicense runs. When saving fails,
            // SaveProductKey has already set the error.
            if (SaveProductKey(keyActivation.Key))
            {
                int result = m_licenseBase.ActivateLicense();

                if (result == LicenseError.S_OK)
                {
                    // The event fires as soon as the library accepts the activation. The method's
                    // result is then CheckLicense's, so it can return false after a successful
                    // activation.
                    ProductActivated?.Invoke();
                    return CheckLicense();
                }

                SetErrorMessage(result);
                return false;
            }

            return false;
        }
     
        public bool ActivateProduct(FileActivation p_fileActivation)
        {
            ClearErrorMessage();

            // An invalid path reaches no library call and sets only Error, so ErrorCode remains 0
            // from the clear.
            if (p_fileActivation.IsValid)
            {
                // Activate
                int result = m_licenseBase.ActivateFromFile(p_fileActivation.Path);

                if (result == LicenseError.S_OK)
                {
                    ProductActivated?.Invoke();
                    return CheckLicense();
                }
                else
                {
                    SetErrorMessage(result);
                    return false;
                }
            }
            else
            {
                Error = $"Installation failed - Given path is not valid.\n{p_fileActivation.Path}";
                return false;
            }
        }

        /// <summary>
        /// Licensing to floating server with product key
        /// </summary>
        /// <remarks>
        /// If success it will call <see cref="LicenseService.CheckLicenseAsync" />
        /// </remarks>
        /// <param name="p_server">Server address</param>
        /// <param name="p_port">Server port number e.g.* 80</param>
        /// <returns>true if success, false otherwise</returns>
        public async Task<bool> ActivateProductAsync(string p_server, string p_port)
        {
            ClearErrorMessage();

            ServerActivation l_serverActivation = new ServerActivation(p_server, p_port);

            if (l_serverActivation.IsValid)
            {
                // For floating licenses, activation amounts to storing the server address in user
                // storage. Leasing happens in the following asynchronous check.
                int l_result = m_licenseBase.SetLicenseServer(LicenseBase.LicenseStorage.User, l_serverActivation.Address, l_serverActivation.Port);

                if (l_result == LicenseError.S_OK)
                {
                    // Posted rather than invoked, so handlers run on the captured context,
                    // possibly after the license check below has already started.
                    m_mainThreadContext.Post(_ => { ProductActivated?.Invoke(); }, null);

                    return await CheckLicenseAsync();
                }

                SetErrorMessage(l_result);
            }
            else
            {
                // An unparsable server or port is reported with the library's bad-host-address
                // code, so the message comes from LicenseBase.
                SetErrorMessage(LicenseError.TF_E_BAD_HOST_ADDRESS);
            }

            return false;
        }

        #endregion

        #region Deactivation

        /// <summary>
        /// Store provided product key for user
        /// </summary>
        /// <param name="p_productKey">Product key to save</param>
        /// <returns>true if saved successfully, false otherwise</returns>
        public bool SaveProductKey(string p_productKey)
        {
            ClearErrorMessage(); // clear error on user wish

            // Stored in user storage. ActivateProduct relies on this call both to persist the key
            // and to report a save failure.
            int result = m_licenseBase.SaveProductKey(LicenseBase.LicenseStorage.User, p_productKey);

            if (result == LicenseError.S_OK) return true; // success
            SetErrorMessage(result); // failed
            return false;
        }

        /// <summary>
        /// Get information about license mode, type, installed product and if the program can communicate with the license server (if applicable).
        /// </summary>
        /// <param name="p_generatedFilePath">Generated file path to save license mode, license type, etc</param>
        /// <returns>true if generated file to generated path successfully, false otherwise</returns>
        public bool GenerateActivationRequest(string p_generatedFilePath)
        {
            ClearErrorMessage();

            int result = m_licenseBase.ActivationRequestToFile(p_generatedFilePath);

            if (result == LicenseError.S_OK)
                return true; // success

            SetErrorMessage(result); // failed
            return false;
        }

        /// <summary>
        /// Deactivates a nodelock license, only works with online license
        /// </summary>
        /// <returns>true if license succesfully deactivate, false otherwise</returns>
        public bool DeactivateNodelockOnlineLicense()
        {
            ClearErrorMessage();

            int result = m_licenseBase.DeactivateLicense(true);

            if (result == LicenseError.S_OK)
            {
                // Successful deactivation also resets the cached state and IsInitialized, and
                // raises StatusChanged.
                DisposeLicense();
                return true;
            }

            SetErrorMessage(result);
            return false;
        }

        /// <summary>
        /// Deactivates a nodelock license, only works with offline license
        /// </summary>
        /// <returns>true if license succesfully deactivate, false otherwise</returns>
        public bool DeactivateNodelockOfflineLicense(string p_generatedFilePath)
        {
            ClearErrorMessage();

            // On success the deactivation request is written to the given path and the local
            // license is disposed like the online variant.
            int result = m_licenseBase.DeactivateLicenseRequestToFile(p_generatedFilePath, true);

            if (result == LicenseError.S_OK)
            {
                DisposeLicense();
                return true;
            }

            SetErrorMessage(result);
            return false;
        }

        /// <summary>
        /// Deactivates a floating license
        /// </summary>
        /// <returns>true if license succesfully deactivate, false otherwise</returns>
        public bool DeactivateFloatingLicense()
        {
            // clear error on user wish
            ClearErrorMessage();

            // get result
            int result = m_licenseBase.DropLeaseToServer();

            // succeed
            if (result == LicenseError.S_OK)
            {
                DisposeLicense();
                return true; // finished operation
            }

            SetErrorMessage(result); // failed
            return false; // finished operation
        }

        /// <summary>
        /// Drop the license, the floating license is back available on the floating server
        /// </summary>
        /// <returns>true if license drop successfully, false otherwise</returns>
        public bool DropLease()
        {
            ClearErrorMessage();

            int result = m_licenseBase.DropLeaseToServer();

            if (result == LicenseError.S_OK) return true;
            SetErrorMessage(result);
            return false;
        }

        /// <summary>
        /// Disposes activated license and sets the LicenseState to Error
        /// </summary>
        public void DisposeLicense()
        {
            // The lease goes back to the server before the library handle is released. Any failure
            // is cleared on the next line.
            if (LicenseType == LicenseType.Floating)
            {
                DropLease();
            }

            // swallow error
            ClearErrorMessage(); // clear error

            // After the release, every cached value returns to the constructor's defaults, so
            // initialization must run again before further calls.
            m_licenseBase.Release();
            LicenseState = LicenseBase.LicenseReturn.Error;
            LicenseDefinition = default(LicenseBase.LicenseDefinition);
            LicenseType = LicenseType.Undefined;
            IsInitialized = false;

            StatusChanged?.Invoke();
        }

        #endregion

        #region Support

        private void SearchLicenseFallback( LicenseBase.LicenseExpiredCallback p_callback = null)
        {
            bool checkLicense;

            // Nodelock is tried first. A successful CheckLicense sets LicenseType through
            // SetLicenseType.
            m_licenseBase.Init(LicenseBase.LicenseMode.Nodelock, p_callback);
            checkLicense = CheckLicense();

            // Falls back when the check call fails or when it succeeds but the state or type does
            // not count as valid.
            if (!checkLicense || !IsLicenseValid)
            {
                // Disposing resets LicenseType to Undefined, so the floating type set next is the
                // only value the failure path can carry into the final dispose.
                DisposeLicense();

                m_licenseBase.Init(LicenseBase.LicenseMode.Server, p_callback);
                LicenseType = LicenseType.Floating;
                checkLicense = CheckLicense();

                if (!checkLicense || !IsLicenseValid)
                {
                    DisposeLicense();
                    return; // no license been  detected stop here
                }
            }
            else
            {
                // Only the installation mode is used here; the online value gives MachineOnline
                // and anything else gives MachineOffline.
                m_licenseBase.GetExtraData(out LicenseBase.LicenseInstallationMode m, out string server, out string port);
                LicenseType = (m == LicenseBase.LicenseInstallationMode.LicenseInstalledOnline) ? LicenseType.MachineOnline : LicenseType.MachineOffline;
            }

            // Read from the library on both success paths, because the fallback branch never sets
            // LicenseMode on its own.
            LicenseMode = m_licenseBase.GetLicenseMode();
        }

        private void SetLicenseType()
        {
            // The type is derived from the library's current mode rather than from the type the
            // service was initialized with, so a check can change LicenseType.
            if (m_licenseBase.GetLicenseMode() == LicenseBase.LicenseMode.Server)
            {
                LicenseType = LicenseType.Floating;
                LicenseMode = LicenseBase.LicenseMode.Server;
            }
            else
            {
                LicenseMode = LicenseBase.LicenseMode.Nodelock;
                m_licenseBase.GetExtraData(out LicenseBase.LicenseInstallationMode m, out string server, out string port);
                LicenseType = (m == LicenseBase.LicenseInstallationMode.LicenseInstalledOnline) ? LicenseType.MachineOnline : LicenseType.MachineOffline;
            }
        }

        public bool CheckLicense()
        {
            ClearErrorMessage(); // clear error

            int errorCode = m_licenseBase.CheckLicense(out LicenseBase.LicenseReturn licenseReturn, out LicenseBase.LicenseDefinition licenseDefinition);
            // State and definition are stored even when the call fails, so IsLicenseValid reflects
            // the library's answer either way.
            LicenseState = licenseReturn;
            LicenseDefinition = licenseDefinition;

            if (errorCode == LicenseError.S_OK)
            {
                // LicenseType and LicenseMode are refreshed only on success. StatusChanged fires
                // in both branches, after Error is set on failure.
                SetLicenseType();
                StatusChanged?.Invoke();
                return true;
            }

            SetErrorMessage(errorCode);
            StatusChanged?.Invoke();
            return false;
        }

        public Task<bool> CheckLicenseAsync()
        {
            ClearErrorMessage();

            // Bridges the library's callback into a Task; the callback completes it with the check
            // result.
            TaskCompletionSource<bool> l_tcs = new TaskCompletionSource<bool>();

            // The callback stores the state, derives the type and completes the task.
            // StatusChanged is posted to the captured context, so handlers run there rather than
            // in the callback.
            int l_result = m_licenseBase.CheckLicenseAsync(delegate (int p_errorCode, LicenseBase.LicenseReturn p_rc, LicenseBase.LicenseDefinition p_licendeDefinition)
            {
                LicenseState = p_rc;
                LicenseDefinition = p_licendeDefinition;

                if (p_errorCode == LicenseError.S_OK)
                {
                    SetLicenseType();
                    // The task is completed before StatusChanged is posted, so an awaiting caller
                    // can resume before handlers have run.
                    l_tcs.TrySetResult(true);
                    m_mainThreadContext.Post(param => StatusChanged?.Invoke(), null);
                }
                else
                {
                    SetErrorMessage(p_errorCode);
                    l_tcs.TrySetResult(false);
                    m_mainThreadContext.Post(param => StatusChanged?.Invoke(), null);
                }
            });

            // If the library refuses to start the check, the task completes with false at once.
            // TrySetResult keeps a later callback from throwing on a second completion.
            if (l_result != LicenseError.S_OK)
            {
                SetErrorMessage(l_result);
                l_tcs.TrySetResult(false);
            }

            return l_tcs.Task;
        }

        #endregion

        #region Verification

        /// <summary>
        /// Implements activate product then check license with VerifyGenuineOnline API with checking production using remote API
        /// </summary>
        /// <returns>true if all API calls are successful, false otherwise</returns>
        public bool CheckGenuineOnline()
        {
            if (VerifyGenuineOnline())
            {
                return CheckLicense();
            }
            return false;
        }

        /// <summary>
        /// Verifies product performing challenge - response operation with activation server
        /// </summary>
        /// <returns>true if successfully performed, false otherwise</returns>
        public bool VerifyGenuineOnline()
        {
            ClearErrorMessage();
            // Only MachineOnline licenses can be verified. Offline and floating licenses fail with
            // the not-nodelock code and no library call is made.
            if (LicenseType != LicenseType.MachineOnline)
            {
                SetErrorMessage(LicenseError.LS_E_LICENSE_MODE_NOT_NODELOCK);
                return false;
            }

            int result = m_licenseBase.VerifyGenuineOnline();

            if (result == LicenseError.S_OK)
            {
                return true; // success
            }
            SetErrorMessage(result); // failed
            return false;
        }

        public bool GetTOTP(string p_service, out string p_signature)
        {
            ClearErrorMessage();

            int errorCode = m_licenseBase.GetTOTP(p_service, out p_signature);
            // HandleErrorCode returns true only for S_OK and otherwise stores the error. The out
            // value is whatever the library wrote.
            return HandleErrorCode(errorCode);
        }

        public bool GenerateModuleSignature(string p_modulePath, out string p_signature)
        {
            ClearErrorMessage();

            int errorCode = m_licenseBase.GenerateModuleSignature(p_modulePath, out p_signature);
            return HandleErrorCode(errorCode);
        }

        public bool CheckModuleSignature(string p_modulePath, string p_signature)
        {
            ClearErrorMessage();

            int errorCode = m_licenseBase.CheckModuleSignature(p_modulePath, p_signature);
            return HandleErrorCode(errorCode);
        }

        #endregion

        #region Getters

        /// <summary>
        /// Checks license state, dates and returns corresponding license
        /// </summary>
        /// <remarks>
        /// Set Error property and return a License object with null properties in case of error
        /// </remarks>
        /// <returns>License</returns>
        public License ReadLicense()
        {
            // Returns null unless IsLicenseValid holds, so callers must handle null before reading
            // the license.
            return IsLicenseValid ? CreateLicense() : null;
        }

        private License CreateLicense()
        {
            License license;

            try
            {
                Customer customer = new Customer(
                LicenseDefinition.CustomerName,
                LicenseDefinition.CustomerEmail,
                LicenseDefinition.CustomerCompany,
                LicenseDefinition.CustomerSite,
                LicenseDefinition.CustomerPhone
                );

                // Only enabled tokens are kept. The where and select run lazily, each time the
                // sequence is enumerated.
                IEnumerable<string> tokens =
                    from p_token in LicenseDefinition.Tokens
                    where p_token.Enabled
                    select p_token.Name;

                // Only year, month and day are kept. The start becomes midnight, and the end date
                // gets 23.984 hours added: 0.984 h is 59.04 min, so about 23:59:02.
                DateTime startDate = new DateTime(LicenseDefinition.StartDate.Year,
                                                  LicenseDefinition.StartDate.Month,
                                                  LicenseDefinition.StartDate.Day);
                // End of day
                DateTime endDate = new DateTime(LicenseDefinition.EndDate.Year,
                                                LicenseDefinition.EndDate.Month,
                                                LicenseDefinition.EndDate.Day).AddHours(23.984);

                ValidityTime validityTime = new ValidityTime(startDate, endDate);

                license = new License(customer, validityTime, tokens);
            }
            catch (Exception ex)
            {
                // Any exception while building the license is reported as code -1 and logged, and
                // a License with null customer, validity and tokens is returned instead of
                // throwing.
                SetErrorMessage(-1); // unknown exception

                LogFile.WriteException("NewLicenseService", ex, "CreateLicense");
                license = new License(null, null, null);
            }

            return license;
        }

        public string GetLicenseKey()
        {
            // Does not clear a previous error. A failure sets Error and returns an empty string
            // rather than null.
            int result = m_licenseBase.GetProductKey(out string productKey);

            if (result == LicenseError.S_OK)
                return productKey; // success, gathered info successfully

            SetErrorMessage(result); // failed, couldn't overwrite because license library not initialized
            return string.Empty;
        }

        [Obsolete("You can directly get LicenseMode property instead")]
        public LicenseBase.LicenseMode GetLicenseMode()
        {
            return LicenseMode;
        }

        [Obsolete("You can directly get LicenseType property instead")]
        public LicenseType GetLicenseType()
        {
            return LicenseType;
        }

        #endregion

        #region ErrorHandling

        private bool HandleErrorCode(int p_errorCode)
        {
            if (p_errorCode == LicenseError.S_OK)
            {
                return true;
            }
            else
            {
                SetErrorMessage(p_errorCode);
                return false;
            }
        }

        private void SetErrorMessage(int p_errorCode)
        {
            m_licenseBase.LicenceErrorCodeToUserMessage(p_errorCode, out string errorMessage);
            // For example, code 0x404 gives "Error 1028: " followed by the message the library
            // returns for it.
            Error = $"Error {p_errorCode}: " + errorMessage;
            ErrorCode = p_errorCode;
        }

        private void ClearErrorMessage()
        {
            // ErrorCode 0 equals S_OK, so a cleared error reads as success.
            Error = string.Empty;
            ErrorCode = 0;
        }

        #endregion
    }
}
