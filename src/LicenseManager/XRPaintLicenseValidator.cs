/*
 * Makes the base LicenseValidator build its license service around a LicenseXRPaint wrapper.
 */
using LicenseManager.Core;
using LicenseManager.Utilities;
using UnityEngine;

namespace LicenseManager
{
    public class XRPaintLicenseValidator : LicenseValidator
    {
        internal override LicenseBase InstantiateWrapper() => new LicenseXRPaint();
    }
}
