// The main scene's tools and counters, as the scene file holds them: the tools controller with its external tools
// (measure, object snapping, move origin, colour picker), the cancel command, the statistics
// panel, the additional cameras, the combined meshes and their optimize dialog, the screenshot, and the webservice
// with its getter, its poster, its manager and its four dialogs.
using System.Collections.Generic;
using System.Linq;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using RalmeTor.Core;
using UnityEngine;
using XRTwin;
using XRTwin.UI.Inspector;

namespace XRTwinPlayer
{
    static partial class Program
    {
        /// <summary>
        /// The controllers of the tools and counters, made before Scene.Wire, the tools controller first (the tools resolve it
        /// when they wake).
        /// </summary>
        static void ToolControllers()
        {
            GameObject tools = Scene.Root("ToolsController");
            ToolsController toolsController = Scene.Add<ToolsController>(tools);
            // each external tool with its toggle of the tool bar and the modes it works in
            GameObject measure = Scene.Root("MeasureController");
            MeasureController measureController = Scene.Add<MeasureController>(measure);
            XRToggle measureToggle = ToolToggle(measure, "measureToogle");
            Scene.Set(measureController, "m_measureToogle", measureToggle);
            Scene.Set(measureController, "m_measurePrefab", MeasurePrefab());
            GameObject snapping = Scene.Root("ObjectSnappingController");
            ObjectSnappingController snappingController = Scene.Add<ObjectSnappingController>(snapping);
            XRToggle snappingToggle = ToolToggle(snapping, "objectSnappingToogle");
            Scene.Set(snappingController, "m_objectSnappingToogle", snappingToggle);
            Scene.Set(snappingController, "m_startShapeMesh", ShapeMesh(snapping, "startShapeMesh"));
            Scene.Set(snappingController, "m_destinationShapeMesh", ShapeMesh(snapping, "destinationShapeMesh"));
            GameObject origin = Scene.Root("MoveOriginController");
            MoveOriginController originController = Scene.Add<MoveOriginController>(origin);
            Scene.Set(originController, "m_destinationShapeMesh", ShapeMesh(origin, "destinationShapeMesh"));
            // the colour picker, which the colour editors' eye droppers pick with
            var pickerController = Scene.Add<XRTwin.Tools.ColorPickerController>(Scene.Root("ColorPickerController"));
            Scene.Set(toolsController, "m_externalTools", new List<ExternalTool>
            {
                new ExternalTool { script = measureController, selectable = measureToggle, modes = XRApplicationMode.DESIGN | XRApplicationMode.SIMULATION },
                new ExternalTool { script = snappingController, selectable = snappingToggle, modes = XRApplicationMode.DESIGN },
                new ExternalTool { script = originController, selectable = ToolToggle(origin, "moveOriginToggle"), modes = XRApplicationMode.DESIGN },
                new ExternalTool { script = pickerController, modes = XRApplicationMode.DESIGN },
            });
            Scene.Add<CommandController>(Scene.Root("CommandController"));
            Scene.Add<ScreenshotController>(Scene.Root("ScreenshotController"));

            // the additional cameras: the camera prefab (its render texture shows on a screen made from the screen prefab)
            AdditionalCameraController cameras = Scene.Add<AdditionalCameraController>(Scene.Root("AdditionalCameraController"));
            GameObject camera = Scene.Prefab("AdditionalCamera");
            AdditionalCamera additionalCamera = Scene.Add<AdditionalCamera>(camera);
            Scene.Set(additionalCamera, "m_camera", Scene.Add<Camera>(camera));
            Scene.Set(additionalCamera, "m_prefabMono", Scene.Prefab("AdditionalCameraMono"));
            Scene.Set(additionalCamera, "m_prefabStereo", Scene.Prefab("AdditionalCameraStereo"));
            cameras.m_prefab = camera;
            GameObject screen = Scene.Prefab("Screen");
            Scene.Add<MeshFilter>(screen).sharedMesh = new Mesh();
            Scene.Add<MeshRenderer>(screen).sharedMaterial = new Material(Shader.Find("Standard"));
            Scene.Set(cameras, "m_screen", screen);
            Scene.Add<CombinedMeshController>(Scene.Root("CombinedMeshController"));

            // the webservice: its url (a service on this machine), its getter and poster beside it, the manager of its commands
            GameObject webservice = Scene.Root("Webservice");
            XdeWebService service = Scene.Add<XdeWebService>(webservice);
            service.url = "http://127.0.0.1:8080";
            Scene.Add<XdeWebServiceGet>(webservice).resource = "/getTags";
            Scene.Add<XdeWebServicePost>(webservice);
            Scene.Add<RalmeTor.Studio.WebserviceManager>(webservice);
            Scene.Add<WebserviceController>(Scene.Root("WebserviceController"));
        }

