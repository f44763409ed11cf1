/*
 * Mirrors a Unity behaviour into a Cartesian PD coupling client component. Configure copies the
 * behaviour's frames, gains, velocity limits and saturation settings into the component's
 * parameters. Write sends the current world pose of H_ref each time it is called, and the async
 * methods push runtime changes, doing nothing when no client component exists. Both paths express
 * frames the same way: H_ref in world, the ic frame relative to the target body, and the jc frame
 * relative to H_ref.
 */
using UnityEngine;
using RalmeTor.Core.Monitoring;
using xde.unity;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
	public class UCCartesianPDCoupling : UnityComponent<xde.client.core.CartesianPDCoupling, XdeCartesianPDcoupling>
	{
		public override void Configure()
		{
			// The target body is linked only when it is active in the hierarchy; otherwise
			// target_body keeps whatever value it had.
			if (XdeBehaviour.EnabledInHierarchy(m_behaviour.targetRigidBody))
			{
				m_icc.target_body = m_behaviour.targetRigidBody.Component;
			}
			// --- Configure placements ---
			m_icc.p_h_ref = m_behaviour.H_ref != null
    		? Displacementd.FromTransformWorld(m_behaviour.H_ref)
    		: Displacementd.identity;

			// The ic frame is stored in the target body's frame as inverse(body world pose) * ic
			// world pose. Identity is used when there is no ic transform or no target body.
			m_icc.p_h_ic_0_t0 = (m_behaviour.H_ic_0_t0 != null && m_behaviour.targetRigidBody != null)
    		? Displacementd.Inverse(Displacementd.FromTransformWorld(m_behaviour.targetRigidBody.transform))  * Displacementd.FromTransformWorld(m_behaviour.H_ic_0_t0)
    		: Displacementd.identity;

			// Stored relative to H_ref. A missing H_ref is treated as identity, like the p_h_ref
			// assignment above.
			m_icc.p_h_jc_0_t0 = (m_behaviour.H_jc_0_t0 != null)
			? Displacementd.Inverse(m_behaviour.H_ref != null ? Displacementd.FromTransformWorld(m_behaviour.H_ref) : Displacementd.identity)  * Displacementd.FromTransformWorld(m_behaviour.H_jc_0_t0) 
			: Displacementd.identity;

			// --- Configure gains and limits ---
			m_icc.p_kr                           = m_behaviour.kr;
			m_icc.p_kt                           = m_behaviour.kt;
			m_icc.p_br                           = m_behaviour.br;
			m_icc.p_bt                           = m_behaviour.bt;
			m_icc.p_max_linear_velocity          = m_behaviour.maxLinearVelocity;
			m_icc.p_max_angular_velocity         = m_behaviour.maxAngularVelocity;
			m_icc.p_saturation_enabled           = m_behaviour.saturationEnabled;
			m_icc.p_linear_saturation_threshold  = m_behaviour.linearSaturationThreshold;
			m_icc.p_angular_saturation_threshold = m_behaviour.angularSaturationThreshold;
			m_icc.p_enabled_at_startup           = m_behaviour.enableOnStart;			
			
			// --- Forcer le nom du composant ---
			m_icc.p_name = m_behaviour.name + "_cpdc_" + m_behaviour.GetInstanceID();
		}


		public override void Write()
		{
			// Skipped when H_ref is missing, since there is no pose to stream, or when
			// CheckPermission refuses.
			if (m_icc == null || m_behaviour == null || m_behaviour.H_ref == null || !m_behaviour.CheckPermission())
			{
				return;
			}

			bool force = false;
			m_icc.write_h_ref(Displacementd.FromTransformWorld(m_behaviour.H_ref), force);

		}

		public async System.Threading.Tasks.Task<bool> SetTarget(XdeRigidBody target)
		{
			// Returns false without any call when no client component exists; otherwise it returns
			// the result reported by the set_target call.
			bool isOk = m_icc != null;
			if (isOk)
			{
				isOk = await m_icc.call_set_targetAsync(target.Component.getId());
			}
			return isOk;
		}

		public async System.Threading.Tasks.Task<bool> SetGains(double kt, double kr, double bt, double br)
		{
			bool isOk = m_icc != null;
			if (isOk)
			{
				isOk = await m_icc.call_set_gainsAsync(kt, kr, bt, br);
			}
			return isOk;
		}

		public async System.Threading.Tasks.Task EnableCoupling()
		{
			if (m_icc != null)
			{
				await m_icc.call_enableAsync();
			}
		}

		public async System.Threading.Tasks.Task DisableCoupling()
		{
			if (m_icc != null)
			{
				await m_icc.call_disableAsync();
			}
		}

		public async System.Threading.Tasks.Task SetH_ref(Transform t)
		{
			Displacementd h_ref = (t != null) ? Displacementd.FromTransformWorld(t) : Displacementd.identity;

			if (m_icc != null)
			{
				await m_icc.call_set_H_refAsync(h_ref);
			}
		}

		public async System.Threading.Tasks.Task SetH_ic_i(Transform t)
		{
			// Uses the same target-body-relative form as p_h_ic_0_t0 in Configure, but takes the
			// transforms as they are at call time; identity when t or the target body is missing.
			Displacementd h_ic = (t != null && m_behaviour.targetRigidBody != null)
			? Displacementd.Inverse(Displacementd.FromTransformWorld(m_behaviour.targetRigidBody.transform)) * Displacementd.FromTransformWorld(t)
			: Displacementd.identity;

			if (m_icc != null)
			{
				await m_icc.call_set_H_ic_iAsync(h_ic);
			}
		}

		public async System.Threading.Tasks.Task SetH_jc_j(Transform t)
		{
			// Uses the same H_ref-relative form as p_h_jc_0_t0 in Configure, with H_ref's pose
			// taken at call time.
			Displacementd h_jc = (t != null)
			? Displacementd.Inverse(m_behaviour.H_ref != null ? Displacementd.FromTransformWorld(m_behaviour.H_ref) : Displacementd.identity) *Displacementd.FromTransformWorld(t) 
			: Displacementd.identity;

			if (m_icc != null)
			{
				await m_icc.call_set_H_jc_jAsync(h_jc);
			}
		}
	}
}
