/*
 * Holds the settings of a joint with a single translational coordinate plus a rotation, and passes
 * position and velocity reads and writes on to the injected component. Register links the
 * component to this behaviour and to the base joint only when the behaviour is enabled in the
 * hierarchy. Loading a saved generic joint state fills only the translational fields; initialAngle
 * and initialRotVelocity keep whatever values they already had. GetComponentForResolve creates the
 * resolve component that ComponentForResolve and GetClientComponentForResolve read, so it must be
 * called first.
 */
using System;
using UnityEngine;
using xde.client;
using xde.client.core;
using System.Threading.Tasks;
using UnityComponentClass = RalmeTor.Core.Component.UCPointOnLineJoint;
using RalmeTor.Core.Component;

using vec_d = xde_types.vector_double;
using mat_d = xde_types.matrix_double;

namespace RalmeTor.Core {

	[AddComponentMenu("XDE/Joints/Xde Point On Line Joint")]
	public class XdePointOnLineJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour {
		
		[Zenject.Inject]
		UnityComponentClass m_component;

		/// <summary>
		/// Joint axis is specified in this transform's space
		/// </summary>
		[Tooltip("Joint axis is specified in this transform's space")]
		public Transform configurationTransform;
		public Vector3 axis = Vector3.right;
        public Vector3 center = Vector3.zero;
		[InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
		public bool pickAxis = false;
		public double initialAngle;
		public double referencePosition;
		public double initialPosition;
		public double initialTransVelocity;
		/// <summary>
		/// [degree/s]
		/// </summary>
		[Tooltip("[degree/s]")]
		public Vector3 initialRotVelocity = Vector3.zero;
		
		public bool useDamping=false;
		public float translationDamping;
		
		[HideInInspector]
		public bool useMinPrismatic=false;
		[HideInInspector]
		public bool useMaxPrismatic=false;
		[HideInInspector]
		public double minValuePrismatic = -1.0;
		[HideInInspector]
		public double maxValuePrismatic = 1.0;
		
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
		
		public async Task<xde_types.core.generic_joint_position> GetPositionAsync()
		{
            xde_types.core.generic_joint_position ret;
            // With no component or no client component, the library's default
            // generic_joint_position is returned instead of awaiting the component; the cast to
            // object forces a reference comparison.
            if (m_component != null && m_component.ClientComponent != (object)null)
            {
				ret = await m_component.GetPosition();
            }
            else
            {
				ret = xde_types.core.xde_generic_joint_position.default_value();
            }
            return ret;
		}
		
		/// <summary>
		/// A missing component turns this into a no-op; otherwise tpos and rpos are passed to the
		/// component unchanged.
		/// </summary>
		public async Task SetPositionAsync(double tpos, Quaternion rpos) {
			if(m_component == null) return;
			
			await m_component.SetPosition(tpos, rpos);
		}

		public async Task SetVelocityAsync(double tvel, Vector3 rvel) {
			if(m_component == null) return;
			
			await m_component.SetVelocity(tvel, rvel);
		}
		
		public UnityComponentClass ComponentForResolve {
			get { return m_component_for_resolve; }
		}
		
		UnityComponentClass m_component_for_resolve = null;
		/// <summary>
		/// m_component_for_resolve stays null until GetComponentForResolve has run, so calling this
		/// first fails.
		/// </summary>
		public override IClientComponent GetClientComponentForResolve() {
			return m_component_for_resolve.ClientComponent;
		}
		
		/// <summary>
		/// Every call discards the previous resolve component and registers a new one to this
		/// behaviour.
		/// </summary>
		public IUnityEditorComponent GetComponentForResolve() {
			m_component_for_resolve = new UnityComponentClass();
			m_component_for_resolve.RegisterBehaviour(this);
			return m_component_for_resolve;		
		}

		public bool ApplyState(object o, bool apply_velocity) {
			// Only an exact generic_joint_state is accepted; any other type returns false and
			// changes nothing.
			if(o.GetType() == typeof(xde_types.core.generic_joint_state)) {
				var state = (xde_types.core.generic_joint_state) o;
				
				// Only the x part of the translation is used, e.g. a t_position of (0.2, 0, 0)
				// gives initialPosition 0.2; r_position is not read at all.
				initialPosition = state.t_position.x;
				referencePosition = initialPosition;
				
				// Without apply_velocity the translational velocity is reset to 0;
				// initialRotVelocity is left unchanged in both branches.
				if(apply_velocity) {
					initialTransVelocity = state.t_velocity.x;
				} else {
					initialTransVelocity = 0;
				}

				return true;				
			}
			return false;		
		}
		
		public int ApplySerializedState(byte[] src, int offset, bool apply_velocity) {
			xde_types.core.generic_joint_state state = xde_types.core.xde_generic_joint_state.default_value();
			// deserialize fills a state that starts from the library default; its result is
			// returned as is, and ApplyState's boolean is dropped.
			int r = xde_types.core.xde_generic_joint_state.deserialize(src, ref state, offset);
			ApplyState(state, apply_velocity);
			return r;
		}
	}
}
