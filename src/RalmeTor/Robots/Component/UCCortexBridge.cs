/*
 * Connects a CortexBridge behaviour to its client object by copying timeout_ms into m_icc's
 * p_timeout_ms when Configure runs.
 */
using xde.client.robots;
using RalmeTor.Core.Component;

namespace RalmeTor.Robots.Component
{
    public class UCCortexBridge : UnityComponent<CortexBridge, XdeCortexBridge>
    {
        public override void Configure()
        {
            m_icc.p_timeout_ms = m_behaviour.timeout_ms;
        }
    }
}
