/*
 * Configures a client web-service-to-int reader with pointer, scale and offset; Read fills
 * intState in place.
 */
namespace RalmeTor.Core.Component
{
public class UCWSToInt : UnityComponent<xde.client.core.WsToInt, XdeWSToInt>
{
  public override void Configure()
  {
    m_icc.httpGetter = m_behaviour.webserviceGetter.Component.ClientComponent;
    // The pointer must be empty or start with '/'; otherwise an error is logged and the value is
    // kept anyway.
    if(!string.IsNullOrEmpty(m_behaviour.intPointer) && m_behaviour.intPointer[0] != '/') 
    {
	  UnityEngine.Debug.LogError("XdeWSToInt.intPointer " + m_behaviour.name + " shall be null or start with '/'");
	}
    m_icc.p_int_state_pointer = m_behaviour.intPointer;
    m_icc.p_int_state_scale = m_behaviour.intScale;
    m_icc.p_int_state_offset = m_behaviour.intOffset;
  }
  public override void Read()
  {
    m_icc.read_int_state(ref m_behaviour.intState);
  }
}
}
