/*
 * Keeps navigation setups (a focal point or a focal distance) per camera, keyed by role, mode and
 * view type, so they can be restored when cameras are switched. SaveCurrentNavigationConfig stores
 * the navigation controller's Target under the current camera's key, but only for desktop cameras.
 * SetCurrentCamera and TryGetCameraConfiguration both trigger that save. Lookups need an exact
 * role and view type but accept any key whose mode shares a bit with the requested one. A separate
 * list marks which cameras should get their saved setup back instead of the default.
 */
using Interact.Immersion.DesktopNavigation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XRTwin.AppLogic.Scene.Cameras;

namespace XRTwin
{
    public class ConfigurationManager
    {
        public enum NavigationSetMode
        {
            FOCAL_POINT,
            FOCAL_LENGTH
        }

        public struct NavigationConfig
        {
            public NavigationSetMode Mode;

            public Vector3 FocalPoint;

            public float FocalLength;

            public override string ToString()
            {
                return string.Format(" {0} : Mode = {1} // FocalPoint = {2} // FocalLength = {3}", this.GetType().Name, Mode, FocalPoint, FocalLength);
            }
        }

        /// <summary>
        /// Tuple keys compare by value, so saving the same role, mode and view type again
        /// overwrites the earlier entry.
        /// </summary>
        private Dictionary<Tuple<Role, Mode, ViewType>, NavigationConfig> m_savedConfigs;
        private List<Tuple<Role, Mode, ViewType>> m_camerasToReconfig;
        private CameraData m_curentCameraData;

        private DesktopNavigationController m_navigationController;

        public ConfigurationManager(DesktopNavigationController p_navigationController)
        {
            m_curentCameraData = new CameraData();
            m_savedConfigs = new Dictionary<Tuple<Role, Mode, ViewType>, NavigationConfig>();
            m_camerasToReconfig = new List<Tuple<Role, Mode, ViewType>>();
            m_navigationController = p_navigationController;
        }

        public void Reset()
        {
            m_curentCameraData = new CameraData();
            m_savedConfigs.Clear();
            m_camerasToReconfig.Clear();
        }

        public void SetCurrentCamera(CameraData p_cameraData)
        {
            // An invalid camera is not kept. A fresh CameraData takes its place before the save
            // below.
            if(!p_cameraData.IsValid()) {
                m_curentCameraData = new CameraData();
            } else {
                m_curentCameraData = p_cameraData;
            }

            // Stores the controller's present Target under the new camera's key, if it is a
            // desktop camera.
            SaveCurrentNavigationConfig();
        }

        public bool DoesCameraNeedsReconfig(CameraData p_cameraData)
        {
            // Mode is tested by bit overlap, so a mark for EDITOR | PLAY also matches a camera in
            // PLAY mode alone.
            return m_camerasToReconfig.Any(x => x.Item1 == p_cameraData.Role && x.Item3 == p_cameraData.ViewType && (x.Item2 & p_cameraData.Mode) != 0);
        }

        public void AddCameraForConfigRestore(Tuple<Role, Mode, ViewType> p_cameraId)
        {
            // Duplicates are rejected only by exact tuple equality, unlike the overlapping-mode
            // match used in lookups.
            if(m_camerasToReconfig.Any(x => x.Equals(p_cameraId))) {
                return;
            }

            m_camerasToReconfig.Add(p_cameraId);
        }

        public void RemoveCameraForConfigRestore(Tuple<Role, Mode, ViewType> p_cameraId)
        {
            // Removal needs an exact match. A key that differs only in overlapping mode bits is
            // not found and just logs a warning.
            int index = m_camerasToReconfig.FindIndex(x => x.Equals(p_cameraId));
            if(index >= 0) {
                m_camerasToReconfig.RemoveAt(index);
            } else {
                Debug.LogWarning(this.GetType().Name + ": Camera id not found " + p_cameraId);
            }
        }

        public void SetCameraConfiguration(Tuple<Role, Mode, ViewType> p_cameraId, NavigationConfig p_config)
        {
            m_savedConfigs[p_cameraId] = p_config;
        }

