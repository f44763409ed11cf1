/*
 * Configures a client web-service-to-bool reader with pointer, scale and offset; Read fills
 * boolState in place.
 */
namespace RalmeTor.Core.Component
{
public class UCWSToBool : UnityComponent<xde.client.core.WsToBool, XdeWSToBool>
{
  public override void Configure()
  {
    m_icc.httpGetter = m_behaviour.webserviceGetter.Component.ClientComponent;
    // A pointer must be empty or start with '/'; otherwise an error is logged but the value is
    // still used.
    if(!string.IsNullOrEmpty(m_behaviour.boolPointer) && m_behaviour.boolPointer[0] != '/') 
    {
	  UnityEngine.Debug.LogError("XdeWSToInt.boolPointer " + m_behaviour.name + " shall be null or start with '/'");
	}
    m_icc.p_bool_state_pointer = m_behaviour.boolPointer;
    m_icc.p_bool_state_scale = m_behaviour.boolScale;
    m_icc.p_bool_state_offset = m_behaviour.boolOffset;
  }
  public override void Read()
  {
    m_icc.read_bool_state(ref m_behaviour.boolState);
  }
}
}
