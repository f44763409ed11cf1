/*
 * Feeds a beam curvature monitor: Configure links the monitor to the behaviour's beam only when
 * that beam is enabled in the hierarchy, and Read copies the latest curvature positions into the
 * behaviour's list.
 */
using xde.client.core;
using xde.client;
using xde.unity.math;
using xde_types;

using BaseUCBeamCurvatureMonitor=xde.client.core.BeamCurvatureMonitor;
using ICC_vector_vector3d=xde_types.vector_vector3d;
using ICC_beam_state=xde_types.core.beam_state;
using ICC_xde_vector_vector3d=xde_types.xde_vector_vector3d;

namespace RalmeTor.Core.Component
{
  public class UCBeamCurvatureMonitor
    : UnityComponent<BaseUCBeamCurvatureMonitor, Monitoring.XdeBeamCurvatureMonitor>
  {
    /// <summary>
    /// Reused buffer that read_curvature refills on each Read.
    /// </summary>
    private ICC_vector_vector3d curvature=ICC_xde_vector_vector3d.default_value();

    public override void Configure()
    {
      if (XdeBehaviour.EnabledInHierarchy(this.m_behaviour.beam)==true)
      {
        var beam=this.m_behaviour.beam;
        m_icc.beam = beam.Component;
      }
    }

    public override void Read()
    {
      this.m_icc.read_curvature(ref this.curvature);
      // Cleared first so the list holds only this read's positions.
      this.m_behaviour.curvatures.Clear();
      foreach (var c in this.curvature.positions)
        this.m_behaviour.curvatures.Add(c);
    }
  }//UCBeamCurvatureMonitor
}
