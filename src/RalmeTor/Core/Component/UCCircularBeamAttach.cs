/*
 * Links a beam attach component to its body's client component, but only when that body is active.
 */
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
	public class UCCircularBeamAttach : UnityComponent<xde.client.core.BeamAttach, XdeCircularBeamAttach>
	{
		public override void Configure()
		{
			if (XdeBehaviour.EnabledInHierarchy(m_behaviour.body))
			{
				m_icc.body = m_behaviour.body.Component;
			}
		}

	}
}
