using System;
using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Tracks which cameras may be used and which are active, and switches their GameObjects on or
    /// off to match.
    /// </summary>
    public class CameraManager
    {
        /// <summary>
        /// Cameras registered in this pool
        /// </summary>
        private readonly HashSet<Camera> m_registeredCameras;

        /// <summary>
        /// Cameras active in this pool
        /// </summary>
        private readonly List<Camera> m_activeCameras;

        /// <summary>
        /// True if only one camera at a time can be active
        /// </summary>
        private readonly bool m_isExclusive;

        public Camera ActiveCamera
        {
            get
            {
                if (m_activeCameras.Count > 0)
                {
                    // The first entry in the list is the oldest active camera, while exclusive
                    // activation replaces the last one. In exclusive mode these are the same
                    // camera.
                    return m_activeCameras[0];
                }

                return null;
            }
        }

        public bool IsExclusive => m_isExclusive;

        public event Action<Camera> CameraActivated;
        public event Action<Camera> CameraDeactivated;

        public IReadOnlyList<Camera> ActiveCameras => m_activeCameras;

        public class CameraNotRegisteredException : Exception
        {
            /// <summary>
            /// p_camera.name is read while the message is built, so a null camera throws here
            /// instead of this exception.
            /// </summary>
            public CameraNotRegisteredException(Camera p_camera) : base($"Camera {p_camera.name} is not registered in Activator pool")
            { }
        }

        public CameraManager(bool p_isExclusive)
        {
            m_registeredCameras = new HashSet<Camera>();
            m_activeCameras = new List<Camera>();
            m_isExclusive = p_isExclusive;
        }

        /// <summary>
        /// Register camera in this manager
        /// </summary>
        /// <param name="p_camera">Camera to register</param>
        public void RegisterCamera(Camera p_camera)
        {
            // Registering a camera twice has no effect, because the cameras are held in a set.
            m_registeredCameras.Add(p_camera);
        }

        /// <summary>
        /// Unregister camera from this manager
        /// </summary>
        /// <param name="p_camera">Camera to unregister</param>
        /// <exception cref="CameraNotRegisteredException">Thrown if the camera is not known</exception>
        public void UnregisterCamera(Camera p_camera)
        {
            if (!IsKnownCamera(p_camera))
            {
                throw new CameraNotRegisteredException(p_camera);
            }

            // Deactivating first makes sure CameraDeactivated fires and the GameObject is turned
            // off before the camera is forgotten.
            if (m_activeCameras.Contains(p_camera))
            {
                DeactivateCamera(p_camera);
            }
            m_registeredCameras.Remove(p_camera);
        }

        /// <summary>
        /// Activate specific camera and deactivate the last one. Activated camera will be treated as the last one
        /// </summary>
        /// <param name="p_camera">Camera to activate</param>
        /// <exception cref="CameraNotRegisteredException">Thrown if camera is not known</exception>
        public void ActivateCamera(Camera p_camera)
        {

            if (!IsKnownCamera(p_camera))
            {
                throw new CameraNotRegisteredException(p_camera);
            }

            // In exclusive mode the current camera is deactivated before the new one is added, so
            // at most one camera stays active.
            if (IsExclusive && m_activeCameras.Count > 0)
            {
                var previousCamera = m_activeCameras[^1];
                DeactivateCamera(previousCamera);
            }

            // A camera that is already active is not added to the list a second time.
            if (!m_activeCameras.Contains(p_camera))
            {
                m_activeCameras.Add(p_camera);
            }
            p_camera.gameObject.SetActive(true);
            CameraActivated?.Invoke(p_camera);
        }

        /// <summary>
        /// Deactivate camera in this manager
        /// </summary>
        /// <param name="p_camera">Camera to deactivate</param>
        /// <exception cref="CameraNotRegisteredException">Thrown if camera is not known</exception>
        public void DeactivateCamera(Camera p_camera)
        {
            if (!IsKnownCamera(p_camera))
            {
                throw new CameraNotRegisteredException(p_camera);
            }

            m_activeCameras.Remove(p_camera);
            p_camera.gameObject.SetActive(false);
            CameraDeactivated?.Invoke(p_camera);
        }

        /// <summary>
        /// Forget all registered and active cameras
        /// </summary>
        public void Reset()
        {
            // Only the sets are cleared: no GameObject is turned off and no event fires.
            m_registeredCameras.Clear();
            m_activeCameras.Clear();
        }

        private bool IsKnownCamera(Camera p_camera)
        {
            return m_registeredCameras.Contains(p_camera);
        }
    }
}
