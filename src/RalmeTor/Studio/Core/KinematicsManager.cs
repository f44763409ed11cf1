/*
 * Keeps no record of its own: a part's state is which XdeRigidBody, joint and PD controller
 * components its object carries, and every query reads them back from there. PhysicalizeTarget is
 * the instance method that adds or removes those components, and it raises TargetPhysicalized for
 * each object it visits; CheckObjects only raises ObjectsChecked. The static getters and setters
 * reach joint settings by public field name through reflection, trying a fallback name where the
 * joint classes differ. When the part has no such joint or field, the setters do nothing and the
 * getters return zero, false, a default or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Turns scene parts into simulated bodies: a part of any type but NONE gets an XdeRigidBody and
    /// the joint of its type (FIXED a fixed joint, MOBILE a free joint, HINGE, PRISMATIC, HELICAL,
    /// BALL, MIMIC a mapped joint, WELDABLE a weldable joint); a NONE part loses both. The type of a
    /// part is read back from its joint. The joint parameters (parent, axis, limits, damping,
    /// friction, welding, mapping) are read and written on that joint, and a unit joint can be given
    /// a PD controller. The Studio modules follow the parts physicalized (TargetPhysicalized) and the
    /// checks of the scene objects (ObjectsChecked).
    /// </summary>
    public class KinematicsManager : MonoBehaviour
    {
        /// <summary>
        /// NONE must stay first: it is default(PartType), which GetPartType returns for a joint
        /// type missing from jointTypes.
        /// </summary>
        public enum PartType
        {
            NONE,
            MOBILE,
            FIXED,
            HINGE,
            PRISMATIC,
            MIMIC,
            BALL,
            HELICAL,
            WELDABLE
        }

        public delegate void TargetPhysicalizedHandler(Transform target, PartType type);
        /// <summary>
        /// Raised after the components of a target have changed, also for NONE, and once for each
        /// child visited when children are updated.
        /// </summary>
        public static event TargetPhysicalizedHandler TargetPhysicalized;

        public delegate void ObjectsCheckedHandler();
        public static event ObjectsCheckedHandler ObjectsChecked;

        /// <summary>
        /// One entry per type and no entry for NONE: GetPartType searches this map by value, so
        /// each joint class must appear only once, and TryGetValue leaves the joint type null for
        /// NONE.
        /// </summary>
        static readonly Dictionary<PartType, Type> jointTypes = new Dictionary<PartType, Type>
        {
            { PartType.FIXED, typeof(XdeFixedJoint) }, { PartType.MOBILE, typeof(XdeFreeJoint) },
            { PartType.HINGE, typeof(XdeHingeJoint) }, { PartType.PRISMATIC, typeof(XdePrismaticJoint) },
            { PartType.HELICAL, typeof(XdeHelicalJoint) }, { PartType.MIMIC, typeof(XdeMappedJoint) },
            { PartType.WELDABLE, typeof(XdeWeldableJoint) }, { PartType.BALL, typeof(XdeBallJoint) }
        };

        /// <summary>
        /// Both overloads defer entirely to WebserviceManager.
        /// </summary>
        public static bool IsPartValid<T>(Transform target, out T result) where T : Component => WebserviceManager.IsPartValid(target, out result);

        public static bool IsPartValid<T>(Transform target) where T : Component => WebserviceManager.IsPartValid<T>(target);

        public static bool IsPartPhysicalized(Transform part)
        {
            return part != null && part.GetComponent<XdeRigidBody>() != null;
        }

        /// <summary>
        /// Example: a body with an XdeHingeJoint gives HINGE; a body with no joint at all gives
        /// MOBILE, as one with an XdeFreeJoint does; a joint whose exact type is not in the map
        /// yields the key of the default pair, NONE, even though the part has a body.
        /// </summary>
        public static PartType GetPartType(Transform part)
        {
            if (!IsPartPhysicalized(part))
                return PartType.NONE;
            XdeJoint joint = part.GetComponent<XdeJoint>();
            return joint == null ? PartType.MOBILE : jointTypes.FirstOrDefault(e => e.Value == joint.GetType()).Key;
        }

        public static bool IsPartUnitJoint(Transform part)
        {
            return IsPartPhysicalized(part) && part.GetComponent<XdeUnitJoint>() != null;
        }

        /// <summary>Gives the target (and its children when asked) the type, then tells the listeners.</summary>
        public void PhysicalizeTarget(Transform target, PartType designatedType, bool updateChildren)
        {
            // A null target returns before any event is raised.
            if (target == null)
                return;
            XdeJoint joint = target.GetComponent<XdeJoint>();
            Type jointType;
            jointTypes.TryGetValue(designatedType, out jointType);
            // The exact joint type is compared, so a joint of the designated type keeps its
            // settings; any other joint, and every joint when the type is NONE, is removed, its PD
            // controller first, since that controller targets it.
            if (joint != null && joint.GetType() != jointType)
            {
                RemoveControllerFromTarget(target);
                // DestroyImmediate rather than Destroy, so the GetComponent calls below and in the
                // listeners no longer find the joint within this same call.
                DestroyImmediate(joint);
                joint = null;
            }
            XdeRigidBody body = target.GetComponent<XdeRigidBody>();
            if (designatedType == PartType.NONE)
            {
                if (body != null)
                    DestroyImmediate(body);
            }
            else
            {
                // An existing body is reused, so switching between two jointed types keeps the
                // body and replaces only the joint.
                if (body == null)
                    body = target.gameObject.AddComponent<XdeRigidBody>();
                if (joint == null)
                {
                    joint = (XdeJoint)target.gameObject.AddComponent(jointType);
                    joint.childBody = body;
                    // The parent body is the nearest XdeRigidBody on the parent or above it, or
                    // null for a top-level object.
                    joint.parentBody = target.parent != null ? target.parent.GetComponentInParent<XdeRigidBody>() : null;
                    // Set through SetField, which leaves a joint class without this field
                    // unchanged.
                    SetField(joint, "configurationTransform", target);
                }
            }
            TargetPhysicalized?.Invoke(target, designatedType);
            // Each direct child is given the same type recursively, so the whole subtree ends up
            // uniform and the listeners hear about every object in it.
            if (updateChildren)
                foreach (Transform child in target)
                    PhysicalizeTarget(child, designatedType, true);
        }

        /// <summary>Lets the modules drop what refers to parts that are no longer simulated.</summary>
        public void CheckObjects()
        {
            ObjectsChecked?.Invoke();
        }

        /// <summary>Removes the internal PD couplings that have lost one of their bodies.</summary>
        public static void CheckInternalPDCouplings()
        {
            // FindObjectsOfType sees only active objects, so couplings on inactive objects are
            // left as they are.
            foreach (XdeInternalPDcoupling coupling in FindObjectsOfType<XdeInternalPDcoupling>())
                if (coupling.targetRigidBody1 == null || coupling.targetRigidBody2 == null)
                    DestroyImmediate(coupling);
        }

        // ---- the joint's parameters, by field name (the joint classes share them without a base)

        static XdeJoint Joint(Transform part) => part != null ? part.GetComponent<XdeJoint>() : null;

        static object GetField(Component c, params string[] names)
        {
            // Tries the names in order and takes the first public field found, so a joint
            // declaring both names is read from the first one.
            var field = c == null ? null : names.Select(n => c.GetType().GetField(n)).FirstOrDefault(f => f != null);
            return field?.GetValue(c);
        }

        static void SetField(Component c, string name, object value, string other = null)
        {
            var field = c == null ? null : c.GetType().GetField(name) ?? (other != null ? c.GetType().GetField(other) : null);
            // Numbers are converted to the field's type (a double set into a float field becomes a
            // float); enums, and values such as Vector3 or Transform that are not IConvertible,
            // are assigned as they are, so they must already match the field's type.
            if (field != null)
                field.SetValue(c, value is IConvertible && !(value is Enum) ? Convert.ChangeType(value, field.FieldType) : value);
        }

        /// <summary>
        /// These turn a missing joint or field into 0, false or the zero vector; B is true only for
        /// a boxed bool that is true.
        /// </summary>
        static float F(object v) => v == null ? 0f : Convert.ToSingle(v);
        static double D(object v) => v == null ? 0d : Convert.ToDouble(v);
        static bool B(object v) => v is bool b && b;
        static Vector3 V(object v) => v is Vector3 vector ? vector : Vector3.zero;

        public static Transform GetPartParent(Transform part) => Joint(part)?.parentBody?.transform;
        public static void SetTargetParent(Transform target, Transform parent)
        {
            // Unlike PhysicalizeTarget, this takes the XdeRigidBody on the given parent itself and
            // does not search its ancestors, so a parent without a body sets parentBody to null.
            XdeJoint joint = Joint(target);
            if (joint != null)
                joint.parentBody = parent != null ? parent.GetComponent<XdeRigidBody>() : null;
        }

        public static Vector3 GetPartAxis(Transform part) => V(GetField(Joint(part), "axis"));
        public static void SetTargetAxis(Transform target, Vector3 value) => SetField(Joint(target), "axis", value);
        public static Vector3 GetPartAxisCenter(Transform part) => V(GetField(Joint(part), "center"));
        public static void SetTargetAxisCenter(Transform target, Vector3 value) => SetField(Joint(target), "center", value);
        public static Transform GetPartAxisReferential(Transform part) => GetField(Joint(part), "configurationTransform") as Transform;
        public static void SetTargetAxisReferential(Transform target, Transform value) => SetField(Joint(target), "configurationTransform", value);
        /// <summary>
        /// Reads referenceAngle or, when the joint has no such field, referencePosition; no setter
        /// for it is offered here.
        /// </summary>
        public static double GetPartAxisReferencePosition(Transform part) => D(GetField(Joint(part), "referenceAngle", "referencePosition"));
        public static double GetPartAxisInitialPosition(Transform part) => D(GetField(Joint(part), "initialAngle", "initialPosition"));
        /// <summary>
        /// Writes initialAngle when the joint has it, otherwise initialPosition.
        /// </summary>
        public static void SetTargetAxisInitialPosition(Transform target, double value) => SetField(Joint(target), "initialAngle", value, "initialPosition");
        public static double GetPartHelicalLead(Transform part) => D(GetField(Joint(part), "lead"));
        public static void SetTargetHelicalLead(Transform target, double value) => SetField(Joint(target), "lead", value);

        public static bool GetPartAxisMinUse(Transform part) => B(GetField(Joint(part), "useMin"));
        public static void SetTargetAxisMinUse(Transform target, bool doUse) => SetField(Joint(target), "useMin", doUse);
        public static float GetPartAxisMinValue(Transform part) => F(GetField(Joint(part), "minValue"));
        public static void SetTargetAxisMinValue(Transform target, float value) => SetField(Joint(target), "minValue", value);
        public static bool GetPartAxisMaxUse(Transform part) => B(GetField(Joint(part), "useMax"));
        public static void SetTargetAxisMaxUse(Transform target, bool doUse) => SetField(Joint(target), "useMax", doUse);
        public static float GetPartAxisMaxValue(Transform part) => F(GetField(Joint(part), "maxValue"));
        public static void SetTargetAxisMaxValue(Transform target, float value) => SetField(Joint(target), "maxValue", value);

        /// <summary>
        /// GetPartDampingUse and GetPartAxisDampingUse, and their setters, work on the same
        /// useDamping field, so the two flags always agree.
        /// </summary>
        public static bool GetPartDampingUse(Transform part) => B(GetField(Joint(part), "useDamping"));
        public static void SetTargetDampingUse(Transform target, bool doUse) => SetField(Joint(target), "useDamping", doUse);
        public static double GetPartTranslationDampingValue(Transform part) => D(GetField(Joint(part), "translationDamping"));
        public static void SetTargetTranslationDampingValue(Transform target, double value) => SetField(Joint(target), "translationDamping", value);
        public static double GetPartRotationDampingValue(Transform part) => D(GetField(Joint(part), "rotationDamping"));
        public static void SetTargetRotationDampingValue(Transform target, double value) => SetField(Joint(target), "rotationDamping", value);
        public static bool GetPartAxisDampingUse(Transform part) => B(GetField(Joint(part), "useDamping"));
        public static void SetTargetAxisDampingUse(Transform target, bool doUse) => SetField(Joint(target), "useDamping", doUse);
        public static float GetPartAxisDampingValue(Transform part) => F(GetField(Joint(part), "damping"));
        public static void SetTargetAxisDampingValue(Transform target, float value) => SetField(Joint(target), "damping", value);
        public static bool GetPartAxisFrictionUse(Transform part) => B(GetField(Joint(part), "useFriction"));
        public static void SetTargetAxisFrictionUse(Transform target, bool doUse) => SetField(Joint(target), "useFriction", doUse);
        public static float GetPartAxisFrictionValue(Transform part) => F(GetField(Joint(part), "friction"));
        public static void SetTargetAxisFrictionValue(Transform target, float value) => SetField(Joint(target), "friction", value);
        /// <summary>
        /// Tries weldedAtStart, then weldAtStart, and reads and writes whichever it finds first.
        /// </summary>
        public static bool GetPartWeldAtStart(Transform part) => B(GetField(Joint(part), "weldedAtStart", "weldAtStart"));
        public static void SetTargetWeldAtStart(Transform target, bool value) => SetField(Joint(target), "weldedAtStart", value, "weldAtStart");

        // ---- mimic parts: a mapped joint that follows a controlling unit joint

        static XdeMappedJoint Mapped(Transform part) => part != null ? part.GetComponent<XdeMappedJoint>() : null;

        /// <summary>
        /// Without a mapped joint, the getters return HINGE, a scale of 1 and an offset of 0, and
        /// the setters do nothing.
        /// </summary>
        public static xde_types.core.mapped_joint_type GetPartMappingType(Transform part) => Mapped(part)?.mappedType ?? xde_types.core.mapped_joint_type.HINGE;
        public static void SetTargetMappingType(Transform target, xde_types.core.mapped_joint_type value) { if (Mapped(target) != null) Mapped(target).mappedType = value; }
        public static Transform GetPartMappingControllingJoint(Transform part) => Mapped(part)?.controllingJoint?.transform;
        /// <summary>
        /// The controlling joint is the XdeUnitJoint on the given object; an object without one
        /// clears the mapping's controller.
        /// </summary>
        public static void SetTargetMappingControllingJoint(Transform target, Transform value) { if (Mapped(target) != null) Mapped(target).controllingJoint = value != null ? value.GetComponent<XdeUnitJoint>() : null; }
        public static float GetPartMappingScale(Transform part) => Mapped(part)?.scale ?? 1f;
        public static void SetTargetMappingScale(Transform target, float value) { if (Mapped(target) != null) Mapped(target).scale = value; }
        public static float GetPartMappingOffset(Transform part) => Mapped(part)?.offset ?? 0f;
        public static void SetTargetMappingOffset(Transform target, float value) { if (Mapped(target) != null) Mapped(target).offset = value; }

        // ---- the PD controller of a unit joint

        static XdeUnitJointPDController Controller(Transform part) => part != null ? part.GetComponent<XdeUnitJointPDController>() : null;

        /// <summary>
        /// Does nothing unless the part is a physicalized unit joint without a controller, so
        /// calling it twice adds only one controller, bound to that joint.
        /// </summary>
        public static void AddControllerToTarget(Transform target)
        {
            if (!IsPartUnitJoint(target) || Controller(target) != null)
                return;
            XdeUnitJointPDController controller = target.gameObject.AddComponent<XdeUnitJointPDController>();
            controller.targetJoint = target.GetComponent<XdeUnitJoint>();
        }

        public static void RemoveControllerFromTarget(Transform target)
        {
            if (Controller(target) != null)
                DestroyImmediate(Controller(target));
        }

        /// <summary>
        /// A controller whose targetJoint has been lost counts as invalid, even though it is still
        /// returned through controller.
        /// </summary>
        public static bool IsPartControllerValid(Transform part, out XdeUnitJointPDController controller)
        {
            controller = Controller(part);
            return controller != null && controller.targetJoint != null;
        }

        /// <summary>
        /// Without a controller, the getters return POSITION or 0 and the setters do nothing.
        /// </summary>
        public static xde_types.core.coupling_mode GetPartControllerMode(Transform part) => Controller(part)?.mode ?? xde_types.core.coupling_mode.POSITION;
        /// <summary>The mode as the coupling_mode of the engine or an enum of the same order.</summary>
        public static void SetTargetControllerMode(Transform target, Enum mode) { if (Controller(target) != null) Controller(target).mode = (xde_types.core.coupling_mode)Convert.ToInt32(mode); }
        public static double GetPartControllerDesiredPosition(Transform part) => Controller(part)?.desiredPosition ?? 0;
        /// <summary>
        /// Setting the desired position also resets initialDesiredPosition to the same value.
        /// </summary>
        public static void SetTargetControllerDesiredPosition(Transform target, double value) { if (Controller(target) != null) Controller(target).desiredPosition = Controller(target).initialDesiredPosition = value; }
        public static double GetPartControllerDesiredVelocity(Transform part) => Controller(part)?.desiredVelocity ?? 0;
        public static void SetTargetControllerDesiredVelocity(Transform target, double value) { if (Controller(target) != null) Controller(target).desiredVelocity = value; }
        public static double GetPartControllerProportionalGain(Transform part) => Controller(part)?.proportionalGain ?? 0;
        public static void SetTargetControllerProportionalGain(Transform target, double value) { if (Controller(target) != null) Controller(target).proportionalGain = value; }
        public static double GetPartControllerDerivedGain(Transform part) => Controller(part)?.derivedGain ?? 0;
        public static void SetTargetControllerDerivedGain(Transform target, double value) { if (Controller(target) != null) Controller(target).derivedGain = value; }
    }
}
