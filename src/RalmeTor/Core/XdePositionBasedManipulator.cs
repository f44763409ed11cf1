using System;

using UnityEngine;

using xde.unity.math;
using UnityComponentClass = RalmeTor.Core.Component.UCPositionBasedManipulator;
using RalmeTor.Core.Component;
using System.Threading.Tasks;

namespace RalmeTor.Core
{
	/// <summary>
	/// Attaches targetRigidBody to a tracked position device through PD gains (kt, kr, bt, br),
	/// optional saturation and a device offset. It only acts on the device when the permission
	/// filter allows it.
	/// </summary>
	[AddComponentMenu("XDE/Manipulation/Xde Position Based Manipulator")]
	public class XdePositionBasedManipulator : XdeManipulator, IXdeStateLoader, IXdePermissionUser {
		
		[Zenject.Inject]
		UnityComponentClass m_component;
		
		public bool autoComputeGains = true;
		/// <summary>
		/// kt and kr are stiffness gains and bt and br are damping gains; they are sent to the
		/// server only by UpdateGainsAsync.
		/// </summary>
		public double kt = 1000;
		public double kr = 100;
		public double bt = 100;
		public double br = 10;
		public double tau = 0.01;
		public bool autoComputeRotationGains = true;
		public double rotationTau = 0.01;
		/// <summary>
		/// compute optimal translation offset to prevent joint to be part of the device.
		/// </summary>
		public bool computeOffsetOnAttach = true;
		public Displacement offset = Displacement.identity;

		/// <summary>
		/// Set to false if you want to cancel the lever arm effect. In this case the device's origin transform will be aligned with its attached rigidbody transform.
		/// This can be usefull for development.
		/// </summary>
		public bool enableLeverArm = true;

		/// <summary>
		/// Automatically try to attach on simulation start.
		/// </summary>
		public bool autoAttach = true;
		
		public XdePositionDevice device;
		public XdeRigidBody targetRigidBody;
		public Transform baseFrame = null;
		public bool useObservationFrame = false;
		public Transform observationFrame = null;
		/// <summary>
		/// Used only when enableSaturation is true and UpdateSaturationAsync has run.
		/// </summary>
		public double saturationTranslation = 0.03f;
		public double saturationRotation = 0.3f;
		public bool enableSaturation = false;
		[HideInInspector]
		[Obsolete]
		public string clientId="";
		
		[Zenject.Inject]
		void Register() {
			if(EnabledInHierarchy(this)) {
				m_component.RegisterBehaviour(this);
			}
		}
		
		public UnityComponentClass Component {
			get { return m_component; }
		}
		
		public override IUnityComponent UnityComponent => m_component;

		/// <summary>
		/// Execute actions when a new simulation is started.
		/// </summary>
		public async Task OnSimulationStarted() {
			// Without permission nothing is reset or attached, so another user's device binding is
			// left alone.
			if(CheckPermission()) {
				// invalidate device
				await m_component.SetDevice();
				
				if(autoAttach) {
					await AttachAsync();
				}
			}
		}
		
		IXdePermissionFilter permissionFilter;
		
		/// <summary>
		/// The filter is looked up once; call UpdatePermission again if a filter component is added
		/// later.
		/// </summary>
		void Awake() {
			UpdatePermission();
		}
		
		void Reset() {
			// attach the positionDevice if one is found on the current game object
			device = GetComponent<XdePositionDevice>();
			targetRigidBody = GetComponent<XdeRigidBody>();
			offset = xde.unity.math.Displacement.identity;
		}

		// Check if this MonoBehaviour has enough permission to use device.
		public bool CheckPermission() {
			// No filter component means permission is granted.
			bool result = true;
			if(permissionFilter != null) {
				result = permissionFilter.HasPermission();
			}
			return result;
		}

		public void UpdatePermission() {
			// check permission filter
			permissionFilter = GetComponent<IXdePermissionFilter>();
		}

		public override bool AutoAttach
		{
			get { return autoAttach; }
			set { autoAttach = value; }
		}

		public override async Task<bool> IsAttachedAsync() {
			bool ret = m_component != null;
			
			if(ret) {
				ret = await m_component.IsAttached();
			}
			
			return ret;
		}

		public override XdeRigidBody TargetRigidBody {
			get { return targetRigidBody; }
		}
		
		/// <summary>
		/// async void: exceptions cannot be awaited by the caller, so prefer
		/// SetTargetRigidBodyAsync.
		/// </summary>
		public override async void SetTargetRigidBody(XdeRigidBody value) {
			await SetTargetRigidBodyAsync(value);
		}

		public async Task SetTargetRigidBodyAsync(XdeRigidBody value) {
			// While attached, the target is frozen; the change is silently ignored.
			if(await IsAttachedAsync()) {
				// do nothing
				return;
			}
			targetRigidBody = value;
		}
	
		/// <summary>
		/// Attach targetRigidBody on the device.
		/// The method Sequence is as follow :
		///   1. Set Manipulator's attached rigid body to targetRigidBody on the persistence
		///   2. Set persistence
		///   3. Attach targetRigidBody on the device
		/// Therefor, when target rigid body is null or not active and enabled (disabled), persistence is set to that of manipulator's attached rigid body.
		/// </summary>
		/// <param name="rb">Target rb.</param>
		public override async Task<bool> AttachRigidBodyAsync(XdeRigidBody rb) {
			return await AttachRigidBodyAsync(rb, Displacement.identity);
		}

