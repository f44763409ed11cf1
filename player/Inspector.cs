// The inspector's feature editors besides the transform, the point cloud's appearance and the scenario's panel: the
// physics of a part (its body, the panel of its joint as its part type shows it), the colours of a model, the
// additional camera, a device of the user; and the windows of the device's (cameraobserver, settingconrtoller).
// Laid as their prefabs hold them: the parts each editor's code reads, a child named after its field (a property
// editor's input named as the editor), designer values where the code needs them, blank placeholders for the art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GARTATRO.RuntimeEditor;
using GARTATRO.Tools.Data;
using GARTATRO.XRSuite.UI;
using UnityEngine;
using UnityEngine.UI;
using XRTwin;
using XRTwin.UI;
using static RalmeTor.Studio.KinematicsManager;

namespace XRTwinPlayer
{
    static partial class Program
    {
        /// <summary>
        /// A part's physics: its mass, gravity, joint type and parent, the panel of each joint (the configurator shows the
        /// one of the part type: a free body's for a mobile or weldable part), each joint's pick toggle (the pickaxis tool).
        /// </summary>
        static GameObject PhysicsEditorPrefab()
        {
            PhysicsComponent editor = Editor<PhysicsComponent>("physicsComponent");
            GameObject root = editor.gameObject;
            Scene.Set(editor, "m_componentBehaviour", Scene.Add<ComponentBehaviour>(root));
            Parts(editor, root, "m_massValue", "m_enableGravity", "m_jointType", "m_jointTypeBtn", "m_parentType", "m_removeComponent", "m_openContextMenu");
            // the joints' rows that can be welded in simulation: none of the common ones (a blank placeholder)
            Scene.Set(editor, "m_isWeldBehaviour", Scene.Add<ComponentBehaviour>(Scene.Child(root, "welded")));

            FreeJoint free = Joint<FreeJoint>(editor, "m_freeJoint", "m_useDamping", "m_rotationDampingWrapper", "m_translationDampingWrapper", "m_welded");
            Parts(free, (GameObject)Scene.Get(free, "m_rotationDampingWrapper"), "m_rotationDampingValue");
            Parts(free, (GameObject)Scene.Get(free, "m_translationDampingWrapper"), "m_translationDampingValue");
            // a hinge or a prismatic joint that follows another one (mimic) shows its own group, hidden until then
            XRTwin.HingeJoint hinge = Joint<XRTwin.HingeJoint>(editor, "m_hingeJoint", "m_center", "m_axis", "m_pickAxis", "m_mimicOtherHingeJoint", "m_isNotMimic", "m_isMimic");
            Parts(hinge, (GameObject)Scene.Get(hinge, "m_isNotMimic"), "m_useAxisMinValue", "m_axisMinValue", "m_useAxisMaxValue", "m_axisMaxValue", "m_initialAngle",
                "m_useRotationDamping", "m_rotationDampingValue", "m_useRotationFriction", "m_rotationFrictionValue", "m_welded");
            Parts(hinge, Mimic(hinge), "m_controllingHingeJoint", "m_multiplicationFactor", "m_offset");
            PrismaticJoint prismatic = Joint<PrismaticJoint>(editor, "m_prismaticJoint", "m_axis", "m_pickAxis", "m_mimicOtherPrismaticJoint", "m_isNotMimic", "m_isMimic");
            Parts(prismatic, (GameObject)Scene.Get(prismatic, "m_isNotMimic"), "m_useAxisMinValue", "m_axisMinValue", "m_useAxisMaxValue", "m_axisMaxValue", "m_initialPosition",
                "m_useTranslationDamping", "m_translationDampingValue", "m_useTranslationFriction", "m_translationFrictionValue", "m_welded");
            Parts(prismatic, Mimic(prismatic), "m_controllingPrismaticJoint", "m_multiplicationFactor", "m_offset");
            Joint<HelicalJoint>(editor, "m_helicalJoint", "m_center", "m_axis", "m_pickAxis", "m_screwThread", "m_useAxisMinValue", "m_axisMinValue", "m_useAxisMaxValue",
                "m_axisMaxValue", "m_initialAngle", "m_useRotationDamping", "m_rotationDampingValue", "m_useRotationFriction", "m_rotationFrictionValue", "m_welded");
            Joint<BallJoint>(editor, "m_ballJoint", "m_center", "m_rotationDampingValue", "m_pickAxis");
            foreach (PhysicsJoint joint in root.GetComponentsInChildren<PhysicsJoint>(true)) JointModes(joint);

            var joints = new PhysicsJointConfigurator.JointConfigurator();
            string[] panels = { "freeJoint", "hingeJoint", "prismaticJoint", "helicalJoint", "ballJoint" };
            Scene.Set(joints, "m_parts", panels.Select(p_panel => new KeyGameObjectPair { key = p_panel, value = root.transform.Find(p_panel).gameObject }).ToList());
            var states = new[] { (PartType.MOBILE, "freeJoint"), (PartType.WELDABLE, "freeJoint"), (PartType.HINGE, "hingeJoint"), (PartType.PRISMATIC, "prismaticJoint"),
                (PartType.HELICAL, "helicalJoint"), (PartType.BALL, "ballJoint") };
            Scene.Set(joints, "m_states", states.Select(p_state => new PhysicsJointConfigurator.PhysicsState
                { state = p_state.Item1, visible = new List<string> { p_state.Item2 }, color = new List<KeyColorPair>(), interactable = new List<string>() }).ToList());
            Scene.Set(Part<PhysicsJointConfigurator>(editor, "m_configurator", root), "m_configurator", joints);
            return root;
        }

