// The windows the menu commands open that the scene's window library holds besides the project jobs' ones (about,
// player, tracker, environment, device, gradientcolor, selectcolor, the inspector), with the libraries their dialogs read, and the controllers
// behind them (the devices of the user, Studio's object and tracker managers): laid as the prefabs and the scene file
// hold them, the parts each dialog reads, the buttons with the calls the prefab gives them (its persistent listeners),
// designer values where the code needs them and blank placeholders for the art.
using System;
using System.Collections.Generic;
using System.Linq;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using XRTwin;
using XRTwin.AppLogic;
using XRTwin.Data;
using XRTwin.UI;
using XRTwin.UI.Inspector;

namespace XRTwinPlayer
{
    static partial class Program
    {
        /// <summary>The about box: the product's version and its two links.</summary>
        static GameObject About()
        {
            GameObject content = Content<AboutDialog>("about");
            AboutDialog about = content.GetComponent<AboutDialog>();
            Scene.Set(about, "m_releaseNoteButton", TextButton(content, "releaseNoteButton", "Release notes"));
            Scene.Set(about, "m_documentationButton", TextButton(content, "documentationButton", "Documentation"));
            return content;
        }

        /// <summary>The user's devices: a mannequin whose head, hands and body the arrows go through, each with its devices.</summary>
        static GameObject PlayerContent()
        {
            GameObject content = Content<PlayerDialog>("player");
            PlayerDialog dialog = content.GetComponent<PlayerDialog>();
            Scene.Set(dialog, "m_libraryItemPrefab", LibraryItemPrefab());
            Scene.Set(dialog, "m_leftArrow", TextButton(content, "leftArrow", "Previous"));
            Scene.Set(dialog, "m_rightArrow", TextButton(content, "rightArrow", "Next"));
            Scene.Set(dialog, "m_okText", "Add");
            Scene.Set(dialog, "m_cancelText", "Cancel");
            Scene.Set(dialog, "m_activatedColor", new Color(0.13f, 0.59f, 0.95f));
            Scene.Set(dialog, "m_enabledColor", Color.white);
            Scene.Set(dialog, "m_disabledColor", Color.gray);
            Scene.Set(dialog, "m_disabledArrowColor", Color.gray);
            return content;
        }

        /// <summary>
        /// The users' library: the templates (the desktop user given, and the VR user with its controllers, a blank
        /// placeholder whose armature and dummy the animation switches) and the devices the user's dialog offers.
        /// </summary>
        static void Players(PlayerLibrary.PlayerTemplate p_desktopPlayer)
        {
            var vrPlayer = new PlayerLibrary.PlayerTemplate();
            Scene.Set(vrPlayer, "m_playerRule", new PlayerRule(PlayerDevice.DisplayDevice.VR, PlayerDevice.ManipulationDevice.CONTROLLERS, PlayerDevice.BodyTracker.NONE));
            GameObject rig = Scene.Prefab("VRPlayer");
            Scene.Add<Camera>(Scene.Child(rig, "Camera")).tag = "MainCamera";
            GameObject avatar = Scene.Child(rig, "Avatar");
            Scene.Child(avatar, "Armature");
            Scene.Child(avatar, "Armature_DUMMY");
            Scene.Set(vrPlayer, "m_player", rig);

            var library = Scene.Asset<PlayerLibrary>();
            Scene.Set(library, "m_playerTemplates", new List<PlayerLibrary.PlayerTemplate> { p_desktopPlayer, vrPlayer });
            Scene.Set(library, "m_displayDeviceDescriptors", new List<PlayerLibrary.DisplayDeviceDescriptor>
            {
                Descriptor<PlayerLibrary.DisplayDeviceDescriptor>("Desktop", "m_displayDevice", PlayerDevice.DisplayDevice.DESKTOP),
                Descriptor<PlayerLibrary.DisplayDeviceDescriptor>("VR headset", "m_displayDevice", PlayerDevice.DisplayDevice.VR),
            });
            Scene.Set(library, "m_manipulationDeviceDescriptors", new List<PlayerLibrary.ManipulationDeviceDescriptor>
            {
                Descriptor<PlayerLibrary.ManipulationDeviceDescriptor>("Controllers", "m_manipulationDevice", PlayerDevice.ManipulationDevice.CONTROLLERS),
            });
        }

