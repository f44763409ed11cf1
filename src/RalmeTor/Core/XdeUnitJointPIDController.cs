/*
 * Provides a scene component that holds PID settings for one unit joint and passes commands to an
 * injected UCUnitJointPIDController. Each setter first stores its values in the public fields,
 * then calls the component, so the fields and the component stay in step. Every public async void
 * method only wraps its Task-returning twin. Loading a saved state goes through
 * ApplySerializedState into ApplyState. That path fills the fields and divides positions and
 * velocities by the target joint's Scale.
 */
using System;
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using System.Threading.Tasks;

namespace RalmeTor.Core
{
    /// <summary>
    /// Each public command skips the component call when m_component is null. GetIntegralTermAsync
    /// is the one exception: it throws instead.
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Unit Joint PID Controller")]
    public class XdeUnitJointPIDController : XdeBehaviour, IXdeStateLoader
    {
        // unity
        [Inject]
        private UCUnitJointPIDController m_component = null;

        // editor
        public XdeUnitJoint targetJoint = null;
        [HideInInspector] public xde_types.core.coupling_mode mode;
        [HideInInspector] public bool enableOnStart = true;
        [HideInInspector] public double desiredPosition = 0;
        [HideInInspector] public double desiredVelocity = 0;
        [HideInInspector] public double proportionalGain = 0;
        [HideInInspector] public double derivedGain = 0;
        [HideInInspector] public bool enableIntegralControl = false;
        [HideInInspector] public double integralGain = 0;
        [HideInInspector] public double initialIntegralTerm = 0;
        [HideInInspector] public bool enableIntegralTermLowerBound = false;
        [HideInInspector] public double integralTermLowerBound = 0;
        [HideInInspector] public bool enableIntegralTermUpperBound = false;
        [HideInInspector] public double integralTermUpperBound = 0;
        [HideInInspector] public double initialDesiredPosition = 0;

        /// <summary>
        /// Holds the last requested control state. It starts from enableOnStart at injection time
        /// and changes only through EnableControlAsync while a component is present.
        /// </summary>
        private bool controlEnabled = false;

        public override IUnityComponent UnityComponent { get { return m_component; } }

        public UCUnitJointPIDController Component { get { return m_component; } }

        [Inject]
        private void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
            // Runs whether or not the behaviour was registered just above. It reads enableOnStart
            // only once, so a later ApplyState that changes enableOnStart does not change
            // ControlEnabled.
            controlEnabled = enableOnStart;
        }
        /// <summary>
        /// Unity calls this when the component is added or reset in the editor. It picks the
        /// XdeUnitJoint on the same GameObject, or null if there is none.
        /// </summary>
        private void Reset()
        {
            targetJoint = GetComponent<XdeUnitJoint>();
        }

        public bool ControlEnabled { get { return controlEnabled; } }
        /// <summary>
        /// Fire-and-forget wrapper for callers that cannot await. Use EnableControlAsync to learn
        /// when the call completes or fails.
        /// </summary>
        public async void EnableControl(bool value) { await EnableControlAsync(value); }

        public async Task EnableControlAsync(bool value)
        {
            if (m_component != null)
            {
                // The flag is set before awaiting, so ControlEnabled reports the new value while
                // the call is pending and also if that call throws.
                controlEnabled = value;
                if (value) await m_component.EnableControlAsync();
                else await m_component.DisableControlAsync();
            }
        }

        /// <summary>
        /// When m_component is null, nothing is stored. The fields keep their old values and the
        /// call is ignored.
        /// </summary>
        public void Write(double desiredPosition, double desiredVelocity)
        {
            if (m_component != null)
            {
                this.desiredPosition = desiredPosition;
                this.desiredVelocity = desiredVelocity;
                // The fields are assigned first because Write takes no arguments.
                m_component.Write();
            }
        }

        public async void SetGains(double proportionalGain, double derivedGain, double integralGain)
        {
            await SetGainsAsync(proportionalGain, derivedGain, integralGain);
        }

