using System.IO;
using System.Linq;
using System.Reflection;
using GARTATRO.RuntimeEditor;
using LicenseManager;
using UnityEngine;
using XRTwin;
using XRTwin.AppLogic.Scene;
using XRTwin.Data;
using XRTwin.Settings;
using Xunit;
using Forms = System.Windows.Forms;

namespace Tests.App
{
    /// <summary>
    /// The project jobs of the main scene, behind the licence: each test enters the state a valid licence opens by
    /// its own call, and keeps the projects in its temp folder.
    /// </summary>
    public class ProjectTests : AppScene
    {
        readonly XRTwinProjectManager projects;
        readonly SceneSerializationController serialization;

        public ProjectTests()
        {
            Frames(() => false, 2);
            LicenseValidator validator = Application.License;
            typeof(LicenseValidator).GetProperty("Status").SetValue(validator, new LicenseStatus { state = LicenseState.VALID, reason = LicenseReason.NONE });
            typeof(LicenseValidator).GetMethod("OnStateChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(validator, new object[] { validator.Status });
            projects = Resources.FindObjectsOfTypeAll<XRTwinProjectManager>().Single();
            typeof(DesktopProjectManager).GetField("m_rootDirectory", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(projects, dir);
            serialization = Object.FindObjectOfType<SceneSerializationController>();
        }

        XRTwinProject Create(string name)
        {
            // a frame first: the workers post back to the context of the thread they are made on, Unity's
            PlayerLoop.Step();
            int saved = 0;
            serialization.SceneSaved += () => saved++;
            projects.CreateProject(name);
            Assert.True(Frames(() => saved == 1));
            return projects.CurrentProject;
        }

        /// <summary>Opens the current project and waits for its environment's scene, loaded in the frames after.</summary>
        void Open()
        {
            int loaded = 0;
            serialization.SceneLoaded += () => loaded++;
            serialization.OpenCurrentProject(XRApplicationMode.DESIGN);
            Assert.True(Frames(() => loaded == 1 && Application.DataModel.Managers.Environments.Current?.ScenePart != null));
        }

        [Fact]
        public void A_new_project_is_saved_with_its_scene_and_data_files_listed_and_opened_as_a_new_scene()
        {
            XRTwinProject project = Create("Cell");

            Assert.True(File.Exists(project.ScenePath));
            Assert.True(BinaryDeserializer.TryGetMetadata(project.DataPath, out XRTwinProjectMetadata metadata));
            Assert.Equal("Cell", metadata.Name);
            projects.UpdateProjectFolder();
            Assert.Equal(new[] { "Cell" }, projects.XRTwinProjects.Select(p => p.Metadata.Name));

            projects.CurrentProjectID = project.Guid;
            Open();
            // a project without a data model is converted: the default environment and a default player
            Assert.True(Application.DataModel.Managers.Environments.Current.TryGetBehaviour(Feature.ENVIRONMENT, out EnvironmentBehaviour environment));
            Assert.Equal(0, environment.identifier);
            Assert.Single(Application.DataModel.Managers.Players.Entities);
        }

        [Fact]
        public void The_settings_saved_with_a_project_are_those_the_opened_project_applies()
        {
            XRTwinProject project = Create("Settings");
            project.Metadata.LOD = 42f;
            project.Metadata.ShadowsEnabled = true;
            project.Metadata.ShowContactArrows = true;
            project.SaveMetadata();

            projects.UpdateProjectFolder();
            projects.CurrentProjectID = project.Guid;
            Assert.NotSame(project, projects.CurrentProject);
            Open();

            ProjectSettings settings = Object.FindObjectOfType<SettingsController>().CurrentProjectSettings;
            Assert.Equal(42f, settings.CurrentGraphicsSettings.levelOfDetail);
            Assert.True(settings.CurrentGraphicsSettings.shadowsEnabled);
            Assert.True(settings.CurrentPhysicsSettings.showContactArrows);
        }
        [Fact]
        public void A_node_made_and_a_renamed_player_are_saved_with_the_project_and_back_when_it_is_reopened()
        {
            projects.CurrentProjectID = Create("Cell").Guid;
            Open();
            Assert.True(Frames(() => Application.CurrentMode == XRApplicationMode.DESIGN));
            Command("node");
            Application.DataModel.Managers.Players.CurrentPlayer.Name = "Operator";
            int saved = 0;
            serialization.SceneSaved += () => saved++;
            serialization.SaveScene();
            Assert.True(Frames(() => saved == 1));

            // reopened from the launcher, as the user goes back to it
            Application.SwitchMode(XRApplicationMode.LAUNCHER);
            Assert.True(Frames(() => Application.CurrentMode == XRApplicationMode.LAUNCHER));
            Open();
            Assert.NotNull(Application.DataModel.Entities.Single(e => e.Name == "Empty Node").ScenePart);
            Assert.Equal("Operator", Application.DataModel.Managers.Players.CurrentPlayer.Name);
        }

            /// <summary>The launcher's button: its command run on the project selected in the grid, as the player's "select" clicks it.</summary>
        void Button(string p_command, string p_project)
        {
            Command("select " + p_project, 2);
            Object.FindObjectOfType<XRLauncherController>().Execute(p_command);
        }

        static string[] Grid() => Object.FindObjectOfType<GARTATRO.XRSuite.Launcher.LauncherGridController>().Model.Data.Select(p => p.Name).ToArray();

        [Fact]
        public void A_duplicated_project_is_listed_beside_its_original_and_deleted_once_confirmed()
        {
            Create("Cell");
            Assert.True(Frames(() => Grid().Length == 1));

            Button("duplicate", "Cell");
            Assert.True(Frames(() => Grid().Length == 2));
            Assert.Equal(2, Directory.GetDirectories(dir).Length);

            Button("delete", "2");
            Dialog confirm = Object.FindObjectsOfType<Dialog>().Single(d => d.HeaderText == "Delete project");
            confirm.Close(true);
            Assert.True(Frames(() => Grid().Length == 1));
            Assert.Single(Directory.GetDirectories(dir));
        }
        /// <summary>The launcher's button, its file dialog answered as the user answers it once it shows.</summary>
        void Button(string p_command, string p_project, System.Action<Forms.Form, Forms.Control[]> p_answer)
        {
            var timer = new Forms.Timer { Interval = 300 };
            timer.Tick += (sender, args) =>
            {
                Forms.Form form = Forms.Application.OpenForms.Cast<Forms.Form>().LastOrDefault(f => f.Modal);
                if (form == null) return;
                timer.Stop();
                p_answer(form, All(form).ToArray());
            };
            timer.Start();
            Button(p_command, p_project);
            timer.Dispose();
        }

        static System.Collections.Generic.IEnumerable<Forms.Control> All(Forms.Control p_control) =>
            p_control.Controls.Cast<Forms.Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>The folder browser's tree opened down to the folder, from My Computer's drive that holds its first part, then OK.</summary>
        static void Browse(Forms.Control[] p_controls, string p_folder)
        {
            System.Func<Forms.TreeNode, Forms.TreeNode[]> open = n => { n.Collapse(); n.Expand(); Forms.Application.DoEvents(); return n.Nodes.Cast<Forms.TreeNode>().ToArray(); };
            string[] parts = p_folder.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
            Forms.TreeView tree = p_controls.OfType<Forms.TreeView>().First();
            Forms.TreeNode node = open(tree.Nodes[0]).Where(n => n.Text == "My Computer").SelectMany(open).First(d => open(d).Any(n => n.Text == parts[0]));
            foreach (string part in parts) node = open(node).First(n => n.Text == part);
            tree.SelectedNode = node;
            p_controls.OfType<Forms.Button>().First(b => b.Text.Replace("&", "") == "OK").PerformClick();
        }

        [Fact]
        public void An_exported_project_stays_an_archived_one_leaves_the_workspace_for_its_archive_file_and_is_imported_back_from_it()
        {
            Create("Cell");
            string archives = Directory.CreateDirectory(Path.Combine(dir, "archives")).FullName;
            Assert.True(Frames(() => Grid().Length == 1));

            // exported: a copy in the archive, the project stays
            int ended = 0;
            projects.ProjectTaskEnded += (sender, args) => ended++;
            string exports = Directory.CreateDirectory(Path.Combine(dir, "exports")).FullName;
            Button("export", "Cell", (form, controls) => Browse(controls, exports));
            Assert.True(Frames(() => ended == 1 && File.Exists(Path.Combine(exports, "Cell.xrtwin"))));
            Assert.Equal(new[] { "Cell" }, Grid());

            Button("archive", "Cell", (form, controls) => Browse(controls, archives));
            string archive = Path.Combine(archives, "Cell.xrtwin");
            Assert.True(Frames(() => Grid().Length == 0 && File.Exists(archive)));

            Button("import", "Cell", (form, controls) =>
            {
                controls.OfType<Forms.ComboBox>().First(c => c.DropDownStyle == Forms.ComboBoxStyle.DropDown).Text = archive;
                controls.OfType<Forms.Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            });
            Assert.True(Frames(() => Grid().Length == 1));
            Assert.Equal("Cell", Grid().Single());
        }
}
}