        static T Descriptor<T>(string p_title, string p_deviceField, object p_device) where T : struct
        {
            object descriptor = new T();
            Scene.Set(descriptor, "m_title", p_title);
            Scene.Set(descriptor, p_deviceField, p_device);
            return (T)descriptor;
        }

        /// <summary>
        /// The tracker settings: the target (a part of the Studio scene, or a tracker made by the dialog), its tracker
        /// (player, device type, sensor) and the manips that drive a body from it, each panel shown by the dialog.
        /// </summary>
        static GameObject Tracker()
        {
            GameObject content = Content<TrackerDialog>("tracker");
            TrackerDialog dialog = content.GetComponent<TrackerDialog>();
            Call(TextButton(content, "createTracker", "Create tracker").onClick, dialog.OnCreateTracker);

            GameObject target = Part(dialog, "m_targetPanel", content);
            Part<Text>(dialog, "m_targetName", target);
            Part<Text>(dialog, "m_targetInfo", target);

            GameObject tracker = Part(dialog, "m_trackerPanel", content);
            Call(TextButton(Part(dialog, "m_trackerNonePanel", tracker), "addTracker", "Add tracker").onClick, dialog.OnAddTracker);
            GameObject valid = Part(dialog, "m_trackerValidPanel", tracker);
            Call(Part<InputField>(dialog, "m_trackerPlayerId", valid).onEndEdit, dialog.OnSetTrackerPlayerId);
            Dropdown type = Part<Dropdown>(dialog, "m_trackerType", valid);
            type.AddOptions(Enum.GetNames(typeof(xde_types.openvr_device)).ToList());
            Call(type.onValueChanged, dialog.OnSetTrackerType);
            Call(Part<InputField>(dialog, "m_trackerSensorId", valid).onEndEdit, dialog.OnSetTrackerSensorId);
            Call(TextButton(valid, "removeTracker", "Remove tracker").onClick, dialog.OnRemoveTracker);

            GameObject manipTitle = Part(dialog, "m_manipTitlePanel", content);
            Part<Text>(dialog, "m_manipIdTxt", manipTitle);
            Part<Text>(dialog, "m_manipCountTxt", manipTitle);
            Call(TextButton(manipTitle, "previousManip", "Previous manip").onClick, dialog.OnScrollManipIdDown);
            Call(TextButton(manipTitle, "nextManip", "Next manip").onClick, dialog.OnScrollManipIdUp);
            Call(TextButton(Part(dialog, "m_manipTitleValidPanel", manipTitle), "removeManip", "Remove manip").onClick, dialog.OnRemoveManip);
            Call(TextButton(Part(dialog, "m_manipTitleNewPanel", manipTitle), "addManip", "Add manip").onClick, dialog.OnAddManip);

            GameObject manip = Part(dialog, "m_manipPanel", content);
            Part(dialog, "m_manipNonePanel", manip);
            GameObject manipValid = Part(dialog, "m_manipValidPanel", manip);
            Part<Text>(dialog, "m_bodyName", manipValid);
            foreach (string offset in new[] { "m_offsetX", "m_offsetY", "m_offsetZ", "m_offsetRx", "m_offsetRy", "m_offsetRz" })
                Call(Part<InputField>(dialog, offset, manipValid).onEndEdit, dialog.OnSetTrackerManipOffset);
            Call(TextButton(manipValid, "computeOffset", "Compute offset").onClick, dialog.OnComputeTrackerManipOffset);
            Call(TextButton(manipValid, "showBody", "Show body").onClick, dialog.OnTiltManipBody);
            UnityEventTools.AddIntPersistentListener(TextButton(Part(dialog, "m_manipIdlePanel", manip), "chooseBody", "Choose body").onClick, dialog.OnSwitchSelectionModeAndConfirm, 6);
            GameObject choose = Part(dialog, "m_manipChoosePanel", manip);
            UnityEventTools.AddIntPersistentListener(TextButton(choose, "confirmBody", "Confirm body").onClick, dialog.OnSwitchSelectionModeAndConfirm, 0);
            UnityEventTools.AddIntPersistentListener(TextButton(choose, "cancelBody", "Cancel choice").onClick, dialog.OnSwitchSelectionModeAndCancel, 0);
            return content;
        }