        /// <summary>
        /// The statistics panel of the 3D view: it wakes with the view, once a project is open (it reads the application's mode,
        /// and the physics' performance monitor that the scene objects' controller registers when it starts).
        /// </summary>
        static void StatisticsPanel(GameObject p_viewer)
        {
            // the statistics panel: its main panel slides in and out, its optimize section opens when the frame rate stays low
            GameObject statistics = Scene.Child(p_viewer, "Statistics");
            StatisticsController statisticsController = Scene.Add<StatisticsController>(statistics);
            GameObject panel = Scene.Child(statistics, "mainPanel");
            StatisticsAnimation animation = Scene.Add<StatisticsAnimation>(statistics);
            Scene.Set(animation, "m_mainPanel", Scene.Add<RectTransform>(panel));
            Scene.Set(animation, "m_optimizeSection", Scene.Add<RectTransform>(Scene.Child(panel, "optimizeSection")));
            StatisticsView view = Scene.Add<StatisticsView>(panel);
            foreach (string section in new[] { "design", "selectionBody", "simulation" }) Scene.Set(view, "m_" + section, Scene.Child(panel, section));
            Scene.Set(statisticsController, "m_statisticsView", view);
            Scene.Set(statisticsController, "m_refreshRate", 0.5f);
            Scene.Set(statisticsController, "m_movingWindow", 5f);
            System.Type range = typeof(StatisticsController).GetNestedType("Range", System.Reflection.BindingFlags.NonPublic);
            Scene.Set(statisticsController, "m_criticFps", Struct(range, ("m_min", 0), ("m_max", 20)));
            Scene.Set(statisticsController, "m_unstableFps", Struct(range, ("m_min", 20), ("m_max", 40)));
            Scene.Set(statisticsController, "m_showOptimize", Struct(range, ("m_min", 20), ("m_max", 40)));
        }

        /// <summary>
        /// A measure: the line with its start and end anchors and its delete button (each with its collider, pointing back to
        /// the line); its label and its detail are laid as Scene.Wire lays the parts a field names.
        /// </summary>
        static GameObject MeasurePrefab()
        {
            GameObject prefab = Scene.Prefab("MeasureLine");
            MeasureLine line = Scene.Add<MeasureLine>(prefab);
            foreach (string point in new[] { "pointStart", "pointEnd" })
            {
                MeasureAnchor anchor = MeasurePart<MeasureAnchor>(line, point);
                // its cone (a blank placeholder) kept as high on the screen as the line's cones
                Scene.Set(anchor, "m_anchorSize", MeasureUtility.ConeHeight);
                Scene.Set(line, "m_" + point, anchor);
            }
            Scene.Set(line, "m_measureDeleter", MeasurePart<MeasureDeleter>(line, "measureDeleter"));
            return prefab;
        }

        static T MeasurePart<T>(MeasureLine p_line, string p_name) where T : Component
        {
            GameObject part = Scene.Child(p_line.gameObject, p_name);
            T component = Scene.Add<T>(part);
            Scene.Set(component, "m_collider", Scene.Add<SphereCollider>(part));
            Scene.Set(component, "m_measureLine", p_line);
            return component;
        }

        static XRToggle ToolToggle(GameObject p_tool, string p_name) => Scene.Add<XRToggle>(Scene.Child(p_tool, p_name));

        /// <summary>The mesh that shows a detected shape under the cursor (blank until a shape is hovered).</summary>
        static MeshFilter ShapeMesh(GameObject p_tool, string p_name)
        {
            GameObject shape = Scene.Child(p_tool, p_name);
            Scene.Add<MeshRenderer>(shape);
            return Scene.Add<MeshFilter>(shape);
        }

