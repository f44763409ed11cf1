/*
 * Generic base that builds a license service around one native license library of type T. The
 * constructor creates T, wraps it in a LicenseService and attaches the abstract
 * InitWithConfigFailed handler. It then loads the configuration stored under the library's license
 * name and initializes the service only when the mode is between 0 and 2. Finally, it disposes the
 * license if the library checksum check fails.
 */
using LicenseManager.Utils;

namespace LicenseManager.Core
{
    internal abstract class LicenseManager<T> where T : LicenseBase, new()
    {
        public readonly ILicenseService service;
        public readonly string licenseName;

        protected abstract void InitWithConfigFailed();

        protected bool ServiceInitialized => service.IsInitialized;

        internal LicenseManager()
        {
            LicenseBase library = new T();
            licenseName = library.License.ToString();
            service = new LicenseService(library);
            // The handler is attached before InitWithConfig runs, so it is in place for any
            // failure raised during that call.
            service.InitWithConfigFailed += InitWithConfigFailed;

            ServiceSettings serviceSettings;
            if (LoadProductConfiguration(out serviceSettings))
            {
                LicenseType licenseType = service.InitWithConfig(serviceSettings, null);
            }

            // The checksum check runs whether or not the configuration was loaded.
            if (!service.ControlLibraryChecksum())
            {
                service.DisposeLicense();
            }
        }

        private bool LoadProductConfiguration(out ServiceSettings p_serviceSettings)
        {
            p_serviceSettings = Configuration.LoadConfiguration(licenseName);

            // A mode outside 0 to 2 means the settings are ignored, and this constructor leaves
            // the service uninitialized.
            return p_serviceSettings.mode >= 0
                && p_serviceSettings.mode <= 2;
        }
    }
}
