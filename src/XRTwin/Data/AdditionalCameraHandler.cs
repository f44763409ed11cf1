using System;
using UnityEngine;
using RalmeTor.Studio;

namespace XRTwin.Data
{
    /// <summary>
    /// AdditionalCameraHandler is used to edit and store metaData about the AdditionalCamera.
    /// </summary>
    public class AdditionalCameraHandler
    {
        private readonly CameraBehaviour m_cameraBehaviour;
        private readonly AdditionalCamera m_additionalCamera;

        private bool m_isInPreviewMode = false;

        public AdditionalCamera AdditionalCamera { get { return m_additionalCamera; } }

        public int DisplaySelected { get { return m_cameraBehaviour.DisplaySelected; } }

        public bool IsInPreviewMode { get { return m_isInPreviewMode; } }


        /// <summary>
        /// This resolves a stored screen entity id to its scene entity. It comes from the manager
        /// passed to the constructor.
        /// </summary>
        private Func<int, SceneEntity> m_getScreenEntity;
        private Func<GameObject, SceneEntity> m_getEntityFromObject;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="p_cameraBehaviour">The behaviour which contain metadata to handle.</param>
        /// <param name="p_additionalCamera">The AdditionalCamera that will be controlled by this instance.</param>
        /// <param name="p_manager">The manager providing the entities used to display the screen.</param>
        public AdditionalCameraHandler(CameraBehaviour p_cameraBehaviour, AdditionalCamera p_additionalCamera, VirtualCameraEntityManager p_manager)
        {
            m_getScreenEntity = p_manager.ScreenPartProvider;
            m_getEntityFromObject = p_manager.GetEntityFromGameobject;
            m_cameraBehaviour = p_cameraBehaviour;
            m_additionalCamera = p_additionalCamera;

            // The stored metadata is pushed to the camera first, and only then is the legacy
            // preview repaired below.
            ApplyMetadataValues(p_cameraBehaviour);

            //There was a metadata naming issue on serialization. This fix is a workaround for this issue, but does not solve it
            if (m_cameraBehaviour.Type == AdditionalCamera.DisplayType.VIRTUAL && m_cameraBehaviour.scenePart != -1 && m_cameraBehaviour.ScreenEntityId == -1)
            {
                var match = SceneSerializer.oldUidToNewGO[m_cameraBehaviour.scenePart];
                // scenePart is overwritten with the instance id, and ScreenEntityId is set from the matching entity.
                m_cameraBehaviour.scenePart = match.GetInstanceID();
                ScreenEntity = m_getEntityFromObject(match);
                m_additionalCamera.Preview = match.transform;
            }
        }

        /// <summary>
        /// Gets or sets the Mode.
        /// </summary>
        public AdditionalCamera.DisplayMode DisplayMode
        {
            // The getters read the live camera, while the setters write both the behaviour and the
            // camera.
            get => m_additionalCamera.Mode;
            set
            {
                m_cameraBehaviour.Mode = value;
                m_additionalCamera.Mode = value;
            }
        }

        /// <summary>
        /// Gets or sets the Type.
        /// </summary>
        public AdditionalCamera.DisplayType DisplayType
        {
            get => m_additionalCamera.Type;
            set
            {
                m_cameraBehaviour.Type = value;
                m_additionalCamera.Type = value;
            }
        }

        /// <summary>
        /// Gets or set the transform to display
        /// </summary>
        public Transform ProjectedPlan
        {
            get => m_additionalCamera.Preview;
            set
            {
                // The transform is mapped to its scene entity, and the ScreenEntity setter below
                // then stores the id and the preview.
                if (value != null)
                {
                    ScreenEntity = m_getEntityFromObject(value.gameObject);
                }
                else
                {
                    ScreenEntity = null;
                }
            }
        }

