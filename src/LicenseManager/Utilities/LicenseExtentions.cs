/*
 * Predicates over a LicenseDefinition's token list and validity dates; tokens are compared by name
 * only.
 */
using System;
using System.Linq;
using LicenseManager.Core;
using Token = LicenseManager.Core.LicenseBase.Token;
using LicenseDefinition = LicenseManager.Core.LicenseBase.LicenseDefinition;

namespace LicenseManager.Utilities
{
    internal static class LicenseExtentions
    {
        internal static bool HasMandatory(this LicenseDefinition p_definition, Requirement p_requirement)
        {
            // A requirement with no tokens fails. One with tokens but none mandatory passes,
            // because All over an empty sequence is true. Example: required A (mandatory) and B,
            // against a definition holding only A, gives true.
            return p_requirement.Tokens.Any() && p_requirement.Tokens.Where(p_token => p_token.Mandatory).All(p_token => p_definition.Tokens.Any(p_rawToken => p_rawToken.Name == p_token.Name));
        }

        internal static bool HasTokens(this LicenseDefinition p_definition, Requirement p_requirement)
        {
            // Unlike HasMandatory, every requested name must be present, so the same A-only
            // definition checked against A and B gives false.
            return p_requirement.Tokens.Any() && p_requirement.Tokens.All(p_token => p_definition.Tokens.Any(p_rawToken => p_rawToken.Name == p_token.Name));
        }

        internal static bool IsStartDateValid(this LicenseDefinition p_definition)
        {
            return p_definition.GetValidityTime().StartDate <= DateTime.Today;
        }

        internal static bool IsRemainingDateValid(this LicenseDefinition p_definition)
        {
            return p_definition.GetValidityTime().RemainingDays >= 0;
        }

        internal static bool HasToken(this LicenseDefinition p_definition, string p_name)
        {
            return p_definition.Tokens.Any(p_token => p_token.Name == p_name);
        }

        internal static Token GetToken(this LicenseDefinition p_definition, string p_name)
        {
            // Returns the first token with that name, or default(Token) when none matches.
            return p_definition.Tokens.ToList().Find(p_token => p_token.Name == p_name);
        }
    }
}
