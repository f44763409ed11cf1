/*
 * Binds a fusion skeleton device behaviour to its client component. RegisterBehaviour stores the
 * behaviour and registers this component with the manager. Create makes the client component under
 * the behaviour's Id. Configure links it to the global position device and the local skeleton
 * device and copies the local main id and offset. Destroy drops the client reference, after which
 * the offset setters do nothing.
 */
using System;
using System.Threading.Tasks;
using xde;
using xde.client;
using xde.client.core;
using xde.unity;
using UnityEngine;
using xde_types;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    public class UCFusionSkeletonDevice : UCSkeletonDeviceComponent
    {
        /// <summary>
        /// The same object as m_behaviour, typed so the fusion-specific fields can be reached.
        /// </summary>
        private XdeFusionSkeletonDevice m_fusionDevice_behaviour;
        private FusionSkeletonDevice m_fusionDevice;
        public override SkeletonDevice ClientComponent
        {
            get
            {
                return m_fusionDevice;
            }
        }
        public override IClientComponent ICComponent
        {
            get
            {
                return m_fusionDevice;
            }
            set
            {
                // A value that is not a FusionSkeletonDevice leaves the field null.
                m_fusionDevice = value as FusionSkeletonDevice;
            }
        }
        public override long GetDeviceId()
        {
            return m_fusionDevice.getId();
        }
        public void RegisterBehaviour(XdeFusionSkeletonDevice behaviour)
        {
            m_fusionDevice_behaviour = behaviour;
            m_behaviour = behaviour;
            // Without a manager the behaviour is stored but not registered.
            if (m_manager != null)
            {
                m_manager.RegisterComponent(this);
            }
        }
        public override void Create()
        {
            m_fusionDevice = (FusionSkeletonDevice)m_manager.Client.CreateComponentWithExternalID(FusionSkeletonDevice.Type, m_behaviour.Id);
        }
        public override void Configure()
        {
            // Takes the client components of both referenced devices at this point.
            m_fusionDevice.global_device = m_fusionDevice_behaviour.globalDevice.DeviceComponent.GetDeviceComponent();
            m_fusionDevice.local_device = m_fusionDevice_behaviour.localDevice.DeviceComponent.ClientComponent;
            m_fusionDevice.p_local_main_id = m_fusionDevice_behaviour.localMainId;
            m_fusionDevice.p_local_offset = m_fusionDevice_behaviour.localOffset;



        }
        public override void GenericConfigure()
        {
            m_fusionDevice.FillComponentData(m_behaviour.GetComponentData());

        }
        public override void Destroy()
        {
            base.Destroy();
            m_fusionDevice = null;
        }
        public async Task SetLocalOffsetAsync(Displacement localOffset)
        {
            if (m_fusionDevice != null)
            {
                await m_fusionDevice.call_setLocalOffsetAsync(localOffset);
            }
        }
        public async Task SetLocalOffsetInCalibBaseFrameAsync(Displacement localOffset,Displacement calibBaseFrame)
        {
            if (m_fusionDevice != null)
            {
                await m_fusionDevice.call_setLocalOffsetInCalibBaseFrameAsync(localOffset,calibBaseFrame);
            }
        }

    }
}
