// The inspector's editors of the webservice's components (the controller, gripper, conveyor, set position, assembly
// and set color that the subscribers' dialog adds, the sensor, trigger and collider of the publishers' dialog), of the
// part source that the misc dialog adds and of a scenario's target: laid as their prefabs hold them, each a panel
// (the component behaviour that greys it, its context menu and remove buttons) with its sections and their fields,
// a field's input named after it (`type gripperPointer …`).
using Battlehub.RTEditor;
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XRTwin;

namespace XRTwinPlayer
{
    static partial class Program
    {
        /// <summary>The controller: its position and its velocity, each a pointer, a unit and the scale that a custom unit shows.</summary>
        static GameObject WSControllerPrefab()
        {
            XRSubscriberControllerComponent editor = ComponentEditor<XRSubscriberControllerComponent>("wsController");
            GameObject controller = Part(editor, "m_controller", editor.gameObject);
            foreach (string value in new[] { "Position", "Velocity" })
            {
                GameObject properties = Part(editor, "m_" + value.ToLower() + "Properties", controller);
                Field<StringEditor, TMP_InputField>(editor, "m_controller" + value + "Pointer", properties);
                Field<OptionsEditorUnit, TMP_Dropdown>(editor, "m_controller" + value + "Unit", properties);
                Field<FloatEditor, TMP_InputField>(editor, "m_controller" + value + "Scale", Part(editor, "m_scale" + value, properties));
            }
            return editor.gameObject;
        }

        /// <summary>The gripper: its pointer, its tolerance, its targets (the one added, their list, the one to remove).</summary>
        static GameObject WSGripperPrefab()
        {
            WSGripperComponent editor = ComponentEditor<WSGripperComponent>("wsGripper");
            GameObject root = editor.gameObject;
            Field<StringEditor, TMP_InputField>(editor, "m_gripperPointer", root);
            Field<FloatEditor, TMP_InputField>(editor, "m_gripperTolerance", root);
            Part<ObjectEditor>(editor, "m_gripperTarget", root);
            return root;
        }

        /// <summary>The conveyor: its velocity, its direction, the pointer that drives it with its scale and offset.</summary>
        static GameObject WSConveyorPrefab()
        {
            WSConveyorComponent editor = ComponentEditor<WSConveyorComponent>("wsConveyor");
            GameObject conveyor = Part(editor, "m_conveyor", editor.gameObject);
            Field<FloatEditor, TMP_InputField>(editor, "m_conveyorVelocity", conveyor);
            Vector3Editor direction = Part<Vector3Editor>(editor, "m_conveyorDirection", conveyor);
            foreach (string axis in new[] { "x", "y", "z" })
                Scene.Set(direction, "m_" + axis + "Input", Scene.Add<TMP_InputField>(Scene.Child(direction.gameObject, "conveyorDirection" + axis.ToUpper())));
            Field<StringEditor, TMP_InputField>(editor, "m_conveyorPointer", conveyor);
            Field<FloatEditor, TMP_InputField>(editor, "m_conveyorScale", conveyor);
            Field<FloatEditor, TMP_InputField>(editor, "m_conveyorOffset", conveyor);
            return editor.gameObject;
        }

        /// <summary>The sensor: its pointer and its ray's length.</summary>
        static GameObject WSSensorPrefab()
        {
            WSSensorComponent editor = ComponentEditor<WSSensorComponent>("wsSensor");
            GameObject sensor = Part(editor, "m_sensor", editor.gameObject);
            Field<StringEditor, TMP_InputField>(editor, "m_sensorPointer", sensor);
            Field<FloatEditor, TMP_InputField>(editor, "m_sensorLength", sensor);
            return editor.gameObject;
        }

        /// <summary>The set color: its pointer, the colours of false and true (each opens the colour picker).</summary>
        static GameObject WSSetColorPrefab()
        {
            WSSetColorComponent editor = ComponentEditor<WSSetColorComponent>("wsSetColor");
            GameObject color = Part(editor, "m_color", editor.gameObject);
            Field<StringEditor, TMP_InputField>(editor, "m_colorPointer", color);
            ColorField(editor, "m_falseColorEditor", color);
            ColorField(editor, "m_trueColorEditor", color);
            return editor.gameObject;
        }

        /// <summary>The assembly: its pointer, scale, offset and tolerance, its targets.</summary>
        static GameObject WSAssemblyPrefab()
        {
            WSAssemblyComponent editor = ComponentEditor<WSAssemblyComponent>("wsAssembly");
            GameObject assembly = Part(editor, "m_assembly", editor.gameObject);
            Field<StringEditor, TMP_InputField>(editor, "m_assemblyPointer", assembly);
            foreach (string value in new[] { "Scale", "Offset", "Tolerance" })
                Field<FloatEditor, TMP_InputField>(editor, "m_assembly" + value, assembly);
            Part<ObjectEditor>(editor, "m_assemblyTarget", assembly);
            return editor.gameObject;
        }

        /// <summary>The trigger: its pointer, its value and the axis' limits it lies between.</summary>
        static GameObject WSTriggerPrefab()
        {
            WSTriggerComponent editor = ComponentEditor<WSTriggerComponent>("wsTrigger");
            GameObject trigger = Part(editor, "m_trigger", editor.gameObject);
            Field<StringEditor, TMP_InputField>(editor, "m_triggerPointer", trigger);
            Field<FloatEditor, TMP_InputField>(editor, "m_triggerValue", trigger);
            return editor.gameObject;
        }

