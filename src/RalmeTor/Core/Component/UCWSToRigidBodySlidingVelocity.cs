/*
 * Connects a client component that reads a desired sliding velocity from a web service to its
 * rigid-body sliding-velocity target, with pointer, scale and offset.
 */
namespace RalmeTor.Core.Component
{
public class UCWSToRigidBodySlidingVelocity : UnityComponent<xde.client.core.WsToRigidBodySlidingVelocity, XdeWSToRigidBodySlidingVelocity>
{
  public override void Configure()
  {
    m_icc.rbSlidingVelocity = m_behaviour.rbSlidingVelocity.Component.ClientComponent;
    m_icc.httpGetter = m_behaviour.webserviceGetter.Component.ClientComponent;
    // A pointer that is not empty and lacks a leading '/' is logged as an error but still
    // assigned.
    if(!string.IsNullOrEmpty(m_behaviour.velocityPointer) && m_behaviour.velocityPointer[0] != '/') 
    {
      UnityEngine.Debug.LogError("XdeWSToUnitJointController.velocityPointer " + m_behaviour.name + " shall be null or start with '/'");
    }
    m_icc.p_desired_velocity_pointer = m_behaviour.velocityPointer;
    m_icc.p_desired_velocity_scale = m_behaviour.velocityScale;
    m_icc.p_desired_velocity_offset = m_behaviour.velocityOffset;
  }
}
}
