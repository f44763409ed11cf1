/*
 * Couples a velocity device to a rigid body through an injected UCVelocityBasedManipulator. When
 * the simulation starts and permission allows, it sets the device and then attaches if autoAttach
 * is on. When the simulation ends, it detaches. While an observation frame is set, Update calls
 * the component's Write every frame. Permission comes from an IXdePermissionFilter on the same
 * GameObject, cached in Awake. A saved state carries only the autoAttach flag.
 */
using System;
using UnityEngine;
using Zenject;
using XdeNetwork;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using System.Threading.Tasks;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Manipulation/Xde Velocity Based Manipulator")]
    public class XdeVelocityBasedManipulator : XdeManipulator, IXdeStateLoader, IXdePermissionUser
    {
        [Inject]
        private UCVelocityBasedManipulator m_component = null;

        public XdeVelocityDevice device = null;
        public XdeRigidBody targetRigidBody = null;
        public Transform observationFrame = null;
        public bool autoAttach = true;
        public double tau = 0.01;
        public bool useObservationFrame = true;

        [HideInInspector]
        [Obsolete]
        public string clientId = "";

        /// <summary>
        /// Cached filter. Null means every permission check passes.
        /// </summary>
        private IXdePermissionFilter permissionFilter = null;

        [Inject]
        private void Register() {
	        if (XdeBehaviour.EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }

        public UCVelocityBasedManipulator Component { get { return m_component; } }

        public override IUnityComponent UnityComponent { get { return m_component; } }

        private void Reset()
        {
            // Only an XdeSpaceMouse on this GameObject is looked up as the device. The observation
            // frame defaults to the camera tagged MainCamera, if there is one.
            device = GetComponent<XdeSpaceMouse>();
            targetRigidBody = GetComponent<XdeRigidBody>();
            if (Camera.main != null) observationFrame = Camera.main.transform;
        }

        private void Awake()
        {
            // The filter is looked up once. A filter added later takes effect only after
            // UpdatePermission is called again.
            UpdatePermission();
        }

        // IXdePermissionUser
        public bool CheckPermission()
        {
            bool allowed = true;
            if (permissionFilter != null) allowed = permissionFilter.HasPermission();
            return allowed;
        }

        public void UpdatePermission()
        {
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }
        // IXdePermissionUser

        // IXdeSimulationStateUser
        public async Task OnSimulationStarted()
        {
            if (CheckPermission())
            {
                try
                {
                    // The device is set before attaching. An exception from either step is logged
                    // and swallowed, so simulation start carries on.
                    await m_component.SetDevice();
                    if (autoAttach) await AttachAsync();
                }
                catch (Exception e) { Debug.LogError(e.Message); }
            }
            return;
        }

        public async Task OnSimulationEnded()
        {
            if (CheckPermission())
            {
                // Detaches without first checking whether anything is attached.
                await DetachAsync();
            }
            return;
        }
        // IXdeSimulationStateUser

        // XdeManipulator
        public override bool AutoAttach { get { return autoAttach; } set { autoAttach = value; } }

        public override async Task<bool> IsAttachedAsync()
        {
            // A missing component counts as not attached.
            bool attached = (m_component != null);
            if (attached) attached = await m_component.IsAttached();
            return attached;
        }

        public override XdeRigidBody TargetRigidBody { get { return targetRigidBody; } }
        public override async void SetTargetRigidBody(XdeRigidBody value)
        {
            await SetTargetRigidBodyAsync(value);
        }

        public async Task SetTargetRigidBodyAsync(XdeRigidBody value)
        {
            // A change of target is ignored while attached. For example, calling
            // SetTargetRigidBody(B) while attached to A keeps A as the target.
            if (!await IsAttachedAsync()) targetRigidBody = value;
            return;
        }

        public override async Task<bool> AttachRigidBodyAsync(XdeRigidBody rb)
        {
            // A null body or one that is not active and enabled is rejected before any other
            // check.
            if (rb == null || !rb.isActiveAndEnabled) return false;

            if (device == null)
            {
                Debug.LogError("[" + name + "]: No device found", this);
                return false;
            }

            // Nothing is re-attached when already attached. The result only says whether rb is the
            // current target, so while attached to A, passing B returns false and A stays
            // attached.
            if (await IsAttachedAsync()) return (rb == targetRigidBody);

            if (m_component != null)
            {
                // The target is assigned before Attach is awaited, so it remains rb even when
                // Attach returns false.
                targetRigidBody = rb;
                return await m_component.Attach();
            }
            else return false;
        }

        public override async Task<bool> AttachAsync()
        {
            return await AttachRigidBodyAsync(targetRigidBody);
        }

        public override async Task<bool> DetachAsync()
        {
            return await m_component.Detach();
        }

        [XdeRPC]
        protected override void RPCRefreshAttachedRigidBody(bool attach, long bodyId)
        {
            base.RPCRefreshAttachedRigidBody(attach, bodyId);
        }
        // Manipulator

        public async void Attach()
        {
            await AttachAsync();
        }

        public async void Detach()
        {
            await DetachAsync();
        }

        /// <summary>
        /// Runs every frame, with no permission check.
        /// </summary>
        public void Update()
        {
            // No observation frame means nothing is written, whatever the value of
            // useObservationFrame.
            if (m_component != null && observationFrame != null)
                m_component.Write();
        }

        // IStateLoader
        public bool ApplyState(object o, bool apply_velocity)
        {
            // Only a boolean is accepted, and it becomes the autoAttach flag. Other types return
            // false.
            if (o.GetType() == typeof(System.Boolean))
            {
                autoAttach = (bool)o;
                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            bool tmp = false;
            // The serialized form is a single boolean. deserialize's return value is passed back
            // to the caller.
            int o = xde_types.xde_bool.deserialize(src, ref tmp, offset);
            ApplyState(tmp, apply_velocity);
            return o;
        }
        // IStateLoader

    }
}
