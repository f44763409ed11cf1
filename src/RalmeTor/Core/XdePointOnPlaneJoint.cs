/*
 * Holds the settings of a joint whose saved state has two translational coordinates and an angle,
 * while its rotational velocity is a full three-component vector. Requests for position and
 * velocity go to the injected component, which Register links to this behaviour and to the base
 * joint only when enabled in the hierarchy. ApplyState converts a saved generic joint state into
 * the initial and reference fields, narrowing doubles to floats and radians to degrees.
 * GetComponentForResolve must be called before ComponentForResolve or GetClientComponentForResolve
 * return anything usable.
 */
using System;
using UnityEngine;
using xde.client;
using xde.client.core;
using System.Threading.Tasks;
using UnityComponentClass = RalmeTor.Core.Component.UCPointOnPlaneJoint;
using RalmeTor.Core.Component;

using vec_d = xde_types.vector_double;
using mat_d = xde_types.matrix_double;

namespace RalmeTor.Core {

	[AddComponentMenu("XDE/Joints/Xde Point On Plane Joint")]
	public class XdePointOnPlaneJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour {
		
		[Zenject.Inject]
		UnityComponentClass m_component;

		public Transform configurationTransform;
		public double referenceAngle;
		public double initialAngle;
		/// <summary>
		/// [degree/s]
		/// </summary>
		[Tooltip("[degree/s]")]
		public Vector3 initialRotVelocity = Vector3.zero;
		
		public Vector2 referencePosition = Vector2.zero;
		public Vector2 initialPosition = Vector2.zero;
		public Vector2 initialTransVelocity = Vector2.zero;
		
		public bool useDamping=false;
		public float linearDamping;
		
		[Zenject.Inject]
		void Register() {
			if(EnabledInHierarchy(this)) {
				m_component.RegisterBehaviour(this);
				base.Register(m_component);
			}
		}

		public UnityComponentClass Component {
			get { return m_component; }
		}
		
		private void Reset() {
			base.Reset();
			configurationTransform = gameObject.transform;
		}
		
		public async Task<xde_types.vector_double> GetPositionAsync()
		{
            xde_types.vector_double ret;
            // The object cast makes the null test a reference comparison; with no live client
            // component, the default vector_double is returned without querying it.
            if (m_component != null && m_component.ClientComponent != (object)null)
            {
				ret = await m_component.GetPosition();
            }
            else
            {
				ret = xde_types.xde_vector_double.default_value();
            }
            return ret;
		}
		
		/// <summary>
		/// The raw vector is forwarded unchanged; with no component the call does nothing.
		/// </summary>
		public async Task SetPositionAsync(vec_d value) {
			if(m_component == null) return;
			
			await m_component.SetPosition(value);
		}

		public async Task SetVelocityAsync(Vector2 tvel, Vector3 rotvel) {
			if(m_component == null) return;
			
			await m_component.SetVelocity(tvel, rotvel);
		}
		
		public UnityComponentClass ComponentForResolve {
			get { return m_component_for_resolve; }
		}
		
		UnityComponentClass m_component_for_resolve = null;
		/// <summary>
		/// Fails until GetComponentForResolve has assigned m_component_for_resolve.
		/// </summary>
		public override IClientComponent GetClientComponentForResolve() {
			return m_component_for_resolve.ClientComponent;
		}
		
		public IUnityEditorComponent GetComponentForResolve() {
			m_component_for_resolve = new UnityComponentClass();
			m_component_for_resolve.RegisterBehaviour(this);
			return m_component_for_resolve;		
		}

		public bool ApplyState(object o, bool apply_velocity) {
			// An exact generic_joint_state type is required; any other object returns false and
			// leaves the fields as they were.
			if(o.GetType() == typeof(xde_types.core.generic_joint_state)) {
				var state = (xde_types.core.generic_joint_state) o;

				// Only x and y are kept and narrowed from double to float, e.g. (1.25, -0.5, z)
				// gives (1.25, -0.5), with z dropped.
				initialPosition = new Vector2((float) state.t_position.x, (float) state.t_position.y);
				initialAngle = Mathf.Rad2Deg * state.r_position.x;
				
				referencePosition = initialPosition;
				referenceAngle = initialAngle;
				
				if(apply_velocity) {
					initialTransVelocity = new Vector2((float) state.t_velocity.x, (float) state.t_velocity.y);
					// Unlike the angle, the whole rotational velocity is cast to a Vector3 and
					// scaled to degrees per second, e.g. (0, 0, 3.14159) becomes about (0, 0,
					// 180).
					Vector3 rotVelocity = (Vector3) state.r_velocity;
					initialRotVelocity = Mathf.Rad2Deg * rotVelocity;
				} else {
					// Without apply_velocity, both velocities are reset to zero instead of being
					// kept.
					initialTransVelocity = Vector2.zero;
					initialRotVelocity = Vector3.zero;
				}

				return true;				
			}
			return false;		
		}
		
		public int ApplySerializedState(byte[] src, int offset, bool apply_velocity) {
			// The result of deserialize is returned unchanged, while the boolean from ApplyState
			// is ignored.
			xde_types.core.generic_joint_state state = xde_types.core.xde_generic_joint_state.default_value();
			int r = xde_types.core.xde_generic_joint_state.deserialize(src, ref state, offset);
			ApplyState(state, apply_velocity);
			return r;
		}
	}
}
