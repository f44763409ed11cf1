/*
 * Loads and unloads the environment scene and prepares it for XDE physics. The controller handles
 * one command: Execute opens a dialog, and a picked entry runs ReplaceEnvironment, which deletes
 * the manager's current entity, creates one for the chosen id and hands it to ProvideScenePart.
 * ProvideScenePart is installed on the manager while the component is enabled. It loads the
 * matching Unity scene additively and, once loading completes, binds the scene's first root object
 * to the entity and configures tags, rigid bodies, the light and mesh colliders. When the manager
 * reports removed or cleaned entities, that scene is unloaded again, and settings and visibility
 * events keep colliders and the skybox in step.
 */
using GARTATRO.RuntimeEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core;
using RalmeTor.Core.Collision;

namespace XRTwin
{
    public class EnvironmentController : MonoBehaviour, ICommandHandler
    {
        /// <summary>
        /// Raised just before the additive load is queued; EnvironmentLoadingEnded is raised from
        /// the load-completion callback once the part is bound and configured.
        /// </summary>
        public event Action EnvironmentLoadingStarted;
        public event Action EnvironmentLoadingEnded;

        private const string ENVIRONMENT_CMD = "environment";

        [Header("XR Twin settings")]
        [SerializeField] XRApplication m_application;
        [SerializeField] LayerLayout m_layerLayout;

        [Header("XDE / Studio settings")]
        [SerializeField] XdeScene m_xdeScene;
        [SerializeField] XRTwin.Settings.SettingsController m_settingsController;

        [Header("Physics settings")]
        [SerializeField] XdeCollisionGroup m_collisionGroup;
        [SerializeField] XdeContactMaterial m_xdeContactMaterial;

        private bool m_isRegistered = false;
        /// <summary>
        /// Unity runs OnEnable before the first Start, so the first OnEnable skips handler
        /// registration and Start does it; later re-enables register directly.
        /// </summary>
        private bool m_started = false;
        private Data.EnvironmentEntityManager m_manager;
        private Light m_light;
        private Camera m_camera;

        public string[] Commands => new string[] { ENVIRONMENT_CMD };
        private void Start()
        {
            m_application.RegisterHandler(this);
            m_started = true;
        }

        private void OnDestroy()
        {
            m_application.UnregisterHandler(this);
        }

        private void OnEnable()
        {
            m_manager = m_application.DataModel.Managers.Environments;
            // While enabled, the manager gets scene parts from this component; OnDisable clears
            // the provider, after which ReplaceEnvironment's null-conditional call does nothing.
            m_manager.ScenePartProvider = ProvideScenePart;
            RegisterEvents();
            if (m_started)
                m_application.RegisterHandler(this);
        }

        private void OnDisable()
        {
            UnregisterEvents();
            m_manager.ScenePartProvider = null;
        }

        private void RegisterEvents()
        {
            if (!m_isRegistered)
            {
                m_settingsController.PhysicsEngineChanged += OnEngineChanged;
                m_manager.EntitiesRemoved += CleanEntities;
                m_manager.EntitiesCleaned += CleanEntities;
                m_manager.EntitiesVisibilityChanged += OnEnvironmentVisibilityChanged;

                m_isRegistered = true;
            }
        }

        private void UnregisterEvents()
        {
            if (m_isRegistered)
            {
                m_settingsController.PhysicsEngineChanged -= OnEngineChanged;
                m_manager.EntitiesRemoved -= CleanEntities;
                m_manager.EntitiesCleaned -= CleanEntities;
                m_manager.EntitiesVisibilityChanged -= OnEnvironmentVisibilityChanged;

                m_isRegistered = false;
            }
            // Runs even when no events were registered, so disabling always removes the command
            // handler; OnDestroy unregisters once more.
            m_application.UnregisterHandler(this);
        }

        public bool Validate(MenuItemValidationArgs p_args)
        {
            // Only the environment command is gated: it is refused in SIMULATION mode and every
            // other command passes, so "environment" while simulating gives false.
            return p_args.Command != ENVIRONMENT_CMD || m_application.CurrentMode != XRApplicationMode.SIMULATION;
        }

