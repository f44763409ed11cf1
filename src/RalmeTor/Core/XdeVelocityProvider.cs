/*
 * Velocity device fed through WriteVelocity: the twist is stored in an inspector-visible field and
 * the injected m_velpub component is asked to write, after Register has tied this behaviour to it
 * when enabled in the hierarchy.
 */
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;
using xde.unity.math;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Device/Xde Velocity Provider")]
    public class XdeVelocityProvider : XdeVelocityDevice
    {
        #region device

        [Inject]
        RalmeTor.Core.Component.UCVelocityProvider m_velpub;

        [ReadOnly]
        public Twist velocity;

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_velpub; } }

        public override RalmeTor.Core.Component.IVelocityDeviceComponent DeviceComponent { get { return m_velpub; } }

        public override long DeviceId { get { return m_velpub.GetDeviceId(); } }

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_velpub.RegisterBehaviour(this);
        }

        #endregion

        public void WriteVelocity(Twist t)
        {
            velocity = t;
            // Without injection only the stored field changes.
            if (m_velpub != null)
                m_velpub.Write();
        }
    }
}
