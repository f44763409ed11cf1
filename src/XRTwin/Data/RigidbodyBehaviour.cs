/*
 * Holds the saved physics values of one rigid body as plain public fields, each tagged with its
 * own binary field index from 0 to 25. Copy transfers every field from another RigidbodyBehaviour,
 * and both the copy constructor and Clone go through it, so a field added here must also be added
 * to Copy or copies and clones keep its default.
 */
using RalmeTor.Studio;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// RigidbodyBehaviour stores the physical settings of a rigid body (PHYSICS feature): gravity,
    /// mass, joint type and axis, damping, limits, friction, welding and mimic coupling; the
    /// rigid body handler mirrors each value it applies here, and reapplies them on load.
    /// </summary>
    [System.Serializable]
    public class RigidbodyBehaviour : Behaviour
    {
        /// <summary>
        /// Defaults used when no source values are copied: gravity on, unit mass, a MOBILE part,
        /// parent id -1 and the up axis for both the joint and its mimic.
        /// </summary>
        [BinaryField(0)] public bool m_enableGravity = true;
        [BinaryField(1)] public float m_massValue = 1f;
        [BinaryField(2)] public KinematicsManager.PartType m_partType = KinematicsManager.PartType.MOBILE;
        [BinaryField(3)] public int m_parentEntityId = -1;
        [BinaryField(4)] public bool m_useDamping;
        [BinaryField(5)] public float m_translationDampingValue;
        [BinaryField(6)] public bool m_useRotationDamping;
        [BinaryField(7)] public float m_rotationDampingValue;
        [BinaryField(8)] public float m_axisDampingValue;
        [BinaryField(9)] public bool m_weldAtStart;
        [BinaryField(10)] public bool m_isWeld;
        [BinaryField(11)] public Vector3 m_center;
        /// <summary>
        /// Vector3.up is (0, 1, 0); m_axisMimic below starts with the same value.
        /// </summary>
        [BinaryField(12)] public Vector3 m_axis = Vector3.up;
        [BinaryField(13)] public float m_screwValue;
        [BinaryField(14)] public bool m_useAxisMinValue;
        [BinaryField(15)] public float m_minAxisValue;
        [BinaryField(16)] public bool m_useAxisMaxValue;
        [BinaryField(17)] public float m_maxAxisValue;
        [BinaryField(18)] public float m_initialAngle;
        [BinaryField(19)] public bool m_useFriction;
        [BinaryField(20)] public float m_axisFrictionValue;
        [BinaryField(21)] public bool m_isMimic;
        [BinaryField(22)] public float m_multiplicationFactor = 1f;
        [BinaryField(23)] public float m_offset;
        [BinaryField(24)] public Vector3 m_centerMimic;
        [BinaryField(25)] public Vector3 m_axisMimic = Vector3.up;

        /// <summary>
        /// Only the feature is recorded; all 26 physics fields start from their declared defaults.
        /// </summary>
        public RigidbodyBehaviour(Feature p_feature) : base(p_feature)
        {
        }

        /// <summary>
        /// Copy constructor; a behaviour of another type copies only the feature.
        /// </summary>
        public RigidbodyBehaviour(Behaviour p_behaviour) : base(p_behaviour)
        {
            // Copy does nothing when p_behaviour is another Behaviour type, so in that case the
            // fields keep the defaults set by their initializers.
            Copy(p_behaviour);
        }

        public override void Copy(Behaviour p_behaviour)
        {
            if (p_behaviour is not RigidbodyBehaviour l_rigidbody)
                return;

            // Vector3 is a value type, so the vector fields below are copied, not shared, and
            // later edits to the source do not reach this behaviour.
            m_enableGravity = l_rigidbody.m_enableGravity;
            m_massValue = l_rigidbody.m_massValue;
            m_partType = l_rigidbody.m_partType;
            m_parentEntityId = l_rigidbody.m_parentEntityId;
            m_useDamping = l_rigidbody.m_useDamping;
            m_translationDampingValue = l_rigidbody.m_translationDampingValue;
            m_useRotationDamping = l_rigidbody.m_useRotationDamping;
            m_rotationDampingValue = l_rigidbody.m_rotationDampingValue;
            m_axisDampingValue = l_rigidbody.m_axisDampingValue;
            m_weldAtStart = l_rigidbody.m_weldAtStart;
            m_isWeld = l_rigidbody.m_isWeld;
            m_center = l_rigidbody.m_center;
            m_axis = l_rigidbody.m_axis;
            m_screwValue = l_rigidbody.m_screwValue;
            m_useAxisMinValue = l_rigidbody.m_useAxisMinValue;
            m_minAxisValue = l_rigidbody.m_minAxisValue;
            m_useAxisMaxValue = l_rigidbody.m_useAxisMaxValue;
            m_maxAxisValue = l_rigidbody.m_maxAxisValue;
            m_initialAngle = l_rigidbody.m_initialAngle;
            m_useFriction = l_rigidbody.m_useFriction;
            m_axisFrictionValue = l_rigidbody.m_axisFrictionValue;
            m_isMimic = l_rigidbody.m_isMimic;
            m_multiplicationFactor = l_rigidbody.m_multiplicationFactor;
            m_offset = l_rigidbody.m_offset;
            m_centerMimic = l_rigidbody.m_centerMimic;
            m_axisMimic = l_rigidbody.m_axisMimic;
        }

        public override Behaviour Clone()
        {
            // Built on the same Feature and then filled through Copy, so the clone matches this
            // instance field for field.
            RigidbodyBehaviour l_result = new RigidbodyBehaviour(Feature);
            l_result.Copy(this);
            return l_result;
        }
    }
}
