using System;
using System.Linq;

using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;
using RalmeTor.Core;
using xde_types.core;
using RalmeTor.Core.Utils;
using xde.client;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace RalmeTor.Core
{
    /// <summary>
    /// XdeBehaviour Class to Control a XDE CylindricalJoint object, If you want low level access to the XDE API for
    /// a cylindrical joint, use the class RalmeTor.Core.Component.UCCylindricalJoint. You access to this component from a XdeBehaviour object using
    /// its Component property
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Cylindrical Joint")]
    public class XdeCylindricalJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        [Inject]
        private UCCylindricalJoint m_component;
        /// <summary>
        /// The axis about which the joint rotates and slides is configurationTransform.forward
        /// </summary>
        [Tooltip("Joint axis is specified in this transform's space")]
        public Transform configurationTransform; // axis is configurationTransform.forward

        public Vector3 center;
        [InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
        public bool pickAxis;

        public Vector3 axis = Vector3.right;

        public double referenceAngle;
        public double initialAngle;
        public double referencePosition;
        public double initialPosition;
        /// <summary>
        /// In degree per seconds
        /// </summary>
        [Tooltip("[degree/s]")]
        public double initialRotVelocity;
        public double initialTransVelocity;
        public bool useDamping;
        public float rotationDamping;
        public float translationDamping;

        [HideInInspector]
        public double minValueHinge = -90; // [degree]
        [HideInInspector]
        public double maxValueHinge = 90;

        [HideInInspector]
        public double minValuePrismatic = -1.0; // [m]
        [HideInInspector]
        public double maxValuePrismatic = 1.0;        

        [HideInInspector]
        public bool useMinHinge;
        [HideInInspector]
        public bool useMaxHinge;
        [HideInInspector]
        public bool useMinPrismatic;
        [HideInInspector]
        public bool useMaxPrismatic;

        [Inject]
        void Register()
        {
            if (!EnabledInHierarchy(this))
                return;

            m_component.RegisterBehaviour(this);

            base.Register(m_component);
        }


        /// <summary>
        /// Return the low level component to access the XDE client API
        /// </summary>
        public UCCylindricalJoint Component { get { return m_component; } }

        void Reset()
        {
            base.Reset();
            configurationTransform = this.gameObject.transform;
        }

        public async Task<Vector2> GetPositionAsync()
        {
            if (m_component == null || m_component.ClientComponent == null)
                return Vector2.zero;

            return await m_component.GetPosition();
        }

        public async Task SetPositionAsync(Vector2 value)
        {
            if (m_component == null)
                return;
            await m_component.SetPosition(value);
        }

        public async Task SetVelocityAsync(Vector2 value)
        {
            if (m_component == null)
                return;
            await m_component.SetVelocity(value);
        }


        UCCylindricalJoint m_component_for_resolve;


        // Internal use only
        public UCCylindricalJoint ComponentForResolve { get { return m_component_for_resolve; } }


        // Internal use only
        public override IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCCylindricalJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public bool ApplyState(object o, bool apply_velocity)
        {
            if (o.GetType() == typeof(generic_joint_state))
            {
                generic_joint_state state = (generic_joint_state)o;
                initialPosition = state.t_position.x;
                initialAngle = 180 / Mathf.PI * state.r_position.x;
                referencePosition = initialPosition;
                referenceAngle = initialAngle;

                if (apply_velocity)
                {
                    initialTransVelocity = state.t_velocity.x;
                    initialRotVelocity = 180 / Mathf.PI * state.r_velocity.x;
                }
                else
                {
                    initialTransVelocity = initialRotVelocity = 0;
                }

                return true;
            }
            else
                return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            generic_joint_state state = xde_generic_joint_state.default_value();
            int size = xde_generic_joint_state.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return size;
        }

    }
}
