/*
 * A launcher tab page that shows the license status as an icon on its tab button. While the page
 * is shown, it hides the launcher's license buttons. Each license state change re-evaluates the
 * icon. On disable, the buttons are shown again and made interactable only when the license is
 * valid.
 */
using LicenseManager;
using LicenseManager.View;
using GARTATRO.XRSuite.UI;
using UnityEngine;

namespace XRTwin
{
    public class LicensePage : TabViewPage
    {
        [SerializeField] private XRApplication m_application;
        [SerializeField] private Sprite m_warning;
        [SerializeField] private Sprite m_error;

        [SerializeField] private WizardFactory m_factory;

        /// <summary>
        /// Found in a parent during Awake. OnEnable and OnDisable use it, so the page must sit
        /// under a LauncherController.
        /// </summary>
        private LauncherController m_launcher = null;

        void Awake()
        {
            // The subscription is removed in OnDestroy, so the license manager keeps no handler
            // for a destroyed page.
            m_application.License.StateChanged += OnLicenseChanged;

            m_application.ApplyUiAppearance(transform);
            // Reapplies the UI appearance to the factory's content after each refresh, since newly
            // built elements would not have it.
            m_factory.Refreshed += () => { m_application.ApplyUiAppearance(m_factory.transform); };

            m_launcher = GetComponentInParent<LauncherController>();
        }

        private void OnEnable()
        {
            foreach (var buttonLicense in m_launcher.ButtonLicenses)
            {
                buttonLicense.button.gameObject.SetActive(false);
            }
        }

        private void OnDisable()
        {
            foreach (var buttonLicense in m_launcher.ButtonLicenses)
            {
                buttonLicense.button.gameObject.SetActive(true);
                // The interactable state follows only whether the license state is VALID, whatever
                // the reason.
                var licenseValid = m_application.License.Status.state == LicenseState.VALID;
                m_launcher.SetInteractableButtonFromLicence(buttonLicense, licenseValid);
            }
        }

        private void OnDestroy()
        {
            m_application.License.StateChanged -= OnLicenseChanged;
        }

        /// <summary>
        /// Valid with reason NONE, UNVERIFIED or MISSING_TOKEN clears the icon. ERROR shows the
        /// error icon. Valid with REMAINING_DAYS falls past the first check and shows the warning.
        /// Any other combination leaves the current icon as it is.
        /// </summary>
        private void InitLicenseStatus()
        {
            var licenseManager = m_application.License;
            if (licenseManager.Status.state == LicenseState.VALID)
            {
                if (licenseManager.Status.reason == LicenseReason.NONE ||
                    licenseManager.Status.reason == LicenseReason.UNVERIFIED ||
                    licenseManager.Status.reason == LicenseReason.MISSING_TOKEN)
                {
                    TabButton.SetRightIcon(null);
                    return;
                }
            }

            if (licenseManager.Status.state == LicenseState.ERROR)
            {
                TabButton.SetRightIcon(m_error);
            }
            else if (licenseManager.Status.state == LicenseState.VALID &&
                     licenseManager.Status.reason == LicenseReason.REMAINING_DAYS)
            {
                TabButton.SetRightIcon(m_warning);
            }
        }

        /// <summary>
        /// The status argument is not used; the icon is recomputed from the license manager's
        /// current status.
        /// </summary>
        private void OnLicenseChanged(LicenseStatus p_state)
        {
            InitLicenseStatus();
        }
    }
}
