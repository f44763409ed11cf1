/*
 * Makes the base LicenseValidator build its license service around a LicenseXRTwin wrapper.
 */
using LicenseManager.Core;
using LicenseManager.Utilities;
using UnityEngine;

namespace LicenseManager
{
    public class XRTwinLicenseValidator : LicenseValidator
    {
        internal override LicenseBase InstantiateWrapper() => new LicenseXRTwin();
    }
}
