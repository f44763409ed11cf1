/*
 * Exposes a line-on-plane joint as a Unity component and connects its inspector settings to an
 * injected client component. Zenject injects the component and then calls Register, which links
 * this behaviour and the base joint only when the object is enabled in the hierarchy. The async
 * position and velocity calls forward to that component, and they quietly do nothing when it is
 * missing. Saved state comes in through ApplySerializedState, which deserializes a joint state and
 * hands it to ApplyState, which overwrites the initial and reference fields. The resolve path
 * builds a separate component on request and keeps it apart from the injected one.
 */
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using xde_types.core;
using xde.client;
namespace RalmeTor.Core
{

    [AddComponentMenu("XDE/Joints/Xde Line On Plane Joint")]
    public class XdeLineOnPlaneJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        /// <summary>
        /// Filled by Zenject before Register runs, and it can be null if injection never happens,
        /// which is why the async calls check it.
        /// </summary>
        [Inject]
        Component.UCLineOnPlaneJoint m_component;

        public UnityEngine.Transform configurationTransform;
        [Tooltip("angle of the line on the plane frame, in degrees")]
        public float lineAngleOnPlane;

        public bool useDamping;
        public float linearDamping;
        public float angularDamping;

        /// <summary>
        /// register lineonplanejoint to clientcomponent
        /// </summary>
        [Inject]
        private void Register()
        {
            // A joint that is disabled in the hierarchy keeps its injected component but never
            // registers with it or with the base joint.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                base.Register(m_component);
            }
        }

        public Component.UCLineOnPlaneJoint Component
        {
            get { return m_component; }
        }

        private void Reset()
        {
            base.Reset();
            // The joint frame defaults to the object's own transform.
            configurationTransform = gameObject.transform;
        }

        /// <summary>
        /// Each Vector2 carries two values, translation in tpos and rotation in rotpos, and they
        /// are forwarded unchanged.
        /// </summary>
        public async Task SetPositionAsync(Vector2 tpos, Vector2 rotpos)
        {
            if (m_component == null)
                return;

            await m_component.SetPosition(tpos, rotpos);
        }
        public async Task SetVelocityAsync(Vector2 tvel, Vector2 rotvel)
        {
            if (m_component == null)
                return;

            await m_component.SetVelocity(tvel, rotvel);
        }

        /// <summary>
        /// This also requires ClientComponent, unlike the setters. A missing connection returns
        /// Vector4.zero, which looks the same as a real zero pose.
        /// </summary>
        public async Task<Vector4> GetPositionAsync()
        {
            if (m_component != null && m_component.ClientComponent != null)
                return await m_component.GetPosition();
            else
                return Vector4.zero;
        }

        /// <summary>
        /// These reference and initial values are inspector settings, and ApplyState overwrites all
        /// of them when a saved state is loaded.
        /// </summary>
        public Vector2 referencePositions = Vector2.zero;
        public Vector2 referenceAngles = Vector2.zero;
        
        public Vector2 initialPositions = Vector2.zero;
        public Vector2 initialAngles = Vector2.zero;
        public Vector2 initialTransVelocity = Vector2.zero;
        [Tooltip("[degree/s]")]
        public Vector2 initialRotVelocity = Vector2.zero;

        #region ComponentForResolve

        public Component.UCLineOnPlaneJoint ComponentForResolve
        {
            get { return m_component_for_resolve; }
        }

        public override IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        public Component.IUnityEditorComponent GetComponentForResolve()
        {
            // Each call replaces the resolve component with a new one. The getter and
            // GetClientComponentForResolve assume this ran first.
            m_component_for_resolve = new Component.UCLineOnPlaneJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        private Component.UCLineOnPlaneJoint m_component_for_resolve = null;

        #endregion
        #region XDE_STATE
        public bool ApplyState(object o, bool apply_velocity)
        {
            // Only generic_joint_state is accepted; any other type returns false and changes
            // nothing.
            if (o.GetType() == typeof(xde_types.core.generic_joint_state))
            {
                var state = (xde_types.core.generic_joint_state)o;

                // The server's double coordinates are narrowed to float, so very small differences
                // can be lost.
                initialPositions = new Vector2((float)state.t_position.x, (float)state.t_position.y);
                // The server angles are in radians; 57.29578 converts them to degrees. Example:
                // 1.5708 rad becomes about 90°.
                initialAngles = Mathf.Rad2Deg * new Vector2((float)state.r_position.x, (float)state.r_position.y);
                // The restored pose also becomes the reference, so the joint rests where it was
                // saved.
                referencePositions = initialPositions;
                referenceAngles = initialAngles; ;
                // Without velocity, the initial velocities are zeroed, so no earlier motion is
                // carried over.
                if (apply_velocity)
                {
                    initialTransVelocity = new Vector2((float)state.t_velocity.x, (float)state.t_velocity.y);
                    initialRotVelocity = Mathf.Rad2Deg * new Vector2((float)state.r_velocity.x, (float)state.r_velocity.y);
                }
                else
                {
                    initialTransVelocity = Vector2.zero;
                    initialRotVelocity = Vector2.zero;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// The return value is the offset just past the bytes read, so a caller can go on to the
        /// next state in the same buffer. The bool from ApplyState is discarded.
        /// </summary>
        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            var state = xde_types.core.xde_generic_joint_state.default_value();
            var o = xde_types.core.xde_generic_joint_state.deserialize(src, ref state, offset);

            ApplyState(state, apply_velocity);
            return o;

        }

        #endregion

    }

}
