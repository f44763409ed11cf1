/*
 * Makes the base LicenseValidator build its license service around a LicenseInteract wrapper.
 */
using LicenseManager.Core;
using LicenseManager.Utilities;
using UnityEngine;

namespace LicenseManager
{
    public class InteractLicenseValidator : LicenseValidator
    {
        internal override LicenseBase InstantiateWrapper() => new LicenseInteract();
    }
}
