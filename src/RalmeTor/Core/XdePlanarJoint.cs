/*
 * Holds the settings of a joint whose saved state has two translational coordinates and one angle,
 * and passes position and velocity requests on to the injected component. Register links that
 * component to this behaviour and to the base joint only when the behaviour is enabled in the
 * hierarchy. ApplyState and ApplySerializedState turn a saved generic joint state into the initial
 * and reference fields. GetComponentForResolve builds a separate component, which
 * ComponentForResolve and GetClientComponentForResolve then read, so it has to be called before
 * them.
 */
using System;
using UnityEngine;
using xde.client;
using xde.client.core;
using System.Threading.Tasks;
using UnityComponentClass = RalmeTor.Core.Component.UCPlanarJoint;
using RalmeTor.Core.Component;

using vec_d = xde_types.vector_double;
using mat_d = xde_types.matrix_double;

namespace RalmeTor.Core {
	
	[AddComponentMenu("XDE/Joints/Xde Planar Joint")]
	public class XdePlanarJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour {
		
		[Zenject.Inject]
		UnityComponentClass m_component;

		[UnityEngine.Serialization.FormerlySerializedAs("planarFrame")]
		public Transform configurationTransform;
		public double referenceAngle;
		public double initialAngle;
		/// <summary>
		/// [degree/s]
		/// </summary>
		[Tooltip("[degree/s]")]
		public double initialRotVelocity;
		
		public Vector2 referencePositions = Vector2.zero;
		public Vector2 initialPositions = Vector2.zero;
		public Vector2 initialTransVelocity = Vector2.zero;
		
		public bool useDamping=false;
		public float linearDamping;
		public float angularDamping;
		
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
		
		public async Task<Vector3> GetPositionsAsync()
		{
            Vector3 ret;
            // The cast to object makes this a plain reference comparison, skipping any overloaded
            // equality operator; with no component or no client component, zero is returned
            // without querying it.
            if (Component != null && Component.ClientComponent != (object)null)
            {
				ret = await Component.GetPosition();
            }
            else
            {
				ret = Vector3.zero;
            }
            return ret;
		}
		
		public async Task SetPositionAsync(Vector3 value) {
			if(m_component == null) return;
			
			await m_component.SetPosition(value);
		}

		public async Task SetVelocityAsync(Vector3 value) {
			if(m_component == null) return;
			
			await m_component.SetVelocity(value);
		}
		
		public UnityComponentClass ComponentForResolve {
			get { return m_component_for_resolve; }
		}
		
		UnityComponentClass m_component_for_resolve = null;
		/// <summary>
		/// GetComponentForResolve must run first, because until then m_component_for_resolve is
		/// null and this dereference fails.
		/// </summary>
		public override IClientComponent GetClientComponentForResolve() {
			return m_component_for_resolve.ClientComponent;
		}
		
		/// <summary>
		/// Each call replaces the previous resolve component with a new one registered to this
		/// behaviour.
		/// </summary>
		public IUnityEditorComponent GetComponentForResolve() {
			m_component_for_resolve = new UnityComponentClass();
			m_component_for_resolve.RegisterBehaviour(this);
			return m_component_for_resolve;		
		}

		public bool ApplyState(object o, bool apply_velocity) {
			// Only an object whose exact type is generic_joint_state is loaded; any other type
			// leaves every field untouched and returns false.
			if(o.GetType() == typeof(xde_types.core.generic_joint_state)) {
				var state = (xde_types.core.generic_joint_state) o;

				initialPositions = new Vector2((float) state.t_position.x, (float) state.t_position.y);
				// The saved angle is in radians and is stored in degrees, e.g. an r_position.x of
				// 3.14159 becomes about 180.
				initialAngle = Mathf.Rad2Deg * state.r_position.x;
				
				// Reference values are copied from the freshly loaded initial values, so the
				// loaded configuration also becomes the reference.
				referencePositions = initialPositions;
				referenceAngle = initialAngle;
				
				// When apply_velocity is false, both velocities are reset to zero rather than
				// kept, so the joint is loaded at rest.
				if(apply_velocity) {
					initialTransVelocity = new Vector2((float) state.t_velocity.x, (float) state.t_velocity.y);
					initialRotVelocity = Mathf.Rad2Deg * state.r_velocity.x;
				} else {
					initialTransVelocity = Vector2.zero;
					initialRotVelocity = 0;
				}

				return true;				
			}
			return false;		
		}
		
		public int ApplySerializedState(byte[] src, int offset, bool apply_velocity) {
			xde_types.core.generic_joint_state state = xde_types.core.xde_generic_joint_state.default_value();
			// The state starts from the library default and is then filled by deserialize; its
			// return value is passed back as is, and ApplyState's boolean is discarded.
			int r = xde_types.core.xde_generic_joint_state.deserialize(src, ref state, offset);
			ApplyState(state, apply_velocity);
			return r;
		}
	}
}
