/*
 * Common base for license views: one method receives license and token data, the other applies a
 * color theme.
 */
using LicenseManager.Core;
using UnityEngine;

namespace LicenseManager.View
{
    public abstract class LicenseViewer : MonoBehaviour
    {
        internal abstract void UpdateLicenseInfo(LicenseBase.LicenseDefinition p_license, TokenLibrary p_tokens);
        public abstract void Init(ColorTheme p_colorTheme);
    }
}
