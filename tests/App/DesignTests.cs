/*
 * Runs design mode end to end on a project of the test's own. The constructor gives the loaded
 * scene two seconds of frames, sets the valid-licence state, roots the project manager at the
 * test's folder, creates a project "Cell", makes its folder the current project and opens it in
 * design mode, waiting on the save and load events and on the mode. Each test then types menu
 * commands, answers their file dialogs through CommandWithFile, and polls with Frames until the
 * entities it looks up by name appear or change.
 */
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

namespace Tests.App
{
    /// <summary>
    /// Design mode of an open project, behind the licence: each test enters the state a valid licence opens by its
    /// own call, makes a project in its temp folder, opens it in design mode, and works through the menu commands.
    /// </summary>
    public partial class DesignTests : AppScene
    {
        /// <summary>
        /// Test input files beside the test binaries: the bracket.fbx mesh and the scan.pts point
        /// cloud.
        /// </summary>
        static readonly string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App", "Data");

        public DesignTests()
        {
            // The condition never holds, so this simply runs about two wall-clock seconds of
            // frames and its false result is ignored.
            Frames(() => false, 2);
            ValidLicence();
            var projects = Resources.FindObjectsOfTypeAll<XRTwinProjectManager>().Single();
            // The manager's root is the test's folder itself, so the new project's folder is made
            // directly inside dir.
            typeof(DesktopProjectManager).GetField("m_rootDirectory", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(projects, dir);
            var serialization = UnityEngine.Object.FindObjectOfType<SceneSerializationController>();
            // The created project's scene is saved once; the save count is the sign that its
            // folder and scene file exist.
            int saved = 0;
            serialization.SceneSaved += () => saved++;
            projects.CreateProject("Cell");
            Assert.True(Frames(() => saved == 1));
            projects.UpdateProjectFolder();
            // Single() fails the constructor unless the new project's folder is the only folder in
            // dir; a project's ID is its folder name.
            projects.CurrentProjectID = Path.GetFileName(Directory.GetDirectories(dir).Single());
            int loaded = 0;
            // Subscribed before opening, so a load that finishes within the call is still counted.
            serialization.SceneLoaded += () => loaded++;
            serialization.OpenCurrentProject(XRApplicationMode.DESIGN);
            // Loading alone is not enough: the current environment must also have its scene object
            // before the tests touch the scene.
            Assert.True(Frames(() => loaded == 1 && Application.DataModel.Managers.Environments.Current?.ScenePart != null));
            // The switch to design mode is waited on by itself, as it may settle on a later frame
            // than the load.
            Assert.True(Frames(() => Application.CurrentMode == XRApplicationMode.DESIGN));
        }

        /// <summary>The command, its file dialog answered with the file as a user types it and clicks Open.</summary>
        static void CommandWithFile(string p_command, string p_file) =>
            Answered(() => Command(p_command), (form, controls) => ChooseFile(controls, p_file));

        /// <summary>
        /// The first open dialog whose header matches, or null; tests poll it until it shows, or
        /// until it is gone.
        /// </summary>
        static Dialog OpenDialog(string p_header) =>
            UnityEngine.Object.FindObjectsOfType<Dialog>().FirstOrDefault(d => d.HeaderText == p_header);

        /// <summary>
        /// First entity with that exact name, or null; after a rename it is no longer found under
        /// the old name.
        /// </summary>
        SceneEntity Entity(string p_name) => Application.DataModel.Entities.FirstOrDefault(e => e.Name == p_name);

        [Fact]
        public void A_mesh_file_is_imported_with_its_settings_into_an_entity()
        {
            CommandWithFile("importfile", Path.Combine(data, "bracket.fbx"));
            Assert.True(Frames(() => OpenDialog("Import settings") != null));
            // the start's lines on the dialog: what it shows, then its OK pressed
            Command("dialog");
            Command("press Add to scene");

            // The import only finishes after the settings dialog's button is pressed; a model
            // entity with a mesh is the result.
            Assert.True(Frames(() => Entity("bracket") is ModelEntity));
            Assert.NotNull(Entity("bracket").ScenePart.GetComponentInChildren<MeshFilter>().sharedMesh);
        }

        [Fact]
        public void A_point_cloud_scan_is_encoded_into_the_projects_assets_and_shown_as_an_entity()
        {
            // No settings dialog is answered here; the test waits straight for the point cloud
            // entity.
            CommandWithFile("importfile", Path.Combine(data, "scan.pts"));

            Assert.True(Frames(() => Entity("scan") is PointCloudEntity));
            var entity = (PointCloudEntity)Entity("scan");
            // The encoded cloud is written as scan.db into the current project's assets folder,
            // and the entity refers to that path.
            Assert.Equal(Path.Combine(Resources.FindObjectsOfTypeAll<XRTwinProjectManager>().Single().CurrentProject.AssetsPath, "scan.db"), entity.Path);
            Assert.True(File.Exists(entity.Path));
            // The test expects three points from scan.pts.
            Assert.Equal(3UL, entity.ScenePart.GetComponent<cysario.unity.OctopclTreeServer>().pointCount);
        }

        [Fact]
        public void An_entity_is_selected_renamed_hidden_duplicated_and_deleted_and_a_node_made_undone_and_redone()
        {
            XRSelection selection = Application.DataModel.Selection;
            CommandWithFile("importfile", Path.Combine(data, "bracket.fbx"));
            Assert.True(Frames(() => OpenDialog("Import settings") != null));
            // Closing the settings dialog with true stands in for pressing its button, which is
            // enough to import.
            OpenDialog("Import settings").Close(true);
            Assert.True(Frames(() => Entity("bracket") != null));
            SceneEntity bracket = Entity("bracket");

            // a click in the hierarchy selects it; the inspector's name editor writes SceneEntity.Name
            selection.Entities = new[] { bracket };
            // given its own entities it keeps them, and its objects follow a clearing
            selection.UpdateSelectionIfNecessary(selection.Entities);
            // Given the entities it already holds, the selection keeps them and its game objects
            // match.
            Assert.Equal(new[] { bracket }, selection.Entities);
            Assert.Equal(new[] { bracket.ScenePart }, selection.GameObjects);
            selection.ClearSelection();
            Assert.Empty(selection.GameObjects);
            selection.Entities = new[] { bracket };
            // Renaming the entity renames its scene object too.
            bracket.Name = "Fixture";
            Assert.Equal("Fixture", bracket.ScenePart.name);

            // The command toggles: the first call hides, the second shows again.
            Command("hideshow");
            Assert.False(bracket.IsVisible);
            Assert.False(bracket.ScenePart.activeSelf);
            Command("hideshow");
            Assert.True(bracket.ScenePart.activeSelf);

            Command("duplicateentity");
            SceneEntity[] fixtures = Application.DataModel.Entities.Where(e => e.Name.StartsWith("Fixture")).ToArray();
            // The copy's name also starts with "Fixture" but differs, and it has its own scene
            // object.
            Assert.Equal(2, fixtures.Length);
            Assert.NotEqual(fixtures[0].Name, fixtures[1].Name);
            Assert.NotSame(fixtures[0].ScenePart, fixtures[1].ScenePart);

            Command("selectall");
            Assert.Equal(Application.DataModel.Entities, selection.Entities);
            selection.Entities = fixtures;
            Command("deleteentity");
            Assert.DoesNotContain(Application.DataModel.Entities, e => e.Name.StartsWith("Fixture"));
            // Unity's overloaded == makes a destroyed scene object compare equal to null.
            Assert.True(fixtures.All(f => f.ScenePart == null));

            int count = Application.DataModel.Entities.Count();
            Command("node");
            Assert.Equal(count + 1, Application.DataModel.Entities.Count());
            // Undo removes the node just made and redo brings it back, each by exactly one entity.
            Command("undo");
            Assert.Equal(count, Application.DataModel.Entities.Count());
            Command("redo");
            Assert.Equal(count + 1, Application.DataModel.Entities.Count());
        }

        /// <summary>Closing the window out of the launcher asks first; the test refuses the quit itself, to keep the frame loop for the next tests.</summary>
        [Fact]
        public void Closing_in_design_asks_and_save_and_exit_saves_the_project_then_quits()
        {
            var serialization = UnityEngine.Object.FindObjectOfType<SceneSerializationController>();
            int saved = 0, quits = 0;
            serialization.SceneSaved += () => saved++;
            // Returning false cancels the quit, so the frame loop keeps running; the handler is
            // removed in finally so later tests don't refuse quits.
            Func<bool> refuse = () => { quits++; return false; };
            UnityEngine.Application.wantsToQuit += refuse;
            try
            {
                Command("closeapplication");
                // In design mode the command only opens the "Close" dialog; nothing has asked to
                // quit yet.
                Assert.Equal(0, quits);
                OpenDialog("Close").GetDialogContent<UnityEngine.UI.Button>().Single(b => b.name == "saveAndExit").onClick.Invoke();
                // Save and exit saves the project first, then asks Unity to quit exactly once.
                Assert.True(Frames(() => saved == 1 && quits == 1));
            }
            finally { UnityEngine.Application.wantsToQuit -= refuse; }
        }

        [Fact]
        public void A_selected_entity_is_saved_as_a_library_part_and_loaded_back()
        {
            CommandWithFile("importfile", Path.Combine(data, "bracket.fbx"));
            Assert.True(Frames(() => OpenDialog("Import settings") != null));
            OpenDialog("Import settings").Close(true);
            Assert.True(Frames(() => Entity("bracket") != null));
            Application.DataModel.Selection.Entities = new[] { Entity("bracket") };

            // beside the binaries: the file dialogs start in the folder last used (a folder removed after the test would stall the next one)
            string part = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(dir) + ".xrlib");
            try
            {
                // The name is typed without its extension; the test then waits for the .xrlib file
                // itself.
                CommandWithFile("savelibrary", Path.ChangeExtension(part, null));
                // The export is done once the file exists and its export dialog has closed.
                Assert.True(Frames(() => File.Exists(part) && OpenDialog("XR Library export") == null));

                // The entity is destroyed so that finding it again can only come from loading the
                // library part.
                Application.DataModel.DestroyEntity(Application.DataModel.Selection.Entities.ToArray());
                Assert.True(Frames(() => Entity("bracket") == null));
                CommandWithFile("loadlibrary", part);
                Assert.True(Frames(() => Entity("bracket") != null));
            }
            finally
            {
                File.Delete(part);
            }
            // Checked after the part file is deleted: the loaded entity still holds its mesh.
            Assert.NotNull(Entity("bracket").ScenePart.GetComponentInChildren<MeshFilter>().sharedMesh);
        }
    }
}
