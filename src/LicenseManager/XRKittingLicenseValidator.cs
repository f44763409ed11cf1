/*
 * Makes the base LicenseValidator build its license service around a LicenseXRKitting wrapper.
 */
using LicenseManager.Core;
using LicenseManager.Utilities;
using UnityEngine;

namespace LicenseManager
{
    public class XRKittingLicenseValidator : LicenseValidator
    {
        internal override LicenseBase InstantiateWrapper() => new LicenseXRKitting();
    }
}
