using System;
using System.Collections.Generic;

using UnityEngine;
using Zenject;

using xde;

using xde.unity;
using xde.unity.math;
using xde_math = xde.unity.math;

using RalmeTor.Core.Component;
using System.Threading.Tasks;
using xde_client = xde.client;

namespace RalmeTor.Core
{
	/// <summary>
	/// Grasps a rigid body through the engine's controller. The public fields below are local
	/// settings and reach the solver only through the matching Update* methods.
	/// </summary>
	[AddComponentMenu("XDE/Manipulation/Xde Grasp Manipulator")]
	public class XdeGraspManipulator : XdeManipulator, IXdePermissionUser
	{
		[Inject]
		private UCGraspManipulator m_component;

		/// <summary>
		/// Used to find the closest target for the AttachClosestTarget variants.
		/// </summary>
		public List< XdeRigidBody > graspBodies = new List< XdeRigidBody > ();	//!< List of all tracked XdeRigidBodies to detect the closesr target XdeRigidBody

		[HideInInspector]
		public List< XdeRigidBody > coupledGraspBodies = new List< XdeRigidBody > ();

		public List< XdeRigidBody > targetBodies = new List< XdeRigidBody > ();	//!< List of XdeRigidBodies constraining the GraspManipulator when attached.

		public XdeRigidBody mainGraspBody;	//!< The main XdeRigidBody grasped by default. If attached to another XdeRigidBody, this value is temporarily changed. It must be set to call UpdateGraspBodies method.
		public XdeRigidBody defaultTargetBody; //!< The default XdeRigidBody targeted by the GraspManipulator. If attached to another XdeRigidBody, this value is temporarily changed. It must be set to call UpdateGraspBodies method.

		[HideInInspector]
		public bool autoComputeGains = true;	//!< Do the solver has to compute the PI gains automatically ?
		[HideInInspector]
		public double kt = 1e3;					//! Proportional gain ot the controller
		[HideInInspector]
		public double kr = 1e2;					//!< Proportional gain ot the controller
		[HideInInspector]
		public double bt = 1e2;					//!< Integral gain ot the controller
		[HideInInspector]
		public double br = 1e1;					//!< Integral gain ot the controller
		[HideInInspector]
		public double tau = 0.01;				//!< Relaxation time of the controller

		[HideInInspector]
		public bool autoComputeRotationGains = true;	//!< Do the solver has to compute rotation PI gains automatically ?
		[HideInInspector]
		public double rotationTau = 0.01;			//!< Relaxation orientation time of the controller

		[HideInInspector]
		public xde_math.Displacement graspOffset = xde_math.Displacement.identity;	//!< Displacement offset between the attach point of the XdeRigidBody target and the XdeRigidBody grasped
		[HideInInspector]
		public xde_types.core.grasp_offset_mode graspOffsetMode;	//!< Define the initial grasp offset mode. If mode is GRASP_OFFSET_KEEP_RELATIVE_DISPLACEMENT (used by default), the offset between attach point is initially taken into account. 

		[HideInInspector]
		public double attachMinDist = 0.2;	//!< Minimal distance between the grasp body and the closest target to call AttachAtMinimalDistance 

		[HideInInspector]
		public bool useBilateralCoupling = true;	//!< if true, the reaction will be bilateraly applied from GraspManipulator to target XdeRigidBody

		[HideInInspector]
		public bool enableSaturation = false;	//!< if true, the force/torque applied by the grasp manipulator is saturated
		[HideInInspector]
		public double posSaturation = 0.03;	//!< saturation amplitude in meters of the feedback position applied
		[HideInInspector]
		public double rotSaturation = 0.3;	//!< saturation amplitude of the feedback rotation applied

		[HideInInspector, System.ObsoleteAttribute] public string clientId = "";

		private IXdePermissionFilter permissionFilter;

		/// <summary>
		/// Compared by Update with the world distance between autoDetachDeviceNode and
		/// autoDetachBodyNode; nothing happens unless both nodes are set.
		/// </summary>
		[HideInInspector]
		public float autoDetachDistanceThreshold = 1.0f; //!< distance threshold to autodetach in [m]
		[HideInInspector]
		public bool autoDetach = false; //!< Autodetach state
		[HideInInspector]
		public Transform autoDetachDeviceNode; //!< transform serving to compute distance of autodetach
		[HideInInspector]
		public Transform autoDetachBodyNode; //!< transform serving to compute distance of autodetach

