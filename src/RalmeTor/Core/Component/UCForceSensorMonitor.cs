/*
 * Links the monitor to its force sensor's client component, then each Read copies the measured
 * wrench into the behaviour.
 */
using UnityEngine;
using xde.client;
using Zenject;

namespace RalmeTor.Core.Component
{
    public class UCForceSensorMonitor : UnityComponent<xde.client.core.ForceSensorMonitor, XdeForceSensorMonitor>
    {
        public override void Configure()
        {
            // With no sensor assigned, the link is left unset.
            if (m_behaviour.forceSensor != null)
            {
                m_icc.force_sensor = m_behaviour.forceSensor.Component.ClientComponent;

            }
        }

        public override void Read()
        {
            m_icc.read_wrench(ref m_behaviour.wrench);
        }
    }

}
