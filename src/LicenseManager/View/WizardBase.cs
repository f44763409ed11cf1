/*
 * Connects one LicenseValidator to two UI parts: a controller that shows an active licence and an
 * activator that collects keys, files or a server address. InitService checks the serialized
 * parts, hands them callbacks into this class, restores the saved mode and server, draws the first
 * view and subscribes to StateChanged. The callbacks call the validator's Service and report
 * failures through HandleError. ChangeMode and the floating activation also write their choices
 * back to the LicenseServiceManager settings. OnEnable and OnDisable touch the event only after
 * InitService has run.
 */
using UnityEngine;
using System;
using LicenseManager.Core;

namespace LicenseManager.View
{
    /// <summary>
    /// Wizard Prefab representing the license used by a LicenseValidator
    /// </summary>
    public class WizardBase : MonoBehaviour, ILicenseWizard
    {
        [SerializeField]
        private ColorTheme m_colorTheme;
        [SerializeField]
        private LicenseController m_licenceController;
        [SerializeField]
        private LicenseActivator m_licenseActivator;

        private LicenseValidator m_validator;
        /// <summary>
        /// Before InitService runs, m_validator is null, so this flag keeps OnEnable and OnDisable
        /// away from the event.
        /// </summary>
        private bool m_initialized = false;

        // - UNITY METHODS

        private void Awake()
        {
            m_initialized = false;
        }

        /// <summary>
        /// Initialize events handling
        /// </summary>
        private void OnEnable()
        {
            // On the first enable InitService has not run yet, so nothing is added here;
            // InitService subscribes the handler itself. Later enables re-add the handler that
            // OnDisable removed, so there is one subscription at a time.
            if (m_initialized)
            {
                m_validator.StateChanged += RefreshLicenseView;
            }
        }

        /// <summary>
        /// De-initialize for events handling
        /// </summary>
        private void OnDisable()
        {
            if (m_initialized)
            {
                m_validator.StateChanged -= RefreshLicenseView;
            }
        }

        // - DELEGATES METHODS

        void ILicenseWizard.InitService(LicenseValidator p_validator)
        {
            if (!p_validator)
                throw new ArgumentNullException("p_validator", "[" + GetType().Name + "] Init, validator is null");
            m_validator = p_validator;

            // Required field
            if (m_colorTheme == null)
                throw new ArgumentNullException("[" + GetType().Name + "] Start, m_colorTheme is null");
            if (m_licenceController == null)
                throw new ArgumentNullException("[" + GetType().Name + "] Start, m_licenceController is null");
            if (m_licenseActivator == null)
                throw new ArgumentNullException("[" + GetType().Name + "] Start, m_licenceActivator is null");

            // Assign Delegate
            if (!string.IsNullOrEmpty(p_validator.Title))
            {
                // The title is copied only when the validator has one; otherwise the views keep
                // the title they already hold.
                m_licenceController.Title = p_validator.Title;
                m_licenseActivator.Title = p_validator.Title;
            }
            // Each user action in the two views is routed back into the private methods below
            // through these delegates.
            m_licenceController.ForceVerification = ForceRefresh;
            m_licenceController.DesactivateFloatingLicense = DesactivateFloatingLicense;
            m_licenceController.DesactivateNodelockOffline = DesactivateNodelockOffline;
            m_licenceController.DesactivateNodelockOnline = DesactivateNodelockOnline;

            m_licenseActivator.ActivationModeDelegate = ChangeMode;
            m_licenseActivator.CheckKeyFormat = CheckKeyFormat;
            m_licenseActivator.KeyDelegate = ActivateKey;
            m_licenseActivator.FileDelegate = ActivateFile;
            m_licenseActivator.ConnectionDelegate = ActivateFloatingLicense;
            m_licenseActivator.RequestDelegate = GenerateActivationRequestFile;

            // Retrieve FloatingServer last data and set it to availability
            ServiceSettings l_settings = LicenseServiceManager.Instance.GetSettings(m_validator.Service.LicenseName);
            // A stored mode of -1 is treated as unset. In that case ChangeMode initialises the
            // service as MachineOnline and persists that mode, so the activator mode set on the
            // next lines comes from the newly initialised service.
            if (l_settings.mode == -1) // In case user add plugin feature On-The-Run
            {
                ChangeMode(LicenseType.MachineOnline);
            }
            m_licenseActivator.SetActivationMode(p_validator.Service.LicenseMode);
            m_licenseActivator.SetServer(l_settings.server, l_settings.port);

            // Init theme
            m_licenceController.Init(m_colorTheme);
            m_licenseActivator.Init(m_colorTheme);

            // Force first display
            RefreshLicenseView();

            // Reset error display if first call to license
            if (!m_validator.Service.IsLicenseActivated)
            {
                // This overwrites the messages that RefreshLicenseView has just written, so a
                // service without an activated licence opens with blank messages in both views.
                ResetErrorDisplay();
            }

            // Observable detection of any license check
            m_validator.StateChanged += RefreshLicenseView;

            // The flag is set last, so OnEnable and OnDisable act only once the subscription above
            // exists.
            m_initialized = true;
        }