        /// <summary>A joint's panel and its parts.</summary>
        static T Joint<T>(PhysicsComponent p_editor, string p_field, params string[] p_parts) where T : PhysicsJoint
        {
            T joint = Part<T>(p_editor, p_field, p_editor.gameObject);
            Parts(joint, joint.gameObject, p_parts);
            return joint;
        }

        static GameObject Mimic(PhysicsJoint p_joint)
        {
            GameObject mimic = (GameObject)Scene.Get(p_joint, "m_isMimic");
            mimic.SetActive(false);
            return mimic;
        }

        /// <summary>The modes of a joint's panel and of its welded row (a blank placeholder for the ball joint, which has none).</summary>
        static void JointModes(PhysicsJoint p_joint)
        {
            Scene.Set(p_joint, "m_componentBehaviour", Scene.Add<ComponentBehaviour>(p_joint.gameObject));
            GameObject welded = p_joint is BallJoint ? Scene.Child(p_joint.gameObject, "welded") : ((Component)Scene.Get(p_joint, "m_welded")).gameObject;
            Scene.Set(p_joint, "m_isWeldBehaviour", Scene.Add<ComponentBehaviour>(welded));
        }

        /// <summary>A model's colours: a colour editor per material (the first five, the others behind the "see all" toggle).</summary>
        static GameObject ColorEditorPrefab()
        {
            ColorComponent editor = Editor<ColorComponent>("colorComponent");
            GameObject root = editor.gameObject;
            Scene.Set(editor, "m_componentBehaviour", Scene.Add<ComponentBehaviour>(root));
            Scene.Set(editor, "m_rootColorEditors", Scene.Child(root, "colorEditors").transform);
            Scene.Set(editor, "m_colorsDefaultNumber", 5);
            XRToggle toggle = Part<XRToggle>(editor, "m_toggleColors", root);
            Scene.Set(editor, "m_ToggleSeeAll", Scene.Child(toggle.gameObject, "seeAll"));
            GameObject hide = Scene.Child(toggle.gameObject, "hide");
            hide.SetActive(false);
            Scene.Set(editor, "m_ToggleHide", hide);
            // a colour: its swatch, the button that opens the colour dialog, the eye dropper's toggle, its alpha bar
            ColorEditor color = Editor<ColorEditor>("colorEditor");
            Scene.Add<XRTwinEyeDropper>(color.gameObject);
            GameObject alpha = Part(color, "m_alphaLayer", color.gameObject);
            Scene.Set(color, "m_alphaValue", Scene.Add<RectTransform>(Scene.Child(alpha, "alphaValue")));
            Scene.Set(color, "m_useAlpha", true);
            Scene.Set(editor, "m_prefabColorEditor", color);
            return root;
        }

        /// <summary>
        /// The additional camera: its display type, mode and field of view (1 to 179 degrees), the screen it shows on
        /// (virtual) or the display and its preview toggles (physical, or a notice where the machine has one display).
        /// </summary>
        static GameObject CameraEditorPrefab()
        {
            AdditionalCameraComponent editor = Editor<AdditionalCameraComponent>("additionalCameraComponent");
            GameObject root = editor.gameObject;
            Scene.Set(editor, "m_componentBehaviour", Scene.Add<ComponentBehaviour>(root));
            Parts(editor, root, "m_displayType", "m_displayMode", "m_fieldOfView", "m_virtualDisplay", "m_physicalDisplay", "m_openContextMenu");
            RangeEditor fov = (RangeEditor)Scene.Get(editor, "m_fieldOfView");
            fov.m_min = 1;
            fov.m_max = 179;
            Parts(editor, (GameObject)Scene.Get(editor, "m_virtualDisplay"), "m_projectedScreen");
            Parts(editor, (GameObject)Scene.Get(editor, "m_physicalDisplay"), "m_displayGb", "m_noDisplay");
            Parts(editor, (GameObject)Scene.Get(editor, "m_displayGb"), "m_display", "m_on", "m_off");
            return root;
        }

