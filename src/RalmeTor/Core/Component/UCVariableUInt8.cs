/*
 * Passes scale and offset to the client UInt8 variable; Write sends sentValue when m_icc exists,
 * and Read fills receivedValue by reference.
 */
namespace RalmeTor.Core.Component
{
public class UCVariableUInt8: UnityComponent<xde.client.core.VariableUInt8, XdeVariableUint8>
{

  public override void Configure()
  {
    m_icc.p_scale = m_behaviour.scale;
    m_icc.p_offset = m_behaviour.offset;
  }

  public override void Write()
  {
    if (m_icc != null)
    {
      m_icc.write_output_value(m_behaviour.sentValue, true);
    }
  }

  public override void Read()
  {
    m_icc.read_input_value(ref m_behaviour.receivedValue);
  }
}
}
