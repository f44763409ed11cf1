/*
 * Starts up and shuts down the configured license validators and turns their combined state into
 * one bool event. Start prepares a License.log path under the user's LocalLow folder for the
 * company and product. It then subscribes to each validator's StateChanged, registers each service
 * with the shared LicenseServiceManager, and finally initializes all services. Every state change
 * recomputes the overall result. OnDestroy saves the manager's configuration, and
 * OnApplicationQuit unsubscribes and disposes the services.
 */
using LicenseManager.Core;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace LicenseManager.View
{
    public class LicenseChecker : MonoBehaviour
    {
        [Header("Licenses Data")]
        [SerializeField]
        private LicenseValidator[] m_licenses;

        [Header("Events")]
        [SerializeField]
        private LicenseEvent m_licenseValidated;

        private LogFile m_log;

        private bool m_sceneHaveBeenLoaded;

        public LicenseEvent LicenseValidated { get => m_licenseValidated; }

        /// <summary>
        /// A concrete subclass of UnityEvent&lt;bool&gt; so the event can be serialized and wired
        /// in the inspector. Its argument is true when no validator reports ERROR or UNKNOWN.
        /// </summary>
        [Serializable]
        public class LicenseEvent: UnityEvent<bool>
        {
        }

        void Start()
        {
            Initialize();
        }

        void OnDestroy()
        {
            LicenseServiceManager.Instance.SaveConfiguration();
        }

        private void OnApplicationQuit()
        {
            DisposeLicenses();
        }

        private void Initialize()
        {
            // The path is built by hand from the user profile, for example
            // <profile>/Appdata/LocalLow/<company>/<product>. The folder is created if absent
            // before LogFile.Initialise receives a file path inside it.
            var col_logParentDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Appdata", "LocalLow", Application.companyName, Application.productName);
            if (!Directory.Exists(col_logParentDir))
            {
                Directory.CreateDirectory(col_logParentDir);
            }

            LogFile.Initialise(Path.Combine(col_logParentDir, "License.log"));

            if (m_log != null)
            {
                LogFile.Write("License Information");
                LogFile.Write("Application - " + Application.productName);
                LogFile.Write("Version     - " + Application.version);
                LogFile.Write("");
            }

            // Subscribing before InitService means a state change raised while the service is
            // being created is already handled here. Every service is registered before
            // InitServices runs.
            foreach (var col_license in m_licenses)
            {
                col_license.StateChanged += UpdateLicenseState;
                var l_service = col_license.InitService();
                LicenseServiceManager.Instance.RegisterService(l_service);
            }

            LicenseServiceManager.Instance.InitServices(false);
            Debug.Log("[LicenseManagerPackage] Services registered and initialized");
        }

        private void DisposeLicenses()
        {
            foreach (var col_license in m_licenses)
            {
                col_license.StateChanged -= UpdateLicenseState;

            }

            LicenseServiceManager.Instance.DisposeLicenses();
            Debug.Log("[LicenseManagerPackage] Services disposed");
        }

        /// <summary>
        /// The passed status is ignored; the result is recomputed from all validators. Any UNKNOWN
        /// suppresses the event. Otherwise any ERROR gives false and everything else gives true;
        /// for example, VALID, ERROR, VALID invokes LicenseValidated with false.
        /// </summary>
        private void UpdateLicenseState(LicenseStatus p_status)
        {
            LicenseState l_currentState;
            if (m_licenses.Any(p_license => p_license.Status.state == LicenseState.UNKNOWN))
            {
                l_currentState = LicenseState.UNKNOWN;
            }
            else
            {
                if (m_licenses.Any(p_license => p_license.Status.state == LicenseState.ERROR))
                {
                    l_currentState = LicenseState.ERROR;
                }
                else
                {
                    l_currentState = LicenseState.VALID;
                }

            }

            if (l_currentState != LicenseState.UNKNOWN)
            {
                Debug.Log($"[LicenseChecker] Current license state : {l_currentState}");
                OnLicenseValidated(l_currentState == LicenseState.VALID);
            }
        }

        private void OnLicenseValidated(bool p_value)
        {
            m_licenseValidated.Invoke(p_value);
        }
    }
}
