/*
 * Keeps one process-wide registry of license services keyed by license name and drives them as a
 * group. Services are registered first. InitServices then loads the saved settings and initializes
 * each uninitialized service with the setting whose tag equals its name, then checks the service
 * and verifies its library checksum. Later calls check, drop leases, dispose or save settings
 * across every registered service, and the events report when each step completes.
 */
using LicenseManager.Core;
using LicenseManager.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LicenseManager
{
    /// <summary>
    /// License Manager class. Gate into LicenseManager. Need to register service class.
    /// </summary>
    class LicenseServiceManager
    {
        #region Delegate
        public event Action OnAllServicesInitComplete;
        public event Action<bool> OnAllServicesCheckLicenseComplete;
        public event Action OnAllServicesDisposeComplete;
        public event Action<ILicenseService> OnServiceInitComplete;
        #endregion

        #region Const/Readonly
        /// <summary>
        /// Lazy creation makes the single instance on first access to Instance, and Lazy&lt;T&gt;'s
        /// default mode lets only one thread run the factory.
        /// </summary>
        private static readonly Lazy<LicenseServiceManager> LAZY = new Lazy<LicenseServiceManager>(()=>new LicenseServiceManager());
        #endregion

        #region Data
        private readonly Dictionary<string, ILicenseService> m_registeredServices = new Dictionary<string, ILicenseService>();
        /// <summary>
        /// Settings are keyed by tag. Each InitServices call replaces the whole dictionary, so
        /// entries set earlier through SetSettings are discarded at that point.
        /// </summary>
        private Dictionary<string, ServiceSettings> m_settings = new Dictionary<string, ServiceSettings>();
        #endregion

        #region Properties
        public static LicenseServiceManager Instance => LAZY.Value;
        public Dictionary<string, ILicenseService> Services => m_registeredServices;
        #endregion

        #region Public Methods
        public void RegisterService(ILicenseService p_service)
        {
            // A second service with the same LicenseName is ignored, so the first registration
            // wins.
            if (!m_registeredServices.ContainsKey(p_service.LicenseName))
            {
                m_registeredServices.Add(p_service.LicenseName, p_service);
            }
        }

        public void InitServices(bool p_dropLeaseAfterCheck = false)
        {
            ServiceSettings[] settings = Configuration.LoadServices();
            // ToDictionary throws if two loaded settings share a tag, and the lookup below throws
            // KeyNotFoundException when no setting carries a service's name.
            m_settings = settings.ToDictionary(p_settings => p_settings.tag);
            foreach (ILicenseService service in Services.Values)
            {
                if (service.IsInitialized)
                {
                    continue;
                }

                LicenseType type = service.InitWithConfig(m_settings[service.LicenseName], null );
                service.CheckLicense();

                if (type == LicenseType.Floating && p_dropLeaseAfterCheck)
                {
                    service.DropLease();
                }

                // When a checksum fails, that service is disposed and the method returns at once,
                // so later services stay uninitialized and OnAllServicesInitComplete is not
                // raised.
                if(!service.ControlLibraryChecksum())
                {
                    service.DisposeLicense();
                    return;
                }

                OnServiceInitComplete?.Invoke(service);
            }

            OnAllServicesInitComplete?.Invoke();
        }

        public void CheckLicenses()
        {
            List<bool> results = new List<bool>();
            foreach (ILicenseService service in Services.Values)
            {
                // Every service is checked before the results are combined, so one failure does
                // not skip the remaining checks; with no services the list is empty and true is
                // reported.
                results.Add(service.CheckLicense());
            }

            bool errorOccured = results.Any(p => !p);
            if(errorOccured)
            {
                OnAllServicesCheckLicenseComplete?.Invoke(false);
                return;
            }
            OnAllServicesCheckLicenseComplete?.Invoke(true);
        }

        public void DropLeases()
        {
            foreach (ILicenseService service in Services.Values)
            {
                if (service.LicenseType == LicenseType.Floating)
                {
                    service.DropLease();
                }
            }
        }

        public void DisposeLicenses()
        {
            foreach (ILicenseService service in Services.Values)
            {
                service.DisposeLicense();
            }
            OnAllServicesDisposeComplete?.Invoke();
        }

        public ServiceSettings GetSettings(string p_serviceName)
        {
            return m_settings[p_serviceName];
        }

        public void SetSettings(string p_serviceName, ServiceSettings p_settings)
        {
            m_settings[p_serviceName] = p_settings;
        }

        public void SaveConfiguration()
        {
            Configuration.SaveServicesSettings(m_settings.Values);
        }

        #endregion
    }
}
