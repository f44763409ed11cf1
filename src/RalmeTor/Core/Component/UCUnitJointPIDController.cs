/*
 * Configures a client PID controller for a unit joint in the same way as the PD variant, and adds
 * the integral-term settings and calls. Desired values are multiplied by the joint scale, so scale
 * 10 and desiredVelocity 0.2 send 2. Integral gain, bounds and initial term are passed unscaled.
 * Write sends the scaled desired state on each call. The async wrappers pause, resume, read and
 * reset the integral term.
 */
using UnityEngine;
using System;
using System.Threading.Tasks;

namespace RalmeTor.Core.Component
{
public class UCUnitJointPIDController : UnityComponent<xde.client.core.UnitJointPIDController, XdeUnitJointPIDController>
{
  private float joint_scale = 1.0f;
  private xde_types.pair_double_double desired_state = new xde_types.pair_double_double();

  public override void Configure()
  {
    XdeUnitJoint xdeUnitJoint = m_behaviour.targetJoint;
    // There is no enabled-in-hierarchy check here, so targetJoint must be set; a not-reduced joint
    // only logs a warning.
    if (!xdeUnitJoint.IsReduced)
    {
      Debug.LogWarning(string.Format("[{0}] Unit Joint PID Controller : target joint is not reduced, functionality disabled", m_behaviour.name), m_behaviour);
    }
    IUnitJointComponent jointComponent = xdeUnitJoint.JointComponent as IUnitJointComponent;
    this.joint_scale = xdeUnitJoint.Scale;
    m_icc.target_joint = jointComponent.UnitJoint;
    m_icc.p_derived_gain = m_behaviour.derivedGain;
    m_icc.p_proportional_gain = m_behaviour.proportionalGain;
    m_icc.p_mode = m_behaviour.mode;
    m_icc.p_initial_desired_position = this.joint_scale * m_behaviour.desiredPosition;
    m_icc.p_initial_desired_velocity = this.joint_scale * m_behaviour.desiredVelocity;
    m_icc.p_initial_integrated_desired_joint_position = this.joint_scale * m_behaviour.initialDesiredPosition;
    m_icc.p_enable_at_start = m_behaviour.enableOnStart;
    // The integral settings below are copied as given, without joint scaling.
    m_icc.p_integral_control_enabled = m_behaviour.enableIntegralControl;
    m_icc.p_integral_gain = m_behaviour.integralGain;
    m_icc.p_enable_integral_term_lower_bound = m_behaviour.enableIntegralTermLowerBound;
    m_icc.p_enable_integral_term_upper_bound = m_behaviour.enableIntegralTermUpperBound;
    m_icc.p_integral_term_lower_bound = m_behaviour.integralTermLowerBound;
    m_icc.p_integral_term_upper_bound = m_behaviour.integralTermUpperBound;
    m_icc.p_initial_integral_term = m_behaviour.initialIntegralTerm;
  }

  public override void Write()
  {
    if (m_icc != null)
    {
      desired_state.first = joint_scale * m_behaviour.desiredPosition;
      desired_state.second = joint_scale * m_behaviour.desiredVelocity;
      m_icc.write_desired_state(desired_state);
    }
  }

  public async Task EnableControlAsync()
  {
    if (m_icc != null)
    {
      await m_icc.call_enableAsync();
    }
  }

  public async Task DisableControlAsync()
  {
    if (m_icc != null)
    {
      await m_icc.call_disableAsync();
    }
  }

  public async Task SetGainsAsync(double proportionalGain, double derivedGain, double integralGain)
  {
    if (m_icc != null)
    {
      // All three gains are forwarded unscaled.
      await m_icc.call_set_gainsAsync(proportionalGain,derivedGain, integralGain);
    }
  }

  public async Task PauseIntegralControlAsync()
  {
    if (m_icc != null)
    {
      await m_icc.call_pause_integral_controlAsync();
    }
  }

  public async Task ResumeIntegralControlAsync()
  {
    if (m_icc != null)
    {
      await m_icc.call_resume_integral_controlAsync();
    }
  }

  public async Task<double> GetIntegralTermAsync()
  {
    // This is the only method here that throws when m_icc is null, because it must return a value.
    if (m_icc != null)
    {
      return await m_icc.call_get_integral_termAsync();
    }
    throw new Exception("component not set");
  }
  
  public async Task ResetIntegralTermAsync(double value)
  {
    if (m_icc != null)
    {
      // The reset value is sent as given, not multiplied by joint_scale.
      await m_icc.call_reset_integral_termAsync(value);
    }
  }
  
}
}
