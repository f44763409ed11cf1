using LicenseManager.Core;
using UnityEngine;
using UnityEngine.UI;


namespace LicenseManager.View
{
    // Provide all localized value for interface 
    public interface ILicenseView
    {
        string Title { get; }           // Title displayed by the wizard
        GameObject Wizard { get; }      // License Manager base prefab
        /// <summary>
        /// Supplies the tokens the wizard displays.
        /// </summary>
        TokenLibrary Tokens { get; }    // Token library
    }
}
