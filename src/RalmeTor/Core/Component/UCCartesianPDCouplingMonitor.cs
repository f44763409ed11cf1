/*
 * Links the monitor to its coupling's client component when that coupling is active, and on each
 * Read copies the measured wrench into the behaviour.
 */
using UnityEngine;

namespace RalmeTor.Core.Component
{
	public class UCCartesianPDCouplingMonitor : UnityComponent<xde.client.core.CartesianPDCouplingMonitor, RalmeTor.Core.Monitoring.XdeCartesianPDcouplingMonitor>
	{
		public override void Configure()
		{
			if (XdeBehaviour.EnabledInHierarchy(m_behaviour.coupling))
			{
				m_icc.coupling = m_behaviour.coupling.Component.ClientComponent;
			}
		}

		public override void Read()
		{
			m_icc.read_wrench(ref m_behaviour.wrench);
		}
	}
}