        /// <summary>The environments of the library that the dialog offers, one to pick.</summary>
        static GameObject EnvironmentContent()
        {
            GameObject content = Content<LibraryDialog>("environment");
            LibraryContent(content.GetComponent<LibraryDialog>(), Environments(), "ENVIRONMENT");
            Scene.Add<EnvironmentDialog>(content);
            return content;
        }

        /// <summary>
        /// The environment library: the default environment (identifier 0, the one a project without a data model is
        /// given, which the dialog does not offer) and those the dialog offers; each one's scene a blank placeholder, a
        /// root and its light.
        /// </summary>
        static EnvironmentLibrary Environments()
        {
            var environments = new[] { ("Environment", "Default", false), ("Workshop", "Workshop", true), ("Warehouse", "Warehouse", true) };
            if (!s_environmentAdded)
                foreach ((string scene, string _, bool _) in environments)
                    PlayerLoop.AddScene(scene, () => new GameObject("Light", typeof(Light)).transform.SetParent(new GameObject(scene).transform));
            s_environmentAdded = true;
            var library = Scene.Asset<EnvironmentLibrary>();
            Scene.Set(library, "m_environments", environments.Select((p_environment, p_index) =>
                new EnvironmentLibrary.Environment { identifier = (ushort)p_index, Scene = p_environment.Item1, Size = new Vector3(20, 10, 20) }).ToList());
            Scene.Set(library, "m_libraryItems", environments.Select(p_environment => new LibraryDescriptor { m_label = p_environment.Item2, m_showInDialog = p_environment.Item3 }).ToList());
            return library;
        }

        /// <summary>The device types that can be added to the user, one to pick; the first, none, is what nothing picked stands for.</summary>
        static GameObject AddDevice()
        {
            GameObject content = Content<AddDeviceDialog>("device");
            var types = new[] { (DeviceController.ManipulatorType.NONE, "None"), (DeviceController.ManipulatorType.SPACEMOUSE, "Space mouse"),
                (DeviceController.ManipulatorType.VIVE_TRACKER, "VIVE tracker"), (DeviceController.ManipulatorType.VIRTUOSE, "Virtuose") };
            var library = Scene.Asset<DeviceLibrary>();
            Scene.Set(library, "m_controllerTypes", types.Select(p_type => new DeviceLibrary.ControllerItem { m_controllers = p_type.Item1 }).ToList());
            Scene.Set(library, "m_libraryItems", types.Select(p_type => new LibraryDescriptor { m_label = p_type.Item2, m_showInDialog = p_type.Item1 != DeviceController.ManipulatorType.NONE }).ToList());
            LibraryContent(content.GetComponent<AddDeviceDialog>(), library, "DEFAULT");
            return content;
        }

        /// <summary>
        /// The gradient picker: the gradient's image, its colour keys and alpha keys (a slider each, made from the key's
        /// template: its handle, the handle's frame and its swatch), the selected key's position, its colour (and its eye
        /// dropper) or its alpha.
        /// </summary>
        static GameObject GradientContent()
        {
            GameObject content = Content<GradientPicker>("gradientcolor");
            GradientPicker picker = content.GetComponent<GradientPicker>();
            Part<RawImage>(picker, "m_texture", content);
            Scene.Set(picker, "m_colorKey", KeyTemplate(content, "colorKey"));
            Scene.Set(picker, "m_alphaKey", KeyTemplate(content, "alphaKey"));
            Part(picker, "m_addAlphaKey", content);
            UnityEventTools.AddPersistentListener<string>(Part<TMPro.TMP_InputField>(picker, "m_positionComponent", content).onEndEdit, picker.SetTime);
            // the selected key's colour editor, with the eye dropper it picks with on its own object
            ColorEditor colorEditor = Part<ColorEditor>(picker, "m_colorEditor", Part(picker, "m_colorComponent", content));
            Scene.Add<XRTwin.UI.XRTwinEyeDropper>(colorEditor.gameObject);
            GameObject alpha = Part(picker, "m_alphaComponent", content);
            alpha.SetActive(false);
            UnityEventTools.AddPersistentListener<float>(Part<Slider>(picker, "m_slider", alpha).onValueChanged, picker.SetAlpha);
            UnityEventTools.AddPersistentListener<string>(Part<TMPro.TMP_InputField>(picker, "m_alphaValue", alpha).onEndEdit, picker.SetAlpha);
            Scene.Set(picker, "m_selectedKeyColor", Color.white);
            Scene.Set(picker, "m_unselectedKeyColor", Color.gray);
            return content;
        }