        /// <summary>
        /// The current status is read from m_validator, not from the argument. The default value
        /// lets InitService call this with no argument while it still fits the StateChanged
        /// handler.
        /// </summary>
        private void RefreshLicenseView(LicenseStatus p_status = new LicenseStatus())
        {
            LicenseStatus l_status = m_validator.Status;
            // l_control is true when there is no licence to show, meaning UNSET or ERROR with
            // reason NONE. In that case the activator is shown and the controller hidden;
            // otherwise the reverse.
            bool l_control = (l_status.state == LicenseState.UNSET || (l_status.state == LicenseState.ERROR && l_status.reason == LicenseReason.NONE));

            // Preset display
            m_licenceController.Display(!l_control);
            m_licenseActivator.Display(l_control);
            // Config controller settings
            if (l_status.state == LicenseState.VALID && (l_status.reason == LicenseReason.NONE || l_status.reason == LicenseReason.UNVERIFIED || l_status.reason == LicenseReason.MISSING_TOKEN))
            {
                // VALID with NONE, UNVERIFIED or MISSING_TOKEN still counts as normal. Any state
                // and reason pair not listed in these branches leaves the controller's previous
                // status in place.
                m_licenceController.SetStatus(StatusConfigurator.State.NORMAL);
            }
            else if (l_status.state == LicenseState.ERROR && (l_status.reason == LicenseReason.MISSING_MANDATORY || l_status.reason == LicenseReason.EXPIRED || l_status.reason == LicenseReason.UNTRUSTED || l_status.reason == LicenseReason.START_INVALID))
            {
                m_licenceController.SetStatus(StatusConfigurator.State.ERROR);
            }
            else if (l_status.state == LicenseState.VALID && l_status.reason == LicenseReason.REMAINING_DAYS)
            {
                m_licenceController.SetStatus(StatusConfigurator.State.WARNING);
            }

            // Message Display
            RefreshErrorDisplay();

            // Refresh License
            if (m_validator.Service.IsLicenseActivated)
            {
                // The licence details and the validator's tokens are pushed only when the service
                // reports an activated licence; otherwise the controller keeps what it last
                // showed.
                m_licenceController.SetLicense(m_validator.Service.LicenseDefinition, m_validator.Tokens);
            }

            // Licence types other than the three listed leave the controller layout as it was.
            switch (m_validator.Service.LicenseType)
            {
                case LicenseType.MachineOffline:
                case LicenseType.MachineOnline:
                    m_licenceController.DisplayMachine();
                    break;
                case LicenseType.Floating:
                    m_licenceController.DisplayFloating();
                    break;
            }
        }

