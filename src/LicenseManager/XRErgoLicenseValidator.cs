/*
 * Makes the base LicenseValidator build its license service around a LicenseXRErgo wrapper.
 */
using LicenseManager.Core;
using LicenseManager.Utilities;
using UnityEngine;

namespace LicenseManager
{
    public class XRErgoLicenseValidator : LicenseValidator
    {
        internal override LicenseBase InstantiateWrapper() => new LicenseXRErgo();
    }
}
