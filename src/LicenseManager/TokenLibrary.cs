/*
 * Holds the inspector-edited list of license tokens. On enable it indexes the list by name and
 * builds the Requirement that marks each token mandatory or not. Validators use the index to
 * display tokens and the requirement to judge licenses.
 */
using LicenseManager.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LicenseManager
{
    [Serializable]
    public class TokenDisplay
    {
        public string Name;
        public bool Mandatory;
        public string DisplayedName;
        public string Description;
        public UnityEngine.Sprite Icon;
        public bool Show;
    }

    [CreateAssetMenu(menuName = "GARTATRO/License/Token library", fileName = "LicenseTokenLibrary")]
    public class TokenLibrary : ScriptableObject
    {
        #region Editor Data
        [SerializeField]
        private List<TokenDisplay> m_data = null;

        #endregion

        #region Data
        private Dictionary<string, TokenDisplay> m_library = null;
        private Requirement m_requirement = null;
        #endregion

        #region Propertues

        public IEnumerable<TokenDisplay> Tokens => m_data;
        /// <summary>
        /// Returns null for unknown names instead of throwing.
        /// </summary>
        public TokenDisplay this[string p_name] => m_library.ContainsKey(p_name) ? m_library[p_name] : null;
        internal Requirement Requirement => m_requirement;

        #endregion

        private void OnEnable()
        {
            if (m_data == null)
                m_data = new List<TokenDisplay>();

            // ToDictionary throws if two entries share a name, so names must be unique.
            m_library = m_data.ToDictionary(p_token => p_token.Name);

            m_requirement = new Requirement(m_data.Select(p_token => new Token { Name = p_token.Name, Mandatory = p_token.Mandatory }));
        }
    }
}
