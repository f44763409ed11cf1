using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GARTATRO.RuntimeEditor;
using RalmeTor.Core.Collision;
using RalmeTor.Studio;
using UnityEngine;

namespace XRTwin.AppLogic.Scene
{
    /// <summary>
    /// Opens and saves the current project: its scene file through the Studio SceneLoader and its
    /// project.xrdata through the data model (SceneLoaderService, SceneSaverService). A new project
    /// is saved once, empty, as soon as its folder is made, so that it has its scene file and is
    /// listed; a legacy scene imported into it is then loaded and converted.
    /// </summary>
    public class SceneSerializationController : MonoBehaviour
    {
        private const string PROGRESS_CMD = "progress";

        [SerializeField] private XRApplication m_application;
        [SerializeField] private XRTwinProjectManager m_projectManager;
        [SerializeField] private SceneLoader m_sceneLoader;
        [SerializeField] private List<PluginSerializer> m_plugins = new List<PluginSerializer>();
        [SerializeField] private List<PluginSerializer> m_noPhysicsPlugins = new List<PluginSerializer>();
        [SerializeField] private CameraCaptureThumbnailController m_thumbnailCamera;
        [SerializeField] private GameObject m_sceneObjects;
        [SerializeField] private XdeCollisionRuleSet m_collisions;
        [SerializeField] private ushort m_defaultEnvironmentIdentifier;

        private SceneLoaderService m_loaderService;
        private SceneSaverService m_saverService;

        public event Action SceneLoading;
        public event Action SceneLoaded;
        public event Action SceneSaved;

        public bool IsWorking => (m_loaderService?.IsWorking ?? false) || (m_saverService?.IsWorking ?? false);

        private void Awake()
        {
            m_loaderService = new SceneLoaderService(m_application, m_sceneLoader, m_plugins, m_noPhysicsPlugins, PROGRESS_CMD,
                                                     m_defaultEnvironmentIdentifier, m_sceneObjects, m_collisions);
            m_saverService = new SceneSaverService(m_application, m_projectManager, m_sceneLoader, m_thumbnailCamera, PROGRESS_CMD);
        }

        private void OnEnable()
        {
            m_saverService.SubscribeEvents();
            m_saverService.SceneSaved += OnSceneSaved;
            m_loaderService.SceneLoading += OnSceneLoading;
            m_loaderService.SceneLoaded += OnSceneLoaded;
            m_projectManager.ProjectTaskEnded += OnProjectTaskEnded;
        }

        private void OnDisable()
        {
            m_saverService.UnsubscribeEvents();
            m_saverService.SceneSaved -= OnSceneSaved;
            m_loaderService.SceneLoading -= OnSceneLoading;
            m_loaderService.SceneLoaded -= OnSceneLoaded;
            m_projectManager.ProjectTaskEnded -= OnProjectTaskEnded;
        }

        private void Update()
        {
            if (m_loaderService.IsWorking) m_loaderService.TickProgress();
            if (m_saverService.IsWorking) m_saverService.TickProgress();
        }

        /// <summary>
        /// Loads the current project's scene and data, then switches to p_mode.
        /// </summary>
        public void OpenCurrentProject(XRApplicationMode p_mode)
        {
            XRTwinProject l_project = m_projectManager.CurrentProject;
            if (l_project == null)
            {
                Debug.LogWarning($"[{GetType().Name}] No current project to open");
                return;
            }
            m_loaderService.LoadScene(l_project.ScenePath, l_project.DataPath, p_mode);
        }

        /// <summary>
        /// Saves the current project; p_onSaved runs once the save has ended well.
        /// </summary>
        public async void SaveScene(Action p_onSaved = null)
        {
            XRTwinProject l_project = m_projectManager.CurrentProject;
            if (l_project == null || m_saverService.IsWorking) return;

            if (p_onSaved != null)
            {
                void l_onSaved()
                {
                    m_saverService.SceneSaved -= l_onSaved;
                    p_onSaved();
                }
                m_saverService.SceneSaved += l_onSaved;
            }
            await m_saverService.SaveScene(l_project);
        }

        /// <summary>
        /// Puts a scene of an older version (.xrscene, .xbf) in place of the current project's scene
        /// and loads it as a legacy scene, whose data model is rebuilt from the scene's objects.
        /// </summary>
        public async void ImportLegacyScene(string p_fileName)
        {
            XRTwinProject l_project = m_projectManager.CurrentProject;
            if (l_project == null || !File.Exists(p_fileName)) return;

            await Task.Run(() => File.Copy(p_fileName, l_project.ScenePath, true));
            m_loaderService.LoadScene(l_project.ScenePath, l_project.DataPath, XRApplicationMode.DESIGN, true);
        }

        private void OnProjectTaskEnded(object p_sender, ProjectTaskEventArgs p_args)
        {
            if (p_args.TaskMode != DesktopProjectManager.ProjectTask.CREATE) return;

            m_projectManager.CurrentProjectID = p_args.ProjectTask.ProjectId;
            SaveScene();
        }

        private void OnSceneLoading(bool p_isLegacyScene) => SceneLoading?.Invoke();
        private void OnSceneLoaded(bool p_isLegacyScene) => SceneLoaded?.Invoke();
        private void OnSceneSaved() => SceneSaved?.Invoke();
    }
}
