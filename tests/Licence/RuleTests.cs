using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Interact.LicenseManager;
using LicenseManager.Core;
using LicenseManager.Utilities;
using Xunit;

namespace Tests.Licence
{
    /// <summary>
    /// The rules the licence jobs rest on, and their error paths.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void PhysicsServerLaunchGetsNoSignature()
        {
            // Each test takes its own settings folder, so no licence state carries over between
            // tests.
            Scene.NewSettingsFolder();
            Assert.False(LicenseSignature.GetSignature(out string signature));
            // On failure the out value is an empty string, not null.
            Assert.Equal("", signature);
            Assert.False(InteractLicenseManager.Instance.service.IsLicenseValid);
        }

        [Fact]
        public void ChecksumMatchesOnlyTheFileWithItsLowercaseDigest()
        {
            string file = Path.Combine(Directory.CreateDirectory(Scene.NewSettingsFolder()).FullName, "module.bin");
            File.WriteAllBytes(file, new byte[] { 0x0A, 0xFF, 0x42 });
            // The expected digest is lowercase hex, two characters per byte, so SHA-256's 32 bytes
            // give 64 characters.
            string digest = string.Concat(SHA256.Create().ComputeHash(File.ReadAllBytes(file)).Select(b => b.ToString("x2")));

            Assert.True(GARTATRO.CheckSum.ControlFileChecksum(file, digest));
            // The digest comparison is case-sensitive.
            Assert.False(GARTATRO.CheckSum.ControlFileChecksum(file, digest.ToUpperInvariant()));
            // A missing file yields false rather than an exception.
            Assert.False(GARTATRO.CheckSum.ControlFileChecksum(file + ".missing", digest));
            // no module of the library's name is loaded here
            Assert.False(GARTATRO.CheckSum.ControlModuleChecksum("LSLicenseXRErgo.dll", digest));
            Assert.False(new LicenseService(new LicenseXRErgo()).ControlLibraryChecksum());
        }

        [Fact]
        public void ActivationInputsFollowTheirPatterns()
        {
            // seven groups of four uppercase letters or digits; the key kept is trimmed, the test is not
            Assert.True(KeyActivation.IsKeyFormatValid("ABCD-0123-ABCD-0123-ABCD-0123-ABCD"));
            // Six groups fail, and so does a group of five characters.
            Assert.False(KeyActivation.IsKeyFormatValid("ABCD-0123-ABCD-0123-ABCD-0123"));
            Assert.False(KeyActivation.IsKeyFormatValid("ABCD-0123-ABCD-0123-ABCD-0123-ABCDE"));
            var padded = new KeyActivation(" ABCD-0123-ABCD-0123-ABCD-0123-ABCD ");
            Assert.Equal("ABCD-0123-ABCD-0123-ABCD-0123-ABCD", padded.Key);
            Assert.False(padded.IsValid);
            // An empty key is invalid.
            Assert.False(new KeyActivation("").IsValid);

            // one to five digits pass the port test, though a port out of range is kept as 0
            var far = new ServerActivation("licences.local", "70000");
            Assert.True(far.IsValid);
            Assert.Equal(0, far.Port);
            // The space inside the port fails the digit pattern.
            Assert.False(new ServerActivation("licences.local", "27 000").PortIsValid);
            // An empty host fails even with a good port.
            Assert.False(new ServerActivation("", "27000").IsValid);
        }

        [Fact]
        public void TokenRequirementsNeedANonEmptyListAndExactNames()
        {
            var none = new Requirement(new Token[0]);
            var optional = new Requirement(new[] { new Token { Name = "Paint", Mandatory = false } });
            var mandatory = new Requirement(new[] { new Token { Name = "Ergo", Mandatory = true }, new Token { Name = "Paint", Mandatory = false } });
            var license = new License(new Customer(), new ValidityTime(System.DateTime.Today, System.DateTime.Today), new[] { "Ergo" });

            // An empty token list never satisfies HasMandatory.
            Assert.False(license.HasMandatory(none));
            Assert.True(license.HasMandatory(optional));
            // HasTokens needs every listed token, optional ones included. Paint is missing from
            // the licence, so it fails.
            Assert.False(license.HasTokens(optional));
            Assert.True(license.HasMandatory(mandatory));
            Assert.False(license.HasTokens(mandatory));
            // Token names are compared case-sensitively.
            Assert.False(license.HasToken("ergo"));

            // the same rules over the library's definition
            var definition = new LicenseBase.LicenseDefinition { Tokens = new[] { new LicenseBase.Token("Ergo", true) } };
            Assert.False(definition.HasMandatory(none));
            Assert.True(definition.HasMandatory(mandatory));
            Assert.False(definition.HasTokens(mandatory));
            // An absent token gives the default Token, not an exception.
            Assert.Equal(default(LicenseBase.Token), definition.GetToken("Paint"));
        }

        [Fact]
        public void DeactivationsAreRefusedAndDisposingResetsTheService()
        {
            string dir = Scene.NewSettingsFolder();
            var service = new LicenseService(new LicenseOverTools());
            service.Init(LicenseType.MachineOnline);
            Assert.False(service.DeactivateNodelockOnlineLicense());
            Assert.Equal(LicenseError.LS_E_TA_LICENSE_NOT_ACTIVATED, service.ErrorCode);
            Assert.False(service.DeactivateNodelockOfflineLicense(Path.Combine(dir, "DeactivationRequest.xml")));
            // A refused deactivation leaves the service initialized.
            Assert.True(service.IsInitialized);

            // re-verification only applies to online node-locked licences; the library isn't asked
            service.Init(LicenseType.Floating);
            Assert.False(service.VerifyGenuineOnline());
            Assert.Equal(LicenseError.LS_E_LICENSE_MODE_NOT_NODELOCK, service.ErrorCode);
            Assert.False(service.DeactivateFloatingLicense());
            Assert.Equal(LicenseError.TF_E_NO_LEASE, service.ErrorCode);

            var changes = new List<LicenseType>();
            service.StatusChanged += () => changes.Add(service.LicenseType);
            service.DisposeLicense();
            // DisposeLicense raises StatusChanged exactly once, and by then the type is already
            // Undefined.
            Assert.Equal(LicenseType.Undefined, changes.Single());
            Assert.False(service.IsInitialized);
            // Disposing also clears the error text to an empty string.
            Assert.Equal("", service.Error);
        }
    }
}