        static GameObject WebserviceSubscribers() => LibraryContent<XRTwin.UI.WebserviceSubscriberDialog>("webservice-suscriber", "m_webserviceSubscriberLibrary",
            WebserviceLibrary<WebserviceSubscriberLibrary>("m_webserviceSubscribers", "m_webserviceSubscriber", typeof(WebserviceController.NetworkSubscriber), "Controller", "Gripper", "Conveyor", "Set position", "Assembly", "Set color"));

        static GameObject WebservicePublishers() => LibraryContent<XRTwin.UI.WebservicePublisherDialog>("webservice-publisher", "m_webservicePublisherLibrary",
            WebserviceLibrary<WebservicePublisherLibrary>("m_webservicePublisher", "m_webservicePublisher", typeof(WebserviceController.NetworkPublisher), "Sensor", "Trigger", "Collider"));

        static GameObject WebserviceMisc() => LibraryContent<XRTwin.UI.WebserviceMiscDialog>("webservice-misc", "m_webserviceMiscLibrary",
            WebserviceLibrary<WebserviceMiscLibrary>("m_webserviceMisc", "m_webserviceMisc", typeof(WebserviceController.NetworkMisc), "Duplicate"));

        /// <summary>The webservice settings: a toggle that shows its settings (shown first), one that shows its commands; the url, get and post inputs, an input and a send button per command, the warning.</summary>
        static GameObject WebserviceSettings()
        {
            GameObject content = Content<WebserviceSettingsDialog>("webservice-settings");
            WebserviceSettingsDialog dialog = content.GetComponent<WebserviceSettingsDialog>();
            GameObject settings = Scene.Child(content, "settings"), commands = Scene.Child(content, "commands");
            foreach ((string section, GameObject component) in new[] { ("settings", settings), ("commands", commands) })
            {
                var toggle = Scene.Add<UnityEngine.UI.Toggle>(Scene.Child(content, section + "Toggle"));
                toggle.isOn = component == settings;
                Scene.Set(dialog, "m_" + section + "Toggle", toggle);
                Scene.Set(dialog, "m_" + section + "Component", component);
            }
            foreach (string input in new[] { "webserviceUrl", "webserviceGet", "webservicePost" })
                Scene.Set(dialog, "m_" + input, Scene.Add<TMPro.TMP_InputField>(Scene.Child(settings, input)));
            Scene.Set(dialog, "m_commands", Enumerable.Range(1, 4).Select(p_index => new WebserviceSettingsDialog.WebserviceCommandItem
            {
                url = Scene.Add<TMPro.TMP_InputField>(Scene.Child(commands, "command" + p_index)),
                button = Scene.Add<UnityEngine.UI.Button>(Scene.Child(commands, "send" + p_index)),
            }).ToList());
            return content;
        }

        /// <summary>A library of the webservice's dialogs: one entry per choice, its label shown in the dialog.</summary>
        static T WebserviceLibrary<T>(string p_listField, string p_itemField, System.Type p_choices, params string[] p_labels) where T : Library
        {
            var library = Scene.Asset<T>();
            Scene.Set(library, "m_libraryItems", p_labels.Select(p_label => new LibraryDescriptor { m_label = p_label }).ToList());
            System.Type item = typeof(T).GetNestedTypes().Single();
            Scene.Set(library, p_listField, List(item, p_labels.Select((p_label, p_index) => Struct(item, (p_itemField, System.Enum.ToObject(p_choices, p_index)))).ToArray()));
            return library;
        }

        /// <summary>A library dialog's content: a grid of the library's items (a toggle with its label each), the dialog that reads the choice.</summary>
        static GameObject LibraryContent<T>(string p_name, string p_libraryField, Library p_library) where T : Component
        {
            GameObject content = Content<LibraryDialog>(p_name);
            LibraryDialog libraryDialog = content.GetComponent<LibraryDialog>();
            Scene.Set(libraryDialog, "m_library", p_library);
            GameObject item = Scene.Prefab(p_name + "-item");
            LibraryItem libraryItem = Scene.Add<LibraryItem>(item);
            XRToggle toggle = ToolToggle(item, "toggle");
            Scene.Set(libraryItem, "m_toggle", toggle);
            Scene.Set(libraryItem, "m_label", Scene.Add<TMPro.TextMeshProUGUI>(Scene.Child(toggle.gameObject, "label")));
            Scene.Set(libraryDialog, "m_libraryItemPrefab", libraryItem);
            Scene.Set(Scene.Add<T>(content), p_libraryField, p_library);
            return content;
        }
    }
}