        public async Task SetGainsAsync(double proportionalGain, double derivedGain, double integralGain)
        {
            // The gains are stored even when the component is null, unlike Write. A component
            // supplied later then still sees the last gains.
            this.proportionalGain = proportionalGain;
            this.derivedGain = derivedGain;
            this.integralGain = integralGain;
            if (m_component != null) await m_component.SetGainsAsync(this.proportionalGain, this.derivedGain, this.integralGain);
        }

        public async void PauseIntegralControl()
        {
            await PauseIntegralControlAsync();
        }

        public async Task PauseIntegralControlAsync()
        {
            if (m_component != null) await m_component.PauseIntegralControlAsync();
        }

        public async void ResumeIntegralControl()
        {
            await ResumeIntegralControlAsync();
        }

        public async Task ResumeIntegralControlAsync()
        {
            if (m_component != null) await m_component.ResumeIntegralControlAsync();
        }

        public async Task<double> GetIntegralTermAsync()
        {
            if (m_component != null)
            {
                // Unlike the other commands, a missing component is reported as an exception
                // instead of being skipped silently.
                return await m_component.GetIntegralTermAsync();
            }
            else throw (new Exception("component not set"));
        }

        public async void ResetIntegralTerm(double value)
        {
            await ResetIntegralTermAsync(value);
        }

        public async Task ResetIntegralTermAsync(double value)
        {
            if (m_component != null) await m_component.ResetIntegralTermAsync(value);
        }

        /// <summary>
        /// Keeps the stored velocity, so only the position changes. For example, with
        /// desiredVelocity 0.2, WriteDesiredPosition(1.5) sends (1.5, 0.2).
        /// </summary>
        public void WriteDesiredPosition(double value) { Write(value, desiredVelocity); }
        public void WriteDesiredVelocity(double value) { Write(desiredPosition, value); }

        public async void SetProportionalGain(double value)
        {
            await SetProportionalGainAsync(value);
        }
        public async Task SetProportionalGainAsync(double value)
        {
            // Reuses the stored derivative and integral gains. SetGainsAsync assigns the fields
            // before its first await, so calling SetProportionalGain and then SetDerivedGain
            // without awaiting still keeps both new values.
            await SetGainsAsync(value, derivedGain, integralGain);
        }

        public async void SetDerivedGain(double value)
        {
            await SetDerivedGainAsync(value);
        }

        public async Task SetDerivedGainAsync(double value)
        {
            await SetGainsAsync(proportionalGain, value, integralGain);
        }

        // XdeBehaviour.m_simulationStateLoader
        public bool ApplyState(object o, bool apply_velocity)
        {
            // Exact runtime type comparison. Any other object returns false, so the caller can try
            // a different loader.
            if (o.GetType() == typeof(xde_types.core.unit_joint_PID_state))
            {
                // Reports the state as handled but applies nothing, because the scaling below
                // needs the joint.
                if (targetJoint == null) return true;
                xde_types.core.unit_joint_PID_state state = (xde_types.core.unit_joint_PID_state)o;
                // Only enableOnStart is updated. controlEnabled and the component are left as they
                // are.
                enableOnStart = state.PD_state.enabled;
                // Converts positions and velocities with the joint's Scale. For example,
                // desired_position 0.5 with Scale 1000 gives 0.0005. The gains and the integral
                // term are copied unscaled.
                desiredPosition = state.PD_state.desired_position / targetJoint.Scale;
                desiredVelocity = state.PD_state.desired_velocity / targetJoint.Scale;
                proportionalGain = state.PD_state.Kp;
                derivedGain = state.PD_state.Kd;
                initialDesiredPosition = state.PD_state.initial_desired_position / targetJoint.Scale;
                enableIntegralControl = state.enable_integral;
                integralGain = state.Ki;
                initialIntegralTerm = state.integral_term;
                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            // tmp starts from the type's default value and is filled by deserialize. The result of
            // ApplyState is ignored, and deserialize's return value goes back to the caller
            // unchanged.
            xde_types.core.unit_joint_PID_state tmp = xde_types.core.xde_unit_joint_PID_state.default_value();
            int o = xde_types.core.xde_unit_joint_PID_state.deserialize(src, ref tmp, offset);
            ApplyState(tmp, apply_velocity);
            return o;
        }

    }
}