		[Inject]
		void Register ()
		{
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour (this);
			}
		}

		public UCGraspManipulator Component { 
			get {
				return m_component;
			}
		}

		public override IUnityComponent UnityComponent { get { return m_component; } }

		/// <summary>
		/// The permission filter is looked up once here; a filter added later is only seen after
		/// UpdatePermission is called again.
		/// </summary>
		void Awake()
		{
			UpdatePermission ();
		}
		#region IXdePermissionUser

		/// <summary>
		/// With no IXdePermissionFilter on the object, permission is always granted.
		/// </summary>
		public bool CheckPermission ()
		{
			bool has_permission = true;
			if(permissionFilter != null)
			{
				has_permission = permissionFilter.HasPermission();
			}
			return has_permission;
		}

		public void UpdatePermission ()
		{
			permissionFilter = GetComponent <IXdePermissionFilter>();
		}
		#endregion

		public delegate void GraspBodiesChangedHandler ();
		public event GraspBodiesChangedHandler GraspBodiesChangedEvent;
		public void SendGraspBodiesChangedEvent ()
		{
			if (GraspBodiesChangedEvent != null)
				GraspBodiesChangedEvent ();
		}

		#region IXdePhysicsBehaviour
		/// <summary>
		/// Always false and the setter ignores assignments, so attachment happens only through
		/// explicit calls.
		/// </summary>
		public override bool AutoAttach { get { return false; } set {} }

