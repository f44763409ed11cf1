/*
 * Maps a boolean behaviour onto a client bool variable: revert sets negation at configuration,
 * Write sends sentValue, and Read fills receivedValue in place.
 */
namespace RalmeTor.Core.Component
{
public class UCVariableBool: UnityComponent<xde.client.core.VariableBool, XdeVariableBool>
{

  public override void Configure()
  {
    m_icc.p_negate = m_behaviour.revert;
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
