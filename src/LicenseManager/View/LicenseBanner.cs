/*
 * Shows one license's title and status message on a banner, and switches its NORMAL, WARNING or
 * ERROR look through a StatusConfigurator. The banner follows a LicenseValidator: OnEnable applies
 * its current status if it is already initialized, then subscribes to StateChanged, and OnDisable
 * unsubscribes. Two public methods either ask the validator's service for an online check or
 * launch an external license manager program found through the registry.
 */
using LicenseManager.Core;
using Microsoft.Win32;
using TMPro;
using UnityEngine;

namespace LicenseManager.View
{
    public class LicenseBanner : MonoBehaviour
    {
        [Header("Configuration")]
        [Tooltip("Specify License validator asset associated to wanted product (can be imported via package samples)." +
                 " Make sure this asset is referenced in a LicenseChecker object living in your scene as well.")]
        [SerializeField]
        private LicenseValidator m_licenseValidator = null;

        [Header("UI References")]
        [SerializeField]
        protected TextMeshProUGUI m_titleLabel;
        [SerializeField]
        private TextMeshProUGUI m_messageLabel;
        [SerializeField]
        private StatusConfigurator m_viewConfigurator;

        /// <summary>
        /// Applying the current status before subscribing covers a validator that finished
        /// initializing before this banner was enabled. Without it, the labels stay unset until the
        /// next StateChanged.
        /// </summary>
        void OnEnable()
        {
            if (m_licenseValidator.Initialized)
            {
                OnStateChanged(m_licenseValidator.Status);
            }
            m_licenseValidator.StateChanged += OnStateChanged;
        }

        /// <summary>
        /// Pairs with the subscription in OnEnable, so a disabled banner stops updating and
        /// re-enabling does not attach a second handler.
        /// </summary>
        private void OnDisable()
        {
            m_licenseValidator.StateChanged -= OnStateChanged;
        }

        /// <summary>
        /// Looks up the install location under a fixed key, first in LocalMachine and then in
        /// CurrentUser. It starts the program through the shell in the stored working directory and
        /// passes the validator's Title as the command-line arguments. Every failure is only logged
        /// with Debug.LogError.
        /// </summary>
        public void OpenLicenseManagerStandalone()
        {
            Debug.Log($"[LicenseBanner - {m_licenseValidator.Title}] Opening License manager standalone");

            const string KEY = @"SOFTWARE\ZenreNix\LSLicenseManager";

            using (RegistryKey l_key = Registry.LocalMachine.OpenSubKey(KEY) ?? Registry.CurrentUser.OpenSubKey(KEY))
            {
                if (l_key != null)
                {
                    var l_processPath = l_key.GetValue("executable").ToString();
                    var l_workingDir = l_key.GetValue("directory").ToString();

                    // The executable path and the working directory must both be non-empty; if
                    // either is empty, an error is logged and nothing is started.
                    if (!string.IsNullOrEmpty(l_processPath) && !string.IsNullOrEmpty(l_workingDir))
                    {
                        var l_processInfo = new System.Diagnostics.Process();
                        l_processInfo.StartInfo.UseShellExecute = true;
                        l_processInfo.StartInfo.FileName = l_processPath;
                        l_processInfo.StartInfo.WorkingDirectory = l_workingDir;
                        l_processInfo.StartInfo.Arguments = m_licenseValidator.Title;

                        var l_started = l_processInfo.Start();
                        if (l_started)
                        {
                            Debug.Log($"[LicenseBanner - {m_licenseValidator.Title}] Standalone successfully opened");
                        }
                        else
                        {
                            Debug.LogError($"[LicenseBanner - {m_licenseValidator.Title}] Failed to open standalone");
                        }
                    }
                    else
                    {
                        Debug.LogError($"[LicenseBanner - {m_licenseValidator.Title}] OpenLicenseManagerStandalone - Missing paths in registry!");
                    }
                }
                else
                {
                    Debug.LogError($"[LicenseBanner - {m_licenseValidator.Title}] OpenLicenseManagerStandalone - Not installed");
                }
            }
        }

        /// <summary>
        /// Changes no labels itself; the banner only updates when the validator raises
        /// StateChanged.
        /// </summary>
        public void RefreshLicense()
        {
            m_licenseValidator.Service.CheckGenuineOnline();
        }

        /// <summary>
        /// Chooses the message and visual state from the status reason. The five listed reasons use
        /// fixed texts: four of them give ERROR and REMAINING_DAYS gives WARNING.
        /// </summary>
        private void UpdateStatus(LicenseStatus p_status)
        {
            string col_message;
            switch (p_status.reason)
            {
                case LicenseReason.MISSING_MANDATORY:
                    col_message = "Your license is not valid";
                    m_viewConfigurator.ApplyState(StatusConfigurator.State.ERROR);
                    break;
                case LicenseReason.START_INVALID:
                    col_message = "Your license start date is after the current date";
                    m_viewConfigurator.ApplyState(StatusConfigurator.State.ERROR);
                    break;
                case LicenseReason.EXPIRED:
                    col_message = "Your license is expired. Please update your plan";
                    m_viewConfigurator.ApplyState(StatusConfigurator.State.ERROR);
                    break;
                case LicenseReason.UNTRUSTED:
                    col_message = "Your license required an internet connection";
                    m_viewConfigurator.ApplyState(StatusConfigurator.State.ERROR);
                    break;
                case LicenseReason.REMAINING_DAYS:
                    col_message = "Your license will expire soon.";
                    m_viewConfigurator.ApplyState(StatusConfigurator.State.WARNING);
                    break;
                default:
                    {
                        // Any other reason shows the service's Error text. A status state of ERROR
                        // always gives ERROR. Otherwise an empty error text gives NORMAL and a
                        // non-empty one gives WARNING; for example, state VALID with error
                        // "timeout" yields WARNING.
                        col_message = m_licenseValidator.Service.Error;
                        var col_state = p_status.state == LicenseState.ERROR ? StatusConfigurator.State.ERROR : string.IsNullOrEmpty(col_message) ? StatusConfigurator.State.NORMAL : StatusConfigurator.State.WARNING;
                        m_viewConfigurator.ApplyState(col_state);
                    }
                    break;
            }

            m_messageLabel.text = col_message;
        }

        private void OnStateChanged(LicenseStatus p_status)
        {
            // The title is rewritten on every change, before the status text and state are
            // applied.
            m_titleLabel.text = m_licenseValidator.Title;
            UpdateStatus(p_status);
        }
    }
}