		public async Task<bool> AttachRigidBodyAsync(XdeRigidBody rb, Displacement attachPointInBodyFrame) {
			// Rejects a null or inactive body before checking the device or connection.
			if(rb == null || !rb.isActiveAndEnabled) return false;
			
			if(device == null) {
				Debug.LogError("No device found");
				return false;
			}
			
			// While already attached this reports success only when the requested body is the
			// current target; nothing is re-attached.
			if(await IsAttachedAsync()) {
				// do not attach if target rigid body is a non null and is different from the currently attached rigid body.
				return rb == targetRigidBody;
			}

			// Is there such a rigid body in the current scene ? //
			if (m_component != null) {
				
				// The target is set before the server call, so it stays changed even if Attach
				// fails.
				targetRigidBody = rb;

				return await m_component.Attach(attachPointInBodyFrame.CastAndNormalize());
			}
			return false;
		}
		
		public override async Task<bool> AttachAsync() {
			bool ret = m_component != null;

			if(ret) {
				
				// Attaches the current targetRigidBody with the component's default attach point.
				ret = await m_component.Attach();
			}
			
			return ret;
		}

		public async Task<bool> AttachAsync(Displacement attachPointInBodyFrame) {
			bool ret = m_component != null;

			if(ret) {
				
				ret = await m_component.Attach(attachPointInBodyFrame.CastAndNormalize());
			}
			
			return ret;
		}
		
		public override async Task<bool> DetachAsync() {
			if(m_component != null) {
				return await m_component.Detach();
			}
			return false;
		}
		
		[XdeNetwork.XdeRPC]
		protected override void RPCRefreshAttachedRigidBody(bool attach, long bodyId) {
			base.RPCRefreshAttachedRigidBody(attach, bodyId);
		}

		// Use AttachAsync instead
		public async void Attach() {
			await AttachAsync();
		}
		
		// Use DetachAsync instead
		public async void Detach() {
			await DetachAsync();
		}

		// make sure destination is set after physical xde.init call has be called.
		void LateUpdate() {
			if(m_component != null) {
				m_component.Write();
			}
		}
		
		/// <summary>
		/// Updates the gains PD gains on the server
		/// </summary>
		// use UpdateGainsAsync instead
		public async void UpdateGains() {
			await UpdateGainsAsync();
		}

		/// <summary>
		/// Each step runs only if the previous one succeeded; the auto-compute flags are set before
		/// the explicit gains, and the first failure returns false.
		/// </summary>
		public async Task<bool> UpdateGainsAsync() {
			bool ret = m_component != null;
			if(ret) {
				ret = await m_component.SetAutoComputeGains(autoComputeGains);
			}
			if(ret) {
				ret = await m_component.SetAutoComputeRotationGains(autoComputeRotationGains);
			}
			if(ret) {
				ret = await m_component.SetGains(kt, kr, bt, br);
			}
			return ret;
		}
		
		/// <summary>
		/// Updates tau on the server.
		/// </summary>
		public async void UpdateTau() {
			await UpdateTauAsync();
		}
		
		/// <summary>
		/// Sets the same auto-compute flags as UpdateGainsAsync before sending both time constants.
		/// </summary>
		public async Task<bool> UpdateTauAsync() {
			bool ret = m_component != null;
			if(ret) {
				ret = await m_component.SetAutoComputeGains(autoComputeGains);
			}
			if(ret) {
				ret = await m_component.SetAutoComputeRotationGains(autoComputeRotationGains);
			}
			if(ret) {
				ret = await m_component.SetTau(tau, rotationTau);
			}
			return ret;
		}
		
		/// <summary>
		/// Updates the saturation on the server
		/// </summary>
		public async void UpdateSaturation() {
			await UpdateSaturationAsync();
		}

		public async Task<bool> UpdateSaturationAsync() {
			bool ret = m_component != null;
			if(ret) {
				ret = await m_component.EnableSaturation(enableSaturation);
			}
			if(ret) {
				ret = await m_component.SetSaturation(saturationTranslation, saturationRotation);
			}
			return ret;
		}

		/// <summary>
		/// Updates device offset on the server. Go asynchronous.
		/// </summary>
		public async void UpdateDeviceOffset() {
			await UpdateDeviceOffsetAsync();
		}

		/// <summary>
		/// Updates device offset on the server. Go asynchronous.
		/// </summary>
		public async Task<bool> UpdateDeviceOffsetAsync() {
			bool ret = m_component != null;
			if(ret) {
				ret = await m_component.SetAutoComputeOffset(computeOffsetOnAttach);
			}
			if(ret) {
				ret = await m_component.SetOffsetMode(enableLeverArm);
			}
			if(ret) {
				// With computeOffsetOnAttach the manual offset is never sent; the server computes
				// it on attach and the result is true.
				ret = computeOffsetOnAttach || await m_component.SetDeviceOffset(offset.CastAndNormalize());
			}

			return ret;
		}

		/// <summary>
		/// The saved state is only the autoAttach flag; apply_velocity is ignored.
		/// </summary>
		public bool ApplyState(object o, bool apply_velocity) {
			if(o.GetType() == typeof(bool)) {
				autoAttach = (bool) o;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Reads a single bool and returns the offset after it.
		/// </summary>
		public int ApplySerializedState(byte[] src, int offset, bool apply_velocity) {
			bool state = false;
			int r = xde_types.xde_bool.deserialize(src, ref state, offset);
			ApplyState(state, apply_velocity);
			return r;
		}
		
	}
}
