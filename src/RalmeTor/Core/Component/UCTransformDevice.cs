/*
 * Exposes a displacement-device behaviour as a TransformDevice position provider; each Write sends
 * the behaviour's device data only when a component exists and the behaviour's permission check
 * passes.
 */
using Zenject;

using xde.client.core;
using xde.client;

namespace RalmeTor.Core.Component
{
  public class UCTransformDevice
    : UnityComponent<TransformDevice, XdeDisplacementDevice>
    , IPositionDeviceComponent
  {
    public long GetDeviceId()
    {
      return m_icc.getId();
    }

    public PositionProvider GetDeviceComponent()
    {
      return m_icc;
    }

    public override void Configure()
    {
    }

    public override void Write()
    {
      if (m_icc!=null && this.m_behaviour.CheckPermission()==true)
        m_icc.write_position(m_behaviour.DeviceData, false);
    }
    
  }//UCTransformDevice

}