        /// <summary>The set position: its pointer, scale and offset, its two targets.</summary>
        static GameObject WSSetPositionPrefab()
        {
            WSSetPositionComponent editor = ComponentEditor<WSSetPositionComponent>("wsSetPosition");
            GameObject setPosition = Part(editor, "m_setPosition", editor.gameObject);
            Field<StringEditor, TMP_InputField>(editor, "m_setPositionPointer", setPosition);
            Field<FloatEditor, TMP_InputField>(editor, "m_setPositionScale", setPosition);
            Field<FloatEditor, TMP_InputField>(editor, "m_setPositionOffset", setPosition);
            Part<ObjectEditor>(editor, "m_setPositionTarget0", setPosition);
            Part<ObjectEditor>(editor, "m_setPositionTarget1", setPosition);
            return editor.gameObject;
        }

        /// <summary>The collider: its pointer, its mode, its display, its targets.</summary>
        static GameObject WSColliderPrefab()
        {
            WSColliderComponent editor = ComponentEditor<WSColliderComponent>("wsCollider");
            GameObject collider = Part(editor, "m_collider", editor.gameObject);
            Field<StringEditor, TMP_InputField>(editor, "m_colliderPointer", collider);
            Field<EnumEditor, TMP_Dropdown>(editor, "m_colliderMode", collider);
            Field<BoolEditor, Toggle>(editor, "m_colliderDisplay", collider);
            Part<ObjectEditor>(editor, "m_colliderTargets", editor.gameObject);
            return editor.gameObject;
        }

        /// <summary>The part source: the number of copies it makes.</summary>
        static GameObject PartSourcePrefab()
        {
            PartSourceComponent editor = ComponentEditor<PartSourceComponent>("partSource");
            Field<IntEditor, TMP_InputField>(editor, "m_duplicateNumCopies", editor.gameObject);
            return editor.gameObject;
        }

        /// <summary>
        /// A scenario's target: the steps that use it (a button each, from the button's prefab, that focuses the step), the
        /// trajectory of a robot's move (its speeds) or the placing's action (snap, weld), the distance, the orientation's
        /// plane and the two angles in it, each with its symmetry.
        /// </summary>
        static GameObject TargetPrefab()
        {
            TargetComponent editor = Editor<TargetComponent>("target");
            GameObject root = editor.gameObject;
            Scene.Set(editor, "m_componentBehaviour", Scene.Add<ComponentBehaviour>(root));
            Scene.Set(editor, "m_holder", Scene.Child(root, "holder").transform);
            GameObject targetOf = Scene.Prefab("targetOf");
            Scene.Add<RectTransform>(targetOf);
            Scene.Add<Button>(targetOf);
            Scene.Add<TextMeshProUGUI>(Scene.Child(targetOf, "label"));
            Scene.Set(editor, "m_targetOf", targetOf);
            GameObject trajectory = Part(editor, "m_trajectoryHolder", root);
            Field<FloatEditor, TMP_InputField>(editor, "m_linearSpeed", trajectory);
            Field<FloatEditor, TMP_InputField>(editor, "m_angularSpeed", trajectory);
            Field<FloatEditor, TMP_InputField>(editor, "m_distance", root);
            Field<EnumEditor, TMP_Dropdown>(editor, "m_orientation", root);
            foreach (string axis in new[] { "x", "y", "z" })
            {
                GameObject angle = Part(editor, "m_" + axis + "Anglegb", root);
                Field<FloatEditor, TMP_InputField>(editor, "m_" + axis + "Angle", angle);
                Field<BoolEditor, Toggle>(editor, "m_" + axis + "Symmetry", angle);
            }
            GameObject action = Part(editor, "m_actionHolder", root);
            Field<BoolEditor, Toggle>(editor, "m_snapToTarget", action);
            Part<ObjectEditor>(editor, "m_weldTo", action);
            return root;
        }

        /// <summary>An editor of a component of the selection: its panel, greyed by its component behaviour, with its context menu and remove buttons.</summary>
        static T ComponentEditor<T>(string p_name) where T : Component
        {
            T editor = Editor<T>(p_name);
            Scene.Set(editor, "m_componentBehaviour", Scene.Add<ComponentBehaviour>(editor.gameObject));
            Part<Button>(editor, "m_openContextMenu", editor.gameObject);
            Part<Button>(editor, "m_removeComponent", editor.gameObject);
            return editor;
        }

        /// <summary>A field of an editor: its property editor in a row, the editor's input named after the field.</summary>
        static T Field<T, TInput>(Component p_owner, string p_field, GameObject p_parent) where T : Component where TInput : Component
        {
            string name = p_field.Substring(2);
            T editor = Scene.Add<T>(Scene.Child(p_parent, name + "Row"));
            Scene.Set(p_owner, p_field, editor);
            Scene.Set(editor, "m_input", Scene.Add<TInput>(Scene.Child(editor.gameObject, name)));
            return editor;
        }

        /// <summary>
        /// A colour's editor: its swatch, a button named after the field that opens the colour picker, the toggle of its eye
        /// dropper (beside it), its alpha bar (hidden: the colours have no alpha).
        /// </summary>
        static ColorEditor ColorField(Component p_owner, string p_field, GameObject p_parent)
        {
            ColorEditor editor = Part<ColorEditor>(p_owner, p_field, p_parent);
            GameObject root = editor.gameObject;
            Scene.Set(editor, "m_control", Scene.Add<UIControl>(root));
            Scene.Add<XRTwin.UI.XRTwinEyeDropper>(root);
            GameObject swatch = Scene.Child(root, p_field.Substring(2).Replace("Editor", ""));
            Scene.Set(editor, "m_mainColor", Scene.Add<Image>(swatch));
            Scene.Set(editor, "m_openSelector", Scene.Add<Button>(swatch));
            GameObject alpha = Part(editor, "m_alphaLayer", root);
            alpha.SetActive(false);
            Scene.Set(editor, "m_alphaValue", Scene.Add<RectTransform>(Scene.Child(alpha, "alphaValue")));
            return editor;
        }
    }
}
