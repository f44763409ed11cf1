using LicenseManager.Core;

namespace Interact.LicenseManager
{
    /// <summary>
    /// The licence gate of a built player's physics server launch: the Interact licence is checked and,
    /// when valid, asked for the TOTP code of the "run_server" service.
    /// </summary>
    internal static class LicenseSignature
    {
        public static bool GetSignature(out string p_signature)
        {
            ILicenseService l_service = InteractLicenseManager.Instance.service;
            p_signature = string.Empty;
            if (!l_service.CheckLicense() || !l_service.IsLicenseValid)
            {
                return false;
            }
            return l_service.GetTOTP("run_server", out p_signature);
        }
    }
}
