/*
 * Reads the target unit joint's position from the client monitor and stores it on the behaviour,
 * divided by the joint scale.
 */
using UnityEngine;

namespace RalmeTor.Core.Component
{
using RalmeTor.Core.Monitoring;
public class UCUnitJointPositionMonitor : UnityComponent<xde.client.core.UnitJointPositionMonitor, XdeUnitJointPositionMonitor>
{
  private float joint_scale = 1.0f;

  /// <summary>
  /// A reused buffer that read_position fills by reference on each Read.
  /// </summary>
  double position;
  public override void Configure()
  {
    XdeUnitJoint xdeUnitJoint = m_behaviour.targetJoint;
    if (XdeBehaviour.EnabledInHierarchy(xdeUnitJoint))
    {
      if (!xdeUnitJoint.IsReduced)
      {
        Debug.LogWarning(string.Format("[{0}] Unit Joint Position Monitor : target joint is not reduced, functionality disabled", m_behaviour.name), m_behaviour);
        // Returning here leaves target_joint unset and joint_scale at 1.
        return;
      }
      IUnitJointComponent jointComponent = xdeUnitJoint.JointComponent as IUnitJointComponent;
      this.joint_scale = xdeUnitJoint.Scale;
      m_icc.target_joint = jointComponent.UnitJoint;
    }
  }

  public override void Read()
  {
    m_icc.read_position(ref position);
    // With scale 1 the raw value passes through unchanged.
    m_behaviour.currentPosition = position / joint_scale;
  }
}
}
