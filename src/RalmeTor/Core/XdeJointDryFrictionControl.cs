/*
 * Controls a unit joint through dry friction toward a desired velocity, using an injected
 * UCJointDryFrictionControl. controlEnabled is seeded from enableOnStart at registration and later
 * set by EnableControlAsync before its awaited call. WriteDesiredVelocity stores the value and
 * calls Write synchronously. Saved state restores enableOnStart and desiredVelocity.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Joints/Xde Joint Dry Friction Control")]
    public class XdeJointDryFrictionControl : XdeBehaviour, IXdeStateLoader
    {
        [Inject]
        UCJointDryFrictionControl m_component;

        /// <summary>
        /// ApplyState reads targetJoint.Scale, so this must be set before state is loaded.
        /// </summary>
        public XdeUnitJoint targetJoint;
        [Tooltip("Desired velocity [degrees/sec]")]
        public double desiredVelocity;
        public bool autoBrakeMode;
        [HideInInspector]
        public double autoBrakeFrictionLimit;
        
        public bool enableOnStart = true;
        private bool controlEnabled = false;

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public UCJointDryFrictionControl Component
        {
            get { return m_component; }
        }

        [Inject]
        private void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
            controlEnabled = enableOnStart;
        }

        /// <summary>
        /// Unlike the PD coupling, this always overwrites targetJoint, with null if there is no
        /// XdeUnitJoint on the same GameObject.
        /// </summary>
        void Reset()
        {
            targetJoint = GetComponent<XdeUnitJoint>();
        }

        public bool ControlEnabled
        {
            get { return controlEnabled; }
        }

        public async void EnableControl(bool value)
        {
            await EnableControlAsync(value);
        }

        /// <summary>
        /// The flag is set before the await, so ControlEnabled reports the requested value even if
        /// the call is still pending or fails.
        /// </summary>
        public async Task EnableControlAsync(bool value)
        {
            controlEnabled = value;
            if (value)
            {
                await m_component.EnableControl();
            }
            else
            {
                await m_component.DisableControl();
            }
        }

        /// <summary>
        /// This method can be called even if there is no server
        /// because it's expected to be quick and the server is
        /// often waiting for the results of this write to be read,
        /// which would create a dead lock.
        /// </summary>
        /// <param name="value"></param>
        public void WriteDesiredVelocity(double value)
        {
            desiredVelocity = value;
            m_component.Write();
        }

        public bool ApplyState(object o, bool apply_velocity)
        {
            // Only an object whose exact type is dry_friction_state is accepted; anything else
            // returns false. apply_velocity is not used.
            if (o.GetType() == typeof(xde_types.core.dry_friction_state))
            {
                xde_types.core.dry_friction_state s = (xde_types.core.dry_friction_state)o;

                enableOnStart = s.enabled;
                // The saved velocity is divided by the joint's Scale. For a hinge, where Scale is
                // π/180, 1 rad/s becomes about 57.3 degrees/s.
                desiredVelocity = s.desired_velocity / this.targetJoint.Scale;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Decodes one dry_friction_state at offset, applies it, and returns the deserializer's
        /// result.
        /// </summary>
        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            xde_types.core.dry_friction_state js = new xde_types.core.dry_friction_state();
            int output = xde_types.core.xde_dry_friction_state.deserialize(src,ref js, offset);
            this.ApplyState(js, apply_velocity);
            return output;
        }
    }
}
