/*
 * Supplies the license key string that the importer activates before each import.
 */
namespace GARTATRO.CadExchanger {
    internal static class LicenseKey {
        public static string Value() {
            return @"YOUR_CADEX_LICENSE_KEY";
        }
    }
}
