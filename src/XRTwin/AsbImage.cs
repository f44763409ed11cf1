/*
 * Runs an image step that completes after the image has been in view of the priority camera for
 * DisplayDuration seconds. Activate shows the scene part, resets the watched time and sets the
 * playing flag. Update then adds frame time only while the part's collider bounds fall inside the
 * current camera's frustum, and it writes the fraction watched to the media player's Progress.
 * Disable hides the part after storing its active state for SetAtInitialState.
 */
using UnityEngine;
using RalmeTor.Assembly;
using XRTwin.AppLogic.Scene.Cameras;
using XRTwin.Data;

namespace XRTwin
{
    public class AsbImage : XdeAsbStep, IAsbMedia
    {
        private float m_watchedTime;
        private Camera m_currentCamera;
        private bool m_Playing;
        private ImageEntity m_imageEntity;
        public float DisplayDuration { get; set; }
        public bool HideWhenCompete { get; set; }
        public SceneEntity SceneEntity { get; private set; }
        public int ScenePart { get; set; }
        public bool State { get; private set; }
        public XdeAsbStep XdeAsb { get; private set; }
        /// <summary>
        /// Expects an ImageEntity; other entity types leave the cached field null.
        /// </summary>
        public void Init(XRApplication p_application, SceneEntity p_sceneEntity)
        {
            // The camera starts as the current priority camera and follows PriorityCameraChanged;
            // it is null while there is none.
            m_currentCamera = p_application.SceneCameraManager.CameraSelector.PriorityCamera.Camera;
            p_application.SceneCameraManager.CameraSelector.PriorityCameraChanged += OnCameraChanged;
            SceneEntity = p_sceneEntity;
            ScenePart = p_sceneEntity.ScenePart.GetInstanceID();
            m_imageEntity = p_sceneEntity as ImageEntity;
            XdeAsb = this;
        }

        public void Disable()
        {
            if (m_imageEntity.ScenePart)
            {
                State = m_imageEntity.ScenePart.activeSelf;
                // Unlike the audio and video steps, disabling an image hides its scene part rather
                // than stopping a player.
                m_imageEntity.ScenePart.SetActive(false);
            }
        }

        public override void Activate(bool p_delayed = false)
        {
            base.Activate(p_delayed);
            if (!p_delayed && m_imageEntity.ScenePart)
            {
                m_watchedTime = 0f;
                m_imageEntity.ScenePart.SetActive(true);
                m_Playing = true;
            }
            else
            {
                Complete();
            }
        }

        public override void Deactivate()
        {
            base.Deactivate();
            m_Playing = false;
        }

        public override void Complete()
        {
            base.Complete();
            if (m_imageEntity.ScenePart)
            {
                // The image stays visible after completion unless HideWhenCompete is set.
                m_imageEntity.ScenePart.SetActive(!HideWhenCompete);
            }
        }

        public override void Reinitialise()
        {
            Uncomplete();
            Deactivate();
            // Clears the progress shown for a previous run.
            m_imageEntity.MediaPlayer.Progress = 0f;
        }

        private void Update()
        {
            // Time accumulates only while playing, while a camera exists and while the image is in
            // view; looking away pauses the count without resetting it.
            if(m_Playing && m_currentCamera && IsSeen(m_imageEntity.ScenePart, m_currentCamera))
            {
                m_watchedTime += Time.deltaTime;
                // With DisplayDuration 4 and 1 second watched, Progress is 0.25.
                m_imageEntity.MediaPlayer.Progress = m_watchedTime / DisplayDuration;
                // The strict comparison means completion comes on the first frame past the
                // duration, so Progress can briefly exceed 1, e.g. 4.02 / 4 = 1.005.
                if (m_watchedTime > DisplayDuration)
                {
                    Complete();
                    // Complete does not clear the flag, so it is cleared here to stop further
                    // accumulation.
                    m_Playing = false;
                }
            }
        }

        /// <summary>
        /// Needs a Collider on the object. Any overlap between its axis-aligned bounds and the
        /// frustum counts as seen, even if other geometry hides it.
        /// </summary>
        private bool IsSeen(GameObject p_object, Camera p_camera)
        {
            return GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(p_camera),
                p_object.GetComponent<Collider>().bounds);
        }

        private void OnCameraChanged(CameraData p_data)
        {
            m_currentCamera = p_data.Camera;
        }

        public void SetAtInitialState()
        {
            if (m_imageEntity.ScenePart)
            {
                m_imageEntity.SetVisibility(State);
            }
        }
    }
}
