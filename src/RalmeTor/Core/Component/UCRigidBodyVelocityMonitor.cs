/*
 * Reads a rigid body's velocity each cycle: Configure binds the target body, then Read fills the
 * behaviour's velocity directly through ref, which requires velocity to remain a field rather than
 * a property.
 */
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    public class UCRigidBodyVelocityMonitor : UnityComponent<xde.client.core.RigidBodyVelocityMonitor, XdeRigidBodyVelocityMonitor>
    {
        //----------------------------------------------------------------------
        public override void Configure()
        {
            XdeRigidBody rb = m_behaviour.targetBody;
            m_icc.body = rb.Component;
        }

        //--------------------------------------------------------------------------
        public override void Read()
        {
            m_icc.read_velocity(ref m_behaviour.velocity);
        }
    }
}
