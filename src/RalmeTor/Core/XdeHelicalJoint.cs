using System;
using UnityEngine;
using Zenject;

using xde;
using xde.unity;

using xde_client = xde.client;
using xde.unity.math;

using RalmeTor.Core.Component;
using System.Threading.Tasks;

namespace RalmeTor.Core
{
	/// <summary>
	/// Game component that represents a helical joint with 1 DOF.
	/// It creates a CoreHelicalJoint of the engine. This component is also part of the XDE_Core service.
	/// 
	/// Depends on:
	///      - XdeRigidBody
	///      
	/// </summary>
	[AddComponentMenu("XDE/Joints/Xde Helical Joint")]
	public class XdeHelicalJoint : XdeUnitJoint, IXdeStateLoader, IXdeEditorBehaviour
	{
		[Inject]
		private UCHelicalJoint m_component;

		public Vector3 axis = Vector3.right;	//!< axis of rotation of this joint.

		[TooltipAttribute ("Helical center and axis are specified in this transform's space.")]
		public Transform configurationTransform;

		public Vector3 center = new Vector3();	//!< center of rotation of this joint

		[InspectorButton("AddPickAxisButton","IsPickAxisButtonEnabled")]
		public bool pickAxis;

		#region angle related parameters
		[TooltipAttribute("[degree]")]
		public double referenceAngle;	//!< Angle which corresponds to the stable configuration of the joint. After load and resolve, the joint does not move and the global frame takes its value.
		[TooltipAttribute("[degree]")]
		public double initialAngle;		//!< Initial value of the angle which will be applied when the simulation will start.
		[TooltipAttribute("[degree/s]")]
		public double initialVelocity;	//!< Initial velocity of the joint which will be aplied when the simulation will start.
		#endregion

		#region helical parameters
		[HideInInspector, Obsolete("Use lead instead. You can call CorrectDeprecation to convert the old h value")]
		public double h;				//!< [rad/m] This parameter represnets the ratio between translation and rotation for this joint.
		[TooltipAttribute("[mm/round] linear travel for a 360° rotation")]
		public double lead;				//!< [mm/round] linear travel for a 360° rotation
		#endregion

		#region limit and damping properties
		// limits
		[HideInInspector]
		public bool useMin;	//!< Is the minimum configuration limit of the joint activated ?
		[HideInInspector]
		public bool useMax;	//!< Is the maximun configuration limit of the joint activated ?
		[HideInInspector]
		public float minValue = -180f;	//!< Minimum configuration limit of the joint.
		[HideInInspector]
		public float maxValue = 180f;	//!< Maximum configuration limit of the joint.

		// damping properties
		[HideInInspector]
		public bool useDamping;	//!< Is damping activated ?
		[HideInInspector]
		public float damping;	//!< Damping ratio.

		// dry fiction properties
		[HideInInspector]
		public bool useFriction;	//!< Is dry friction limit activated ?
		[HideInInspector]
		public float friction;	//!< Dry friction limit value.
		#endregion

		public bool weldedAtStart = false; //!< Is this component welded at start
		private bool welded = false;	//!< The welded state of the component

		/// <summary>
		/// Unit values are given in degrees and converted by this factor: 90 gives about 1.5708
		/// rad.
		/// </summary>
		public override float Scale
		{
			get
			{
				return Mathf.Deg2Rad;
			}
		}

		[Inject]
		void Register ()
		{
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour (this);
				Register (m_component);
			}
			// Runs whether or not the behaviour registered, so the runtime welded state always
			// starts from weldedAtStart.
			welded = weldedAtStart;
		}

		public UCHelicalJoint Component { 
			get {
				return m_component;
			}
		}

		void Reset ()
		{
			base.Reset();
			configurationTransform = gameObject.transform;
		}

		#region IXdeUnitJoint implementation
		/// <summary>
		/// Before the engine component exists this reports and edits weldedAtStart, the value used
		/// at start.
		/// </summary>
		public override bool Welded { get { 
			if (!HasComponent) 
				return weldedAtStart;

			return welded; 
		} }
		public override async Task WeldAsync (bool value)
		{
			if (!HasComponent) {
				weldedAtStart = value;
				return;
			}
			// The local flag is set before the engine call, so it reflects the request even if the
			// weld call fails.
			welded = value;
			if (value)
				await m_component.Weld ();
			else 
				await m_component.Unweld ();
		}

		public override async Task SetPositionAsync (double value)
		{
			if (m_component == null) {
				return;
			}

			await m_component.SetPosition (value);
		}

