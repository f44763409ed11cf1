/*
 * Scene component for a single Kinect device. It holds the device id, body id and auto-choose
 * flag, registers with the injected component, and forwards calibration and body-id updates to it.
 * Each operation has an async Task form that callers can await and an async void form that only
 * starts it.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using Zenject;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/Human/Kinect Skeleton Device")]
    public class XdeKinectSkeletonDevice : XdeSkeletonDevice
    {
        /**************** FIELDS ***************/
        [Inject]
        Component.UCKinectSkeletonDevice m_kinect;

        public Component.UCKinectSkeletonDevice KinectComponent
        {
            get
            {
                return m_kinect;
            }
        }

        public int deviceId;
        public bool autoChooseBodyId;
        /// <summary>
        /// Sent to the device by Configure and by UpdateBodyId, so edit it before calling
        /// UpdateBodyId.
        /// </summary>
        public int bodyId;

        /**************** INJECTION ***************/
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_kinect.RegisterBehaviour(this);
            }
            m_component = m_kinect;
        }

        /// <summary>
        /// Returns to the caller at the first await without a Task, so callers can neither wait for
        /// the calibration nor catch its exceptions; use CalibrateAsync when order matters.
        /// </summary>
        public async void Calibrate()
        {
            await CalibrateAsync();
        }

        public async Task CalibrateAsync()
        {
            // Does nothing until the component has been injected.
            if (m_kinect != null)
            {
                await m_kinect.Calibrate();
            }
        }


        public async void UpdateBodyId()
        {
            await UpdateBodyIdAsync();
        }

        public async Task UpdateBodyIdAsync()
        {
            if (m_kinect != null)
            {
                await m_kinect.UpdateBodyId();
            }
        }

        public async void UpdateAutoChooseBodyId()
        {
            await UpdateAutoChooseBodyIdAsync();
        }

        public async Task UpdateAutoChooseBodyIdAsync()
        {
            if (m_kinect != null)
            {
                await m_kinect.UpdateAutoChooseBodyIdAsync();
            }
        }
    }
}
