// The physics and scenario parts of the main scene: the controller of the physics commands, the windows of the
// physics dialog (kinematic joints), keypoints, robots, the scenario builder and its step dialogs, the readers of the
// media that its media steps play, the scenario's inspector panel, and the serializers that the scene file's objects
// are saved and loaded with.
using System;
using System.Collections.Generic;
using System.Linq;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Physics.UI;
using static RalmeTor.Studio.KinematicsManager;

namespace XRTwinPlayer
{
    static partial class Program
    {
        /// <summary>
        /// The controller of the physics commands (physics, actuator, dephysicalize), the physics and scenario windows
        /// appended to the window library, the scenario's panel of the inspector, and the serializers of the scene file as
        /// the scene's SceneSerializationController lists them (a client without the physics loads with the others).
        /// </summary>
        static void Physics()
        {
            Scene.Add<PhysicsController>(Scene.Root("PhysicsController"));
            var windows = (WindowLibrary)Scene.Get(s_application, "m_windowDatas");
            Scene.Set(windows, "m_subwindows", ((SubWindow[])Scene.Get(windows, "m_subwindows")).Concat(PhysicsWindows()).ToArray());
            var serialization = Scene.Add<XRTwin.AppLogic.Scene.SceneSerializationController>(Scene.Root("SceneSerializationController"));
            var others = new List<RalmeTor.Studio.PluginSerializer> { new XRTwin.CustomSerializer(), new XRTwin.XRTwinCustomSerializer(), new RalmeTor.Studio.OctopclSerializer() };
            Scene.Set(serialization, "m_plugins", new List<RalmeTor.Studio.PluginSerializer> { new RalmeTor.Studio.XdeCoreSerializer(), new RalmeTor.Studio.XdeControlSerializer(),
                new RalmeTor.Studio.XdeRobotsSerializer(), new RalmeTor.Studio.XdeHapticSerializer(), new RalmeTor.Studio.XdeErgoSerializer() }.Concat(others).ToList());
            Scene.Set(serialization, "m_noPhysicsPlugins", others);
        }

        /// <summary>
        /// The scene's objects: the one object that the scene file's controllers name (the scene objects' controller, the
        /// scene's serializers, the scenario's controller and manager), where the parts are imported, saved, loaded and
        /// activated for the simulation.
        /// </summary>
        static void SceneObjects(GameObject p_sceneObjects)
        {
            foreach (RalmeTor.Studio.SceneSerializer serializer in UnityEngine.Object.FindObjectsOfType<RalmeTor.Studio.SceneSerializer>(true)) serializer.sceneObjects = p_sceneObjects;
            Scene.Set(UnityEngine.Object.FindObjectsOfType<XRTwin.AppLogic.Scene.SceneSerializationController>(true).Single(), "m_sceneObjects", p_sceneObjects);
            Scene.Set(UnityEngine.Object.FindObjectsOfType<ScenarioController>(true).Single(), "m_sceneObject", p_sceneObjects.transform);
            Scene.Set(UnityEngine.Object.FindObjectsOfType<RalmeTor.Studio.ScenarioManager>(true).Single(), "m_sceneObjects", p_sceneObjects.transform);
        }

        /// <summary>The scenario's panel: its step count, its three options and its buttons (edit in design, next step and reset in simulation).</summary>
        static GameObject ScenarioPanel()
        {
            GameObject panel = Content<XRTwin.ScenarioComponent>("scenarioComponent");
            foreach (string option in new[] { "showAssistance", "showTaskList", "loopAfterCompletion" })
                Scene.Set(panel.GetComponent<XRTwin.ScenarioComponent>(), "m_" + option, Scene.Add<BoolEditor>(Scene.Child(Scene.Child(panel, option + "Row"), option)));
            return panel;
        }

        static SubWindow[] PhysicsWindows() => new[]
        {
            Window("physics", "D", PartTypes()),
            Window("keypoint", "D", Content<DialogContent>("keypoint")),
            Window("robot", "D", Content<DialogContent>("robot")),
            Window("scenario", "D", ScenarioBuilder()),
            Window("placingaction", "D", StepDialog<PlacingDialog>("placingaction", p_dialog => p_dialog.OnDeleteStep())),
            Window("mediaaction", "D", Content<MediaDialog>("mediaaction")),
            Window("robotmoveaction", "D", StepDialog<RobotMoveDialog>("robotmoveaction", p_dialog => p_dialog.OnDeleteStep())),
        };

        /// <summary>
        /// The resource controller's readers, which an imported video or image is shown on (a copy of one): the video
        /// reader with its video player and its media player; the image reader, a quad (its renderer and material, its
        /// collider, which the image step tests against the camera's view) with its frame (the first child's renderer)
        /// and its media player. A media player's progress bar is a child of the reader.
        /// </summary>
        static void MediaReaders(XRTwin.Data.ResourceController p_resources)
        {
            GameObject video = Scene.Prefab("VideoReader");
            Scene.Add<UnityEngine.Video.VideoPlayer>(video);
            MediaPlayer(video);
            Scene.Set(p_resources, "m_videoReaderPrefab", video);
            GameObject image = Scene.Prefab("ImageReader");
            Mesh quad = new Mesh();
            Scene.Add<MeshFilter>(image).sharedMesh = quad;
            Scene.Add<MeshRenderer>(image).sharedMaterial = new Material(Shader.Find("Standard"));
            Scene.Add<MeshCollider>(image).sharedMesh = quad;
            Scene.Add<MeshRenderer>(Scene.Child(image, "frame")).sharedMaterial = new Material(Shader.Find("Standard"));
            MediaPlayer(image);
            Scene.Set(p_resources, "m_imageReaderPrefab", image);
        }

