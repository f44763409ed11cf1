/*
 * Checks that licence service settings come back unchanged after a save and reload through
 * Configuration, and that a settings file that cannot be parsed falls back to defaults. Each test
 * first calls Scene.NewSettingsFolder. The second test writes its damaged file into the folder
 * that call returns, and LoadConfiguration reads that file.
 */
using System;
using System.IO;
using System.Linq;
using LicenseManager.Core;
using LicenseManager.Utilities;
using LicenseManager.Utils;
using Xunit;

namespace Tests.Licence
{
    public class SettingsTests
    {
        [Fact]
        public void LicenceSettingsAreSavedAndLoadedBack()
        {
            Scene.NewSettingsFolder();
            // Only two of the licences are saved. The load below must still return one entry for
            // every LicenseName.
            Configuration.SaveServicesSettings(new[]
            {
                new ServiceSettings("XRPaint") { mode = (int)LicenseType.Floating, server = "licences.local", port = "27000" },
                new ServiceSettings("Mocap") { mode = (int)LicenseType.MachineOffline },
            });

            ServiceSettings[] all = Configuration.LoadServices();
            // Order matters: the loaded tags must match the LicenseName enum names in declaration
            // order, not just as a set.
            Assert.Equal(Enum.GetNames(typeof(LicenseBase.LicenseName)), all.Select(p_settings => p_settings.tag));
            ServiceSettings paint = all.Single(p_settings => p_settings.tag == "XRPaint");
            // Floating is stored as mode 2, and the server and port come back as the same strings.
            Assert.Equal(("licences.local", "27000", 2), (paint.server, paint.port, paint.mode));
            Assert.True(paint.isValid());
            // MachineOffline is stored as mode 1.
            Assert.Equal(1, all.Single(p_settings => p_settings.tag == "Mocap").mode);
            // a licence never saved gets the default settings: no mode chosen yet
            ServiceSettings tools = all.Single(p_settings => p_settings.tag == "OverTools");
            Assert.Equal(LicenseType.Undefined, (LicenseType)tools.mode);
            Assert.False(tools.isValid());
        }

        [Fact]
        public void DamagedSettingsFileGivesTheDefaultsAndAnUndefinedModeFailsTheStart()
        {
            string folder = Scene.NewSettingsFolder();
            Directory.CreateDirectory(folder);
            // The xml stops right after the mode value, so the file cannot be parsed. The expected
            // -1 shows that defaults are returned rather than a partial read of mode 2.
            File.WriteAllText(Path.Combine(folder, "Stipple.xml"), "<ServiceSettings name=\"Stipple\"><mode>2");
            ServiceSettings settings = Configuration.LoadConfiguration("Stipple");
            Assert.Equal(-1, settings.mode);

            // With mode -1, InitWithConfig must return Undefined, raise InitWithConfigFailed and
            // leave the service uninitialized. The handler is attached before the call so it sees
            // the event.
            var service = new LicenseService(new LicenseStipple());
            bool failed = false;
            service.InitWithConfigFailed += () => failed = true;
            Assert.Equal(LicenseType.Undefined, service.InitWithConfig(settings));
            Assert.True(failed);
            Assert.False(service.IsInitialized);
        }
    }
}
