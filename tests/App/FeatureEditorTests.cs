using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GARTATRO.RuntimeEditor;
using LicenseManager;
using RalmeTor.Core;
using UnityEngine;
using XRTwin;
using XRTwin.AppLogic;
using XRTwin.AppLogic.Scene;
using XRTwin.Data;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.App
{
    /// <summary>
    /// The inspector's feature editors of a project in design, over the physics server stand-in, behind the licence: each
    /// test enters the state a valid licence opens, with the features the editors need, by its own call, and works
    /// through the menu commands, the inspector's fields and the windows its editors open.
    /// </summary>
    public class FeatureEditorTests : AppScene
    {
        static readonly string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App", "Data");
        readonly SceneSerializationController serialization;

        public FeatureEditorTests()
        {
            Serve();
            Frames(() => false, 2);
            ValidLicence();
            Grant(FeatureRegistry.Feature.CONFIGURE_PHYSIC, FeatureRegistry.Feature.ADD_RIGIDBODY, FeatureRegistry.Feature.EDIT_RIGIDBODY, FeatureRegistry.Feature.ADD_VIRTUOSE, FeatureRegistry.Feature.EDIT_VIRTUOSE);
            var server = Object.FindObjectOfType<global::Interact.Server.XdeServer>();
            Assert.True(Frames(() => server.IsClientConnected));
            var projects = Resources.FindObjectsOfTypeAll<XRTwinProjectManager>().Single();
            typeof(DesktopProjectManager).GetField("m_rootDirectory", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(projects, dir);
            serialization = Object.FindObjectOfType<SceneSerializationController>();
            int saved = 0;
            serialization.SceneSaved += () => saved++;
            projects.CreateProject("Cell");
            Assert.True(Frames(() => saved == 1 && !Object.FindObjectsOfType<Dialog>().Any()));
            Open();
        }

        void Open()
        {
            int loaded = 0;
            serialization.SceneLoaded += () => loaded++;
            serialization.OpenCurrentProject(XRApplicationMode.DESIGN);
            Assert.True(Frames(() => loaded == 1 && Application.CurrentMode == XRApplicationMode.DESIGN));
            // the windows of the design layout start
            PlayerLoop.Run(2);
        }

        /// <summary>The project saved, left and opened again.</summary>
        void Reopen()
        {
            int saved = 0;
            serialization.SceneSaved += () => saved++;
            serialization.SaveScene();
            Assert.True(Frames(() => saved == 1));
            Command("gotolauncher");
            Command("press Leave project");
            Open();
        }

        SceneEntity Entity(string p_name) => Application.DataModel.Entities.FirstOrDefault(e => e.Name == p_name);

        /// <summary>The file imported through the file dialog (and the import settings of a mesh), then selected.</summary>
        SceneEntity Import(string p_file, string p_name)
        {
            Answered(() => Command("importfile"), (form, controls) => ChooseFile(controls, Path.Combine(data, p_file)));
            if (p_file.EndsWith(".fbx"))
            {
                Assert.True(Frames(() => Object.FindObjectsOfType<Dialog>().Any(d => d.HeaderText == "Import settings")));
                Command("press Add to scene");
            }
            Assert.True(Frames(() => Entity(p_name) != null));
            Application.DataModel.Selection.Entities = new[] { Entity(p_name) };
            PlayerLoop.Run(5);
            return Entity(p_name);
        }

        [Fact]
        public void A_tracker_made_in_the_tracker_settings_is_back_after_reopening()
        {
            Command("tracker");
            Command("press Create tracker");
            Command("type trackerPlayerId 2");
            Command("press Add manip");
            Command("press Close");
            Reopen();
            Transform tracker = Object.FindObjectOfType<RalmeTor.Studio.ObjectManager>().sceneObjects.transform.Find("Tracker");
            Assert.Equal(2, tracker.GetComponent<XdeOpenVRDevice>().userId);
            Assert.Same(tracker.GetComponent<XdeOpenVRDevice>(), tracker.GetComponent<XdePositionBasedManipulator>().device);
        }

        /// <summary>A hinge made in the physics dialog: the inspector shows its body and its joint's panel, whose pick toggle starts the pickaxis tool, until a click.</summary>
        [Fact]
        public void The_physics_editor_changes_a_bodys_mass_which_is_saved_and_its_pick_toggle_picks_an_axis()
        {
            Import("bracket.fbx", "bracket");
            Command("physics");
            Command("press Hinge");
            Command("press OK");
            Application.DataModel.Selection.Entities = new[] { Entity("bracket") };
            PlayerLoop.Run(5);
            Assert.Equal(new[] { "hingeJoint" }, Object.FindObjectsOfType<PhysicsJoint>().Select(p_joint => p_joint.name));
            Command("type massValue 5");
            Assert.Equal(5f, ((RigidBodyEntity)Entity("bracket")).RigidBodyHandler.MassValue);
            var tools = Object.FindObjectOfType<ToolsController>();
            Command("type pickAxis on");
            Assert.Equal(InteractiveTool.PICKSHAPE, tools.CurrentTool);
            // the click in the view, over no shape
            tools.GetMouseInteractions(InteractiveTool.PICKSHAPE).Release.OnAction();
            PlayerLoop.Run(5);
            Assert.Equal(InteractiveTool.SELECTION, tools.CurrentTool);
            Reopen();
            Assert.Equal(5, Entity("bracket").ScenePart.GetComponent<XdeRigidBody>().mass);
        }

        /// <summary>A selection of a point cloud and a model shows the editors of both without failing (the environment dialog then replaces the environment); a model's colour is picked in the colour dialog.</summary>
        [Fact]
        public void A_point_cloud_and_a_model_are_selected_together_and_the_models_colour_is_changed_in_the_colour_dialog()
        {
            Import("scan.pts", "scan");
            Import("bracket.fbx", "bracket");
            Command("selectall");
            Command("environment");
            Command("press Warehouse");
            Command("press OK");
            Assert.True(Frames(() => Application.DataModel.Managers.Environments.Current?.ScenePart?.name == "Warehouse"));

            Application.DataModel.Selection.Entities = new[] { Entity("bracket") };
            PlayerLoop.Run(5);
            Command("press openSelector");
            Command("type hex FF0000");
            Command("press Apply");
            Assert.Equal(Color.red, Entity("bracket").ScenePart.GetComponent<MeshRenderer>().sharedMaterial.color);
        }

        /// <summary>A model of two materials and a copy of one material in the colour editor together, as the inspector gives it a selection where its entry allows several: the second colour, picked in the colour dialog, colours the first model's second material.</summary>
        [Fact]
        public void The_second_colour_of_two_models_colours_the_one_that_has_a_second_material()
        {
            SceneEntity bracket = Import("bracket.fbx", "bracket");
            Command("duplicateentity");
            SceneEntity copy = Application.DataModel.Entities.Single(e => e.Name.StartsWith("bracket") && e != bracket);
            // the bracket's mesh with a second material, as a model imported with two
            MeshRenderer renderer = bracket.ScenePart.GetComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { renderer.sharedMaterial, new Material(renderer.sharedMaterial) };
            bracket.TryGetBehaviour(Feature.APPEARANCE, out MeshAppearanceBehaviour appearance);
            appearance.Init(bracket);
            Application.DataModel.Selection.Entities = new[] { bracket };
            PlayerLoop.Run(5);
            Object.FindObjectOfType<ColorComponent>().ActivateEditor(new[] { bracket, copy });
            Command("press openSelector 2");
            Command("type hex FF0000");
            Command("press Apply");
            Assert.Equal(Color.red, renderer.sharedMaterials[1].color);
        }

        [Fact]
        public void The_added_cameras_editor_sets_its_field_of_view_and_mode()
        {
            Command("addcamera");
            Command("type fieldOfView 40");
            Command("type displayMode STEREO");
            AdditionalCameraHandler camera = ((VirtualCameraEntity)Entity("Camera")).AdditionalCameraHandler;
            Assert.Equal(40f, camera.Fov);
            Assert.Equal(AdditionalCamera.DisplayMode.STEREO, camera.DisplayMode);
        }

        /// <summary>Two Virtuoses on the user, hidden and shown again: the second one's advanced settings set the second one.</summary>
        [Fact]
        public void The_second_devices_settings_set_the_second_device_after_the_user_is_hidden_and_shown()
        {
            PlayerEntity user = Application.DataModel.Managers.Players.CurrentPlayer;
            Application.DataModel.Selection.Entities = new[] { user };
            foreach (string line in new[] { "addvirtuose", "addvirtuose", "hideshow", "hideshow", "press openSettingDialog 2", "type clawMin 10", "press OK" })
                Command(line);
            user.TryGetBehaviour(Feature.USER, out UserBehaviour behaviour);
            Assert.Equal(new[] { false, true }, behaviour.devices.Select(p_device => p_device.m_closeAngle == 10f));
        }

        /// <summary>A Virtuose added to the user: its observer frame picked in the observer window, its claw's angles typed in its advanced settings.</summary>
        [Fact]
        public void A_devices_observer_frame_and_advanced_settings_are_set_through_their_windows()
        {
            PlayerEntity user = Application.DataModel.Managers.Players.CurrentPlayer;
            Application.DataModel.Selection.Entities = new[] { user };
            Command("addvirtuose");
            Command("press observerModeBtn");
            Command("press Eye 2D frame");
            Command("press OK");
            Command("press openSettingDialog");
            Command("type clawMin 10");
            Command("type clawMax 80");
            Command("press OK");
            user.TryGetBehaviour(Feature.USER, out UserBehaviour behaviour);
            UserBehaviour.Device virtuose = behaviour.devices.Single();
            Assert.Equal(ManipulatorComplement.CameraFrame.EYE_2D_FRAME, virtuose.CameraFrame);
            Assert.Equal((10f, 80f), (virtuose.m_closeAngle, virtuose.m_openAngle));
        }

        /// <summary>A Virtuose added to the user takes the speed control of the configuration file chosen for it: translation on, rotation off.</summary>
        [Fact]
        public void A_virtuoses_configuration_file_sets_its_translation_and_rotation_speed_control()
        {
            PlayerEntity user = Application.DataModel.Managers.Players.CurrentPlayer;
            Application.DataModel.Selection.Entities = new[] { user };
            Command("addvirtuose");
            string config = Path.Combine(dir, "virtuose.xml");
            Directory.CreateDirectory(dir);
            File.WriteAllText(config, "<Manipulators>\n  <Virtuose name=\"Arm\">\n    <Ip address=\"127.0.0.1#5000\"/>\n" +
                "    <SpeedControl translation=\"True\" radius=\"0.1\" rotation=\"False\" angle=\"30\"/>\n    <ClawAngle min=\"0\" max=\"90\"/>\n  </Virtuose>\n</Manipulators>\n");
            Answered(() => Command("press configFileBtn"), (form, controls) => ChooseFile(controls, config));
            RalmeTor.Haptic.XdeVirtuose virtuose = Object.FindObjectOfType<RalmeTor.Haptic.XdeVirtuose>();
            Assert.Equal((true, false), (virtuose.speedControlTranslationActive, virtuose.speedControlRotationActive));
        }

        /// <summary>A Virtuose's configuration file, its name with an ampersand, overwritten after the settings' OK, reads again.</summary>
        [Fact]
        public void A_virtuoses_configuration_saved_over_its_file_reads_again()
        {
            Application.DataModel.Selection.Entities = new[] { Application.DataModel.Managers.Players.CurrentPlayer };
            Command("addvirtuose");
            string config = Path.Combine(dir, "virtuose.xml");
            File.WriteAllText(config, "<Manipulators>\n  <Virtuose name=\"R&amp;D arm\">\n    <Ip address=\"127.0.0.1#5000\"/>\n" +
                "    <SpeedControl translation=\"True\" radius=\"0.1\" rotation=\"False\" angle=\"30\"/>\n    <ClawAngle min=\"0\" max=\"90\"/>\n  </Virtuose>\n</Manipulators>\n");
            Answered(() => Command("press configFileBtn"), (form, controls) => ChooseFile(controls, config));
            foreach (string line in new[] { "press openSettingDialog", "type clawMin 10", "press OK", "press saveConfig", "press Save and overwrite" })
                Command(line);
            Assert.True(new VirtuoseController().LoadVirtuoseConfigurationFile(config, out VirtuoseController.VirtuoseConfig saved));
            Assert.Equal(("R&D arm", 10f), (saved.description, saved.clawMin));
        }
    }
}
