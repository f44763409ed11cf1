/*
 * Contract for a wizard that receives the LicenseValidator it works with.
 */
using LicenseManager.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace LicenseManager.View
{
    internal interface ILicenseWizard
    {
        void InitService(LicenseValidator p_service);
    }
}
