/*
 * License pairs a Customer and a ValidityTime with the names of the tokens it grants, and answers
 * whether a Requirement is met. HasTokens needs every listed token, while HasMandatory needs only
 * those flagged mandatory. Both treat a requirement with no tokens as unmet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LicenseManager.Core
{
    internal class License
    {
        private readonly Customer m_customer;
        private readonly ValidityTime m_validityTime;
        private readonly string[] m_tokens;

        public Customer Customer => m_customer;

        public ValidityTime ValidityTime => m_validityTime;

        public IEnumerable<string> Tokens => m_tokens;

        public bool IsStartDateValid => m_validityTime.StartDate.Date <= DateTime.Today;

        public bool IsRemainingDateValid => m_validityTime.RemainingDays >= 0;

        internal License(Customer p_customer, ValidityTime p_validityTime, IEnumerable<string> p_tokens)
        {
            m_customer = p_customer;
            m_validityTime = p_validityTime;
            // An array argument is kept as it is; any other sequence is copied into a new array
            // once.
            m_tokens = p_tokens as string[] ?? p_tokens.ToArray();
        }

        internal bool HasMandatory(Requirement p_requirement)
        {
            // If the list is non-empty but no token is mandatory, All over the empty filtered set
            // returns true.
            return p_requirement.Tokens.Any()
                   && p_requirement.Tokens
                       .Where(p_token => p_token.Mandatory)
                       .All(p_token => m_tokens.Contains(p_token.Name));
        }

        internal bool HasTokens(Requirement p_requirement)
        {
            return p_requirement.Tokens.Any()
                   && p_requirement.Tokens
                       .All(p_token => m_tokens.Contains(p_token.Name));
        }

        internal bool HasToken(string p_name)
        {
            // string.Equals is an ordinal, case-sensitive comparison.
            return m_tokens.Any(p_token => p_token.Equals(p_name));
        }
    }
}
