/*
 * Bridges a cut joint behaviour to its client component. Configure links the two bodies when they
 * are active, names the component and sets its startup state, and the async methods rebind the
 * bodies or toggle the cut at runtime. RegisterBehaviour only logs an error for the given
 * behaviour.
 */
using UnityEngine;
using xde.client.core;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
	public class UCCutJoint : UnityComponent<xde.client.core.CutJoint, XdeCutJoint>
	{
		public void RegisterBehaviour(XdeCutJoint behaviour)
		{
			Debug.LogError("XdeCutJoint <" + behaviour.name + "> are no longer supported. Skipping it", behaviour);
		}

		public override void Configure()
		{
			if (XdeBehaviour.EnabledInHierarchy(m_behaviour.body1))
			{
				m_icc.body1 = m_behaviour.body1.Component;
			}
			if (XdeBehaviour.EnabledInHierarchy(m_behaviour.body2))
			{
				m_icc.body2 = m_behaviour.body2.Component;
			}
			// The name combines the object name with its instance ID, so objects that share a name
			// still get distinct component names.
			m_icc.p_name = m_behaviour.name + "_cutjoint_" + m_behaviour.GetInstanceID();
			m_icc.p_enabled_at_startup = m_behaviour.enableOnStart;
		}

		public async System.Threading.Tasks.Task<bool> SetBody1(XdeRigidBody target)
		{
			// False when no client component exists; otherwise the result of the call.
			bool isOk = m_icc != null;
			if (isOk)
			{
				isOk = await m_icc.call_set_body1Async(target.Component.getId());
			}
			return isOk;
		}

		public async System.Threading.Tasks.Task<bool> SetBody2(XdeRigidBody target)
		{
			bool isOk = m_icc != null;
			if (isOk)
			{
				isOk = await m_icc.call_set_body2Async(target.Component.getId());
			}
			return isOk;
		}

		public async System.Threading.Tasks.Task<bool> EnableCut()
		{
			bool isOk = m_icc != null;
			if (isOk)
			{
				isOk = await m_icc.call_enableAsync();
			}
			return isOk;
		}

		public async System.Threading.Tasks.Task DisableCut()
		{
			if (m_icc != null)
			{
				await m_icc.call_disableAsync();
			}
		}
	}
}
