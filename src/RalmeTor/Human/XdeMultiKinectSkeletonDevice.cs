/*
 * Scene component for a device that combines several Kinect devices. It lists those devices with
 * reference transforms and a fusion distance, and forwards reference updates to its injected
 * component.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using Zenject;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/Human/Multi Kinect Skeleton Device")]
    public class XdeMultiKinectSkeletonDevice : XdeSkeletonDevice
    {
        /**************** FIELDS ***************/
        [Inject]
        Component.UCMultiKinectSkeletonDevice m_kinect;

        public Component.UCMultiKinectSkeletonDevice KinectComponent
        {
            get
            {
                return m_kinect;
            }
        }

        public List<XdeKinectSkeletonDevice> kinectDevices;
        public List<Transform> kinectRefs;
        
        public float maxFusionDistance = 0.1f;

        /**************** INJECTION ***************/
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_kinect.RegisterBehaviour(this);
            }
            // Assigned even when the behaviour is disabled and was not registered.
            m_component = m_kinect;
        }

        /// <summary>
        /// Does not wait: control returns at the first await and exceptions are not visible to the
        /// caller; await UpdateKinectRefsAsync instead when order matters.
        /// </summary>
        public async void UpdateKinectRefs()
        {
            await UpdateKinectRefsAsync();
        }

        public async Task UpdateKinectRefsAsync()
        {
            // Skipped while the component has not been injected.
            if (m_kinect != null)
            {
                await m_kinect.UpdateKinectRefs();
            }
        }
    }
}