        static void MediaPlayer(GameObject p_reader)
        {
            Image progress = Scene.Add<Image>(Scene.Child(Scene.Child(p_reader, "progressBar"), "progress"));
            Scene.Set(Scene.Add<XRTwin.MediaPlayer>(p_reader), "m_progressImage", progress);
        }

        /// <summary>
        /// The kinematic joints dialog: the library dialog of the part types, a toggle per type named by its label; its
        /// first entry (no joint) stands hidden, as the dialog's "none selected".
        /// </summary>
        static GameObject PartTypes()
        {
            GameObject content = Content<XRTwin.UI.PartTypeDialog>("physics");
            LibraryDialog library = Scene.Add<LibraryDialog>(content);
            var types = new[] { PartType.NONE, PartType.FIXED, PartType.MOBILE, PartType.HINGE, PartType.PRISMATIC, PartType.HELICAL, PartType.BALL, PartType.MIMIC, PartType.WELDABLE };
            var descriptor = Scene.Asset<XRTwin.UI.Inspector.LibraryPartTypeDescriptor>();
            Scene.Set(descriptor, "m_libraryItems", types.Select(p_type => new LibraryDescriptor { m_showInDialog = p_type != PartType.NONE, m_label = p_type.ToString().Substring(0, 1) + p_type.ToString().Substring(1).ToLower() }).ToList());
            Scene.Set(descriptor, "m_partType", types.Select(p_type => new XRTwin.UI.Inspector.LibraryPartTypeDescriptor.PartTypeItems { m_partType = p_type }).ToList());
            Scene.Set(content.GetComponent<XRTwin.UI.PartTypeDialog>(), "m_libraryPartType", descriptor);
            Scene.Set(content.GetComponent<XRTwin.UI.PartTypeDialog>(), "m_item", library);
            Scene.Set(library, "m_library", descriptor);
            // an item of the grid: its toggle and the label that names it
            GameObject item = Scene.Prefab("libraryItem");
            XRToggle toggle = Scene.Add<XRToggle>(item);
            var label = Scene.Add<TMPro.TextMeshProUGUI>(Scene.Child(item, "label"));
            Scene.Set(toggle, "m_label", label);
            GARTATRO.RuntimeEditor.LibraryItem view = Scene.Add<GARTATRO.RuntimeEditor.LibraryItem>(item);
            view.Toggle = toggle;
            view.Label = label;
            Scene.Set(library, "m_libraryItemPrefab", view);
            Scene.Set(library, "m_columnCount", 4);
            Scene.Set(library, "m_cellSize", new Vector2(160, 180));
            Scene.Set(library, "m_spacing", new Vector2(10, 10));
            Scene.Set(library, "m_okText", "OK");
            Scene.Set(library, "m_cancelText", "Cancel");
            return content;
        }

        /// <summary>The scenario builder: its rows (one per step, from the row prefab) and the buttons that add the steps.</summary>
        static GameObject ScenarioBuilder()
        {
            GameObject content = Content<ScenarioDialog>("scenario");
            Scene.Set(content.GetComponent<ScenarioDialog>(), "m_itemPrefab", Scene.Add<XRTwin.UI.ScenarioItem>(Scene.Prefab("scenarioItem")));
            Scene.Set(content.GetComponent<ScenarioDialog>(), "m_itemsRoot", Scene.Child(content, "items").transform);
            foreach (var (label, call) in new (string, Action<ScenarioDialog>)[]
            {
                ("Wait", p_dialog => p_dialog.AddWaitAction()), ("Placing", p_dialog => p_dialog.AddPlacingAction()),
                ("Watch media", p_dialog => p_dialog.AddMediaAction()), ("Listen to audio", p_dialog => p_dialog.AddAudioAction()),
                ("Animate object", p_dialog => p_dialog.AddRobotMoveAction()), ("New serie", p_dialog => p_dialog.AddSerie()),
            })
                Button(content, label, call);
            return content;
        }

        /// <summary>A step's settings dialog, with its button that deletes the step being edited.</summary>
        static GameObject StepDialog<T>(string p_name, Action<T> p_delete) where T : Component
        {
            GameObject content = Content<T>(p_name);
            Button(content, "Delete", p_delete);
            return content;
        }

        /// <summary>
        /// A button of a dialog's content, named by its label, whose click calls the content's method as the scene file's
        /// listener does (the Unity stand-in keeps no such listener: the call goes to the content shown).
        /// </summary>
        static void Button<T>(GameObject p_content, string p_label, Action<T> p_call) where T : Component
        {
            GameObject button = Scene.Child(p_content, p_label);
            Scene.Add<TMPro.TextMeshProUGUI>(Scene.Child(button, "label")).text = p_label;
            Scene.Add<Button>(button).onClick.AddListener(() => p_call(UnityEngine.Object.FindObjectsOfType<T>().Last()));
        }
    }
}
