/*
 * Holds the settings of a three-translation joint and registers them with an injected component,
 * through which position and velocity are read and written asynchronously. A second component,
 * built on request for editor resolution, is kept apart from the injected one. A loaded joint
 * state sets the initial and reference positions and, if asked, the initial velocity.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Three-translation joint: positions and velocities are three-dimensional, one value per
    /// sliding axis (U, V and their cross product).
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Cubic Joint")]
    public class XdeCubicJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        [Inject]
        private UCCubicJoint m_component;

        public Transform configurationTransform;

        public Vector3 referencePosition = Vector3.zero;

        public bool useDamping;
        public float linearDamping;

        public Vector3 initialPosition = Vector3.zero;
        public Vector3 initialVelocity = Vector3.zero;

        [Inject]
        private void Register()
        {
            // A disabled joint is not registered; an enabled one registers with its component and
            // with the joint base.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                Register(m_component);
            }
        }

        public UCCubicJoint Component { get { return m_component; } }

        private void Reset()
        {
            base.Reset();
            // After the base reset, the configuration frame defaults to the joint's own object.
            configurationTransform = gameObject.transform;
        }

        public async Task<Vector3> GetPositionAsync()
        {
            // Returns zero without waiting when the component or its client isn't available yet.
            if (m_component != null && m_component.ClientComponent != null)
                return await m_component.GetPosition();
            return Vector3.zero;
        }

        public async Task SetPositionAsync(Vector3 value)
        {
            // Only the component is checked here, not its client.
            if (m_component == null)
                return;
            await m_component.SetPosition(value);
        }

        public async Task SetVelocityAsync(Vector3 value)
        {
            if (m_component == null)
                return;
            await m_component.SetVelocity(value);
        }

        /// <summary>
        /// Set only by GetComponentForResolve, so GetClientComponentForResolve needs that call to
        /// have happened first.
        /// </summary>
        private UCCubicJoint m_component_for_resolve;
        public UCCubicJoint ComponentForResolve
        {
            get { return m_component_for_resolve; }
        }

        public override xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        public IUnityEditorComponent GetComponentForResolve()
        {
            // Each call builds a new component, replacing the one kept for resolution.
            m_component_for_resolve = new UCCubicJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public bool ApplyState(object o, bool applyVelocity)
        {
            if (o.GetType() == typeof(xde_types.core.generic_joint_state))
            {
                xde_types.core.generic_joint_state state = (xde_types.core.generic_joint_state)o;
                initialPosition = new Vector3((float)state.t_position.x, (float)state.t_position.y, (float)state.t_position.z);
                // The reference position takes the loaded position too, so both match after
                // loading.
                referencePosition = initialPosition;
                if (applyVelocity)
                    initialVelocity = new Vector3((float)state.t_velocity.x, (float)state.t_velocity.y, (float)state.t_velocity.z);
                else
                    initialVelocity = Vector3.zero;
                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool applyVelocity)
        {
            xde_types.core.generic_joint_state state = xde_types.core.xde_generic_joint_state.default_value();
            // Returns the number of bytes read, so the caller can move on to the next state in the
            // buffer.
            int size = xde_types.core.xde_generic_joint_state.deserialize(src, ref state, offset);
            ApplyState(state, applyVelocity);
            return size;
        }
    }
}
