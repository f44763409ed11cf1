/*
 * Fills a Kinect smart-attach client component from its behaviour's list of skeleton trackers. It
 * appends one entry per tracker to several parallel lists, so index i of the skeleton ids, Kinect
 * devices, trackers and detach flags all describe tracker i.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Human.Component
{
    public class UCKinectSmartAttach : UnityComponent<global::xde.client.human.KinectSmartAttach, XdeKinectSmartAttach>
    {
        /**************** PUBLIC METHODS ***************/
        public override void Configure()
        {
            // detachWhenNotVisible is read with the same index, so it needs at least as many
            // entries as skeletonTrackers, or the loop throws on the first missing one.
            for (int i = 0; i < m_behaviour.skeletonTrackers.Count; i++)
            {
                m_icc.p_skeleton_ids.data.Add(m_behaviour.skeletonTrackers[i].targetSkeleton.Skeleton.getId());
                // Each tracker's device must be backed by a KinectSkeletonDevice, or this cast
                // throws.
                m_icc.kinect_devices.Add((global::xde.client.human.KinectSkeletonDevice)m_behaviour.skeletonTrackers[i].device.DeviceComponent.ClientComponent);
                m_icc.skeleton_trackers.Add(((UnityComponent<global::xde.client.core.SkeletonTracker, XdeSkeletonTracker>)m_behaviour.skeletonTrackers[i].Component).ClientComponent);
                m_icc.p_detach_when_not_visible.data.Add(m_behaviour.detachWhenNotVisible[i]);
                m_icc.p_attach_timer = m_behaviour.attachTimer;
                m_icc.p_detach_timer = m_behaviour.detachTimer;
            }
        }
    }
}
