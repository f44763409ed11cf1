/*
 * Makes the base LicenseValidator build its license service around a LicenseStipple wrapper.
 */
using LicenseManager.Core;
using LicenseManager.Utilities;
using UnityEngine;

namespace LicenseManager
{
    public class StippleLicenseValidator : LicenseValidator
    {
        internal override LicenseBase InstantiateWrapper() => new LicenseStipple();
    }
}