        public void Execute(string p_cmd)
        {
            // Each call creates a fresh dialog; both OK and double-click run ReplaceEnvironment
            // with the ushort id the dialog passes.
            var l_dialog = (m_application.WindowManager.CreateDialogWindow(ENVIRONMENT_CMD));
            l_dialog.HeaderText = "Choose an environment";
            var l_environmentDialog = l_dialog.Content.GetComponent<UI.EnvironmentDialog>();
            l_environmentDialog.OkButtonClicked += ReplaceEnvironment;
            l_environmentDialog.DoubleClicked += ReplaceEnvironment;
            l_environmentDialog.FinishedInitDialog += OnFinishedInitDialog;
        }

        private void ReplaceEnvironment(ushort p_id)
        {
            Debug.Log("Deleting current environment...");
            // Deletion and creation are separate Begin/EndOperation brackets, so the removal is
            // finished before the new entity is created.
            m_manager.BeginOperation(Data.EntityOperation.DELETION);
            m_manager.RemoveEntity(m_manager.Current);
            m_manager.EndOperation();

            Debug.Log($"Environment deleted (current EnvironmentEntity {m_manager.Current}). Creating new one...");
            m_manager.BeginOperation(Data.EntityOperation.CREATION);
            var l_env = m_manager.CreateEnvironment(p_id);
            // ProvideScenePart only queues an asynchronous load, so EndOperation below runs before
            // the scene exists; the part is bound later inside its own UPDATE_GAME_OBJECT
            // operation.
            m_manager.ScenePartProvider?.Invoke(m_manager.Current);
            m_manager.EndOperation();

            Debug.Log($"New environment created.");
        }

        private void OnFinishedInitDialog(XRTwin.UI.EnvironmentDialog p_partTypeDialog)
        {
            m_manager.Current.TryGetBehaviour(Data.Feature.ENVIRONMENT, out Data.EnvironmentBehaviour l_environmentBehaviour);
            p_partTypeDialog.InitDialog(l_environmentBehaviour.identifier);
        }

        /// <summary>
        /// Called only from the load-completion callback after binding, so Current.ScenePart is the
        /// freshly loaded root; collider handling runs after ConfigureEnvironmentScenePart.
        /// </summary>
        private void OnEnvironmentChanged()
        {
            var l_entity = m_manager.Current;
            ConfigureEnvironmentScenePart(l_entity.ScenePart);
            OnEngineChanged();
            EnvironmentLoadingEnded?.Invoke();
        }

        public void StartSimulation()
        {
            m_xdeScene.ActivateGameObject(m_manager.Current.ScenePart);
        }

        public async System.Threading.Tasks.Task StopSimulation()
        {
            await m_xdeScene.DeactivateGameObjectAsync(m_manager.Current.ScenePart, false);
        }

        private void ProvideScenePart(Data.SceneEntity p_entity)
        {
            p_entity.TryGetBehaviour(Data.Feature.ENVIRONMENT, out Data.EnvironmentBehaviour l_environmentBehaviour);
            // A missing behaviour gives id 0; if no environment has the id or its Scene is empty,
            // the first listed environment's scene is used, so id 7 absent loads
            // Environments[0].Scene.
            ushort l_id = l_environmentBehaviour?.identifier ?? 0;
            // find environment by id
            string l_sceneName = (m_manager.Environments.FirstOrDefault(p_env => p_env.identifier == l_id)?.Scene);
            // not found => generic
            if (string.IsNullOrEmpty(l_sceneName))
                l_sceneName = (m_manager.Environments.FirstOrDefault(p_env => p_env.identifier == l_id)?.Scene) ?? (m_manager.Environments.FirstOrDefault()?.Scene);

            EnvironmentLoadingStarted?.Invoke();
            SceneManager.LoadSceneAsync(l_sceneName, LoadSceneMode.Additive).completed +=
            (AsyncOperation p_operation) =>
            {
                // Making it active means objects created afterwards land in the environment scene.
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(l_sceneName));
                // Only the first root object becomes the scene part; other roots stay loaded but
                // are neither bound nor configured.
                var l_part = SceneManager.GetSceneByName(l_sceneName).GetRootGameObjects().First();
                m_layerLayout.IgnoreRaycast(l_part);

                p_entity.Manager.BeginOperation(Data.EntityOperation.UPDATE_GAME_OBJECT);
                (p_entity.Manager as Data.EnvironmentEntityManager).UpdateScenePart(p_entity);
                p_entity.BindScenePart(l_part, true);
                // Writes back the id resolved before loading; when the behaviour was missing, the
                // fallback id 0 is stored nowhere.
                if (l_environmentBehaviour != null)
                    l_environmentBehaviour.identifier = l_id;
                p_entity.Manager.EndOperation();

                //Register XsmIDs
                foreach (XsmUniqueBehaviour l_uniqueBehaviour in l_part.GetComponentsInChildren<XsmUniqueBehaviour>())
                {
                    // Only active objects are found here, since GetComponentsInChildren skips
                    // inactive ones by default.
                    XsmUIDManager.RegisterID(l_uniqueBehaviour);
                }

                // Sets the skybox from entity visibility at load; OnEnvironmentVisibilityChanged
                // keeps it in step afterwards.
                m_application.SceneCameraManager.CameraRenderSettings.SkyboxEnabled = p_entity.IsVisible;
                OnEnvironmentChanged();
            };
        }