		/// <summary>
		/// A missing m_component counts as not attached rather than throwing.
		/// </summary>
		public async override Task<bool> IsAttachedAsync ()
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.IsAttached ();
			}
			return success;
		}

		/// <summary>
		/// Returns the body currently attached when there is one, otherwise the configured default
		/// target.
		/// </summary>
		public override XdeRigidBody TargetRigidBody
		{
			get
			{
				if (attachedBody != null)
				{
					return attachedBody;
				}
				return defaultTargetBody;
			}
		}

		/// <summary>
		/// Sets the defaut target rigid body
		/// </summary>
		/// <param name="value">Value.</param>
		public override async void SetTargetRigidBody (XdeRigidBody value)
		{
			await SetTargetRigidBodyAsync (value);
		}

		/// <summary>
		/// Sets the defaut target rigid body asynchronously
		/// </summary>
		/// <returns>The targeted rigid body async.</returns>
		/// <param name="value">Value.</param>
		public async Task SetTargetRigidBodyAsync (XdeRigidBody value)
		{
			if (await IsAttachedAsync()== false)
			{
				defaultTargetBody = value;
			}
		}

		/// <summary>
		/// Attach this instance to another rigid body
		/// </summary>
		public override async Task<bool> AttachRigidBodyAsync (XdeRigidBody rb)
		{
			return await AttachRigidBodyAsync(rb, Displacement.identity);
		}

		/// <summary>
		/// Inactive or disabled bodies are refused up front. If already attached, the result only
		/// tells whether rb is the current default target; nothing is re-attached.
		/// </summary>
		public async Task<bool> AttachRigidBodyAsync (XdeRigidBody rb, Displacement attachPointInBodyFrame)
		{
			if (rb == null || rb.isActiveAndEnabled == false)
			{
				return false;
			}

			if (await IsAttachedAsync())
			{
				return (rb == defaultTargetBody);
			}

			if (m_component != null)
			{
				// defaultTargetBody is set before Attach runs, so it stays changed even when
				// Attach returns false.
				defaultTargetBody = rb;
				return await m_component.Attach (attachPointInBodyFrame.CastAndNormalize ());
			} 

			return false;
		}

		/// <summary>
		/// Attach this instance to default rigid body target
		/// </summary>
		public override async Task<bool> AttachAsync ()
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.Attach ();
			}
			return success;
		}

		/// <summary>
		/// Attach this instance to another rigid body
		/// </summary>
		public async Task<bool> AttachAsync (XdeRigidBody rb)
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.Attach (rb);
			}
			return success;
		}

		public async Task<bool> AttachAsync (Displacement attachPointInBodyFrame)
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.Attach (attachPointInBodyFrame.CastAndNormalize ());
			}
			return success;
		}

		/// <summary>
		/// Unlike AttachRigidBodyAsync, these overloads pass the body straight to the component and
		/// neither check it nor change defaultTargetBody.
		/// </summary>
		public async Task<bool> AttachAsync (XdeRigidBody rb, Displacement attachPointInBodyFrame)
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.Attach (rb, attachPointInBodyFrame.CastAndNormalize ());
			}
			return success;
		}

		/// <summary>
		/// Attach the closest target among target list
		/// </summary>
		public async Task<bool> AttachAtMinimalDistanceAsync ()
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.AttachAtMinimalDistance ();
			}
			return success;
		}

		public async Task<bool> AttachAtMinimalDistanceAsync (XdeRigidBody rb)
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.AttachAtMinimalDistance (rb);
			}
			return success;
		}

		/// <summary>
		/// Take the closest object as targetted rigid body and attach to it 
		/// </summary>
		public async Task<bool> AttachClosestTargetAsync ()
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.AttachClosestTarget ();
			}
			return success;
		}

		public async Task<bool> AttachClosestTargetAsync (Displacement attachPointInBodyFrame)
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.AttachClosestTarget (attachPointInBodyFrame.CastAndNormalize ());
			}
			return success;
		}

		public async Task<bool> AttachClosestTargetAtMinimalDistanceAsync ()
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.AttachClosestTargetAtMinimalDistance ();
			}
			return success;
		}

		/// <summary>
		/// Detach from the attach rigid body
		/// </summary>
		public override async Task<bool> DetachAsync ()
		{
			return m_component != null && await m_component.Detach ();
		}

		#region RPC

		/// <summary>
		/// Remote procedure call entry point; it only forwards to the base implementation.
		/// </summary>
		[XdeNetwork.XdeRPC]
		protected override void RPCRefreshAttachedRigidBody (bool attach, long bodyId)
		{
			base.RPCRefreshAttachedRigidBody (attach, bodyId);
		}
		#endregion
		#endregion

		#region XdeGraspManipulator functions

		/// <summary>
		/// Attach this instance to default rigid body target
		/// </summary>
		public async void Attach ()
		{
			await AttachAsync ();
		}

		/// <summary>
		/// Attach the closest target among target list
		/// </summary>
		public async void AttachAtMinimalDistance ()
		{
			await AttachAtMinimalDistanceAsync ();
		}

		/// <summary>
		/// Take the closest object as targetted rigid body and attach to it 
		/// </summary>
		public async void AttachClosestTarget ()
		{
			await AttachClosestTargetAsync ();
		}

		public async void AttachClosestTargetAtMinimalDistance ()
		{
			await AttachClosestTargetAtMinimalDistanceAsync ();
		}

		/// <summary>
		/// Detach from the attach rigid body
		/// </summary>
		public async void Detach ()
		{
			await DetachAsync ();
		}

		/// <summary>
		/// Auto-detach is checked every frame, but only with permission and while a body is
		/// attached. With a missing node it logs each frame and returns without detaching.
		/// </summary>
		void Update()
		{
			if(autoDetach
				&& CheckPermission ()
				&& attachedBody != null)
			{
				if(autoDetachDeviceNode == null
					|| autoDetachBodyNode == null)
				{
					Debug.Log("You must define a device node and a body node to activate autoDetach.");
					return;
				}
				float distance = Vector3.Distance(autoDetachDeviceNode.position, autoDetachBodyNode.position);
				// Strictly greater than: with the default 1.0 m threshold, a distance of exactly
				// 1.0 keeps the grasp.
				if(distance > autoDetachDistanceThreshold)
				{
					// Detach is fire-and-forget, so attachedBody may still be set on the next
					// frame and Detach can be issued again before it clears.
					Detach();
				}
			}
		}

		/// <summary>
		/// Update the gains vector to the solver.
		/// </summary>
		public async void UpdateGains ()
		{
			await UpdateGainsAsync ();
		}

		/// <summary>
		/// Update the gains vector to the solver asynchronously.
		/// </summary>
		public async Task<bool> UpdateGainsAsync ()
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.SetAutoComputeGains (autoComputeGains);
			}
			if (success)
			{
				success &= await m_component.SetAutoComputeRotationGains (autoComputeRotationGains);
			}
			if (success)
			{
				success &= await m_component.SetGains (kt, kr, bt, br);
			}
			return success;
		}

		/// <summary>
		/// Update the tau (relaxation time) vector to the solver.
		/// </summary>
		public async void UpdateTau ()
		{
			await UpdateTauAsync ();
		}

		/// <summary>
		/// Update the tau (relaxation time) vector to the solver asynchronously.
		/// </summary>
		public async Task<bool> UpdateTauAsync ()
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.SetAutoComputeGains (autoComputeGains);
			}
			if (success)
			{
				success &= await m_component.SetAutoComputeRotationGains (autoComputeRotationGains);
			}
			if (success)
			{
				success &= await m_component.SetTau (tau, rotationTau);
			}
			return success;
		}

		/// <summary>
		/// Update the grasp offset between the target and the grasp body to the solver
		/// </summary>
		public async void UpdateGraspOffset ()
		{
			await UpdateGraspOffsetAsync ();
		}

		/// <summary>
		/// Update the grasp offset between the target and the grasp body to the solver asynchronously
		/// </summary>
		/// <returns>The grasp offset async.</returns>
		public async Task<bool> UpdateGraspOffsetAsync ()
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.SetGraspOffsetMode (graspOffsetMode);
			}
			if (success)
			{
				// An explicit offset is sent only in GRASP_OFFSET_DIRECT_SET mode; in any other
				// mode the graspOffset field is ignored.
				if (graspOffsetMode == xde_types.core.grasp_offset_mode.CUSTOM)
				{
					success &= await m_component.SetGraspOffset (graspOffset.CastAndNormalize());
				}
			}
			return success;
		}

		/// <summary>
		/// Update the attachment minimum distance to the solver.
		/// </summary>
		public async void UpdateAttachMinDist ()
		{
			await UpdateAttachMinDistAsync ();
		}

		/// <summary>
		/// Update the attachment minimum distance to the solver.
		/// </summary>
		public async Task<bool> UpdateAttachMinDistAsync ()
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.SetAttachMinDist (attachMinDist);
			}
			return success;
		}

		/// <summary>
		/// Update the useBilateralCoupling flag to the solver.
		/// </summary>
		public async void UpdateUseBilateralCoupling ()
		{
			await UpdateUseBilateralCouplingAsync ();
		}

		/// <summary>
		/// Update the useBilateralCoupling flag to the solver.
		/// </summary>
		public async Task<bool> UpdateUseBilateralCouplingAsync ()
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.SetBilateralCoupling (useBilateralCoupling);
			}
			return success;
		}

		/// <summary>
		/// Update saturation state values to the solver.
		/// </summary>
		public async void UpdateSaturation ()
		{
			await UpdateSaturationAsync ();
		}

		/// <summary>
		/// Update saturation state values to the solver.
		/// </summary>
		public async Task<bool> UpdateSaturationAsync ()
		{
			bool success = m_component != null;
			if (success)
			{
				// Enable state goes first; the amplitudes are sent whether saturation is on or
				// off.
				success &= await m_component.EnableSaturation (enableSaturation);
			}
			if (success)
			{
				success &= await m_component.SetSaturation (posSaturation, rotSaturation);
			}
			return success;
		}

		/// <summary>
		/// Update targetBodies value to the solver.
		/// </summary>
		public async void UpdateTargets()
		{
			await UpdateTargetsAsync ();
		}

		/// <summary>
		/// Update targetBodies value to the solver.
		/// </summary>
		public async Task<bool> UpdateTargetsAsync()
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.UpdateTargets ();
			}
			return success;
		}

		/// <summary>
		/// Update mainGraspBody and defaultGraspBody to the solver.
		/// </summary>
		public async void UpdateGraspBodies ()
		{
			await UpdateGraspBodiesAsync ();
		}

		/// <summary>
		/// Update mainGraspBody and defaultGraspBody to the solver asynchronously.
		/// </summary>
		/// <returns>The grasp bodies async.</returns>
		public async Task<bool> UpdateGraspBodiesAsync ()
		{
			bool success = m_component != null;
			if (success)
			{
				success &= await m_component.UpdateGraspBodies ();
			}
			if (success && GraspBodiesChangedEvent != null)
			{
				GraspBodiesChangedEvent ();
			}
			return success;
		}

		/// <summary>
		/// Gets the closest target body.
		/// </summary>
		/// <returns>The closest target.</returns>
		public async Task<XdeRigidBody> GetClosestTargetAsync ()
		{
			if (m_component != null)
			{
				return  await m_component.GetClosestTarget ();
			}
			return null;
		}

		#endregion
	 }
}
