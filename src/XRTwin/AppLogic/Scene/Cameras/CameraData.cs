/*
 * Holds one scene camera together with the object that carries it and its ViewType, Mode and Role,
 * and offers the comparisons used to tell such entries apart. IsSameCamera compares only the
 * camera, Equals compares all five fields, and AreListEqual compares two collections by camera
 * alone. Because a default struct has null fields, IsValid reports false for it, which lets a
 * failed list search be detected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin.AppLogic.Scene.Cameras
{
    public struct CameraData
    {
        private GameObject m_body;
        private Camera     m_camera;

        private ViewType m_viewType;
        private Mode     m_mode;
        private Role     m_role;
        
        public ViewType ViewType => m_viewType;
        public Mode Mode => m_mode;
        public Role Role => m_role;
        public Camera Camera => m_camera;
        public GameObject Body => m_body;

        /// <summary>
        /// The body is taken to be the camera's own GameObject; a null camera throws before any
        /// field is set.
        /// </summary>
        public CameraData(Camera p_camera, ViewType p_viewType, Mode p_mode, Role p_role)
        {
            if (p_camera == null) throw new ArgumentNullException(nameof(p_camera));
            m_body = p_camera.gameObject;
            m_camera = p_camera;

            m_viewType = p_viewType;
            m_mode = p_mode;
            m_role = p_role;
        }

        /// <summary>
        /// Lets the body be a different object from the one holding the camera; either argument
        /// being null throws.
        /// </summary>
        public CameraData(GameObject p_body, Camera p_camera, ViewType p_viewType, Mode p_mode, Role p_role)
        {
            if (p_body == null) throw new ArgumentException(nameof(p_body));
            if (p_camera == null) throw new ArgumentNullException(nameof(p_camera));
            m_body = p_body;
            m_camera = p_camera;

            m_viewType = p_viewType;
            m_mode = p_mode;
            m_role = p_role;
        }

        /// <summary>
        /// Unity's overloaded null check also treats destroyed objects as null, so an entry turns
        /// invalid once its body or camera is destroyed.
        /// </summary>
        public bool IsValid() => m_body != null && m_camera != null;

        public bool IsSameCamera(CameraData p_cameraData)
        {
            if (m_camera != p_cameraData.m_camera) return false;
            return true;
        }

        /// <summary>
        /// Unlike IsSameCamera, two entries for the same camera differ here if their body, view
        /// type, mode or role differ.
        /// </summary>
        public bool Equals(CameraData p_cameraData)
        {
            if (m_viewType != p_cameraData.m_viewType) return false;
            if (m_mode != p_cameraData.m_mode) return false;
            if (m_role != p_cameraData.m_role) return false;
            if (m_camera != p_cameraData.m_camera) return false;
            if (m_body != p_cameraData.m_body) return false;
            return true;
        }

        public override string ToString()
        {
            if (!IsValid()) return "CAMERA DATA is not valid";
            return $"CAMERA DATA : {m_camera.name}\n" +
                   $"Body : {m_body}\n" +
                   $"Camera : {m_camera}\n" +
                   $"Parent : {m_camera.transform.parent}\n" +
                   $"Is active : {m_camera.isActiveAndEnabled}\n" +
                   $"ViewType : {m_viewType}\n" +
                   $"Mode : {m_mode}\n" +
                   $"Role : {m_role}\n";
        }

        /// <summary>
        /// The header gives the name and item count; then each entry's multi-line text follows,
        /// separated by blank lines.
        /// </summary>
        public static string ToString(string p_name, IEnumerable<CameraData> p_list)
        {
            string l_dataString = $"{p_name} : {p_list.Count()}\n\n";
            foreach (var l_listItem in p_list)
            {
                l_dataString += l_listItem.ToString() + "\n\n";
            }

            return l_dataString;
        }

        /// <summary>
        /// Each camera in one list only has to appear somewhere in the other, and view type, mode
        /// and role are ignored. For example, [A, A, B] and [A, B, B] have equal counts and share
        /// cameras, so the result is true.
        /// </summary>
        public static bool AreListEqual(IEnumerable<CameraData> p_list1, IEnumerable<CameraData> p_list2)
        {
            if (p_list1.Count() != p_list2.Count())
                return false;

            if (p_list1.Where(l_cameraData1 =>
                        !p_list2.Any(l_cameraData2 => l_cameraData2.Camera == l_cameraData1.Camera))
                    .Any())
                return false;

            if (p_list2.Where(l_cameraData2 =>
                        !p_list1.Any(l_cameraData1 => l_cameraData1.Camera == l_cameraData2.Camera))
                    .Any())
                return false;


            return true;
        }
    }
}
