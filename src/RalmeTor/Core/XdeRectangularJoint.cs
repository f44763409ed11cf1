/*
 * Scene-side setup for a two-axis rectangular joint. The inspector fields hold its reference
 * position, damping, and initial position and velocity. Injection registers the behaviour with its
 * UCRectangularJoint and with the base joint. At runtime, the async accessors forward position
 * reads and position or velocity writes to that component. For editor resolution, a separate
 * UCRectangularJoint is built on demand and its client component is handed to the resolver. Saved
 * joint states, typed or serialized, are copied into the initial and reference positions so the
 * scene restarts from them.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Joints/Xde Rectangular Joint")]
    public class XdeRectangularJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        [Inject]
        private UCRectangularJoint m_component;

        public Transform configurationTransform;

        // rectangular joint configuration attributes
        public Vector2 referencePosition = Vector2.zero;// wee need to set it for editing scene prefab

        public bool useDamping;
        public float linearDamping;

        public Vector2 initialPosition = Vector2.zero;
        public Vector2 initialVelocity = Vector2.zero;

        [Inject]
        private void Register()
        {
            // Registration happens only for objects enabled in the hierarchy; otherwise both the
            // component registration and the base joint registration are skipped.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                Register(m_component);
            }
        }

        public UCRectangularJoint Component { get { return m_component; } }

        private void Reset()
        {
            base.Reset();
            configurationTransform = gameObject.transform;
        }

        public async Task<Vector2> GetPositionAsync()
        {
            Vector2 value;
            // Without a component or a connected client, the read returns a zero vector instead of
            // querying the server.
            if (m_component != null && m_component.ClientComponent != null)
                value = await m_component.GetPosition();
            else
                value = new Vector2();
            return value;
        }

        public async Task SetPositionAsync(Vector2 value)
        {
            // With no component the write is silently dropped.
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

        private UCRectangularJoint m_component_for_resolve;
        public UCRectangularJoint ComponentForResolve
        {
            get { return m_component_for_resolve; }
        }

        public override xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        public IUnityEditorComponent GetComponentForResolve()
        {
            // A fresh resolve component is created on every call and replaces any earlier one.
            // GetClientComponentForResolve reads from whichever was built last, so this method
            // must run before it.
            m_component_for_resolve = new UCRectangularJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public bool ApplyState(object o, bool applyVelocity)
        {
            // Only an exact generic_joint_state matches; any other type leaves every field
            // untouched and returns false. The reference position is set to mirror the loaded
            // position. Example: with applyVelocity false and a stored velocity of (1, 2),
            // initialVelocity is still reset to zero.
            if (o.GetType() == typeof(xde_types.core.generic_joint_state))
            {
                xde_types.core.generic_joint_state state = (xde_types.core.generic_joint_state)o;
                initialPosition = new Vector2((float)state.t_position.x, (float)state.t_position.y);
                referencePosition = initialPosition;
                if (applyVelocity)
                    initialVelocity = new Vector2((float)state.t_velocity.x, (float)state.t_velocity.y);
                else
                    initialVelocity = Vector2.zero;
                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool applyVelocity)
        {
            xde_types.core.generic_joint_state state = xde_types.core.xde_generic_joint_state.default_value();
            // The size reported by deserialize is returned unchanged, whatever ApplyState decides
            // about the state.
            int size = xde_types.core.xde_generic_joint_state.deserialize(src, ref state, offset);
            ApplyState(state, applyVelocity);
            return size;
        }
    }
}
