/*
 * Builds one UI entry per displayable token under a parent transform. Each entry gets a Theme
 * based on whether the license enables the token and whether the token is mandatory. Init then
 * colors the entries from a ColorTheme. Entries from a previous update are destroyed first, and
 * Init only colors entries that exist, so it has an effect only after UpdateLicenseInfo has run.
 */
using System.Collections.Generic;
using UnityEngine;
using LicenseManager.Utilities;
using LicenseManager.Core;

namespace LicenseManager.View
{
    public class LicenseTokens : LicenseViewer
    {
        [Header("ADD_ONS")]
        [SerializeField]
        private Transform m_addonParent;
        [SerializeField]
        private TokenHolder m_tokenPref;

        private List<TokenHolder> m_toggles;

        /// <summary>
        /// The list is recreated on every enable. Holders tracked before a disable are forgotten,
        /// although their objects stay under the parent until the next Clear.
        /// </summary>
        private void OnEnable()
        {
            m_toggles = new List<TokenHolder>();
        }

        internal override void UpdateLicenseInfo(LicenseBase.LicenseDefinition p_license, TokenLibrary p_tokens)
        {
            InstantiateTokens(p_license, p_tokens);
        }

        public override void Init(ColorTheme p_colorTheme)
        {
            foreach (var col_toggle in m_toggles)
            {
                var l_color = p_colorTheme.GetColor(col_toggle.State);
                col_toggle.Color = l_color;
            }
        }

        private void InstantiateTokens(LicenseBase.LicenseDefinition p_license, TokenLibrary p_tokens)
        {
            Clear();

            foreach (var col_token in p_tokens.Tokens)
            {
                if (col_token.Show)
                {
                    var col_holder = Instantiate(m_tokenPref, Vector3.zero, Quaternion.identity);
                    col_holder.transform.SetParent(m_addonParent, false);
                    col_holder.Description = col_token.Description;
                    col_holder.Text = col_token.DisplayedName;
                    col_holder.Icon = col_token.Icon;

                    // A lookup that fails in any way counts as disabled.
                    bool col_enabled = false;
                    try
                    {
                        col_enabled = p_license.GetToken(col_token.Name).Enabled;
                    }
                    catch
                    { }

                    // An enabled token uses Usual. A disabled mandatory token uses
                    // MissingMandatory, and a disabled optional one uses NotMandatory.
                    if (col_token.Mandatory)
                    {
                        col_holder.State = col_enabled ? Theme.Usual : Theme.MissingMandatory;
                    }
                    else
                    {
                        col_holder.State = col_enabled ? Theme.Usual : Theme.NotMandatory;
                    }

                    m_toggles.Add(col_holder);
                }
            }
        }

        /// <summary>
        /// Destroys every child of the parent, not only token holders. Destroy takes effect at the
        /// end of the frame, so the old children are still present while new ones are added in the
        /// same call.
        /// </summary>
        private void Clear()
        {
            m_toggles.Clear();
            foreach (Transform child in m_addonParent)
            {
                Destroy(child.gameObject);
            }
        }
    }
}
