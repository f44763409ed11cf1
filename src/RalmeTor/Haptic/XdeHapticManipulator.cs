/*
 * Lets a haptic device (an XdeVirtuose) drive a target rigid body by passing attach and detach
 * requests to an injected UCHapticManipulator. Two local flags hold state: hasDevice records
 * whether SetDevice succeeded, and attached holds the last attach or detach result. Both attach
 * paths make sure the device is set before attaching. The simulation start and end hooks act only
 * when the optional IXdePermissionFilter on the same GameObject allows it. The async void methods
 * are entry points for Unity events and discard the result.
 */
using RalmeTor.Core;
using RalmeTor.Haptic.Component;
using System.Threading.Tasks;
using Zenject;
using XdeNetwork;

namespace RalmeTor.Haptic
{
	///  Component allowing the user to manipulate a rigidbody with an XdeVirtuose
	[UnityEngine.AddComponentMenu("XDE/Manipulation/Xde Haptic Manipulator")]
	public class XdeHapticManipulator : XdeManipulator, IXdePermissionUser
	{
		/// <summary>
		/// Filled by Zenject. Register runs after injection and registers this behaviour only when
		/// it is enabled in the hierarchy.
		/// </summary>
		[Inject] UCHapticManipulator m_component;
		public bool attachAtCOG = true;

		[UnityEngine.HideInInspector]
		[System.Obsolete]
		 public string clientId = "";

		public XdeVirtuose device;
		public XdeRigidBody targetRigidBody;
		public xde_types.core.gvm_evolution manipulationMode;

		IXdePermissionFilter permissionFilter;
		/// <summary>
		/// IsAttachedAsync answers from this flag and does not query the component.
		/// </summary>
		bool attached = false;
		bool hasDevice = false;
		
		[Inject]
		void Register()
		{
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour(this);
			}
		}

		void OnEnable()
		{
		}

		public Component.UCHapticManipulator Component
		{
			get
			{
				return m_component;
			}
		}

		public override Core.Component.IUnityComponent UnityComponent
		{
			get
			{
				return m_component;
			}
		}

		void Awake()
		{
			// The filter is cached once here. If a filter component is added later,
			// UpdatePermission must be called again.
			UpdatePermission();
		}

		public bool CheckPermission()
		{
			var permission = true;
			// With no filter present, permission is granted.
			if (permissionFilter != null)
			{
				permission = permissionFilter.HasPermission();
			}
			return permission;
		}

		public void UpdatePermission()
		{
			permissionFilter = GetComponent<IXdePermissionFilter>();
		}

		public async Task OnSimulationStarted()
		{
			var doIt = CheckPermission();
			if (doIt && !hasDevice)
			{
				hasDevice = await m_component.SetDevice();
			}
		}

		public async Task OnSimulationEnded()
		{
			var doIt = CheckPermission();
			if (doIt && attached)
			{
				await DetachAsync();
			}
			// hasDevice is cleared even when permission is denied, so the next start calls
			// SetDevice again.
			hasDevice = false;
		}

		public override bool AutoAttach
		{
			get
			{
				return false;
			}
			// The setter only logs an error and ignores the value, and the getter always returns
			// false.
			set
			{
				UnityEngine.Debug.LogError("AutoAttach feature is not available for XdeHapticManipulator");
			}
		}

		public override Task<bool> IsAttachedAsync()
		{
			return Task.FromResult(attached);
		}


		public override XdeRigidBody TargetRigidBody
		{
			get
			{
				return targetRigidBody;
			}
		}

		public override async void SetTargetRigidBody(XdeRigidBody value)
		{
			await SetTargetRigidBodyAsync(value);
		}

		public async Task SetTargetRigidBodyAsync(XdeRigidBody value)
		{
			var isAttached = await IsAttachedAsync();
			// The target can change only while detached; while attached, this call changes
			// nothing.
			if (!isAttached)
			{
				targetRigidBody = value;
			}
		}

		public override async Task<bool> AttachRigidBodyAsync(XdeRigidBody rb)
		{
			if (rb == null || !rb.isActiveAndEnabled)
			{
				return false;
			}
			if (device == null)
			{
				UnityEngine.Debug.LogError("No device found");
				return false;
			}
			if (!hasDevice)
			{
				hasDevice = await m_component.SetDevice();
			}
			// Already attached, so no reattach happens. The call returns true only if rb is the
			// current target; for example, when attached to A and asked for B, it returns false
			// and stays on A.
			if (attached)
			{
				return rb == targetRigidBody;
			}

			// The target is recorded before attaching, so it stays set even if the attach fails.
			targetRigidBody = rb;
			attached = await m_component.Attach(attachAtCOG);
			if (!attached)
			{
				UnityEngine.Debug.LogError("Unable to attach " + TargetRigidBody.name);
			}
			return attached;
		}

		/// <summary>
		/// Uses the same checks as AttachRigidBodyAsync but attaches through AttachAutoGains.
		/// </summary>
		public async Task<bool> AttachRigidBodyAutoGainsAsync(XdeRigidBody rb)
		{
			if (rb == null || !rb.isActiveAndEnabled)
			{
				return false;
			}
			if (device == null)
			{
				UnityEngine.Debug.LogError("No device found");
				return false;
			}
			if (!hasDevice)
			{
				hasDevice = await m_component.SetDevice();
			}
			if (attached)
			{
				return rb == targetRigidBody;
			}

			targetRigidBody = rb;
			attached = await m_component.AttachAutoGains(attachAtCOG);
			if (!attached)
			{
				UnityEngine.Debug.LogError("Unable to attach " + TargetRigidBody.name);
			}
			return attached;
		}

		public override async Task<bool> AttachAsync()
		{
			return await AttachRigidBodyAsync(TargetRigidBody);
		}

		public async Task<bool> AttachAutoGainsAsync()
		{
			return await AttachRigidBodyAutoGainsAsync(TargetRigidBody);
		}

		public override async Task<bool> DetachAsync()
		{
			var res = await m_component.Detach();
			// A successful detach clears the flag, and a failed one sets it to true.
			attached = !res;
			return res;
		}

		public async Task<bool> AttachOrDetachAsync()
		{
			// Chooses the direction from the local attached flag.
			var inputExtendedDofAuthorized = await IsAttachedAsync();
			if (inputExtendedDofAuthorized)
			{
				return await DetachAsync();
			}
			else
			{
				return await AttachAsync();
			}
		}

		// Interface for Unity events (Display and Controller)
		public async void AttachOrDetach()
		{
			await AttachOrDetachAsync();
		}

		[XdeRPC]
		protected override void RPCRefreshAttachedRigidBody(bool attach, long bodyId)
		{
			base.RPCRefreshAttachedRigidBody(attach, bodyId);
		}

		// Interface for Unity events (Display and Controller)
		public async void Attach()
		{
			await AttachAsync();
		}

		public async void Detach()
		{
			await DetachAsync();
		}
	}
}