        public SceneEntity ScreenEntity
        {
            set
            {
                // The value -1 marks "no screen entity". ApplyMetadataValues uses the same value
                // to clear the preview.
                if (value != null)
                {
                    m_cameraBehaviour.ScreenEntityId = value.Id;
                    m_additionalCamera.Preview = value.ScenePart.transform;
                }
                else
                {
                    m_cameraBehaviour.ScreenEntityId = -1;
                    m_additionalCamera.Preview = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Field Of View.
        /// </summary>
        public float Fov
        {
            get => m_additionalCamera.FieldOfView;
            set
            {
                m_cameraBehaviour.Fov = value;
                m_additionalCamera.FieldOfView = value;
            }
        }

        /// <summary>
        /// Updates the Display information.
        /// </summary>
        /// <param name="p_displaySelected">The display where to draw the camera.</param>
        /// <param name="p_width">The width of the preview.</param>
        /// <param name="p_height">The height of the preview.</param>
        /// <param name="p_left">The distance from the left side of the screen where to draw the preview.</param>
        /// <param name="p_top">The distance from the top of the screen where to draw the preview.</param>
        public void UpdateDisplay(int p_displaySelected, int p_width, int p_height, int p_left, int p_top)
        {
            // Both the live camera and the stored behaviour get the same rectangle, so a later
            // reapply keeps it.
            m_additionalCamera.m_width = p_width;
            m_additionalCamera.m_height = p_height;
            m_additionalCamera.m_left = p_left;
            m_additionalCamera.m_top = p_top;

            m_cameraBehaviour.DisplaySelected = p_displaySelected;
            m_cameraBehaviour.width = p_width;
            m_cameraBehaviour.height = p_height;
            m_cameraBehaviour.left = p_left;
            m_cameraBehaviour.top = p_top;
        }

        /// <summary>
        /// Spawn the game object necessary for the camera. Only needed for virtual cameras
        /// </summary>
        public void ShowPreviews()
        {
            m_additionalCamera.RPCGo();
            // The flag only records the last call made through this handler. It does not query the
            // camera.
            m_isInPreviewMode = true;
        }

        /// <summary>
        /// Destroys the game object created for the camera if it was spawned. Only usefull for virtual cameras
        /// </summary>
        public void KillPreview()
        {
            m_additionalCamera.RPCKill();
            m_isInPreviewMode = false;
        }

        /// <summary>
        /// Copies the metadata in the cameraBehaviour into the behaviour.
        /// </summary>
        /// <param name="p_cameraBehaviour">The behaviour which contains the metadata values to copy.</param>
        public void CopyBehaviour(CameraBehaviour p_cameraBehaviour)
        {
            // The values are copied into the owned behaviour, and the camera is then driven from
            // the given behaviour, whose values are now equal.
            m_cameraBehaviour.Copy(p_cameraBehaviour);
            ApplyMetadataValues(p_cameraBehaviour);
        }

        /// <summary>
        /// Applies the metadata in the behaviour to the AdditionalCamera
        /// </summary>
        private void ApplyMetadataValues(CameraBehaviour p_cameraBehaviour)
        {
            m_additionalCamera.Mode = p_cameraBehaviour.Mode;
            m_additionalCamera.Type = p_cameraBehaviour.Type;

            m_additionalCamera.m_width = p_cameraBehaviour.width;
            m_additionalCamera.m_height = p_cameraBehaviour.height;
            m_additionalCamera.m_left = p_cameraBehaviour.left;
            m_additionalCamera.m_top = p_cameraBehaviour.top;

            m_additionalCamera.FieldOfView = p_cameraBehaviour.Fov;

            // The preview is resolved only when a provider exists and an id was stored. Otherwise
            // it is cleared.
            if (m_getScreenEntity != null && p_cameraBehaviour.ScreenEntityId != -1)
            {
                m_additionalCamera.Preview = m_getScreenEntity(p_cameraBehaviour.ScreenEntityId).ScenePart.transform;
            }
            else
            {
                m_additionalCamera.Preview = null;
            }
        }
    }
}
