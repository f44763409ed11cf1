using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;
using xde.unity.math;
using System.Threading.Tasks;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Device/Fusion Skeleton Device")]
    public class XdeFusionSkeletonDevice : XdeSkeletonDevice
    {
        [Inject]
        private UCFusionSkeletonDevice m_fusionDevice;

        /// <summary>
        /// Sent to the fusion component only when one of the UpdateLocalOffset methods is called;
        /// editing the field alone has no effect.
        /// </summary>
        public Displacement localOffset = Displacement.identity;
        public XdePositionDevice globalDevice;
        public XdeSkeletonDevice localDevice;
        public int localMainId;

        // Frames allowing to locally control the alignment of the local and global devices
        public Transform globalDeviceBaseFrame;
        public Transform calibBaseFrame;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_fusionDevice.RegisterBehaviour(this);
            // Set unconditionally, so DeviceComponent and DeviceId work even when the device is
            // disabled at injection.
            m_component = m_fusionDevice;
        }

        // Updates the calibration offset between local tracking origin and global tracking frame,
        // using localOffset.
        public async void UpdateLocalOffset()
        {
            await UpdateLocalOffsetAsync();
        }

        // Asynchronous version of the mtd above.
        // Please use it within async contexts, or to join the results of the future reception of the message in synchronous contexts.
        public async Task UpdateLocalOffsetAsync()
        {
            // Check active
            if (m_fusionDevice != null)
            {
                await m_fusionDevice.SetLocalOffsetAsync(localOffset);
            }
        }
        
        // Updates the calibration offset between local tracking origin and global tracking frame,
        // using localOffset expressed in the calibration base frame, relative to the global device base frame.
        public async void UpdateLocalOffsetInCalibBaseFrame()
        {
            await UpdateLocalOffsetInCalibBaseFrameAsync();
        }

        // Asynchronous version of the mtd above.
        // Please use it within async contexts, or to join the results of the future reception of the message in synchronous contexts.
        public async Task UpdateLocalOffsetInCalibBaseFrameAsync()
        {
            if (m_fusionDevice != null)
            {
                // A missing frame is taken as the world origin, so with both frames absent the
                // relative displacement is the identity.
                Displacement globalBase = globalDeviceBaseFrame != null ? Displacement.FromTransformWorld(globalDeviceBaseFrame) : Displacement.identity;
                Displacement calibBase = calibBaseFrame != null ? Displacement.FromTransformWorld(calibBaseFrame) : Displacement.identity;
                // Relative displacement of the calibration base frame in the global device base frame
                await m_fusionDevice.SetLocalOffsetInCalibBaseFrameAsync(localOffset, globalBase.inverse*calibBase);
            }
        }
    }
}
