using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin.AppLogic.Scene.Cameras
{
    /// <summary>
    /// Holds at most one CameraData per camera and notifies listeners on every change.
    /// </summary>
    public class CameraInventory
    {
        public delegate void CameraInventoryEdition(IReadOnlyList<Cameras.CameraData> p_cameraDatas);

        private readonly List<CameraData> m_inventory;

        /// <summary>
        /// Returns a fresh copy on each access. Callers cannot change the stored list, but each
        /// read allocates.
        /// </summary>
        public IReadOnlyList<CameraData> Inventory => m_inventory.ToList();

        public event CameraInventoryEdition CameraDataAdded;
        public event CameraInventoryEdition CameraDataRemoved;
        
        public CameraInventory()
        {
            m_inventory = new List<CameraData>();
        }

        public Camera GetCamera(Role p_role, Mode p_mode, ViewType p_viewType)
        {
            // With no match, Find returns the default struct, which is invalid, so this returns
            // null. If several entries match, the first one added wins.
            var l_camera = m_inventory.Find(l_item => l_item.Role == p_role && l_item.Mode == p_mode && l_item.ViewType == p_viewType);
            if (!l_camera.IsValid()) return null;
            return l_camera.Camera;
        }

        /**
         * <summary>
         * Adds a CameraData object to the list and notifies the listeners
         * </summary>
         * <param name="p_cameraData">The CameraData object to be added to the list.</param>
         */
        public bool AddCameraData(CameraData p_cameraData)
        {
            // Never returns false; a null camera or a duplicate camera throws instead.
            if (p_cameraData.Camera == null || m_inventory.Any(l_data => l_data.IsSameCamera(p_cameraData)))
                throw new Exception(
                    $"{GetType().Name} : Error when adding data. Camera data already exists! \n" +
                    p_cameraData);

            m_inventory.Add(p_cameraData);
            
            OnCameraDataAdded(new []{p_cameraData});
            
            return true;
        }
        
        /**
         * <summary>
         * Removes a CameraData object from the list and notifies the listeners
         * </summary>
         * <param name="p_camera">Camera of the CameraData object to be removed from the list.</param>
         */
        public bool RemoveCameraData(Camera p_camera)
        {
            // Matches by camera only. With no match, the default struct fails IsValid and the
            // method throws.
            var l_cameraData = m_inventory.Find(l_data => l_data.Camera == p_camera);
            if (!l_cameraData.IsValid())
                throw new Exception(
                    $"{GetType().Name} : Error when removing data. Camera data doesn't exists in list! \n" + p_camera.name);

            m_inventory.Remove(l_cameraData);
            
            OnCameraDataRemoved(new []{l_cameraData});

            return true;
        }
        
        /**
         * <summary>
         * Purges the list of CameraData objects and notifies the listeners
         * </summary>
         */
        public void Clear()
        {
            // Snapshot is taken before clearing so listeners still receive the removed entries. An
            // empty inventory still raises the event, with an empty array.
            CameraData[] l_removedDatas = new CameraData[m_inventory.Count];
            m_inventory.CopyTo(l_removedDatas);
            
            m_inventory.Clear();
            
            // Raised after clearing, so listeners that read Inventory see it already empty.
            OnCameraDataRemoved(l_removedDatas);
        }

        private void OnCameraDataRemoved(IReadOnlyList<Cameras.CameraData> p_cameraDatas)
        {
            CameraDataRemoved?.Invoke(p_cameraDatas);
        }
        
        private void OnCameraDataAdded(IReadOnlyList<Cameras.CameraData> p_cameraDatas)
        {
            CameraDataAdded?.Invoke(p_cameraDatas);
        }
    }
}
