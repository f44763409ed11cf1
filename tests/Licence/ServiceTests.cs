using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LicenseManager;
using LicenseManager.Core;
using LicenseManager.Utils;
using LicenseManager.View;
using UnityEngine;
using Xunit;

namespace Tests.Licence
{
    /// <summary>
    /// The licence jobs against the licence library stand-in, which refuses every licence, key, activation and lease.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void CheckerStartsTheServicesFromTheirSettingsAndReportsTheRefusal()
        {
            Scene.NewSettingsFolder();
            // Interact was last used node-locked online; XRTwin has no settings yet
            Configuration.SaveServicesSettings(new[] { new ServiceSettings("Interact") { mode = (int)LicenseType.MachineOnline } });
            var interact = Scene.Validator<InteractLicenseValidator>();
            var xrtwin = Scene.Validator<XRTwinLicenseValidator>();
            var errors = new List<string>();
            // Reads the error at each state change, so the first refusal's message is kept.
            interact.StateChanged += p_status => errors.Add(interact.Service.Error);
            bool allStarted = false;
            LicenseServiceManager.Instance.OnAllServicesInitComplete += () => allStarted = true;

            var go = new GameObject("Licence");
            var checker = go.AddComponent<LicenseChecker>();
            Scene.Set(checker, "m_licenses", new LicenseValidator[] { interact, xrtwin });
            // The event is given an instance here so the listener below can be added before the
            // step.
            Scene.Set(checker, "m_licenseValidated", new LicenseChecker.LicenseEvent());
            var validated = new List<bool>();
            checker.LicenseValidated.AddListener(validated.Add);
            PlayerLoop.Step();

            Assert.NotEmpty(validated);
            // The checker reported at least once and never reported a validated licence.
            Assert.DoesNotContain(true, validated);
            Assert.Equal("Error 17: Refused: no licence is activated on this machine.", errors.First());
            Assert.Equal(new LicenseStatus { state = LicenseState.ERROR, reason = LicenseReason.NONE }, interact.Status);
            Assert.False(interact.Service.IsLicenseValid);
            // the library's checksum doesn't match: the service is disposed and the start stops there
            Assert.False(interact.Service.ControlLibraryChecksum());
            Assert.False(interact.Initialized);
            Assert.False(xrtwin.Initialized);
            Assert.False(allStarted);

            // on destroy the settings of every licence are saved
            Object.DestroyImmediate(go);
            // Interact's saved mode 0 is MachineOnline, read back after the destroy.
            Assert.Equal(0, Configuration.LoadConfiguration("Interact").mode);
            // XRTwin had no file before; destroying the checker writes one.
            Assert.True(File.Exists(Path.Combine(Configuration.Folder, "XRTwin.xml")));
        }

        [Fact]
        public void RefusedLicenceGivesTheErrorStatusAndNoToken()
        {
            var validator = Scene.Validator<XRErgoLicenseValidator>();
            var service = validator.InitService();
            var states = new List<LicenseStatus>();
            // The handler is attached after InitService and before Init, so the single state
            // recorded comes from CheckLicense.
            validator.StateChanged += states.Add;
            service.Init(LicenseType.MachineOnline);

            Assert.False(service.CheckLicense());
            Assert.Equal(LicenseState.ERROR, states.Single().state);
            Assert.Equal(LicenseReason.NONE, states.Single().reason);
            Assert.Equal(LicenseBase.LicenseReturn.LicenseNotActivated, service.LicenseState);
            Assert.Equal(LicenseError.LS_E_TA_LICENSE_NOT_ACTIVATED, service.ErrorCode);
            Assert.False(service.IsLicenseActivated);
            Assert.False(validator.HasToken("Ergonomics"));
            Assert.False(service.GetTOTP("run_server", out string code));
            // A refused code comes back as an empty string, not null.
            Assert.Equal("", code);
            // re-verifying online (the banner's refresh) is refused too
            Assert.False(service.CheckGenuineOnline());
            Assert.Equal(LicenseError.LS_E_TA_LICENSE_NOT_ACTIVATED, service.ErrorCode);
        }

