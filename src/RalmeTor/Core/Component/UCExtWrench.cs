/*
 * Bridges an external wrench behaviour to its client component. Configure sets the name, target
 * body, startup state, initial wrench and integration options. Write resends the behaviour's
 * wrench each time it is called, and Enable and Disable toggle the wrench at runtime.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.client.core;
namespace RalmeTor.Core.Component
{
	public class UCExtWrench : UnityComponent<xde.client.core.ExternalWrench, XdeExtWrench>
	{
		public override void Configure()
		{
			m_icc.p_name = m_behaviour.gameObject.name + "_extwrench";
			m_icc.target_body = m_behaviour.targetRigidBody.Component;
			m_icc.p_enabled_at_startup = m_behaviour.enableOnStart;
			m_icc.p_initial_wrench = m_behaviour.wrench;
			m_icc.p_use_koenig_frame = m_behaviour.useKoenigFrame;
			m_icc.p_use_implicit_integration = m_behaviour.useImplicitIntegration;
		}

		public override void Write()
		{
			if (m_icc != null)
			{
				m_icc.write_wrench(m_behaviour.wrench, false);
			}
		}

		public async Task Enable()
		{
			if (m_icc != null)
			{
				await m_icc.call_enableAsync();
			}
		}

		public async Task Disable()
		{
			if (m_icc != null)
			{
				await m_icc.call_disableAsync();
			}
		}
	}
}
