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
            ValidLicence();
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
        public void A_description_in_cyrillic_is_saved_with_the_project_and_read_back()
        {
            XRTwinProject project = Create("Cell");
            project.Metadata.Description = "Сборочный цех";
            project.SaveMetadata();
            Assert.True(BinaryDeserializer.TryGetMetadata(project.DataPath, out XRTwinProjectMetadata metadata));
            Assert.Equal("Сборочный цех", metadata.Description);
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
        /// <summary>The settings dialog, from the start's lines: its choices changed, Apply pressed, the project reopened.</summary>
        [Fact]
        public void The_settings_changed_in_the_dialog_and_applied_are_saved_with_the_project_and_read_back()
        {
            projects.CurrentProjectID = Create("Cell").Guid;
            Open();
            Assert.True(Frames(() => Application.CurrentMode == XRApplicationMode.DESIGN));
            Command("settings");
            Command("dialog");
            Command("type shadows on");
            Command("type preset Assembly");
            Command("type navigationsDropdown CATIA");
            Command("press Apply");
            Assert.Equal((int)NavigationSoftware.CATIA, PlayerPrefs.GetInt("Navigation"));
            PlayerPrefs.SetInt("Navigation", (int)NavigationSoftware.UNITY);

            Application.SwitchMode(XRApplicationMode.LAUNCHER);
            Assert.True(Frames(() => Application.CurrentMode == XRApplicationMode.LAUNCHER));
            Open();
            ProjectSettings settings = Object.FindObjectOfType<SettingsController>().CurrentProjectSettings;
            Assert.True(settings.CurrentGraphicsSettings.shadowsEnabled);
            Assert.Equal(PhysicsEngineSettings.PhysicsEnginePreset.ASSEMBLY, settings.CurrentPhysicsSettings.preset);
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

        /// <summary>
        /// A save while another program holds the data file (from when it is moved aside as its backup, before the data
        /// model writes it at the next frame): the scene is written, the data model is not; the save is not reported, and
        /// the data's backup stays.
        /// </summary>
        [Fact]
        public void A_save_whose_data_file_another_program_holds_is_not_reported_saved_and_keeps_the_data_backup()
        {
            projects.CurrentProjectID = Create("Cell").Guid;
            Open();
            XRTwinProject project = projects.CurrentProject;
            byte[] data = File.ReadAllBytes(project.DataPath);
            int saved = 0;
            serialization.SceneSaved += () => saved++;
            serialization.SaveScene();
            Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(project.DataPath + ".bak"), 5000));
            using (new FileStream(project.DataPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                Assert.True(Frames(() => !Application.IsLocked || !File.Exists(project.DataPath + ".bak")));
            Assert.Equal(data, File.ReadAllBytes(project.DataPath + ".bak"));
            Assert.Equal(0, saved);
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
        void Button(string p_command, string p_project, System.Action<Forms.Form, Forms.Control[]> p_answer) =>
            Answered(() => Button(p_command, p_project), p_answer);

        /// <summary>The folder browser's tree opened from Personal (the home folder, whatever the machine's drives) down to the folder, then OK.</summary>
        static void Browse(Forms.Control[] p_controls, string p_folder)
        {
            System.Func<Forms.TreeNode, Forms.TreeNode[]> open = n => { n.Collapse(); n.Expand(); Forms.Application.DoEvents(); return n.Nodes.Cast<Forms.TreeNode>().ToArray(); };
            string[] parts = p_folder.Substring(Home.Length).Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
            Forms.TreeView tree = p_controls.OfType<Forms.TreeView>().First();
            Forms.TreeNode node = open(tree.Nodes[0]).First(n => n.Text == "Personal");
            foreach (string part in parts) node = open(node).First(n => n.Text == part);
            tree.SelectedNode = node;
            p_controls.OfType<Forms.Button>().First(b => b.Text.Replace("&", "") == "OK").PerformClick();
        }

        static string Home => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        /// <summary>
        /// The archive goes to the home folder itself: the file dialog that imports it keeps its folder as the one it opens in next,
        /// and a file dialog opened in a folder since removed never shows (the run hangs).
        /// </summary>
        [Fact]
        public void An_exported_project_stays_an_archived_one_leaves_the_workspace_for_its_archive_file_and_is_imported_back_from_it()
        {
            string exports = Path.Combine(Home, Path.GetFileName(dir)), archive = Path.Combine(Home, "Cell.xrtwin");
            try { ExportArchiveImport(Directory.CreateDirectory(exports).FullName, archive); }
            finally
            {
                if (Directory.Exists(exports)) Directory.Delete(exports, true);
                File.Delete(archive);
            }
        }

        void ExportArchiveImport(string p_exports, string p_archive)
        {
            Create("Cell");
            Assert.True(Frames(() => Grid().Length == 1));

            // exported: a copy in the archive, the project stays
            int ended = 0;
            projects.ProjectTaskEnded += (sender, args) => ended++;
            Button("export", "Cell", (form, controls) => Browse(controls, p_exports));
            Assert.True(Frames(() => ended == 1 && File.Exists(Path.Combine(p_exports, "Cell.xrtwin"))));
            Assert.Equal(new[] { "Cell" }, Grid());

            Button("archive", "Cell", (form, controls) => Browse(controls, Home));
            Assert.True(Frames(() => Grid().Length == 0 && File.Exists(p_archive)));

            Button("import", "Cell", (form, controls) => ChooseFile(controls, p_archive));
            Assert.True(Frames(() => Grid().Length == 1));
            Assert.Equal("Cell", Grid().Single());
        }
}
}
