/*
 * Fills text fields with one license's customer name, company, email, expiration date and
 * remaining days. The token library it receives is not used, and Init does nothing, so a color
 * theme has no effect on this view.
 */
using LicenseManager.Core;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace LicenseManager.View
{
    public class LicenseDetails : LicenseViewer
    {
        [SerializeField]
        private TMP_Text m_name;
        [SerializeField]
        private TMP_Text m_email;
        [SerializeField]
        private TMP_Text m_company;
        [SerializeField]
        private TMP_Text m_expirationDate;
        [SerializeField]
        private TMP_Text m_remainingDays;

        internal override void UpdateLicenseInfo(LicenseBase.LicenseDefinition p_license, TokenLibrary p_tokens)
        {
            ClearFields();

            var l_validityTime = p_license.GetValidityTime();
            // Uses a fixed day, month, year order; the '/' in a custom format is replaced by the
            // current culture's date separator.
            m_expirationDate.text = l_validityTime.Expiration.ToString("dd/MM/yyyy");

            var l_remainingDays = l_validityTime.RemainingDays;
            // Negative remaining days show "Expired". Zero or more days are printed as an
            // invariant-culture number, so 0 still shows "0".
            m_remainingDays.text = l_remainingDays < 0 ? "Expired" : l_remainingDays.ToString(CultureInfo.InvariantCulture);

            m_name.text = p_license.CustomerName;
            m_company.text = p_license.CustomerCompany;
            m_email.text = p_license.CustomerEmail;
        }

        public override void Init(ColorTheme p_colorTheme)
        {
        }

        private void ClearFields()
        {
            m_name.text = string.Empty;
            m_company.text = string.Empty;
            m_email.text = string.Empty;
            m_expirationDate.text = string.Empty;
            m_remainingDays.text = string.Empty;
        }
    }
}
