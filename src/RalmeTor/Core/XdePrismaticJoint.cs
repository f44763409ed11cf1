/*
 * Holds the settings of a single-axis translational joint and keeps them in step with the injected
 * component once that component has a client component. The HasComponent test splits most setters
 * into two paths: with a live client component the change is sent and awaited, and without one
 * only the serialized field changes, so it takes effect at start. The weld flag follows the same
 * split between weldedAtStart and the runtime welded field, which Register seeds from
 * weldedAtStart. ApplyState loads a saved unit joint state into the initial, reference and weld
 * fields.
 */
using System;
using UnityEngine;
using xde.client;
using xde.client.core;
using System.Threading.Tasks;
using UnityComponentClass = RalmeTor.Core.Component.UCPrismaticJoint;
using RalmeTor.Core.Component;

using vec_d = xde_types.vector_double;
using mat_d = xde_types.matrix_double;

namespace RalmeTor.Core {
	
	[AddComponentMenu("XDE/Joints/Xde Prismatic Joint")]
	public class XdePrismaticJoint : XdeUnitJoint, IXdeStateLoader, IXdeEditorBehaviour {
		
		[Zenject.Inject]
		UnityComponentClass m_component;
		
		[Tooltip("Joint axis is specified in this transform's space.")]
		public Transform configurationTransform;
		/// <summary>
		/// Joint center (gizmo only)
		/// </summary>
		[Tooltip("Joint center (gizmo only)")]
		public Vector3 center;
		
		public Vector3 axis = Vector3.right;

		[InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
		public bool pickAxis=false;

		/// <summary>
		/// Joint position that corresponds to the current configuration
		/// </summary>
		[Tooltip("Joint position that corresponds to the current configuration")]
		public double referencePosition;

		/// <summary>
		/// Position at startup
		/// </summary>
		[Tooltip("Position at startup")]
		public double initialPosition = 0;
		
		public double initialVelocity = 0;
		[HideInInspector]
		public float minValue = -1.0f;
		[HideInInspector]
		public float maxValue = 1.0f;
		
		[HideInInspector]
		public bool useMin=false;
		[HideInInspector]
		public bool useMax=false;

		[HideInInspector]
		public bool useDamping;
		[HideInInspector]
		public float damping;
		
		[HideInInspector]
		public bool useFriction;
		[HideInInspector]
		public float friction;
		
		public bool weldedAtStart = false;
		/// <summary>
		/// Runtime weld state; it is meaningful only while HasComponent is true and is otherwise
		/// shadowed by weldedAtStart.
		/// </summary>
		bool welded;
		
		public override float Scale
		{
			get
			{
				return 1;
			}
		}
		
		[Zenject.Inject]
		void Register() {
			if(EnabledInHierarchy(this)) {
				m_component.RegisterBehaviour(this);
				base.Register(m_component);
			}
			
			// This runs even when the behaviour is disabled in the hierarchy, so after injection
			// welded always starts equal to the serialized start flag.
			welded = weldedAtStart;
		}

		public UnityComponentClass Component {
			get { return m_component; }
		}

		public override bool IsAlwaysReduced()
		{
			return false;
		}
		
		public override bool HasReducedFeatures()
		{
			// Any single enabled limit, damping or friction counts, e.g. useMax alone makes this
			// true.
			return useMin || useMax || useDamping || useFriction;
		}
		
		private void Reset() {
			base.Reset();
			configurationTransform = gameObject.transform;
		}
		
		public override bool Welded {
			get {
				// Before a client component exists, the serialized start flag is reported;
				// afterwards, the runtime flag is reported.
				if(!HasComponent) return weldedAtStart;
				return welded;
			}
		}
		
		/// <summary>
		/// Without a client component only weldedAtStart changes. Otherwise welded is set before
		/// the request is awaited, so Welded reports the new value while the request is still
		/// pending.
		/// </summary>
		public override async Task WeldAsync(bool value) {
			if(!HasComponent) {
				weldedAtStart = value;
				return;
			}
			welded = value;

			if(value) {
				await m_component.Weld();
			} else {
				await m_component.Unweld();
			}
		}

		public override async Task SetPositionAsync(double value) {
			if(m_component == null) return;

			await m_component.SetPosition(value);
		}

		public override async Task SetVelocityAsync(double value) {
			if(m_component == null) return;
			
			await m_component.SetVelocity(value);
		}
		
		public override async Task SetDryFrictionLimitAsync(double value) {
			// The local friction value is stored first and unconditionally, narrowed to float; the
			// client component is called directly only when it exists.
			friction = (float) value;
			if(HasComponent) {
				await m_component.ClientComponent.call_setDryFrictionLimitAsync(value);
			}
		}
		
		public override async Task<bool> SetUseMinAsync(bool value)
		{
			// With no client component the change is accepted locally, so ret is true. On a
			// rejected request useMin is set to the opposite of the requested value, not restored:
			// asking for true and failing leaves useMin false.
			bool ret = HasComponent ? await m_component.SetUseMin(value) : true;
			useMin = ret ? value : !value;
			return ret;
		}

		public override async Task<bool> SetMinValueAsync(float value)
		{
			// minValue changes only on success; a rejected value leaves the previous bound in
			// place.
			bool ret = HasComponent ? await m_component.SetMinValue(value) : true;
			if(ret) {
				minValue = value;
			}
			return ret;
		}

		public override async Task<bool> SetUseMaxAsync(bool value)
		{
			// Same rule as SetUseMinAsync: a failed request stores the opposite of value in
			// useMax.
			bool ret = HasComponent ? await m_component.SetUseMax(value) : true;
			useMax = ret ? value : !value;
			return ret;
		}

		public override async Task<bool> SetMaxValueAsync(float value)
		{
			// maxValue is kept unchanged when the component rejects the new bound.
			bool ret = HasComponent ? await m_component.SetMaxValue(value) : true;
			if(ret) {
				maxValue = value;
			}
			return ret;
		}

		/// <summary>
		/// Both the injected component and its client component must exist; this decides whether
		/// setters reach the component or only change serialized fields.
		/// </summary>
		bool HasComponent => this.Component != null && this.Component.ClientComponent != null;
		
		public UnityComponentClass ComponentForResolve {
			get { return m_component_for_resolve; }
		}
		
		UnityComponentClass m_component_for_resolve = null;
		/// <summary>
		/// Until GetComponentForResolve runs, the resolve field is null and this dereference fails.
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
			// Only an exact unit_joint_state is accepted; the saved position becomes both the
			// reference and the initial position, and the saved weld flag becomes weldedAtStart.
			if(o.GetType() == typeof(xde_types.core.unit_joint_state)) {
				xde_types.core.unit_joint_state state = (xde_types.core.unit_joint_state) o;
				weldedAtStart = state.welded;
				referencePosition = state.position;
				// Without apply_velocity, the initial velocity is reset to 0 rather than taken
				// from the state.
				if(apply_velocity) {
					initialVelocity = state.velocity;
				} else {
					initialVelocity = 0;
				}
				initialPosition = state.position;
				return true;				
			}
			return false;		
		}
		
		public int ApplySerializedState(byte[] src, int offset, bool apply_velocity) {
			// deserialize fills a newly constructed state; its result is returned unchanged, and
			// ApplyState's boolean is discarded.
			xde_types.core.unit_joint_state state = new xde_types.core.unit_joint_state();
			int r = xde_types.core.xde_unit_joint_state.deserialize(src, ref state, offset);
			ApplyState(state, apply_velocity);
			return r;
		}
	}
}
