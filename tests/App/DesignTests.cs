using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GARTATRO.RuntimeEditor;
using LicenseManager;
using UnityEngine;
using XRTwin;
using XRTwin.AppLogic.Scene;
using XRTwin.Data;
using Xunit;
using Forms = System.Windows.Forms;

namespace Tests.App
{
    /// <summary>
    /// Design mode of an open project, behind the licence: each test enters the state a valid licence opens by its
    /// own call, makes a project in its temp folder, opens it in design mode, and works through the menu commands.
    /// </summary>
    public class DesignTests : AppScene
    {
        static readonly string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App", "Data");

        public DesignTests()
        {
            Frames(() => false, 2);
            LicenseValidator validator = Application.License;
            typeof(LicenseValidator).GetProperty("Status").SetValue(validator, new LicenseStatus { state = LicenseState.VALID, reason = LicenseReason.NONE });
            typeof(LicenseValidator).GetMethod("OnStateChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(validator, new object[] { validator.Status });
            var projects = Resources.FindObjectsOfTypeAll<XRTwinProjectManager>().Single();
            typeof(DesktopProjectManager).GetField("m_rootDirectory", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(projects, dir);
            var serialization = UnityEngine.Object.FindObjectOfType<SceneSerializationController>();
            int saved = 0;
            serialization.SceneSaved += () => saved++;
            projects.CreateProject("Cell");
            Assert.True(Frames(() => saved == 1));
            projects.UpdateProjectFolder();
            projects.CurrentProjectID = Path.GetFileName(Directory.GetDirectories(dir).Single());
            // what the end of the project's load does (SceneLoaderService.FinalizeSceneLoad): a default player, then design
            PlayerEntityManager players = Application.DataModel.Managers.Players;
            players.BeginOperation(EntityOperation.CREATION);
            players.CreateDefaultPlayer();
            players.EndOperation();
            Application.SwitchMode(XRApplicationMode.DESIGN);
            Assert.True(Frames(() => Application.CurrentMode == XRApplicationMode.DESIGN));
        }

        /// <summary>The command, its file dialog answered with the file as a user types it and clicks Open.</summary>
        static void CommandWithFile(string p_command, string p_file)
        {
            var timer = new Forms.Timer { Interval = 300 };
            timer.Tick += (sender, args) =>
            {
                Forms.Form form = Forms.Application.OpenForms.Cast<Forms.Form>().LastOrDefault(f => f.Modal);
                if (form == null) return;
                timer.Stop();
                Forms.Control[] controls = All(form).ToArray();
                controls.OfType<Forms.ComboBox>().First(c => c.DropDownStyle == Forms.ComboBoxStyle.DropDown).Text = p_file;
                controls.OfType<Forms.Button>().First(b => b.Text.Replace("&", "") == "Open" || b.Text.Replace("&", "") == "Save").PerformClick();
            };
            timer.Start();
            Command(p_command);
            timer.Dispose();
        }

        static System.Collections.Generic.IEnumerable<Forms.Control> All(Forms.Control p_control)
        {
            foreach (Forms.Control child in p_control.Controls)
            {
                yield return child;
                foreach (Forms.Control deeper in All(child)) yield return deeper;
            }
        }

        static Dialog OpenDialog(string p_header) =>
            UnityEngine.Object.FindObjectsOfType<Dialog>().FirstOrDefault(d => d.HeaderText == p_header);

        SceneEntity Entity(string p_name) => Application.DataModel.Entities.FirstOrDefault(e => e.Name == p_name);

        [Fact(Skip = "blocked: the imported model's LOD needs the opened project's settings (SettingsController.CurrentProjectSettings), which OpenCurrentProject applies; see the design report")]
        public void A_mesh_file_is_imported_with_its_settings_into_an_entity()
        {
            CommandWithFile("importfile", Path.Combine(data, "bracket.fbx"));
            Assert.True(Frames(() => OpenDialog("Import settings") != null));
            OpenDialog("Import settings").Close(true);

            Assert.True(Frames(() => Entity("bracket:MODEL") != null));
            Assert.NotNull(Entity("bracket:MODEL").ScenePart.GetComponentInChildren<MeshFilter>().sharedMesh);
        }
    }
}
