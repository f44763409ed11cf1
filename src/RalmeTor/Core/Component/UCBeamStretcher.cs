/*
 * Links a beam stretcher to the behaviour's beam when that beam is enabled, always initializes the
 * behaviour's state in Configure, and UpdatePositions writes the behaviour's stretched positions
 * as the reference.
 */
using xde.client.core;
using xde.client;

namespace RalmeTor.Core.Component
{
  public class UCBeamStretcher
    : UnityComponent<BeamStretcher, XdeBeamStretcher>
  {

    public override void Configure()
    {
      if (XdeBehaviour.EnabledInHierarchy(this.m_behaviour.beam)==true)
      {
        var beam=this.m_behaviour.beam;
        m_icc.beam=beam.Component;
      }
      this.m_behaviour.InitState();
    }

    public void UpdatePositions()
    {
      this.m_icc.write_reference(this.m_behaviour.StretchedPositions, false);
    }
  }//UCBeamStretcher
}
