/*
 * Binds a Kinect skeleton device behaviour to its client KinectSkeletonDevice and exposes
 * asynchronous calls on it. Create makes the client component keyed by the behaviour's Id,
 * Configure copies the device id, body id and auto-choose flag, and Destroy clears it. Calibrate,
 * UpdateBodyId and UpdateAutoChooseBodyIdAsync call the client only while it exists and the
 * manager's simulation is ACTIVE. Otherwise they complete without doing anything. Calibrate also
 * caches the morphological parameters it fetches, and Morpho_params returns them.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Human.Component
{
    public class UCKinectSkeletonDevice : UCSkeletonDeviceComponent
    {
        /**************** FIELDS ***************/
        XdeKinectSkeletonDevice m_kinect_behaviour;
        global::xde.client.human.KinectSkeletonDevice m_kinect;
        /// <summary>
        /// Holds the parameters from the last calibration that ran in an active simulation; until
        /// then it keeps its default value.
        /// </summary>
        global::xde_types.human.morphological_parameters morphoParams;

        /**************** ACCESSORS ***************/
        public override global::xde.client.core.SkeletonDevice ClientComponent
        {
            get
            {
                return m_kinect;
            }
        }

        /// <summary>
        /// Same object as ClientComponent, typed as KinectSkeletonDevice so callers need no cast.
        /// </summary>
        public global::xde.client.human.KinectSkeletonDevice ClientKinectComponent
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
                m_kinect = value as global::xde.client.human.KinectSkeletonDevice;
            }
        }

        public override long GetDeviceId()
        {
            return m_kinect.getId();
        }

        /// <summary>
        /// Reading this does not refresh it; in this class, only Calibrate assigns it.
        /// </summary>
        public global::xde_types.human.morphological_parameters Morpho_params
        {
            get
            {
                return morphoParams;
            }
        }

        /**************** PUBLIC METHODS ***************/
        public void RegisterBehaviour(XdeKinectSkeletonDevice behaviour)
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
            // The Id is read through m_behaviour cast to XsmUniqueBehaviour, and that cast throws
            // if the behaviour is not one.
            m_kinect = (global::xde.client.human.KinectSkeletonDevice)m_manager.Client.CreateComponentWithExternalID(global::xde.client.human.KinectSkeletonDevice.Type, ((XsmUniqueBehaviour)m_behaviour).Id);
        }

        public override void Configure()
        {
            // These values are copied once here. Later edits to bodyId or autoChooseBodyId reach
            // the client through UpdateBodyId or UpdateAutoChooseBodyIdAsync.
            m_kinect.p_device_id = m_kinect_behaviour.deviceId;
            m_kinect.p_body_id = m_kinect_behaviour.bodyId;
            m_kinect.p_auto_choose_body_id = m_kinect_behaviour.autoChooseBodyId;
        }

        public override void GenericConfigure()
        {
            m_kinect.FillComponentData(((XdeBehaviour)m_behaviour).GetComponentData());
        }

        public override void Destroy()
        {
            base.Destroy();
            m_kinect = null;
        }

        public async Task Calibrate()
        {
            if (m_kinect != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                XdeKinectSettings settings = XdeKinectSettings.GetKinectSettings();
                // Calibration is awaited first, so the parameter request is sent only after the
                // calibration call has completed.
                await m_kinect.call_calibrateAsync(settings.kinectAzure);
                morphoParams = await m_kinect.call_getMorphoParamsAsync();
            }
        }

        public async Task UpdateBodyId()
        {
            if (m_kinect != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                // Sends the behaviour's current bodyId, so that field must be set before this is
                // called.
                await m_kinect.call_setBodyIdAsync(m_kinect_behaviour.bodyId);
            }
        }

        public async Task UpdateAutoChooseBodyIdAsync()
        {
            if (m_kinect != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                await m_kinect.call_autoChooseBodyIdAsync(m_kinect_behaviour.autoChooseBodyId);
            }
        }
    }
}
