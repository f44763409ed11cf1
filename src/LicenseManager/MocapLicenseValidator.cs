/*
 * Makes the base LicenseValidator build its license service around a LicenseMocap wrapper.
 */
using LicenseManager.Core;
using LicenseManager.Utilities;
using UnityEngine;

namespace LicenseManager
{
    public class MocapLicenseValidator : LicenseValidator
    {
        internal override LicenseBase InstantiateWrapper() => new LicenseMocap();
    }
}
