/*
 * Holds one license's service and turns its state into a LicenseStatus for the rest of the
 * program. A concrete subclass picks the license wrapper. InitService must run after each enable,
 * before any property or details call that reads the service. It also subscribes to the service,
 * so every status change recomputes Status and raises StateChanged. The inspector fields set the
 * header title, the remaining-days warning threshold and the token library whose requirement
 * decides which tokens a license must have.
 */
using LicenseManager.Core;
using LicenseManager.Utilities;
using System;
using UnityEngine;

namespace LicenseManager
{
    public class LicenseValidator : ScriptableObject
    {
        #region Event Handlers

        public event Action<LicenseStatus> StateChanged;

        #endregion

        #region Editor Data
        [SerializeField]
        private string m_title;
        [SerializeField]
        private int m_remainingDays;
        [SerializeField]
        private string m_supportMail;
        [SerializeField]
        private TokenLibrary m_tokens;
        #endregion

        #region Data
        private ILicenseService m_service = null;
        #endregion

        #region Properties

        /// <summary>
        /// Comes from the service's license name, not m_title, and like RemainingDays it needs
        /// InitService to have run.
        /// </summary>
        public string Title => m_service.LicenseName;
        public string SupportMail => m_supportMail;
        public LicenseStatus Status { get; private set; }
        public bool Initialized => m_service?.IsInitialized ?? false;
        public int RemainingDays => m_service.LicenseDefinition.GetValidityTime().RemainingDays;
        internal ILicenseService Service => m_service;
        internal TokenLibrary Tokens => m_tokens;
        #endregion

        private void OnEnable()
        {
            // Starts as ERROR with no reason and drops any service, since the asset may be
            // re-enabled; Status stays this way until the service reports a change.
            Status = new LicenseStatus { state = LicenseState.ERROR, reason = LicenseReason.NONE };
            m_service = null;
        }

        private void OnDisable()
        {
            if (m_service != null)
            {
                m_service.StatusChanged -= OnLicenseStatusChanged;
            }
        }

        #region Public Methods
        public string GetDetails()
        {
            return GetDetails(m_service.LicenseDefinition, m_tokens.Requirement);
        }

        public bool HasToken(string p_tokenName)
        {
            // A token counts only when it is enabled and its name matches exactly, using ordinal,
            // case-sensitive string equality.
            foreach (LicenseBase.Token token in m_service.LicenseDefinition.Tokens)
            {
                if (token.Enabled && token.Name == p_tokenName)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Internal Methods

        internal ILicenseService InitService()
        {
            m_service = InstantiateService();
            // This subscription is what keeps Status current, and OnDisable removes the handler.
            m_service.StatusChanged += OnLicenseStatusChanged;
            return m_service;
        }

        /// <summary>
        /// Each subclass overrides this to choose the license wrapper; the base version throws.
        /// </summary>
        internal virtual LicenseBase InstantiateWrapper() => throw new NotImplementedException();
        #endregion

        #region Utilities
        private ILicenseService InstantiateService() => new LicenseService(InstantiateWrapper());
        private void RefreshStatus()
        {
            Status = ComputeStatus(m_service, m_tokens.Requirement);
            OnStateChanged(Status);
        }

        private string GetDetails(LicenseBase.LicenseDefinition p_license, Requirement p_requirement)
        {
            ValidityTime ValidityTime = p_license.GetValidityTime();
            string Text = ValidityTime.RemainingDays.ToString();
            string EndTime = ValidityTime.Expiration.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Remaining days below -10000 are shown as Unknown for both the day count and the end
            // date. For example, -20000 prints Unknown while -5 prints -5.
            if (ValidityTime.RemainingDays < -10000)
            {
                Text = "Unknown";
                EndTime = "Unknown";
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder(m_title + " LICENSE DETAILS");
            sb.AppendLine($"\t- Is Valid : {Status.state == LicenseState.VALID}");
            sb.AppendLine($"\t- Is Remaining Date Valid : {p_license.IsRemainingDateValid()}");
            sb.AppendLine($"\t- Is Start Date Valid : {p_license.IsStartDateValid()}");
            sb.AppendLine($"\t- Has Mandatory Token : {p_license.HasMandatory(p_requirement)}");
            sb.AppendLine("\t- Customer : " + p_license.CustomerEmail);
            sb.AppendLine("\t- Company : " + p_license.CustomerCompany);
            sb.AppendLine("\t- End date : " + EndTime);
            sb.AppendLine("\t- Remaining days :" + Text);
            sb.AppendLine("\t- Tokens : ");
            foreach (LicenseBase.Token token in p_license.Tokens)
            {
                // Tokens missing from the library get null from its indexer and are left out of
                // the list.
                TokenDisplay informations = m_tokens[token.Name];
                if (informations != null)
                {
                    sb.AppendLine($"\t\t• {informations.DisplayedName} - enabled : {token.Enabled}");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Checks run in priority order and the first match wins. The ERROR cases are expiry, a bad
        /// start date, an activated-but-invalid return and missing mandatory tokens. The VALID
        /// cases with a reason are a warning return, few remaining days and HasTokens failing. For
        /// example, a warning return with 3 days left and a threshold of 10 yields
        /// VALID/UNVERIFIED, not REMAINING_DAYS.
        /// </summary>
        private LicenseStatus ComputeStatus(ILicenseService p_service, Requirement p_requirement)
        {
            LicenseStatus status = new LicenseStatus { state = LicenseState.ERROR, reason = LicenseReason.NONE };
            // A service whose license is not activated keeps the initial ERROR with reason NONE
            // and writes no details to the log.
            if (p_service.IsLicenseActivated)
            {
                LicenseBase.LicenseDefinition license = p_service.LicenseDefinition;
                ValidityTime ValidityTime = license.GetValidityTime();

                if (!license.IsRemainingDateValid())
                {
                    status.state = LicenseState.ERROR;
                    status.reason = LicenseReason.EXPIRED;
                }
                else if (!license.IsStartDateValid())
                {
                    status.state = LicenseState.ERROR;
                    status.reason = LicenseReason.START_INVALID;
                }
                else if (p_service.LicenseState == LicenseBase.LicenseReturn.LicenseActivatedButInvalid)
                {
                    status.state = LicenseState.ERROR;
                    status.reason = LicenseReason.UNTRUSTED;
                }
                else if (!license.HasMandatory(p_requirement))
                {
                    status.state = LicenseState.ERROR;
                    status.reason = LicenseReason.MISSING_MANDATORY;
                }
                else if (p_service.LicenseState == LicenseBase.LicenseReturn.LicenseActivatedButWarning)
                {
                    status.state = LicenseState.VALID;
                    status.reason = LicenseReason.UNVERIFIED;
                }
                else if (ValidityTime.RemainingDays <= m_remainingDays)
                {
                    status.state = LicenseState.VALID;
                    status.reason = LicenseReason.REMAINING_DAYS;
                }
                else if (!license.HasTokens(p_requirement))
                {
                    status.state = LicenseState.VALID;
                    status.reason = LicenseReason.MISSING_TOKEN;
                }
                else
                {
                    status.state = LicenseState.VALID;
                    status.reason = LicenseReason.NONE;
                }
                Debug.Log(GetDetails(license, p_requirement) ?? "");
            }
            return status;
        }

        private void OnStateChanged(LicenseStatus p_status) => StateChanged?.Invoke(p_status);
        #endregion

        #region DelegateCallbacks
        private void OnLicenseStatusChanged() => RefreshStatus();
        #endregion
    }

}
