/*
 * Design-mode tests in which each menu command opens a window, press and type lines answer it, and
 * the result is read from the scene, the data model or the dialogs still open. Effects that arrive
 * over later frames are awaited with Frames and a predicate, while PlayerLoop.Run and
 * SetMouseButton step frames and the mouse directly. Saving, the switch to the launcher and
 * reopening run in sequence within one test, so the environment is read back after a reload.
 */
using System.IO;
using System.Linq;
using GARTATRO.RuntimeEditor;
using RalmeTor.Core;
using RalmeTor.Studio;
using UnityEngine;
using XRTwin;
using XRTwin.AppLogic.Scene;
using XRTwin.Data;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.App
{
    /// <summary>The windows that the menu commands open in design mode, answered with the start's dialog lines.</summary>
    public partial class DesignTests
    {
        [Fact]
        public void The_about_box_shows_the_version_and_the_tracker_settings_make_a_tracker_with_its_player()
        {
            Command("about");
            Assert.Equal("1.0.0", Text("versionText"));
            Command("press closeButton");
            // The close button must leave no dialog titled "about" open.
            Assert.Null(OpenDialog("about"));

            Command("tracker");
            Command("press Create tracker");
            Command("type trackerPlayerId 2");
            Command("press Close");
            // The created tracker is found by name under the ObjectManager's sceneObjects, and the
            // typed player id 2 must reach its XdeOpenVRDevice userId.
            Transform tracker = Object.FindObjectOfType<ObjectManager>().sceneObjects.transform.Find("Tracker");
            Assert.Equal(2, tracker.GetComponent<XdeOpenVRDevice>().userId);
            Assert.Null(OpenDialog("Tracker Settings"));
        }

        [Fact]
        public void The_user_is_given_a_VR_headset_and_devices()
        {
            Command("player");
            Command("press VR headset");
            Command("press Add");
            PlayerEntity user = Application.DataModel.Managers.Players.CurrentPlayer;
            Assert.Equal(PlayerDevice.DisplayDevice.VR, user.PlayerInfo.playerRule.DisplayDevice);
            // Choosing the VR headset sets the display device on the current player's rule and
            // gives the player an avatar with an armature under its scene part.
            Assert.NotNull(user.ScenePart.transform.Find("Avatar/Armature"));

            Command("device");
            Command("press VIVE tracker");
            Command("press OK");
            Command("addspacemouse");
            Command("addvirtuose");
            // Compared in order, so the device list must follow the order in which the devices
            // were added: the dialog's VIVE tracker first, then the two direct commands.
            Assert.Equal(new[] { DeviceController.ManipulatorType.VIVE_TRACKER, DeviceController.ManipulatorType.SPACEMOUSE, DeviceController.ManipulatorType.VIRTUOSE },
                user.DeviceHandler.Select(d => d.Type).ToArray());
        }

        [Fact]
        public void Another_environment_is_chosen_and_saved_with_the_project()
        {
            Command("environment");
            Command("press Warehouse");
            Command("press OK");
            Assert.True(Frames(() => Application.DataModel.Managers.Environments.Current?.ScenePart?.name == "Warehouse"));
            var serialization = Object.FindObjectOfType<SceneSerializationController>();
            // The counters are bumped by the SceneSaved and SceneLoaded events. The load handler
            // is attached only after the save, so only the reopen is counted.
            int saved = 0, loaded = 0;
            serialization.SceneSaved += () => saved++;
            serialization.SaveScene();
            Assert.True(Frames(() => saved == 1));

            // The project is left for the launcher and then reopened in design mode, so the final
            // Warehouse check reads an environment restored from the saved project.
            Application.SwitchMode(XRApplicationMode.LAUNCHER);
            Assert.True(Frames(() => Application.CurrentMode == XRApplicationMode.LAUNCHER));
            serialization.SceneLoaded += () => loaded++;
            serialization.OpenCurrentProject(XRApplicationMode.DESIGN);
            Assert.True(Frames(() => loaded == 1 && Application.DataModel.Managers.Environments.Current?.ScenePart?.name == "Warehouse"));
        }

        [Fact]
        public void The_inspector_renames_navigates_and_gives_a_point_cloud_a_gradient_its_key_picked_with_the_eye_dropper()
        {
            CommandWithFile("importfile", Path.Combine(data, "scan.pts"));
            Assert.True(Frames(() => Entity("scan") != null));
            // The selection is set straight on the data model, and five frames let the inspector
            // show the scan before any field is typed into.
            Application.DataModel.Selection.Entities = new[] { Entity("scan") };
            PlayerLoop.Run(5);
            Command("type name Cloud");
            // After the rename, navigation is expected to move keyboard focus to the positionX
            // field.
            Command("navigate");
            Assert.Equal("Cloud", Entity("Cloud").Name);
            Assert.Equal("positionX", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);

            Command("type colors GRADIENT");
            Command("press activateGradient");
            Command("type positionComponent 30");
            // its colour picked with the eye dropper, with the colour picker: the colour under the cursor (the view renders
            // black), taken by a click
            var tools = Object.FindObjectOfType<ToolsController>();
            Command("press pickerToggle");
            Assert.Equal(InteractiveTool.PICKCOLOR, tools.CurrentTool);
            // The button is held for two frames and then released. That click takes the colour and
            // hands control back to the selection tool.
            PlayerLoop.SetMouseButton(0, true);
            PlayerLoop.Run(2);
            PlayerLoop.SetMouseButton(0, false);
            Assert.Equal(InteractiveTool.SELECTION, tools.CurrentTool);
            Command("press closeButton");
            // the default gradient's last key (blue, green, red) moved to 30 %, black
            GradientColorKey[] keys = ((PointCloudEntity)Entity("Cloud")).PCAppearanceHandler.Gradient.colorKeys;
            // Key times are scaled to percent and rounded, so 0.3 becomes 30. Both arrays are
            // compared in key order.
            Assert.Equal(new[] { 0, 30, 50 }, keys.Select(k => Mathf.RoundToInt(k.time * 100)).ToArray());
            Assert.Equal(new[] { Color.blue, Color.black, Color.green }, keys.Select(k => k.color).ToArray());
        }

        [Fact]
        public void A_cancelled_eye_dropper_pick_gives_the_colour_back_with_its_alpha()
        {
            ImportBracket();
            PlayerLoop.Run(5);
            // a translucent colour given to the bracket, then a pick started and cancelled by another tool
            Object.FindObjectsOfType<ColorEditor>().Single().SetColor(new Color(1, 0, 0, 0.5f));
            Command("press pickerToggle");
            // Switching to the selection tool is what cancels the pick, and the alpha is then
            // compared to two decimal places.
            Command("selection");
            Entity("bracket").TryGetBehaviour(Feature.APPEARANCE, out MeshAppearanceBehaviour appearance);
            Assert.Equal(0.5f, appearance.Colors[0].a, 2);
        }

        [Fact]
        public void The_view_focuses_the_selected_entity()
        {
            // The bracket is moved off the origin to (4, 0, 2) so that a focus on it shows in the
            // target position.
            ImportBracket().ScenePart.transform.position = new Vector3(4, 0, 2);

            Command("focus");
            // The expected point comes from the same Focus.CalculateBounds over the bracket's
            // transform, so the check compares the navigation target with the bounds centre, not
            // with a fixed point.
            Vector3 center = global::Interact.Immersion.DesktopNavigation.Focus.CalculateBounds(new[] { Entity("bracket").ScenePart.transform }).center;
            Assert.Equal(center, Application.NavigationController.Target.Position);
        }
    }
}
