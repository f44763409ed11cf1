/*
 * Ambient translational and rotational damping for a target rigid body, driven through an injected
 * UCRigidBodyAmbientDamping component. Gains bt and br and the start-up enable flag are inspector
 * values. The runtime flag dampingEnabled is seeded from enableOnStart at injection and then
 * follows EnableDampingAsync. An optional IXdePermissionFilter on the same object, looked up in
 * Awake, decides CheckPermission. Saved states carry only the enable flag, which ApplyState copies
 * into enableOnStart.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Xde Rigid Body Ambient Damping")]
    public class XdeRigidBodyAmbientDamping : XdeBehaviour, IXdeStateLoader, IXdePermissionUser
    {
        [Inject]
        private UCRigidBodyAmbientDamping m_component;

        [HideInInspector]
        [System.Obsolete]
        public string clientId = ""; // we keep it as it is a temporary fix to allow serialisation of older projects for client id

        public double bt = 100;// specified in N/(m/s)
        public double br = 10; // specified in Nm/(rad/s)
        [HideInInspector]
        public bool enableOnStart = true;

        public UCRigidBodyAmbientDamping Component
        {
            get { return m_component; }
        }

        public XdeRigidBody targetBody;

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        [Inject]
        private void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
            // Set even for disabled objects, since it sits outside the enabled check.
            dampingEnabled = enableOnStart;
        }

        private void Awake()
        {
            UpdatePermission();
        }

        public void Reset()
        {
            // Defaults the target to the rigid body on the same object, which may be null if there
            // is none.
            targetBody = GetComponent<XdeRigidBody>();
        }

        private void Write()
        {
            if (m_component != null)
                m_component.Write();
        }

        private bool dampingEnabled = false;

        public bool DampingEnabled
        {
            get { return dampingEnabled; }
        }

        public bool CheckPermission()
        {
            // With no filter on the object, permission is granted.
            bool hasPermission = true;
            if (permissionFilter != null)
                hasPermission = permissionFilter.HasPermission();
            return hasPermission;
        }

        private IXdePermissionFilter permissionFilter;

        public void UpdatePermission()
        {
            // The filter is looked up only here, so a filter added after Awake is seen only once
            // this runs again.
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }

        public async void EnableDamping(bool value)
        {
            await EnableDampingAsync(value);
        }

        public async Task EnableDampingAsync(bool value)
        {
            if (m_component != null)
            {
                // Without a component nothing changes, not even the local flag; with one, the flag
                // is set before the server call completes.
                dampingEnabled = value;
                if (value)
                    await m_component.EnableDampingAsync();
                else
                    await m_component.DisableDampingAsync();
            }
        }

        public async void SetGains(double bt, double br)
        {
            await SetGainsAsync(bt, br);
        }

        public async Task SetGainsAsync(double bt, double br)
        {
            // The fields are updated even when no component exists, so the new gains stay as the
            // configured values.
            this.bt = bt;
            this.br = br;
            if (m_component != null)
                await m_component.SetGainsAsync(bt, br);
        }

        public bool ApplyState(object o, bool applyVelocity)
        {
            // Only a boxed bool is accepted; any other type leaves enableOnStart unchanged and
            // returns false.
            if (o.GetType() == typeof(bool))
            {
                enableOnStart = (bool)o;
                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool applyVelocity)
        {
            bool enable = false;
            // The state is a single bool, and applyVelocity has no effect on it.
            int size = xde_types.xde_bool.deserialize(src, ref enable, offset);
            ApplyState(enable, applyVelocity);
            return size;
        }
    }
}
