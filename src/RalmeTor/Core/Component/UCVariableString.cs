/*
 * Links a string behaviour to a client string variable with no configuration; Write sends
 * sentValue, and Read fills receivedValue by reference.
 */
namespace RalmeTor.Core.Component
{
public class UCVariableString: UnityComponent<xde.client.core.VariableString, XdeVariableString>
{

  public override void Configure()
  {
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
