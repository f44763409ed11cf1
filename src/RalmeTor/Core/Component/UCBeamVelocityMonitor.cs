/*
 * Feeds a beam velocity monitor: Configure binds it to the behaviour's beam only when that beam is
 * enabled in the hierarchy, and each Read refills a reused buffer and copies its velocities to the
 * behaviour.
 */
using System.Linq;
using xde.client.core;
using xde.client;
using xde.unity.math;
using xde_types;
using xde_types.core;

using BaseUCBeamVelocityMonitor=xde.client.core.BeamVelocityMonitor;
using ICC_beam_velocities=xde_types.core.beam_velocities;
using ICC_beam_state=xde_types.core.beam_state;
using ICC_xde_vector_vector3d=xde_types.xde_vector_vector3d;
using ICC_vector_vector3d=xde_types.vector_vector3d;
using ICC_xde_beam_velocities=xde_types.core.xde_beam_velocities;

namespace RalmeTor.Core.Component
{
  public class UCBeamVelocityMonitor
    : UnityComponent<BaseUCBeamVelocityMonitor, Monitoring.XdeBeamVelocityMonitor>
  {
    ICC_beam_velocities beam_velocities= ICC_xde_beam_velocities.default_value();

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
        this.m_icc.read_velocities(ref this.beam_velocities);
        // ToArray hands the behaviour a separate array, so refilling the buffer on the next read
        // leaves the array it already holds unchanged.
        this.m_behaviour.velocities=this.beam_velocities.velocities.ToArray();
    }

  }//UCBeamVelocityMonitor
}
