/*
 * Adds virtual cameras from the editor and keeps them in step with the scene's camera list. Start
 * registers this component as the handler of the single "addcamera" command. It gives the
 * VirtualCameras manager its camera prefab and two lookups, one by entity id and one by
 * GameObject, and subscribes to that manager's creation and removal events and to the DESIGN
 * mode's enter and exit. Each new camera gets a screen entity built from m_screen, and each
 * created or removed camera entity is added to or removed from the camera inventory. OnDestroy
 * undoes the registration and the subscriptions.
 */
using UnityEngine;
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using XRTwin.AppLogic.Scene.Cameras;
using XRTwin.Data;
using System.Collections.Generic;

namespace XRTwin
{
    public class AdditionalCameraController : MonoBehaviour, ICommandHandler
    {
        [SerializeField] private XRApplication m_application = default;
        [SerializeField] public GameObject m_prefab;
        [SerializeField] private GameObject m_screen;

        private IEntityManagerInternal m_screenEntityManager;
        private bool m_enableCommands = false;

        private const string ADD_CAMERA_CMD = "addcamera";
        /// <summary>
        /// Builds a new one-element array on every read.
        /// </summary>
        public string[] Commands { get { return new string[] { ADD_CAMERA_CMD }; } }
        void Start()
        {
            m_screenEntityManager = m_application.DataModel.Managers.Models;
            m_application.RegisterHandler(this);
            // The manager resolves ids through GetRelativeSceneEntity, which looks them up across
            // the whole data model.
            m_application.DataModel.Managers.VirtualCameras.ScreenPartProvider = GetRelativeSceneEntity;
            m_application.DataModel.Managers.VirtualCameras.GetEntityFromGameobject = m_application.DataModel.GetEntityFromObject;
            m_application.DataModel.Managers.VirtualCameras.SetCameraPrefab(m_prefab);
            m_application.DataModel.Managers.VirtualCameras.EntitiesCreated += OnEntitiesCreated;
            m_application.DataModel.Managers.VirtualCameras.EntitiesRemoved += OnEntitiesRemoved;

            // Commands stay disabled until the DESIGN mode's Entered event fires; Validate returns
            // this flag, so the command is only offered while in DESIGN mode.
            m_enableCommands = false;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited += OnDesignExited;
        }

        private void OnDestroy()
        {
            m_application.UnregisterHandler(this);
            m_application.DataModel.Managers.VirtualCameras.EntitiesCreated -= OnEntitiesCreated;
            m_application.DataModel.Managers.VirtualCameras.EntitiesRemoved -= OnEntitiesRemoved;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited -= OnDesignExited;
        }

        private void OnDesignEntered()
        {
            m_enableCommands = true;
        }

        private void OnDesignExited()
        {
            m_enableCommands = false;
        }
        public bool Validate(MenuItemValidationArgs p_args)
        {
            return m_enableCommands;
        }
        /// <summary>
        /// Any command name other than "addcamera" is ignored.
        /// </summary>
        public async void Execute(string p_cmd)
        {
            if (p_cmd == ADD_CAMERA_CMD)
            {
                CreateCamera();
            }
        }

        private void CreateCamera()
        {
            var l_virtualCameraEntity = m_application.DataModel.Managers.VirtualCameras.OnCreateAdditionCamera(true);
            // The manager creates the camera entity first, and the screen is then named after it:
            // a camera named "Cam 2" gets a screen named "Screen Cam 2".
            CreateDefaultScreen(l_virtualCameraEntity);
        }

        private void CreateDefaultScreen(VirtualCameraEntity p_virtualCameraEntity)
        {
            GameObject l_screen = Instantiate(m_screen);
            l_screen.name = $"Screen {p_virtualCameraEntity.Name}";

            // The screen is created inside a CREATION operation on the models manager, and its
            // shader is set before EndOperation closes that operation.
            m_screenEntityManager.BeginOperation(EntityOperation.CREATION);
            var l_screenEntity = m_screenEntityManager.CreateEntity(l_screen);
            // The screen prefab must carry an APPEARANCE behaviour, since the out value is used
            // directly on the next line.
            l_screenEntity.TryGetBehaviour(Feature.APPEARANCE, out MeshAppearanceBehaviour l_appearance);
            l_appearance.SetShaderType(MeshAppearanceBehaviour.ShaderType.NONE);
            m_screenEntityManager.EndOperation();
            // The screen is linked to the camera only after EndOperation, once the screen entity
            // exists.
            p_virtualCameraEntity.AdditionalCameraHandler.ScreenEntity = l_screenEntity;
        }

        private SceneEntity GetRelativeSceneEntity(int p_id)
        {
            return m_application.DataModel.GetEntityById(p_id);
        }

        private void OnEntitiesCreated(EntityCreationEvent p_event)
        {
            foreach (var entity in p_event.Entities)
            {
                var l_additionalCameraEntity = entity as VirtualCameraEntity;
                // Every created entity is treated as a virtual camera. Its camera is listed for
                // the desktop view in both editor and play modes, with the system role.
                m_application.SceneCameraManager.CameraInventory.AddCameraData(new CameraData(l_additionalCameraEntity.AdditionalCameraHandler.AdditionalCamera.Camera,
                    ViewType.DESKTOP, Mode.EDITOR | Mode.PLAY, Role.SYSTEM));
            }
        }

        private void OnEntitiesRemoved(IEnumerable<SceneEntity> p_event)
        {
            foreach (var entity in p_event)
            {
                var l_additionalCameraEntity = entity as VirtualCameraEntity;
                // The camera leaves the inventory before its additional camera is told that the
                // entity was removed.
                m_application.SceneCameraManager.CameraInventory.RemoveCameraData(l_additionalCameraEntity.AdditionalCameraHandler.AdditionalCamera.Camera);
                l_additionalCameraEntity.AdditionalCameraHandler.AdditionalCamera.OnEntityRemoved();
            }
        }
    }
}