        /// <summary>The colour picker: its picker (its hex field), its alpha's part, Apply and Cancel (which gives the colour back).</summary>
        static GameObject SelectColor()
        {
            GameObject content = Content<SelectColorDialog>("selectcolor");
            SelectColorDialog dialog = content.GetComponent<SelectColorDialog>();
            ColorPicker picker = Part<ColorPicker>(dialog, "m_colorPicker", content);
            GameObject hex = Scene.Child(picker.gameObject, "hex");
            Scene.Add<InputField>(hex);
            Scene.Add<HexColorField>(hex).hsvpicker = picker;
            Part(dialog, "m_alpha", content);
            Scene.Set(dialog, "m_useValidation", true);
            return content;
        }

        static GameObject KeyTemplate(GameObject p_parent, string p_name)
        {
            GameObject key = Scene.Child(p_parent, p_name);
            key.SetActive(false);
            Scene.Add<Slider>(key);
            GameObject frame = Scene.Child(Scene.Child(key, "handle"), "frame");
            Scene.Add<Image>(frame);
            Scene.Add<Image>(Scene.Child(frame, "swatch"));
            return key;
        }

        /// <summary>
        /// The inspector: the selection's header (its visibility, its name, its icon) and its features' editors as the
        /// feature editor map lists them (the transform of the entities, the appearance of a point cloud, the physics of a
        /// part, the colours of a model, the additional camera, a device of the user, the scenario's panel, the webservice's
        /// components, the part source, a scenario's target), in a scroll view.
        /// </summary>
        static GameObject Inspector()
        {
            GameObject window = Scene.Prefab("inspector");
            Scene.Add<RectTransform>(window);
            InspectorView view = Scene.Add<InspectorView>(window);
            GameObject content = Part(view, "m_content", window);
            ScrollRect scroll = Part<ScrollRect>(view, "m_scrollView", content);
            scroll.content = Scene.Add<RectTransform>(Scene.Child(scroll.gameObject, "editors"));
            Scene.Set(view, "m_panelHeaderTransform", Scene.Add<RectTransform>(Scene.Child(scroll.content.gameObject, "panelHeader")));
            Scene.Set(view, "m_otherPanel", Scene.Add<RectTransform>(Scene.Child(scroll.content.gameObject, "otherPanel")));
            Scene.Set(view, "m_inspectorHeader", InspectorHeaderPrefab());
            Scene.Set(view, "m_separator", Editor<RectTransform>("separator").gameObject);
            Scene.Set(view, "m_combinedReadOnlyPrefab", Editor<CombinedComponent>("combinedReadOnly"));
            var map = Scene.Asset<FeatureEditorMap>();
            Scene.Set(map, "m_map", new List<FeatureEditorMap.FeatureEditor>
            {
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.TRANSFORM, m_entityType = EntityType.ALL, m_allowMultiple = true, m_editor = TransformEditorPrefab(), m_requiredFeatures = new FeatureRegistry.Feature[0] },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.APPEARANCE, m_entityType = EntityType.POINTCLOUD, m_editor = PointCloudAppearancePrefab(), m_requiredFeatures = new FeatureRegistry.Feature[0] },
                // one entity each, as their code takes every entity it is given as its own kind (Inspector.cs): the physics of a part
                // (behind the licence's editing of bodies), the colours of a model, the additional camera, a device of the user (the
                // inspector checks the licence's editing of its type)
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.PHYSICS, m_entityType = EntityType.RIGIDBODY, m_editor = PhysicsEditorPrefab(), m_requiredFeatures = new[] { FeatureRegistry.Feature.EDIT_RIGIDBODY } },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.APPEARANCE, m_entityType = EntityType.MODEL | EntityType.RIGIDBODY | EntityType.DRAWING, m_editor = ColorEditorPrefab(), m_requiredFeatures = new FeatureRegistry.Feature[0] },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.CAMERA, m_entityType = EntityType.VIRTUAL_CAMERA, m_editor = CameraEditorPrefab(), m_requiredFeatures = new FeatureRegistry.Feature[0] },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.DEVICE, m_entityType = EntityType.PLAYER, m_editor = DeviceEditorPrefab(), m_requiredFeatures = new FeatureRegistry.Feature[0] },
                // the scenario's panel (Physics.cs)
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.SCENARIO, m_entityType = EntityType.SCENARIO, m_editor = ScenarioPanel() },
                // the webservice's components and the part source, which the licence's IOT feature opens, and a scenario's
                // target (Editors.cs); several entities at once where the editor reads an entity without the component as
                // blank (those of a component with a behaviour read it from each entity, the target's casts each to a target)
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.WS_CONTROLLER, m_entityType = EntityType.RIGIDBODY, m_editor = WSControllerPrefab(), m_requiredFeatures = Iot },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.WS_GRIPPER, m_entityType = EntityType.RIGIDBODY, m_editor = WSGripperPrefab(), m_requiredFeatures = Iot },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.WS_CONVEYOR, m_entityType = EntityType.RIGIDBODY, m_allowMultiple = true, m_editor = WSConveyorPrefab(), m_requiredFeatures = Iot },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.WS_SETPOSITION, m_entityType = EntityType.RIGIDBODY, m_allowMultiple = true, m_editor = WSSetPositionPrefab(), m_requiredFeatures = Iot },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.WS_ASSEMBLY, m_entityType = EntityType.RIGIDBODY, m_allowMultiple = true, m_editor = WSAssemblyPrefab(), m_requiredFeatures = Iot },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.WS_SETCOLOR, m_entityType = EntityType.MODEL | EntityType.RIGIDBODY, m_editor = WSSetColorPrefab(), m_requiredFeatures = Iot },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.WS_SENSOR, m_entityType = EntityType.NODE | EntityType.RIGIDBODY, m_editor = WSSensorPrefab(), m_requiredFeatures = Iot },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.WS_TRIGGER, m_entityType = EntityType.RIGIDBODY, m_editor = WSTriggerPrefab(), m_requiredFeatures = Iot },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.WS_COLLIDER, m_entityType = EntityType.RIGIDBODY, m_allowMultiple = true, m_editor = WSColliderPrefab(), m_requiredFeatures = Iot },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.PART_SOURCE, m_entityType = EntityType.RIGIDBODY, m_allowMultiple = true, m_editor = PartSourcePrefab(), m_requiredFeatures = Iot },
                new FeatureEditorMap.FeatureEditor { m_feature = Feature.TARGET, m_entityType = EntityType.KEYPOINT, m_editor = TargetPrefab(), m_requiredFeatures = new FeatureRegistry.Feature[0] },
            });
            // the rules that tell the features a selection may be given, as the asset's factory makes them
            Scene.Set(map, "m_featuresRules", new FeatureRuleFactory().CreateRules());
            Scene.Set(view, "m_featureEditorMap", map);
            return window;
        }

        static readonly FeatureRegistry.Feature[] Iot = { FeatureRegistry.Feature.IOT };

        static T Editor<T>(string p_name) where T : Component
        {
            GameObject editor = Scene.Prefab(p_name);
            Scene.Add<RectTransform>(editor);
            return Scene.Add<T>(editor);
        }

        /// <summary>
        /// The icons of the entities (their managers' icon names, a physicalized model's) in the hierarchy and the
        /// inspector, of the inspector's add-component buttons (their commands) and of its scale lock: blank, as missing art.
        /// </summary>
        static void EntityIcons(IconLibrary p_icons)
        {
            string[] entities = { "Node", "Image", "Target", "Model3D", "PhysicalizedModel", "User", "PointCloud", "Physics", "Robot", "Audio", "Video", "Camera", "Environment", "Scenario", "CombineMesh", "Drawing" };
            Scene.Set(p_icons, "m_hierarchy", entities.Concat(new[] { "Actuator", "Device" }).Distinct().Select(p_name => new HierarchySprite { name = p_name }).ToList());
            Scene.Set(p_icons, "m_inspector", entities.Concat(new[] { "lock" }).Select(p_name => new InspectorSprite { name = p_name }).ToList());
        }

        /// <summary>The header: the selection's visibility, its name's input, its icon.</summary>
        static GameObject InspectorHeaderPrefab()
        {
            InspectorHeader header = Editor<InspectorHeader>("inspectorHeader");
            StringEditor name = Part<StringEditor>(header, "m_stringEditor", header.gameObject);
            Scene.Set(name, "m_input", Scene.Add<TMPro.TMP_InputField>(Scene.Child(name.gameObject, "name")));
            return header.gameObject;
        }

        /// <summary>The transform: an input per axis of the position, the rotation and the scale.</summary>
        static GameObject TransformEditorPrefab()
        {
            TransformEditor editor = Editor<TransformEditor>("transformEditor");
            foreach (string vector in new[] { "position", "rotation", "scale" })
            {
                Vector3Editor vectorEditor = Part<Vector3Editor>(editor, "m_" + vector, editor.gameObject);
                foreach (string axis in new[] { "x", "y", "z" })
                    Scene.Set(vectorEditor, "m_" + axis + "Input", Scene.Add<TMPro.TMP_InputField>(Scene.Child(vectorEditor.gameObject, vector + axis.ToUpper())));
            }
            return editor.gameObject;
        }

        /// <summary>
        /// A point cloud's appearance: its shape, its automatic size or its splat size, its colours (the original ones or
        /// a gradient, whose image opens the gradient picker).
        /// </summary>
        static GameObject PointCloudAppearancePrefab()
        {
            PointCloudAppearanceComponent editor = Editor<PointCloudAppearanceComponent>("pointCloudAppearance");
            GameObject root = editor.gameObject;
            Scene.Set(Part<Battlehub.RTEditor.EnumEditor>(editor, "m_shapeEditor", root), "m_input", Scene.Add<TMPro.TMP_Dropdown>(Scene.Child(root, "shape")));
            GameObject automaticSize = Part(editor, "m_automaticSize", root);
            Scene.Set(Part<BoolEditor>(editor, "m_automaticSizeEditor", automaticSize), "m_input", Scene.Add<Toggle>(Scene.Child(automaticSize, "automatic")));
            GameObject splatSize = Part(editor, "m_splatSizeGb", root);
            Scene.Set(Part<FloatEditor>(editor, "m_splatSize", splatSize), "m_input", Scene.Add<TMPro.TMP_InputField>(Scene.Child(splatSize, "size")));
            Scene.Set(Part<Battlehub.RTEditor.EnumEditor>(editor, "m_colorSourceEditor", root), "m_input", Scene.Add<TMPro.TMP_Dropdown>(Scene.Child(root, "colors")));
            GameObject colorType = Part(editor, "m_colorType", root);
            Part<RawImage>(editor, "m_gradientImage", colorType);
            Scene.Set(editor, "m_activateGradient", TextButton(colorType, "activateGradient", "Gradient"));
            // the gradient a cloud is first given (blue, green, red, as a height map), and the one a selection of
            // differing gradients shows
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(Color.blue, 0), new GradientColorKey(Color.green, 0.5f), new GradientColorKey(Color.red, 1) },
                new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
            Scene.Set(editor, "m_defaultGradient", gradient);
            var mixed = new Gradient();
            mixed.SetKeys(new[] { new GradientColorKey(Color.gray, 0), new GradientColorKey(Color.gray, 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
            Scene.Set(editor, "m_mixedGradient", mixed);
            return root;
        }

        /// <summary>A library dialog's parts: its grid of items (a toggle each) and its buttons.</summary>
        static void LibraryContent(LibraryDialog p_dialog, Library p_library, string p_type)
        {
            Scene.Set(p_dialog, "m_library", p_library);
            Scene.Set(p_dialog, "m_libraryType", Enum.Parse(typeof(LibraryDialog).GetNestedType("LibraryType", System.Reflection.BindingFlags.NonPublic), p_type));
            Scene.Set(p_dialog, "m_libraryItemPrefab", LibraryItemPrefab());
            GameObject grid = Scene.Child(p_dialog.gameObject, "libraryItemsGrid");
            Scene.Set(p_dialog, "m_libraryItemsGrid", grid);
            Scene.Set(p_dialog, "m_gridLayoutGroup", Scene.Add<GridLayoutGroup>(grid));
            Scene.Set(p_dialog, "m_columnCount", 3);
            Scene.Set(p_dialog, "m_cellSize", new Vector2(220, 180));
            Scene.Set(p_dialog, "m_spacing", new Vector2(12, 12));
            Scene.Set(p_dialog, "m_okText", "OK");
            Scene.Set(p_dialog, "m_cancelText", "Cancel");
        }

        /// <summary>An item of a library: a toggle showing its label (its image a blank placeholder).</summary>
        static GARTATRO.RuntimeEditor.LibraryItem LibraryItemPrefab()
        {
            GameObject item = Scene.Prefab("libraryItem");
            Scene.Add<RectTransform>(item);
            TMPro.TextMeshProUGUI label = Scene.Add<TMPro.TextMeshProUGUI>(Scene.Child(item, "label"));
            Scene.Add<UIControl>(item);
            Scene.Add<Tooltip>(item);
            var libraryItem = Scene.Add<GARTATRO.RuntimeEditor.LibraryItem>(item);
            XRToggle toggle = Scene.Add<XRToggle>(item);
            Scene.Set(toggle, "m_label", label);
            Scene.Set(libraryItem, "m_label", label);
            Scene.Set(libraryItem, "m_toggle", toggle);
            return libraryItem;
        }

        /// <summary>The controllers behind the dialogs: the user's devices, Studio's object and tracker managers (its objects set once the scene is read).</summary>
        static RalmeTor.Studio.ObjectManager Controllers()
        {
            Scene.Add<DeviceController>(Scene.Root("DeviceController"));
            GameObject studio = Scene.Root("Studio");
            var objects = Scene.Add<RalmeTor.Studio.ObjectManager>(studio);
            Scene.Empty(objects, "sceneObjects");
            Scene.Add<RalmeTor.Studio.TrackerManager>(studio);
            return objects;
        }

        /// <summary>
        /// The dock panel's regions, made from its region prefab (the root one too): they lay out their parts (header,
        /// content, children) as they are asked for, and have the layout element that the side panels' opening (the
        /// inspector's) animates; the root region tells when it is resized (Joined).
        /// </summary>
        static void Regions(Battlehub.UIControls.DockPanels.DockPanel p_dockPanel)
        {
            GameObject regionPrefab = Scene.Prefab("Region");
            Scene.Add<RectTransform>(regionPrefab);
            Scene.Add<LayoutElement>(regionPrefab);
            var region = Scene.Add<Battlehub.UIControls.DockPanels.Region>(regionPrefab);
            foreach (string part in new[] { "m_headerImage", "m_content", "m_contentPanel", "m_childrenPanel" }) Scene.Empty(region, part);
            Scene.Set(p_dockPanel, "m_regionPrefab", region);
            Scene.Empty(p_dockPanel, "m_rootRegion");
        }

        /// <summary>What joins them once the scene is read: Studio's objects are the scene's objects; the dock panel's root region.</summary>
        static void Joined(Battlehub.UIControls.DockPanels.DockPanel p_dockPanel, RalmeTor.Studio.ObjectManager p_objects, GameObject p_sceneObjects)
        {
            p_objects.sceneObjects = p_sceneObjects;
            p_dockPanel.RootRegion.gameObject.AddComponent<HandleRectTransformResize>();
        }

        /// <summary>A button showing its label.</summary>
        static Button TextButton(GameObject p_parent, string p_name, string p_label)
        {
            GameObject button = Scene.Child(p_parent, p_name);
            Scene.Add<TMPro.TextMeshProUGUI>(Scene.Child(button, "label")).text = p_label;
            return Scene.Add<Button>(button);
        }

        /// <summary>A part of a dialog in its place (a panel, or a control of a panel): a child named after its field.</summary>
        static GameObject Part(Component p_owner, string p_field, GameObject p_parent)
        {
            GameObject part = Scene.Child(p_parent, p_field.Substring(2));
            Scene.Set(p_owner, p_field, part);
            return part;
        }

        static T Part<T>(Component p_owner, string p_field, GameObject p_parent) where T : Component
        {
            T part = Scene.Add<T>(Scene.Child(p_parent, p_field.Substring(2)));
            Scene.Set(p_owner, p_field, part);
            return part;
        }

        /// <summary>A call the prefab gives the event, whatever the event's argument.</summary>
        static void Call(UnityEventBase p_event, UnityAction p_call) => UnityEventTools.AddVoidPersistentListener(p_event, p_call);
    }
}
