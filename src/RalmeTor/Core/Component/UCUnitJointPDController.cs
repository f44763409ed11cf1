/*
 * Configures a client PD controller for a unit joint from its behaviour. Desired position and
 * velocity are multiplied by the joint scale before they are sent, the inverse of the monitors'
 * division. Write sends the current desired state on each call. The async methods enable or
 * disable control or change the gains, and do nothing when m_icc is null.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Core.Component
{
public class UCUnitJointPDController : UnityComponent<xde.client.core.UnitJointController, XdeUnitJointPDController>
{
  private float joint_scale = 1.0f;
  private xde_types.pair_double_double desired_state = new xde_types.pair_double_double();

  public override void Configure()
  {
    XdeUnitJoint xdeUnitJoint = m_behaviour.targetJoint;
    if (XdeBehaviour.EnabledInHierarchy(xdeUnitJoint))
    {
      if (!xdeUnitJoint.IsReduced)
      {
        Debug.LogWarning(string.Format("[{0}] Unit Joint PD Controller : target joint won't be reduced, functionality disabled", m_behaviour.name), m_behaviour);
      }
      IUnitJointComponent jointComponent = xdeUnitJoint.JointComponent as IUnitJointComponent;
      this.joint_scale = xdeUnitJoint.Scale;
      m_icc.target_joint = jointComponent.UnitJoint;
    }
    // Gains and mode are set even when the target is disabled; the scale then stays 1.
    m_icc.p_derived_gain = m_behaviour.derivedGain;
    m_icc.p_proportional_gain = m_behaviour.proportionalGain;
    m_icc.p_mode = m_behaviour.mode;
    // For example, scale 1000 and desiredPosition 0.5 give 500.
    m_icc.p_initial_desired_position = this.joint_scale * m_behaviour.desiredPosition;
    m_icc.p_initial_desired_velocity = this.joint_scale * m_behaviour.desiredVelocity;
    m_icc.p_initial_integrated_desired_joint_position = this.joint_scale * m_behaviour.initialDesiredPosition;
    m_icc.p_enable_at_start = m_behaviour.enableOnStart;
  }


  public override void Write()
  {
    if (m_icc != null)
    {
      // desired_state is reused on every Write instead of being allocated per frame.
      desired_state.first = joint_scale * m_behaviour.desiredPosition;
      desired_state.second = joint_scale * m_behaviour.desiredVelocity;
      m_icc.write_desired_state(desired_state);
    }
  }

  public async Task EnableControl()
  {
    if (m_icc != null)
    {
      await m_icc.call_enableAsync();
    }
  }

  public async Task DisableControl()
  {
    if (m_icc != null)
    {
      await m_icc.call_disableAsync();
    }
  }

  public async Task SetGains(double proportionalGain, double derivedGain)
  {
    if (m_icc != null)
    {
      // Gains are forwarded unscaled.
      await m_icc.call_set_gainsAsync(proportionalGain,derivedGain);
    }
  }

}
}
