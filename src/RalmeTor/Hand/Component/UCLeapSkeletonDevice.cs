/*
 * Connects a Unity Leap skeleton device behaviour to a client-side LeapSkeletonDevice. After
 * RegisterBehaviour and Create, Configure sends the device id and hand side, and GenericConfigure
 * sends the generic component data. GenerateHandXmlFile and UpdateHandSide are remote calls made
 * while running. They act only while the device exists and the simulation state is ACTIVE, and
 * they return without doing anything otherwise. Destroy drops the device reference, so these later
 * calls become no-ops.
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
    public class UCLeapSkeletonDevice : Core.Component.UCSkeletonDeviceComponent
    {
        XdeLeapSkeletonDevice m_leap_behaviour;

        xde.client.hand.LeapSkeletonDevice m_leap;
        public override xde.client.core.SkeletonDevice ClientComponent { get { return m_leap; } }

        public override xde.client.IClientComponent ICComponent
        {
            get
            {
                return m_leap;
            }
            set
            {
                m_leap = value as xde.client.hand.LeapSkeletonDevice;
            }
        }

        public override long GetDeviceId()
        {
            return m_leap.getId();
        }

        /// <summary>
        /// Hides the base method to keep the typed Leap behaviour, which Configure and
        /// UpdateHandSide read.
        /// </summary>
        new public void RegisterBehaviour(XdeLeapSkeletonDevice behaviour)
        {
            m_leap_behaviour = behaviour;

            m_behaviour = behaviour;
            if ( m_manager != null )
            {
                m_manager.RegisterComponent(this);
            }
        }

        public override void Create()
        {
            m_leap = (xde.client.hand.LeapSkeletonDevice)m_manager.Client.CreateComponent(xde.client.hand.LeapSkeletonDevice.Type);
        }

        public override void Configure()
        {
            m_leap.p_device_id = m_leap_behaviour.deviceId;
            // Only leap_lefthand gives true; any other handSide value configures a right hand.
            m_leap.p_is_left = m_leap_behaviour.handSide == xde_types.leap_hands.leap_lefthand;
        }
        
        public override void GenericConfigure()
        {
            m_leap.FillComponentData(m_behaviour.GetComponentData());
        }

        public override void Destroy()
        {
            m_leap = null;
        }

        public async Task GenerateHandXmlFile(String fileName)
        {
            // Skipped when the device was never created or was destroyed, or when the simulation
            // is not active.
            if (m_leap != null
                && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                await m_leap.call_generateHandXmlFileAsync(fileName);
            }
        }

        public async Task UpdateHandSide()
        {
            if(m_leap != null
                && m_manager.SimulationState == SIMULATION_STATE.ACTIVE )
            {
                // Pushes a changed hand side to the running device, since Configure applies the
                // side only at configuration.
                await m_leap.call_setHandSideAsync(m_leap_behaviour.handSide == xde_types.leap_hands.leap_lefthand);
            }
        }
    }
}
