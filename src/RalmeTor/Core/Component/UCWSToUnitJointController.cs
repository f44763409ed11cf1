/*
 * Couples a web service to a unit-joint controller. Configure copies separate position and
 * velocity pointers, their scales and offsets, and the nearest-position option and amplitude. Each
 * pointer is checked for a leading '/' on its own.
 */
using UnityEngine;
using xde.client;

namespace RalmeTor.Core.Component
{
public class UCWSToUnitJointController : UnityComponent<xde.client.core.WsToUnitJointPDCoupling, XdeWSToUnitJointController>
{
  public override void Configure()
  {
    m_icc.controller = m_behaviour.controller.Component.ClientComponent;
    m_icc.httpGetter = m_behaviour.webserviceGetter.Component.ClientComponent;
    // A pointer that is not empty and lacks a leading '/' is logged but still assigned.
    if(!string.IsNullOrEmpty(m_behaviour.positionPointer) && m_behaviour.positionPointer[0] != '/') 
    {
      UnityEngine.Debug.LogError("XdeWSToUnitJointController.positionPointer " + m_behaviour.name + " shall be null or start with '/'");
    }
    m_icc.p_desired_position_pointer = m_behaviour.positionPointer;
    if(!string.IsNullOrEmpty(m_behaviour.velocityPointer) && m_behaviour.velocityPointer[0] != '/') 
    {
      UnityEngine.Debug.LogError("XdeWSToUnitJointController.velocityPointer " + m_behaviour.name + " shall be null or start with '/'");
    }
    m_icc.p_desired_velocity_pointer = m_behaviour.velocityPointer;
    m_icc.p_desired_position_scale = m_behaviour.positionScale;
    m_icc.p_desired_velocity_scale = m_behaviour.velocityScale;
    m_icc.p_desired_position_offset = m_behaviour.positionOffset;
    m_icc.p_desired_velocity_offset = m_behaviour.velocityOffset;
    // Copied as given from the behaviour, together with positionAmplitude.
    m_icc.p_use_nearest_position = m_behaviour.useNearestPosition;
    m_icc.p_position_amplitude = m_behaviour.positionAmplitude;
  }
}
}
