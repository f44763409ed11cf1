/*
 * Bridges a cylindrical joint behaviour to its client component, in play mode and in the editor
 * outside it, through a shared ConfigureInternal. The joint carries an angle and a linear
 * position. Angles, angular velocity and hinge limits are authored in degrees and sent in radians,
 * while linear values pass through unchanged. Runtime get and set use a Vector2 with x as the
 * angle and y as the position, and convert x the same way.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
	public class UCCylindricalJoint : UnityComponent<xde.client.core.CylindricalJoint, XdeCylindricalJoint >, IJointComponent, IUnityComponent, IUnityEditorComponent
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
			// Without a configuration transform, the axis is passed unchanged and the center is
			// only scaled by the parent's lossy scale; for example, center (0,1,0) under scale
			// (2,2,2) becomes (0,2,0).
			if (m_behaviour.configurationTransform == null)
			{
				m_icc.p_axis = m_behaviour.axis;
				if (m_behaviour.parentBody != null)
				{
					m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_behaviour.center);
				}
				else
				{
					m_icc.p_center = m_behaviour.center;
				}
			}
			else
			{
				// With a configuration transform, the axis and center are taken to world space and
				// then into the parent's local frame. The center is then rescaled by the parent's
				// lossy scale, because InverseTransformPoint divides the scale out.
				Vector3 axis = m_behaviour.configurationTransform.TransformDirection(m_behaviour.axis);
				Vector3 center = m_behaviour.configurationTransform.TransformPoint(m_behaviour.center);
				if (m_behaviour.parentBody != null)
				{
					m_icc.p_center = m_behaviour.parentBody.transform.InverseTransformPoint(center);
					m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, (Vector3)m_icc.p_center);
					m_icc.p_axis = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * axis;
				}
				else
				{
					m_icc.p_axis = axis;
					m_icc.p_center = center;
				}
			}
			m_icc.p_use_damping = m_behaviour.useDamping;
			// x holds the rotation damping and y the translation damping.
			m_icc.p_damping = new Vector2(m_behaviour.rotationDamping, m_behaviour.translationDamping);
			m_icc.p_reference_angle = Mathf.Deg2Rad * m_behaviour.referenceAngle;
			m_icc.p_reference_position = m_behaviour.referencePosition;
			m_icc.p_initial_angle = Mathf.Deg2Rad * m_behaviour.initialAngle;
			m_icc.p_initial_position = m_behaviour.initialPosition;
			m_icc.p_initial_rot_velocity = Mathf.Deg2Rad * m_behaviour.initialRotVelocity;
			m_icc.p_initial_trans_velocity = m_behaviour.initialTransVelocity;
			m_icc.p_limitsH.use_min_limit = m_behaviour.useMinHinge;
			m_icc.p_limitsH.min_limit = Mathf.Deg2Rad * m_behaviour.minValueHinge;
			m_icc.p_limitsH.use_max_limit = m_behaviour.useMaxHinge;
			m_icc.p_limitsH.max_limit = Mathf.Deg2Rad * m_behaviour.maxValueHinge;
			m_icc.p_limitsP.use_min_limit = m_behaviour.useMinPrismatic;
			m_icc.p_limitsP.min_limit = m_behaviour.minValuePrismatic;
			m_icc.p_limitsP.use_max_limit = m_behaviour.useMaxPrismatic;
			m_icc.p_limitsP.max_limit = m_behaviour.maxValuePrismatic;
		}

		public async Task<Vector2> GetPosition()
		{
			if (m_icc == null)
			{
				return Vector2.zero;
			}
			// The angle comes back in radians and is returned in degrees; for example, 1.5708
			// becomes about 90.
			Vector2 result = (Vector2)await m_icc.call_getPositionAsync();
			result.x *= Mathf.Rad2Deg;
			return result;
		}

		public async Task SetPosition(Vector2 value)
		{
			if (!(m_icc == null))
			{
				Vector2 value2 = new Vector2(Mathf.Deg2Rad * value.x, value.y);
				await m_icc.call_setPositionAsync(value2);
			}
		}

		public async Task SetVelocity(Vector2 value)
		{
			if (!(m_icc == null))
			{
				Vector2 value2 = new Vector2(Mathf.Deg2Rad * value.x, value.y);
				await m_icc.call_setVelocityAsync(value2);
			}
		}

		public Task CreateInNoPlayModeAsync(XdeClient client)
		{
			m_icc = client.CreateComponent(CylindricalJoint.Type) as CylindricalJoint;
			return Task.FromResult(0);
		}

		public void ConfigureInNoPlayMode()
		{
			ConfigureInternal(false);
		}
	}
}
