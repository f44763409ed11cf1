/*
 * Sets up a client LeapSmartAttach component from its behaviour. It links the target skeleton id,
 * the Leap device, the infield tracker and, when present, the outfield tracker, then copies the
 * detach flags, the anti-blocking distance and the timers. Enable forwards an enable or disable
 * request only while the component exists and the simulation is ACTIVE.
 */
using System;
using System.Threading.Tasks;

using UnityEngine;
using Zenject;

using RalmeTor.Core;
using RalmeTor.Hand.Device;
using dbg = System.Diagnostics.Debug;

namespace RalmeTor.Hand.Component
{
    public class UCLeapSmartAttach : Core.Component.UnityComponent<xde.client.hand.LeapSmartAttach, XdeLeapSmartAttach>
    {
        public override void Configure()
        {
            // The infield tracker, its target skeleton, device and component are all dereferenced
            // without checks, so they must be set.
            m_icc.p_skeleton_id = m_behaviour.infieldTracker.targetSkeleton.Skeleton.getId();
            // The cast throws if the device's client component is not a LeapSkeletonDevice.
            m_icc.leap_device = (xde.client.hand.LeapSkeletonDevice)m_behaviour.infieldTracker.device.DeviceComponent.ClientComponent;
            m_icc.infield_tracker = m_behaviour.infieldTracker.Component.ClientComponent;
            m_icc.p_enable_at_start = m_behaviour.enableAtStart;
            // The outfield tracker is optional; when absent the client field is left unassigned.
            if (m_behaviour.outfieldTracker != null)
                m_icc.outfield_tracker = m_behaviour.outfieldTracker.Component.ClientComponent;
            m_icc.p_detach_when_not_visible = m_behaviour.detachWhenNotVisible;
            m_icc.p_detach_when_blocked = m_behaviour.detachWhenBlocked;
            m_icc.p_antiblocking_distance = m_behaviour.antiblockingDistance;
            m_icc.p_attach_timer = m_behaviour.attachTimer;
            m_icc.p_detach_timer = m_behaviour.detachTimer;
        }

        public async Task Enable(bool enable)
        {
            if( m_icc != null
                && m_manager.SimulationState == SIMULATION_STATE.ACTIVE )
            {
                await m_icc.call_enableAsync(enable);
            }
        }
    }
}