        private void RefreshErrorDisplay()
        {
            LicenseStatus l_status = m_validator.Status;
            // The error-code message is computed first because two places use it: the default
            // branch and the activator, which always shows it whatever the status reason.
            bool l_result = TryGetErrorMessage(m_validator.Service.ErrorCode, out string l_message);

            // Handle License Status reason
            switch (l_status.reason)
            {
                // The four reasons below replace the error-code text on the controller with a
                // fixed message, and each is shown as ERROR.
                case LicenseReason.MISSING_MANDATORY:
                    m_licenceController.SetMessage("Your license is not valid", StatusConfigurator.State.ERROR);
                    break;
                case LicenseReason.START_INVALID:
                    m_licenceController.SetMessage("Your license start date is after the current date", StatusConfigurator.State.ERROR);
                    break;
                case LicenseReason.EXPIRED:
                    m_licenceController.SetMessage("Your license is expired. Please update your plan", StatusConfigurator.State.ERROR);
                    break;
                case LicenseReason.UNTRUSTED:
                    m_licenceController.SetMessage("Your license required an internet connection", StatusConfigurator.State.ERROR);
                    break;
                default:
                    // Any other reason shows the error-code text. An error code of 0 gives an
                    // empty message in NORMAL state; any other code gives an ERROR message.
                    m_licenceController.SetMessage(l_message, l_result ? StatusConfigurator.State.ERROR : StatusConfigurator.State.NORMAL);
                    break;
            }
            m_licenseActivator.SetMessage(l_message, l_result ? StatusConfigurator.State.ERROR : StatusConfigurator.State.NORMAL);
        }

        private void ResetErrorDisplay()
        {
            m_licenceController.SetMessage(string.Empty, StatusConfigurator.State.NORMAL);
            m_licenseActivator.SetMessage(string.Empty, StatusConfigurator.State.NORMAL);
        }
       
        private void ChangeMode(LicenseType p_type)
        {
            // The current licence is disposed before Init switches the service to the new type.
            m_validator.Service.DisposeLicense();
            m_validator.Service.Init(p_type);
            if (p_type == LicenseType.MachineOnline || p_type == LicenseType.MachineOffline)
            {
                // For the machine types the licence is checked at once. If the check fails, the
                // messages are cleared; if it passes, the current display is left as it is.
                if (!m_validator.Service.CheckLicense()) // Keep refresh error
                {
                    ResetErrorDisplay();
                }
            }

            // Fill settings for later
            ServiceSettings l_settings = LicenseServiceManager.Instance.GetSettings(m_validator.Service.LicenseName);
            // The enum is stored as its int value, which InitService compares against -1 when it
            // next reads these settings.
            l_settings.mode = (int)p_type; 
            LicenseServiceManager.Instance.SetSettings(l_settings.tag, l_settings);
            LicenseServiceManager.Instance.SaveConfiguration();
        }

        #region "MachineOnline"

        private void DesactivateNodelockOnline()
        {
            bool l_result = m_validator.Service.DeactivateNodelockOnlineLicense();
            HandleError(l_result);
            if (l_result)
            {
                // The service is re-initialised only after a successful deactivation. On failure
                // it keeps its state, and HandleError has already updated the messages.
                m_validator.Service.Init(LicenseType.MachineOnline);
            }
        }

        #endregion

        #region "MachineOffline"

        private void DesactivateNodelockOffline(string p_path)
        {
            bool l_result = m_validator.Service.DeactivateNodelockOfflineLicense(p_path);
            HandleError(l_result);
            if (l_result)
            {
                // Offline deactivation also re-initialises the service as MachineOnline, the same
                // type the online path uses.
                m_validator.Service.Init(LicenseType.MachineOnline);
            }
        }

        #endregion

        #region "Floating"

        private void DesactivateFloatingLicense()
        {
            bool l_result = m_validator.Service.DeactivateFloatingLicense();
            HandleError(l_result);
            if (l_result)
            {
                m_validator.Service.Init(LicenseType.Floating);
            }
        }

        private void ForceRefresh()
        {
            // Only a false result from CheckGenuineOnline changes the messages here.
            bool l_result = m_validator.Service.CheckGenuineOnline();
            HandleError(l_result);
        }

