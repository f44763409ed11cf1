/*
 * Requirement keeps its own list of Token entries, copied once from the given sequence so later
 * changes to that sequence do not affect it; License checks them by name and by mandatory flag.
 */
using System.Collections.Generic;
using System.Linq;

namespace LicenseManager.Core
{
    internal class Requirement
    {
        private readonly List<Token> m_tokens;

        public IEnumerable<Token> Tokens => m_tokens;
        public Requirement(IEnumerable<Token> p_tokens)
        {
            m_tokens = p_tokens.ToList();
        }
    }
}