		public override async Task SetVelocityAsync (double value)
		{
			if (m_component == null) {
				return;
			}

			await m_component.SetVelocity (value);
		}

		/// <summary>
		/// The field is updated first; the engine call is made only when a client component exists.
		/// </summary>
		public override async Task SetDryFrictionLimitAsync (double value)
		{
			friction = (float) value;
			if (HasComponent) {
				
				await m_component.ClientComponent.call_setDryFrictionLimitAsync (value);
			}
		}

		/// <summary>
		/// With no client component the call counts as success and only the field changes. On
		/// engine failure the field is set to the opposite of the requested value.
		/// </summary>
		public override async Task<bool> SetUseMinAsync (bool value)
		{
			bool result = !HasComponent || (await m_component.SetUseMin (value));
			useMin = result ? value : !value;
			return result;
		}

		/// <summary>
		/// The field changes only on success, so a rejected limit keeps the previous value.
		/// </summary>
		public override async Task<bool> SetMinValueAsync (float value)
		{
			bool result = !HasComponent || (await m_component.SetMinValue (value));
			if (result)
				minValue = value;

			return result;
		}

		public override async Task<bool> SetUseMaxAsync (bool value)
		{
			bool result = !HasComponent || (await m_component.SetUseMax (value));
			useMax = result ? value : !value;
			return result;
		}

		public override async Task<bool> SetMaxValueAsync (float value)
		{
			bool result = !HasComponent || (await m_component.SetMaxValue (value));
			if (result)
				maxValue = value;

			return result;
		}
		#endregion

		bool HasComponent { get { return Component != null && Component.ClientComponent != null; } }

		#region IXdeEditorBehaviour

		public UCHelicalJoint ComponentForResolve { get { return m_component_for_resolve; } }

		public override xde_client.IClientComponent GetClientComponentForResolve ()
		{
			return m_component_for_resolve.ClientComponent;
		}

		UCHelicalJoint m_component_for_resolve = null;

		public IUnityEditorComponent GetComponentForResolve ()
		{
			m_component_for_resolve = new UCHelicalJoint();
			m_component_for_resolve.RegisterBehaviour(this);
			return m_component_for_resolve;
		}
		#endregion

		#region IXdeStateLoader
		/// <summary>
		/// The stored position is written to both referenceAngle and initialAngle. Velocity is
		/// converted from rad/s to degree/s: 1 rad/s gives about 57.3.
		/// </summary>
		public bool ApplyState (object o, bool apply_velocity) {
			if (o.GetType() == typeof (xde_types.core.unit_joint_state))
			{
                xde_types.core.unit_joint_state tmp = (xde_types.core.unit_joint_state) o;
				weldedAtStart = tmp.welded;
				referenceAngle = Mathf.Rad2Deg * tmp.position; // Conversion from SI to SICKDEG
				if (apply_velocity)
				{
					initialVelocity = Mathf.Rad2Deg * tmp.velocity; // Conversion from SI to SICKDEG
				} else {
					initialVelocity = 0;
				}
				this.initialAngle = this.referenceAngle;
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Returns the deserializer's result and ignores whether ApplyState accepted the state.
		/// </summary>
		public int ApplySerializedState (byte[] src, int offset, bool apply_velocity)
		{
			xde_types.core.unit_joint_state rj = new xde_types.core.unit_joint_state();
			int result = xde_types.core.xde_unit_joint_state.deserialize(src, ref rj, offset);
			ApplyState(rj, apply_velocity);
			return result;
		}
        #endregion

        /// <summary>
        /// This function corrects the deprecated h values to the current lead values.
        /// </summary>
        /// <returns>True if the correction ended with success, false otherwise.</returns>
        public bool CorrectDeprecation()
        {
            // Conversion happens only when lead is still zero, so a lead already set is never
            // overwritten. Example: h = 0.001 gives lead = 0.001 * 360 * 1000 = 360 mm/round. Zero
            // h counts as nothing to convert and returns true.
            if(h != 0)
            {
                if (lead == 0)
                {
                    //result h * [360 / round] * [1000 mm/m] = [mm/round]
                    double newlead = h * 360 * 1000;
                    lead = newlead;
                    h = 0;
                }
                else
                {
					Debug.LogWarning (name + "'s HelicalJoint: cannot initialize lead value from h since lead value is no null", this);
                    return false;
                }
            }
            return true;
        }
    }
}
