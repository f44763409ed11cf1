/*
 * Links a dry friction monitor to its controller's client component when that controller is
 * active, and copies the applied effort into the behaviour on each Read.
 */
namespace RalmeTor.Core.Component
{
	public class UCDryFrictionMonitor : UnityComponent<xde.client.core.DryFrictionMonitor, RalmeTor.Core.Monitoring.XdeDryFrictionMonitor>
	{
		public override void Configure()
		{
			if (XdeBehaviour.EnabledInHierarchy(m_behaviour.controller))
			{
				m_icc.controller = m_behaviour.controller.Component.ClientComponent;
			}
		}

		public override void Read()
		{
			m_icc.read_applied_effort(ref m_behaviour.effort);
		}
	}
}
