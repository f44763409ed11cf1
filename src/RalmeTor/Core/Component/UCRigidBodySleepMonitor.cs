/*
 * Reports whether a rigid body is asleep: Configure binds the component to the behaviour's target
 * body, and each Read pulls the flag and hands it to the behaviour.
 */
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    public class UCRigidBodySleepMonitor : UnityComponent<xde.client.core.RigidBodySleepMonitor, XdeRigidBodySleepMonitor>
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
            // Starts as false, so the behaviour sees awake if the read leaves the value unchanged.
            bool isAsleep = false;
			m_icc.read_isAsleep(ref isAsleep);
			m_behaviour.SetAsleep(isAsleep);
        }
    }
}