        #endregion

        #region "Activator"

        private void ActivateKey(string p_key)
        {
            bool l_result = m_validator.Service.ActivateProduct(p_key);
            HandleError(l_result);
        }

        private bool CheckKeyFormat(string p_key)
        {
            return KeyActivation.IsKeyFormatValid(p_key);
        }

        private void GenerateActivationRequestFile(string p_path, KeyActivation p_key)
        {
            // The key is saved first, and the request file is written only if that save succeeds.
            // A failure at either step reaches HandleError as a single false result.
            bool l_result = m_validator.Service.SaveProductKey(p_key.Key);
            if (l_result)
            {
                l_result = m_validator.Service.GenerateActivationRequest(p_path);
            }
            HandleError(l_result);
        }

        private void ActivateFile(FileActivation p_fileActivation, KeyActivation p_key)
        {
            // Switching to MachineOffline disposes the loaded licence and persists the offline
            // mode. The key is then saved, and the file activation runs only if that save
            // succeeded.
            ChangeMode(LicenseType.MachineOffline);

            bool l_result = m_validator.Service.SaveProductKey(p_key.Key);
            if (l_result)
            {
                 l_result = m_validator.Service.ActivateProduct(p_fileActivation);
            }
            HandleError(l_result);
        }

        private async void ActivateFloatingLicense(ServerActivation p_server)
        {
            // An invalid server entry is ignored silently: no message is shown and no settings are
            // saved.
            if (!p_server.IsValid)
                return;

            // The address and port are saved before the activation is awaited. They are therefore
            // kept even when activation fails, and InitService restores them into the activator
            // next time.
            ServiceSettings l_settings = LicenseServiceManager.Instance.GetSettings(m_validator.Service.LicenseName);
            l_settings.server = p_server.Address;
            l_settings.port = p_server.Port.ToString();
            LicenseServiceManager.Instance.SetSettings(l_settings.tag, l_settings);
            LicenseServiceManager.Instance.SaveConfiguration();

            // Because the method is async void, control returns to the caller at this await, and
            // HandleError runs when the activation finishes.
            bool l_result = await m_validator.Service.ActivateProductAsync(p_server.Address, p_server.Port.ToString());
            HandleError(l_result);
        }

        #endregion

        private void HandleError(bool p_result)
        {
            // Only failures are handled here. The service's Error text goes to the Unity console,
            // and both views' messages are rebuilt from the current status and error code.
            if (!p_result)
            {
                Debug.LogError("[LicenseWizard] " + m_validator.Service.Error);
                RefreshErrorDisplay();
            }
        }

        /// <summary>
        /// Return True when message isn't empty
        /// </summary>
        /// <param name="p_errorCode"></param>
        /// <param name="p_errorMessage"></param>
        /// <returns></returns>
        private bool TryGetErrorMessage(int p_errorCode, out string p_errorMessage)
        {
            // Code 0 is the only no-error case; it returns false with an empty message. Every
            // other code returns true, and codes not listed fall back to a generic message naming
            // the validator's support address.
            switch (p_errorCode)
            {
                case 0:
                    p_errorMessage = string.Empty;
                    return false;
                case 2053:
                    p_errorMessage = "No more license tokens available from the server, please contact your IT";
                    break;
                case 4097:
                    p_errorMessage = "Activation key entered is in an invalid format. Please check and try again.";
                    break;
                case 0x14: //20
                    p_errorMessage = "Activation key is not recognized. Please check the key or contact " + m_validator.SupportMail + " for assistance.";
                    break;
                case 1052:
                    p_errorMessage = "Can't read MAC address. There are network adapters on the system that are disabled.";
                    break;
                case 1041:
                    p_errorMessage = "It seems that you are running " + m_validator.Title + " on a virtual machine, please contact " + m_validator.SupportMail;
                    break;
                default:
                    p_errorMessage = "Error occured please contact " + m_validator.SupportMail;
                    break;
            }
            return true;
        }
    }
}