        /// <summary>
        /// A device of the user: its type (the device dialog), the object it moves, its observer frame (the observer
        /// window), a space mouse's speeds, a Virtuose's configuration file and its advanced settings' window.
        /// </summary>
        static GameObject DeviceEditorPrefab()
        {
            DeviceComponent editor = Editor<DeviceComponent>("deviceComponent");
            GameObject root = editor.gameObject;
            Scene.Set(editor, "m_componentBehaviour", Scene.Add<ComponentBehaviour>(root));
            Parts(editor, root, "m_controllerMode", "m_controllerModeBtn", "m_manupulatedObject", "m_targetAccordingScenario", "m_observerFrame", "m_observerModeBtn",
                "m_configurationSpaceMouse", "m_configurationVirtuose", "m_removeComponent", "m_openContextMenu");
            Parts(editor, (GameObject)Scene.Get(editor, "m_configurationSpaceMouse"), "m_linearSpeed", "m_angularSpeed");
            Parts(editor, (GameObject)Scene.Get(editor, "m_configurationVirtuose"), "m_configFile", "m_configFileBtn", "m_saveConfig", "m_openSettingDialog");
            return root;
        }

        /// <summary>The observer frames of a device, one to pick, in the library's order.</summary>
        static GameObject ObserverFrame()
        {
            GameObject content = Content<ObserverFrameTypeDialog>("cameraobserver");
            var frames = new[] { (ManipulatorComplement.CameraFrame.BASE_FRAME, "Base frame"), (ManipulatorComplement.CameraFrame.EYE_FRAME, "Eye frame"),
                (ManipulatorComplement.CameraFrame.EYE_2D_FRAME, "Eye 2D frame") };
            var library = Scene.Asset<ObserverModeLibrary>();
            Scene.Set(library, "m_cameraFrames", frames.Select(p_frame => new ObserverModeLibrary.ControllerItem { m_cameraFrame = p_frame.Item1 }).ToList());
            Scene.Set(library, "m_libraryItems", frames.Select(p_frame => new LibraryDescriptor { m_label = p_frame.Item2, m_showInDialog = true }).ToList());
            LibraryDialog dialog = Scene.Add<LibraryDialog>(content);
            LibraryContent(dialog, library, "DEFAULT");
            Scene.Set(content.GetComponent<ObserverFrameTypeDialog>(), "m_item", dialog);
            Scene.Set(content.GetComponent<ObserverFrameTypeDialog>(), "m_libraryPartType", library);
            return content;
        }

        /// <summary>A Virtuose's advanced settings: its address, its translation and force factors, its claw's closed and open angles.</summary>
        static GameObject DeviceSettingsContent()
        {
            GameObject content = Content<DeviceSettings>("settingconrtoller");
            Parts(content.GetComponent<DeviceSettings>(), content, "m_address", "m_translationFactor", "m_virtuoseForceFactor", "m_clawMin", "m_clawMax");
            return content;
        }

        /// <summary>
        /// An editor's parts, a child each named after its field, as its type asks: a panel, a property editor with its input
        /// named as the editor (a field, a toggle, a choice, a field per axis named with the axis), a button, a toggle, a choice.
        /// </summary>
        static void Parts(Component p_owner, GameObject p_parent, params string[] p_fields)
        {
            foreach (string field in p_fields)
            {
                Type type = null;
                for (Type t = p_owner.GetType(); type == null; t = t.BaseType)
                    type = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.FieldType;
                if (type == typeof(GameObject)) { Part(p_owner, field, p_parent); continue; }
                Component part = Scene.Add(Scene.Child(p_parent, field.Substring(2)), type);
                Scene.Set(p_owner, field, part);
                GameObject go = part.gameObject;
                if (part is Vector3Editor)
                    foreach (string axis in new[] { "x", "y", "z" })
                        Scene.Set(part, "m_" + axis + "Input", Scene.Add<TMPro.TMP_InputField>(Scene.Child(go, go.name + axis.ToUpper())));
                else if (part is BoolEditor) Scene.Set(part, "m_input", Scene.Add<Toggle>(Scene.Child(go, go.name)));
                else if (part is Battlehub.RTEditor.EnumEditor) Scene.Set(part, "m_input", Scene.Add<TMPro.TMP_Dropdown>(Scene.Child(go, go.name)));
                else if (part is FloatEditor || part is StringEditor) Scene.Set(part, "m_input", Scene.Add<TMPro.TMP_InputField>(Scene.Child(go, go.name)));
            }
        }
    }
}
