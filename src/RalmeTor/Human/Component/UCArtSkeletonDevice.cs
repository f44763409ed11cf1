/*
 * Binds the scene behaviour for an ART skeleton device to its client-side ARTSkeletonDevice.
 * RegisterBehaviour stores the behaviour and registers with the manager. Create asks the manager's
 * client for the component, keyed by the behaviour's Id, and Configure and GenericConfigure copy
 * settings into it. Destroy drops it. The accessors and GetDeviceId all read m_art, so they return
 * null or throw before Create has run and again after Destroy.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Human.Component
{
    public class UCArtSkeletonDevice : UCSkeletonDeviceComponent
    {
        /**************** FIELDS ***************/
        XdeArtSkeletonDevice m_art_behaviour;
        /// <summary>
        /// Null before Create and after Destroy; the ICComponent setter can also replace it.
        /// </summary>
        global::xde.client.human.ARTSkeletonDevice m_art;

        /**************** ACCESSORS ***************/
        public override global::xde.client.core.SkeletonDevice ClientComponent
        {
            get
            {
                return m_art;
            }
        }

        public override global::xde.client.IClientComponent ICComponent
        {
            get
            {
                return m_art;
            }
            set
            {
                // Because of `as`, a client component of any other type leaves m_art null instead
                // of throwing.
                m_art = value as global::xde.client.human.ARTSkeletonDevice;
            }
        }

        public override long GetDeviceId()
        {
            return m_art.getId();
        }

        /**************** PUBLIC METHODS ***************/
        public void RegisterBehaviour(XdeArtSkeletonDevice behaviour)
        {
            m_art_behaviour = behaviour;
            // Also set in the base field, so GenericConfigure and other base-level code see the
            // same behaviour.
            m_behaviour = behaviour;
            // Without a manager, only the behaviour fields are set and the component is not
            // registered here.
            if (m_manager != null)
            {
                m_manager.RegisterComponent(this);
            }
        }

        public override void Create()
        {
            // The cast throws if the client returns a component of a different type.
            m_art = (global::xde.client.human.ARTSkeletonDevice)m_manager.Client.CreateComponentWithExternalID(global::xde.client.human.ARTSkeletonDevice.Type, m_art_behaviour.Id);
        }

        public override void Configure()
        {
            XdeArtSettings settings = XdeArtSettings.getARTSettings();
            // The y-up flag comes from XdeArtSettings rather than from this behaviour, while the
            // ART-human flag is per behaviour.
            m_art.p_is_y_up = settings.isYUp;
            m_art.p_use_art_human = m_art_behaviour.useArtHuman;
        }

        public override void GenericConfigure()
        {
            m_art.FillComponentData(((XdeBehaviour)m_behaviour).GetComponentData());
        }

        public override void Destroy()
        {
            // Base cleanup runs while m_art is still set, and the reference is cleared only
            // afterward.
            base.Destroy();
            m_art = null;
        }
    }
}
