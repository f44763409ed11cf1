/*
 * Provides one shared license manager for the LicenseInteract format, created lazily on first
 * access to Instance. The constructor can enable license logging from a player preference. In the
 * editor it then initialises the service from the installed license, checks that license and logs
 * its state. In a build it initialises machine-online licensing instead.
 */
using System;
using LicenseManager;
using LicenseManager.Core;
using UnityEngine;

namespace Interact.LicenseManager 
{
    /// <summary>
    /// Base module for license manager in order to use our license format.
    /// </summary>
    internal class InteractLicenseManager : global::LicenseManager.Core.LicenseManager<LicenseInteract> 
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safe mode runs the factory only once, even when
        /// Instance is first read from several threads.
        /// </summary>
        private static readonly Lazy<InteractLicenseManager> LAZY = new Lazy<InteractLicenseManager>(() => new InteractLicenseManager());
        public static InteractLicenseManager Instance { get { return LAZY.Value; } }

        public InteractLicenseManager() 
        {
            // GetInt returns 0 for a missing key, so logging stays off unless the preference is
            // set to exactly 1.
            if (PlayerPrefs.GetInt("Interact.LogLicenseInfo") == 1)
            {
                LogFile.Initialise("ZENRENIX", "Interact.lic");
            }

            // In the editor, use the installed license without configuration.
            if (Application.isEditor) 
            {
                service.InitWithoutConfig(null);

                // If no license has been found
                if (!ServiceInitialized) 
                {
                    // Returning here skips CheckLicense and LogLicenseInfo when the service did
                    // not initialise.
                    Debug.LogError("No installed license found. Please install one.");
                    return;
                }

                service.CheckLicense();

                LogLicenseInfo();
            } 
            else 
            {
                // Build
                service.Init(LicenseType.MachineOnline); // In build, we want to use online licensing
            }
        }

        private void LogLicenseInfo() 
        {
            if (service.IsLicenseValid) 
            {
                int days = service.LicenseDefinition.GetValidityTime().RemainingDays;

                // Fewer than 30 remaining days only produces the warning. At 30 days or more the
                // license type is logged; a type not listed in the switch is logged as an empty
                // string.
                if (days < 30) 
                {
                    Debug.LogWarning($"[INTERACT] Your license will expire in {days}. Open license manager " + "to get more information about your license.");
                } 
                else 
                {
                    string licenseType = string.Empty;
                    switch (service.LicenseType) 
                    {
                        case LicenseType.Floating: licenseType = "Floating"; break;
                        case LicenseType.MachineOnline: licenseType = "Node-locked online"; break;
                        case LicenseType.MachineOffline: licenseType = "Node-locked offline"; break;
                    }

                    Debug.Log("<color=green>License activated and valid (" + licenseType + ")</color>");
                }
            } 
            else 
            {
                Debug.LogError("[INTERACT] No license activated. Please open license manager to activate one.");
            }
        }

        protected override void InitWithConfigFailed() 
        {
            // Override that reports the service's error text as a warning when initialising from
            // the configuration fails.
            Debug.LogWarning($"Failed to initialise license service with given XML.\n<color=red>{service.Error}</color>");
        }
    }
}
