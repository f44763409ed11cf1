/*
 * Copies an ART smart-attach behaviour into its client component. It passes the target skeleton's
 * id, the ART device and the tracker client components taken from the referenced skeleton tracker,
 * and the visibility flag and the two timers.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Human.Component
{
    public class UCArtSkeletonSmartAttach : UnityComponent<global::xde.client.human.ARTSkeletonSmartAttach, XdeArtSkeletonSmartAttach>
    {
        /**************** PUBLIC METHODS ***************/
        public override void Configure()
        {
            m_icc.p_skeleton_id = m_behaviour.skeletonTracker.targetSkeleton.Skeleton.getId();
            // Throws InvalidCastException unless the tracker's device is backed by an
            // ARTSkeletonDevice; a null skeletonTracker throws before this, on the line above.
            m_icc.art_device = (global::xde.client.human.ARTSkeletonDevice)m_behaviour.skeletonTracker.device.DeviceComponent.ClientComponent;
            m_icc.skeleton_tracker = ((UnityComponent<global::xde.client.core.SkeletonTracker, XdeSkeletonTracker>)m_behaviour.skeletonTracker.Component).ClientComponent;
            m_icc.p_detach_when_not_visible = m_behaviour.detachWhenNotVisible;
            m_icc.p_attach_timer = m_behaviour.attachTimer;
            m_icc.p_detach_timer = m_behaviour.detachTimer;
        }
    }
}
