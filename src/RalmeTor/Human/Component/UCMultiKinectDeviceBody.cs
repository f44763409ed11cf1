/*
 * Binds one body of a multi-Kinect setup to its client MultiKinectDeviceBody. Create makes the
 * client component keyed by the behaviour's Id, Configure fills it and Destroy clears it.
 * Configure also links it to the client component of the referenced multi-Kinect device. It stores
 * whatever that device holds at that moment, so the device's component must already exist when
 * this one is configured.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Human.Component
{
    public class UCMultiKinectDeviceBody : UCSkeletonDeviceComponent
    {
        /**************** FIELDS ***************/
        XdeMultiKinectDeviceBody m_kinect_behaviour;
        global::xde.client.human.MultiKinectDeviceBody m_kinect;

        /**************** ACCESSORS ***************/
        public override global::xde.client.core.SkeletonDevice ClientComponent
        {
            get
            {
                return m_kinect;
            }
        }

        /// <summary>
        /// Same object as ClientComponent, typed for callers that need the MultiKinectDeviceBody
        /// members.
        /// </summary>
        public global::xde.client.human.MultiKinectDeviceBody ClientKinectComponent
        {
            get
            {
                return m_kinect;
            }
        }

        public override global::xde.client.IClientComponent ICComponent
        {
            get
            {
                return m_kinect;
            }
            set
            {
                // A client component of any other type gives null rather than an exception.
                m_kinect = value as global::xde.client.human.MultiKinectDeviceBody;
            }
        }

        public override long GetDeviceId()
        {
            return m_kinect.getId();
        }

        /**************** PUBLIC METHODS ***************/
        public void RegisterBehaviour(XdeMultiKinectDeviceBody behaviour)
        {
            m_kinect_behaviour = behaviour;
            m_behaviour = behaviour;
            if (m_manager != null)
            {
                m_manager.RegisterComponent(this);
            }
        }

        public override void Create()
        {
            // The cast throws if the client returns a component of another type.
            m_kinect = (global::xde.client.human.MultiKinectDeviceBody)m_manager.Client.CreateComponentWithExternalID(global::xde.client.human.MultiKinectDeviceBody.Type, ((XsmUniqueBehaviour)m_behaviour).Id);
        }

        public override void Configure()
        {
            m_kinect.p_body_id = m_kinect_behaviour.bodyId;
            // Throws if the behaviour's multiKinect field is null; otherwise it stores the
            // referenced device's current client component, which may itself be null.
            m_kinect.multi_kinect = m_kinect_behaviour.multiKinect.KinectComponent.ClientKinectComponent;
        }

        public override void GenericConfigure()
        {
            m_kinect.FillComponentData(((XdeBehaviour)m_behaviour).GetComponentData());
        }

        public override void Destroy()
        {
            // Base cleanup runs before the reference is dropped.
            base.Destroy();
            m_kinect = null;
        }
    }
}
