
/*
 * Drives a rigid body at a sliding velocity: Configure binds the target body and sets the initial
 * velocity and direction, and Write resends only the velocity afterwards, so later direction
 * changes on the behaviour are not sent.
 */
namespace RalmeTor.Core.Component
{
    public class UCRigidBodySlidingVelocity : UnityComponent<xde.client.core.RigidBodySlidingVelocity, XdeRigidBodySlidingVelocity>
    {
        //--------------------------------------------------------------------------
        public override void Configure()
        {
            XdeRigidBody rb = m_behaviour.targetBody;
            m_icc.body = rb.Component;
            m_icc.p_sliding_velocity = m_behaviour.velocity;
            m_icc.p_sliding_direction = m_behaviour.direction;
        }

        public override void Write()
        {
            if (m_icc != null) m_icc.write_velocity(m_behaviour.velocity);
        }
    }
} //end namespace RalmeTor.Core.Component