        public bool TryGetCameraConfiguration(Tuple<Role, Mode, ViewType> p_cameraId, out NavigationConfig p_config)
        {
            // Asking for the active camera first refreshes its entry, so the result reflects the
            // live Target rather than an older save.
            if(m_curentCameraData.IsValid() && p_cameraId.Equals(new Tuple<Role, Mode, ViewType>(m_curentCameraData.Role, m_curentCameraData.Mode, m_curentCameraData.ViewType))) {
                SaveCurrentNavigationConfig();
            }

            try {
                // First throws when nothing matches, and that case returns false with the mode's
                // default. If several keys overlap, the first one enumerated wins. Example: with a
                // saved key (R, EDITOR | PLAY, DESKTOP) and a request for (R, PLAY, DESKTOP), PLAY
                // & (EDITOR | PLAY) is PLAY, which is nonzero, so it matches.
                var config = m_savedConfigs.First(x => x.Key.Item1 == p_cameraId.Item1 && x.Key.Item3 == p_cameraId.Item3 && (x.Key.Item2 & p_cameraId.Item2) != 0);
                p_config = config.Value;
                return true;
            } catch(Exception) {
                p_config = GetDefaultNavigationConfig(p_cameraId.Item2);
                return false;
            }
        }

        public NavigationConfig GetDefaultNavigationConfig(XRTwin.AppLogic.Scene.Cameras.Mode p_cameraMode)
        {
            // Only an exact mode value picks a case. EDITOR and EDITOR | PLAY orbit a focal point
            // at the origin, and PLAY keeps a distance of 5. Any other value gets the editor
            // default.
            switch(p_cameraMode) {
                case XRTwin.AppLogic.Scene.Cameras.Mode.EDITOR:
                case XRTwin.AppLogic.Scene.Cameras.Mode.EDITOR | XRTwin.AppLogic.Scene.Cameras.Mode.PLAY:
                return new NavigationConfig {
                    Mode = NavigationSetMode.FOCAL_POINT,
                    FocalPoint = new Vector3(0, 0, 0),
                    FocalLength = 0
                };
                case XRTwin.AppLogic.Scene.Cameras.Mode.PLAY:
                return new NavigationConfig {
                    Mode = NavigationSetMode.FOCAL_LENGTH,
                    FocalPoint = new Vector3(0, 0, 0),
                    FocalLength = 5
                };
                default:
                return new NavigationConfig {
                        Mode = NavigationSetMode.FOCAL_POINT,
                        FocalPoint = new Vector3(0, 0, 0),
                        FocalLength = 0
                    };
            }
        }

        public void SaveCurrentNavigationConfig()
        {
            // Non-desktop cameras are never stored, so queries for them always fall back to
            // defaults.
            if(m_curentCameraData.IsValid() && m_curentCameraData.ViewType == ViewType.DESKTOP){
                var cameraId = new Tuple<Role, Mode, ViewType>(m_curentCameraData.Role, m_curentCameraData.Mode, m_curentCameraData.ViewType);

                m_savedConfigs[cameraId] = GetCurrentNavigationConfig();
            }
        }

        /// <summary>
        /// Uses the same cases as GetDefaultNavigationConfig but reads the live Target: its
        /// Position for the editor modes and its Distance for PLAY.
        /// </summary>
        private NavigationConfig GetCurrentNavigationConfig()
        {
            var cameraMode = m_curentCameraData.Mode;
                switch(cameraMode) {
                    case XRTwin.AppLogic.Scene.Cameras.Mode.EDITOR:
                    case XRTwin.AppLogic.Scene.Cameras.Mode.EDITOR | XRTwin.AppLogic.Scene.Cameras.Mode.PLAY:
                    return new NavigationConfig {
                        Mode = NavigationSetMode.FOCAL_POINT,
                        FocalPoint = m_navigationController.Target.Position,
                        FocalLength = 0
                    };
                    case XRTwin.AppLogic.Scene.Cameras.Mode.PLAY:
                    return new NavigationConfig {
                        Mode = NavigationSetMode.FOCAL_LENGTH,
                        FocalPoint = new Vector3(0, 0, 0),
                        FocalLength = m_navigationController.Target.Distance
                    };
                    default:
                    return new NavigationConfig {
                            Mode = NavigationSetMode.FOCAL_POINT,
                            FocalPoint = new Vector3(0, 0, 0),
                            FocalLength = 0
                        };
                }
        }
    }
}
