using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace XRTwin.Data
{
    /// <summary>
    /// Manages the additional (virtual) cameras: each is a copy of the camera prefab holding an
    /// AdditionalCamera. Their handlers find the screen entity through the providers set by the
    /// additional camera controller.
    /// </summary>
    public class VirtualCameraEntityManager : EntityManager<VirtualCameraEntity>
    {
        private GameObject m_cameraPrefab;

        public Func<int, SceneEntity> ScreenPartProvider { get; set; }
        public Func<GameObject, SceneEntity> GetEntityFromGameobject { get; set; }

        public VirtualCameraEntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 500)
        {
        }

        public void SetCameraPrefab(GameObject p_prefab)
        {
            m_cameraPrefab = p_prefab;
        }

        public override bool CanManageScenePart(GameObject p_scenePart)
        {
            return p_scenePart.GetComponent<AdditionalCamera>() != null;
        }

        /// <summary>
        /// Creates a camera from the prefab, named after the cameras already there, in a creation
        /// operation of its own.
        /// </summary>
        public VirtualCameraEntity OnCreateAdditionCamera(bool p_select)
        {
            BeginOperation(EntityOperation.CREATION);
            GameObject l_camera = Object.Instantiate(m_cameraPrefab, Source);
            l_camera.name = GARTATRO.Tools.Utility.GetIncrementalName("Camera", m_entities.Select(p_entity => p_entity.Name).ToList());
            VirtualCameraEntity l_entity = CreateEntity(l_camera) as VirtualCameraEntity;
            if (p_select)
            {
                m_creation.Selected.Add(l_entity);
            }
            EndOperation();
            return l_entity;
        }

        /// <summary>
        /// A camera from the prefab, under the source, with no entity: a loaded entity attaches it.
        /// </summary>
        public GameObject CreateVirtualCamera()
        {
            return Object.Instantiate(m_cameraPrefab, Source);
        }

        protected override VirtualCameraEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            VirtualCameraEntity l_entity = new VirtualCameraEntity(this) { Icon = IconName };
            l_entity.CopyFeature(p_data);
            return l_entity;
        }

        protected override VirtualCameraEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            VirtualCameraEntity l_entity = new VirtualCameraEntity(this) { Icon = IconName };
            l_entity.BindScenePart(p_scenePart);
            return l_entity;
        }

        protected override VirtualCameraEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            VirtualCameraEntity l_entity = new VirtualCameraEntity(this, p_id) { Icon = IconName };
            l_entity.CopyFeature(p_data);
            return l_entity;
        }
    }
}
