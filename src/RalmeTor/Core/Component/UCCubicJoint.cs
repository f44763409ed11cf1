/*
 * Bridges a cubic joint behaviour to its client component, both in play mode and for editor use
 * outside play mode. Both paths share ConfigureInternal, which runs the common joint setup and
 * then sets two axes, the reference and initial positions, the initial velocity and damping. The
 * async methods read or set joint positions and velocity, and do nothing when no client component
 * exists.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
	public class UCCubicJoint : UnityComponent<xde.client.core.CubicJoint, XdeCubicJoint>, IJointComponent, IUnityComponent, IUnityEditorComponent
	{
		public xde.client.core.Joint Joint
		{
			get
			{
				return m_icc;
			}
		}

		public override void Configure()
		{
			ConfigureInternal(true);
		}

		private void ConfigureInternal(bool playMode)
		{
			JointComponent.ConfigureJoint(this, playMode);
			// The axes come from configurationTransform if it is set, otherwise from the joint's
			// own transform. They are its right and up directions, expressed in the parent body's
			// rotation frame when there is a parent.
			Transform transform = ((m_behaviour.configurationTransform == null) ? m_behaviour.transform : m_behaviour.configurationTransform);
			Vector3 axisU = transform.TransformDirection(Vector3.right);
			Vector3 axisV = transform.TransformDirection(Vector3.up);
			if (m_behaviour.parentBody != null)
			{
				m_icc.p_axisU = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisU;
				m_icc.p_axisV = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axisV;
			}
			else
			{
				m_icc.p_axisU = axisU;
				m_icc.p_axisV = axisV;
			}
			m_icc.p_reference_positions = m_behaviour.referencePosition;
			m_icc.p_initial_positions = m_behaviour.initialPosition;
			m_icc.p_initial_transVelocity = m_behaviour.initialVelocity;
			m_icc.p_use_damping = m_behaviour.useDamping;
			m_icc.p_damping = m_behaviour.linearDamping;
		}

		public async Task<Vector3> GetPosition()
		{
			if (m_icc == null)
			{
				// Returns zero instead of calling when no client component exists.
				return Vector3.zero;
			}
			return (Vector3)await m_icc.call_getPositionsAsync();
		}

		public async Task SetPosition(Vector3 value)
		{
			if (!(m_icc == null))
			{
				await m_icc.call_setPositionsAsync(value);
			}
		}

		public async Task SetVelocity(Vector3 value)
		{
			if (!(m_icc == null))
			{
				await m_icc.call_setVelocityAsync(value);
			}
		}

		public Task CreateInNoPlayModeAsync(XdeClient client)
		{
			m_icc = client.CreateComponent(CubicJoint.Type) as CubicJoint;
			return Task.FromResult(0);
		}

		public void ConfigureInNoPlayMode()
		{
			ConfigureInternal(false);
		}
	}
}
