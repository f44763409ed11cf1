/*
 * Compares what a license grants with what a requirement asks for, and sets up the license service
 * for one product type T. License keeps the granted token names as an array and matches
 * Requirement tokens against them by name. The LicenseManager constructor builds a T, wraps it in
 * a LicenseService, and subscribes to its config-failure event. It then applies the saved settings
 * when their mode is known, checks the library checksum, and disposes the license when that check
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BBCPROITool;

namespace LicenseManager.Core
{
    internal class License
    {
        private readonly Customer m_customer;
        private readonly ValidityTime m_validityTime;
        private readonly string[] m_tokens;

        public Customer Customer { get { return m_customer; } }
        public ValidityTime ValidityTime { get { return m_validityTime; } }
        public IEnumerable<string> Tokens { get { return m_tokens; } }
        /// <summary>
        /// Only dates are compared, so a license starting today counts as started whatever its
        /// start time.
        /// </summary>
        public bool IsStartDateValid { get { return m_validityTime.StartDate.Date <= DateTime.Today; } }
        /// <summary>
        /// Zero remaining days still counts as valid; only a negative value fails.
        /// </summary>
        public bool IsRemainingDateValid { get { return m_validityTime.RemainingDays >= 0; } }

        internal License(Customer p_customer, ValidityTime p_validityTime, IEnumerable<string> p_tokens)
        {
            m_customer = p_customer;
            m_validityTime = p_validityTime;
            // An array argument is reused as is; any other sequence is copied into a new array.
            m_tokens = p_tokens as string[] ?? p_tokens.ToArray();
        }

        /// <summary>
        /// Returns false for an empty requirement. When tokens exist but none is mandatory, All
        /// over the empty set gives true. With {A mandatory, B optional} and granted {A}, the
        /// result is true.
        /// </summary>
        internal bool HasMandatory(Requirement p_requirement)
        {
            return p_requirement.Tokens.Any()
                && p_requirement.Tokens.Where(p_token => p_token.Mandatory)
                                       .All(p_token => m_tokens.Contains(p_token.Name));
        }

        /// <summary>
        /// Every listed token must be granted: {A, B} against granted {A} gives false.
        /// </summary>
        internal bool HasTokens(Requirement p_requirement)
        {
            return p_requirement.Tokens.Any()
                && p_requirement.Tokens.All(p_token => m_tokens.Contains(p_token.Name));
        }

        internal bool HasToken(string p_name)
        {
            return m_tokens.Any(p_token => p_token.Equals(p_name));
        }
    }

    internal class Requirement
    {
        private readonly List<Token> m_tokens;

        public IEnumerable<Token> Tokens { get { return m_tokens; } }

        public Requirement(IEnumerable<Token> p_tokens)
        {
            m_tokens = p_tokens.ToList();
        }
    }

    abstract class LicenseManager<T> where T : LicenseBase, new()
    {
        protected bool ServiceInitialized { get { return service.IsInitialized; } }
        abstract protected void InitWithConfigFailed();

        public readonly ILicenseService service;
        public readonly string licenseName;

        /// <summary>
        /// The handler is attached before InitWithConfig so that a failure during init reaches the
        /// override, which may then run before the derived constructor's body.
        /// </summary>
        internal LicenseManager()
        {
            T license = new T();
            licenseName = license.License.ToString();
            service = new LicenseService(license);
            service.InitWithConfigFailed += InitWithConfigFailed;

            ServiceSettings serviceSettings;

            if (LoadProductConfiguration(out serviceSettings))
            {
                service.InitWithConfig(serviceSettings, null);
            }

            if (!service.ControlLibraryChecksum())
            {
                service.DisposeLicense();
                return;
            }
        }

        private bool LoadProductConfiguration(out ServiceSettings p_serviceSettings)
        {
            p_serviceSettings = Configuration.LoadConfiguration(licenseName);
            // Any other mode skips InitWithConfig, and the service stays uninitialized here.
            return p_serviceSettings.mode == ConfigLicenseMode.Standalone
                || p_serviceSettings.mode == ConfigLicenseMode.ActivationServer
                || p_serviceSettings.mode == ConfigLicenseMode.Network;
        }
    }
}