        private async void CleanEntities(IEnumerable<Data.SceneEntity> p_entities)
        {
            // A passed List is reused rather than copied; empty input returns without unloading
            // anything.
            var l_entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();
            if (!l_entities.Any())
                return;

            // Only the first entity decides which scene unloads, using the same id fallback as
            // ProvideScenePart, so an unknown id unloads the first environment's scene.
            l_entities.First().TryGetBehaviour(Data.Feature.ENVIRONMENT, out Data.EnvironmentBehaviour l_environmentBehaviour);
            ushort l_id = l_environmentBehaviour != null ?
                l_environmentBehaviour.identifier : (ushort)0;  // fall back generic

            string l_sceneName = m_manager.Environments.FirstOrDefault(p_env => p_env.identifier == l_id)?.Scene;
            // not found => generic, as when the scene was loaded
            if (string.IsNullOrEmpty(l_sceneName))
                l_sceneName = m_manager.Environments.FirstOrDefault()?.Scene;
            // After the unload completes, Resources.UnloadUnusedAssets frees assets no longer
            // referenced once the scene is gone.
            SceneManager.UnloadSceneAsync(SceneManager.GetSceneByName
                         (l_sceneName)).completed
                              += (_) =>
                              {
                                  Debug.Log("EnvironmentController::Scene unloaded.");
                                  Resources.UnloadUnusedAssets();
                              };
        }

        private void UpdateTags(GameObject p_scenePart)
        {
            // Recursive over every descendant, inactive ones included because Transform
            // enumeration lists all children.
            p_scenePart.tag = m_application.EnvironmentLibrary.SelectionFilterTag;

            foreach (Transform l_child in p_scenePart.transform)
                UpdateTags(l_child.gameObject);
        }


        private void ConfigureEnvironmentScenePart(GameObject p_scenePart)
        {
            // Add collision group and contact material
            UpdateTags(p_scenePart);
            // Each active XdeRigidBody under the part keeps only this component's collision group
            // and takes its contact material.
            var l_rigidBodies = p_scenePart.GetComponentsInChildren<XdeRigidBody>();
            for (int i = 0; i < l_rigidBodies.Length; i++)
            {
                l_rigidBodies[i].collisionGroups.Clear();
                l_rigidBodies[i].collisionGroups.Add(m_collisionGroup);
                l_rigidBodies[i].contactMaterial = m_xdeContactMaterial;
            }

            // Stores the first Light under the part in m_light and turns its shadows off.
            m_light = p_scenePart.GetComponentInChildren<Light>();            
            m_light.shadows = LightShadows.None;
        }

        /// <summary>
        /// With the box-hull solver the mesh colliders are deactivated and with any other solver
        /// they are active. Inactive objects are included so they can be switched back on. The
        /// physics server offers no box-hull solver (only LMD and CDDIF), so they stay active.
        /// </summary>
        private void OnEngineChanged()
        {
            // The settings event can arrive before any environment is loaded, hence this guard.
            if (m_manager.Current == null || m_manager.Current.ScenePart == null) return;

            foreach (XdeMeshCollider l_xdeMeshCollider in m_manager.Current.ScenePart.GetComponentsInChildren<XdeMeshCollider>(true))
            {
                l_xdeMeshCollider.gameObject.SetActive(true);
            }
        }

        private void OnEnvironmentVisibilityChanged(IEnumerable<Data.SceneEntity> p_entities)
        {
            // The argument is ignored: the skybox follows the current entity, whichever entities
            // changed.
            m_application.SceneCameraManager.CameraRenderSettings.SkyboxEnabled = m_manager.Current.IsVisible;
        }
    }
}
