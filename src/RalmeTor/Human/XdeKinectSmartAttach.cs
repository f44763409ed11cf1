/*
 * Scene settings for attaching skeletons through Kinect devices: a list of trackers, a detach flag
 * for each tracker, and attach and detach timers shared by all of them. The component's Configure
 * copies all of these into the client. The behaviour registers through injection, only when the
 * object is enabled in the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Core;
using Zenject;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/Human/Kinect Smart Attach")]
    public class XdeKinectSmartAttach : XdeBehaviour
    {
        /**************** FIELDS ***************/
        [Inject]
        Component.UCKinectSmartAttach m_kinect;

        public List<XdeSkeletonTracker> skeletonTrackers = new List<XdeSkeletonTracker>();
        public float attachTimer = 0.5f;
        public float detachTimer = 0.5f;
        /// <summary>
        /// Indexed by tracker position, so entry i applies to skeletonTrackers[i].
        /// </summary>
        public List<bool> detachWhenNotVisible = new List<bool>(); //(number should match skeletonTrackers)

        /**************** ACCESSORS ***************/
        public override Core.Component.IUnityComponent UnityComponent
        {
            get
            {
                return m_kinect;
            }
        }

        /**************** INJECTION ***************/
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_kinect.RegisterBehaviour(this);
            }
        }
    }
}