        [Fact]
        public void KeyOfTheWrongFormIsRefusedBeforeTheLibraryAndAWellFormedKeyByTheLibrary()
        {
            var service = new LicenseService(new LicenseXRKitting());
            service.Init(LicenseType.MachineOnline);
            bool activated = false;
            service.ProductActivated += () => activated = true;

            // The lowercase group fails the format test before the library is asked. The error is
            // then a ServiceError with a message carrying no number.
            Assert.False(service.ActivateProduct("abcd-0123-ABCD-0123-ABCD-0123-ABCD"));
            Assert.Equal(ServiceError.LS_E_BAD_KEY_FORMAT, service.ErrorCode);
            Assert.Equal("Error: Invalid product key format.", service.Error);

            Assert.False(service.ActivateProduct("ABCD-0123-ABCD-0123-ABCD-0123-ABCD"));
            Assert.Equal(LicenseError.LS_E_CHECK_SAVE_KEY, service.ErrorCode);
            Assert.Equal("Error 20: Refused: the product key is not valid.", service.Error);
            Assert.False(activated);
            Assert.False(service.IsLicenseValid);
            // With nothing activated, the key reads as an empty string.
            Assert.Equal("", service.GetLicenseKey());
        }

        [Fact]
        public void OfflineRequestFileIsRefusedAndSoIsTheLicenceFile()
        {
            string dir = Scene.NewSettingsFolder();
            // The folder is created so the request file would have a directory to go in.
            Directory.CreateDirectory(dir);
            var service = new LicenseService(new LicenseStipple());
            service.Init(LicenseType.MachineOffline);

            string request = Path.Combine(dir, "ActivationRequest.xml");
            Assert.False(service.GenerateActivationRequest(request));
            Assert.Equal(LicenseError.TA_E_PKEY, service.ErrorCode);
            // The refusal leaves no request file behind.
            Assert.False(File.Exists(request));

            // a path that isn't there is refused before the library is asked
            Assert.False(service.ActivateProduct(new FileActivation(Path.Combine(dir, "missing.xml"))));
            // This refusal sets only the message; the error code stays 0.
            Assert.Equal(0, service.ErrorCode);
            Assert.StartsWith("Installation failed", service.Error);

            string response = Path.Combine(dir, "License.xml");
            File.WriteAllText(response, "<License/>");
            Assert.False(service.ActivateProduct(new FileActivation(response)));
            Assert.Equal(LicenseError.TA_E_ACTIVATE, service.ErrorCode);
            Assert.False(service.IsLicenseValid);
        }

        [Fact]
        public async Task FloatingServerSettingsAreSavedAndTheConnectionRefused()
        {
            Scene.NewSettingsFolder();
            Configuration.SaveServicesSettings(new[] { new ServiceSettings("XRPaint") { mode = (int)LicenseType.Floating, server = "localhost", port = "27000" } });
            var service = new LicenseService(new LicenseXRPaint());

            // InitWithConfig returns the licence type taken from the saved settings.
            Assert.Equal(LicenseType.Floating, service.InitWithConfig(Configuration.LoadConfiguration("XRPaint")));
            Assert.False(service.CheckLicense());
            Assert.Equal(LicenseError.TF_E_NO_FREE_LEASES, service.ErrorCode);

            Assert.False(await service.ActivateProductAsync("localhost", "27000"));
            Assert.Equal(LicenseError.TF_E_INET, service.ErrorCode);
            Assert.Equal("Error 2052: Refused: the licence server refuses the connection.", service.Error);
            // a port that isn't a number is refused before the library is asked
            Assert.False(await service.ActivateProductAsync("localhost", "port"));
            // A host and port that can't be parsed give TF_E_BAD_HOST_ADDRESS rather than a
            // connection error.
            Assert.Equal(LicenseError.TF_E_BAD_HOST_ADDRESS, service.ErrorCode);

            Assert.False(service.DropLease());
            // No lease was ever taken, so dropping one is refused.
            Assert.Equal(LicenseError.TF_E_NO_LEASE, service.ErrorCode);
        }
    }
}
