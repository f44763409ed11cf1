/*
 * Reads the target unit joint's position and velocity from the client monitor and stores them on
 * the behaviour, divided by the joint scale.
 */
using UnityEngine;

namespace RalmeTor.Core.Component
{
using RalmeTor.Core.Monitoring;
public class UCUnitJointMonitor : UnityComponent<xde.client.core.UnitJointMonitor, XdeUnitJointMonitor>
{
  /// <summary>
  /// Stays 1 when the target is disabled or not reduced, so Read then reports raw values.
  /// </summary>
  private float joint_scale = 1.0f;
  private xde_types.pair_double_double state = new xde_types.pair_double_double();

  public override void Configure()
  {
    XdeUnitJoint xdeUnitJoint = m_behaviour.targetJoint;
    if (XdeBehaviour.EnabledInHierarchy(xdeUnitJoint))
    {
      if (!xdeUnitJoint.IsReduced)
      {
        Debug.LogWarning(string.Format("[{0}] Unit Joint Monitor : target joint is not reduced, functionality disabled", m_behaviour.name), m_behaviour);
        // Returning here leaves target_joint unset.
        return;
      }
      IUnitJointComponent jointComponent = xdeUnitJoint.JointComponent as IUnitJointComponent;
      this.joint_scale = xdeUnitJoint.Scale;
      m_icc.target_joint = jointComponent.UnitJoint;
    }
  }

  public override void Read()
  {
    m_icc.read_state(ref state);
    // For example, with scale 2 a raw position of 0.6 is stored as 0.3.
    m_behaviour.currentPosition = state.first/joint_scale;
    m_behaviour.currentVelocity = state.second/joint_scale;
  }
}
}
