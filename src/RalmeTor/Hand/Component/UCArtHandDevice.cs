/*
 * Connects a Unity ART hand behaviour to a client-side ARTHandDevice skeleton device.
 * RegisterBehaviour keeps the behaviour and hands this component to the manager when one is set.
 * Create asks the manager's client for a new ARTHandDevice. Configure then copies the global ART
 * y-up setting and the behaviour's hand id, and GenericConfigure pushes the behaviour's generic
 * component data. Configure and GenericConfigure dereference both the device and the behaviour, so
 * Create and RegisterBehaviour must have run first.
 */
using System;

using UnityEngine;
using Zenject;

using RalmeTor.Core;
using RalmeTor.Hand.Device;
using dbg = System.Diagnostics.Debug;

namespace RalmeTor.Hand.Component
{
    public class UCArtHandDevice : Core.Component.UCSkeletonDeviceComponent
    {
        XdeArtHandDevice m_art_behaviour;

        xde.client.hand.ARTHandDevice m_art;
        public override xde.client.core.SkeletonDevice ClientComponent { get { return m_art; } }

        public override xde.client.IClientComponent ICComponent
        {
            get
            {
                return m_art;
            }
            set
            {
                // The `as` cast leaves m_art null when the assigned component is of another client
                // type.
                m_art = value as xde.client.hand.ARTHandDevice;
            }
        }

        public override long GetDeviceId()
        {
            return m_art.getId();
        }

        /// <summary>
        /// Hides the base method so the typed ART behaviour is kept for Configure, while
        /// m_behaviour still serves the base class and GenericConfigure.
        /// </summary>
        new public void RegisterBehaviour(XdeArtHandDevice behaviour)
        {
            m_art_behaviour = behaviour;

            m_behaviour = behaviour;
            // With no manager yet, the behaviour is stored but this component is not registered.
            if ( m_manager != null )
            {
                m_manager.RegisterComponent(this);
            }
        }

        public override void Create()
        {
            m_art = (xde.client.hand.ARTHandDevice)m_manager.Client.CreateComponent(xde.client.hand.ARTHandDevice.Type);
        }

        public override void Configure()
        {
            var artSettings = XdeArtSettings.getARTSettings();
            m_art.p_is_y_up = artSettings.isYUp;
            m_art.p_hand_id = m_art_behaviour.handId;
        }
        
        public override void GenericConfigure()
        {
            m_art.FillComponentData(m_behaviour.GetComponentData());
        }
    }
}
