using System.IO;
using System.Linq;
using GARTATRO.XRSuite.Launcher;
using GARTATRO.XRSuite.UI;
using UnityEngine;
using Xunit;

namespace Tests.App
{
    /// <summary>The start: the main scene built by the player, run to the launcher, behind the licence that refuses.</summary>
    public class StartTests : AppScene
    {
        static readonly string[] s_projects = { "0b6c1d6e-95ae-4bb4-9a51-3f1c4b7e8a01", "5d2e7f40-1c3a-4f7b-8e2d-9a6b0c1d2e03" };

        public StartTests() : base(s_projects) { }

        [Fact]
        public void StartsToTheLauncherListingTheProjectsOfTheProjectsFolderBehindTheRefusedLicence()
        {
            Assert.True(Frames(() => Object.FindObjectOfType<LauncherGridController>()?.Model?.Data?.Count() == 2), "the launcher lists no project");
            Assert.Equal(s_projects, Object.FindObjectOfType<LauncherGridController>().Model.Data.Select(p => p.Guid).OrderBy(g => g));

            // the refusal shows on the projects page; the licensed action is greyed out and the licensed command refused
            Assert.Contains(Object.FindObjectsOfType<TMPro.TextMeshProUGUI>(), t => t.text == "No license detected. Please assign a license");
            LauncherController launcher = Object.FindObjectOfType<LauncherController>();
            Assert.Equal(new[] { false, true }, launcher.ButtonLicenses.Select(b => b.button.interactable));
            Command("select 1");
            Command("openproject");
            Assert.Equal(XRTwin.XRApplicationMode.LAUNCHER, Application.ApplicationModeMachine.CurrentState.Mode);
            // the licence page offers the activation of a licence, none being activated, under the licence's refusal
            Command("page License");
            Assert.True(Object.FindObjectOfType<LicenseManager.View.LicenseActivator>().isActiveAndEnabled);
            Assert.Null(Object.FindObjectOfType<LicenseManager.View.LicenseController>());
            Assert.Equal(new[] { "XRTwin", "Error 17: Refused: no licence is activated on this machine." },
                Object.FindObjectOfType<LicenseManager.View.LicenseBanner>().GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text));
        }
    }
}
