using LicenseManager.Core;

namespace LicenseManager.Core
{
    /// <summary>
    /// Some Errors while using <see cref="LicenseService" />
    /// </summary>
    /// <remarks>
    /// see also <see cref="LicenseService.ErrorCode" />
    /// </remarks>
    public static class ServiceError
    {
        // ls
        public const int LS_E_BAD_KEY_FORMAT = 0x1001; // 0x1001 Product key has wrong format
    }
}
