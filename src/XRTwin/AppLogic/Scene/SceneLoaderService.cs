/*
 * Loads a project by running the scene-object load and, for non-legacy projects, the data-model
 * load side by side, then finishing once every needed side has reported back. LoadScene resets the
 * completion flags, raises SceneLoading, opens a progress dialog, picks the plugin serializer list
 * by network mode and starts both loads. The scene handler and the data handler each set their own
 * flag, and whichever runs last calls the shared finish step. A legacy scene never waits for the
 * data side: it rebuilds entities from the loaded scene children, regroups scenario steps and
 * creates the default environment. Finishing adds a default player when none exists, closes the
 * dialog, applies the first collision rule, raises SceneLoaded and switches to the requested mode;
 * TickProgress is called from outside to move the bar meanwhile.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARTATRO.RuntimeEditor;
using GARTATRO.Tasks;
using GARTATRO.Utility;
using UnityEngine;
using RalmeTor.Assembly;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Studio;
using XRTwin.Data;
using static XRTwin.UI.EnvironmentLibrary;
using XRTwin.Utilities;

namespace XRTwin.AppLogic.Scene
{
    public class SceneLoaderService
    {
        /// <summary>
        /// The flag tells handlers whether the scene is treated as legacy; SceneLoading gets the
        /// requested value, while SceneLoaded gets the value after LoadScene may have switched to
        /// legacy for lack of a data model.
        /// </summary>
        public delegate void SceneEventHandler(bool p_isLegacyScene);
        public event SceneEventHandler SceneLoading;
        public event SceneEventHandler SceneLoaded;

        readonly XRApplication m_application;
        readonly SceneLoader m_sceneLoader;
        readonly List<PluginSerializer> m_plugins;
        readonly List<PluginSerializer> m_noPhysicsPlugins;
        readonly string m_progressCmd;
        /// <summary>
        /// Identifier of the environment that LoadLegacyScene creates, looked up in the environment
        /// library.
        /// </summary>
        readonly ushort m_defaultEnvironmentIdentifier;

        readonly GameObject m_sceneObjectGo;
        readonly XdeCollisionRuleSet m_collisions;

        /// <summary>
        /// Set to null by OnProgressClosed, so a null value means the dialog is already gone.
        /// </summary>
        ProgressDialog m_loadingSceneProgress;
        XRApplicationMode m_targetMode;
        bool m_hasLoadedXrScene;
        bool m_hasLoadedXrdata;
        bool m_loadLegacyScene;
        /// <summary>
        /// Filled when the data worker completes, handed to FinalizeLoad, then cleared in
        /// FinalizeSceneLoad.
        /// </summary>
        DeserializerTask m_deserializerTask;
        /// <summary>
        /// Progress of the data-model task, averaged with the scene progress in TickProgress.
        /// </summary>
        float m_dataModelProgress;

        public bool IsWorking { get; private set; }
        public SceneLoaderService(XRApplication p_application, SceneLoader p_sceneLoader, List<PluginSerializer> p_plugins, List<PluginSerializer> p_noPhysicsPlugins, string p_progressCmd, ushort p_defaultEnvironmentIdentifier, GameObject p_sceneObjectGo, XdeCollisionRuleSet p_collisions)
        {
            m_application = p_application;
            m_sceneLoader = p_sceneLoader;
            m_plugins = p_plugins;
            m_noPhysicsPlugins = p_noPhysicsPlugins;
            m_progressCmd = p_progressCmd;
            m_defaultEnvironmentIdentifier = p_defaultEnvironmentIdentifier;

            m_sceneObjectGo = p_sceneObjectGo;
            m_collisions = p_collisions;

            m_hasLoadedXrScene = false;
            m_hasLoadedXrdata = false;
            m_loadLegacyScene = false;
        }
        public void LoadScene(string p_scenePath, string p_dataPath, XRApplicationMode p_targetMode = XRApplicationMode.DESIGN, bool p_isLegacyScene = false)
        {
            IsWorking = true;
            m_targetMode = p_targetMode;

            m_hasLoadedXrScene = false;
            m_hasLoadedXrdata = false;
            m_loadLegacyScene = p_isLegacyScene;
            Debug.Log($"[{GetType().Name}] Loading of scenePath:\"{p_scenePath}\" and dataPath:\"{p_dataPath}\" started, target mode {p_targetMode}. (IsLegacyScene = {p_isLegacyScene})");

            SceneLoading?.Invoke(m_loadLegacyScene);

            InitLoadingProgressDialog();

            // The handler is attached before LoadSceneObjects starts, so a load that ends during
            // that call is still seen; FinalizeSceneLoad detaches it again.
            m_sceneLoader.PostLoadingEnded += OnLoadingXrsceneEnded;
            // Clients get the serializer list without physics plugins; every other network mode
            // gets the full list.
            if (m_application.CurrentNetworkMode == NetworkMode.CLIENT)
            {
                m_sceneLoader.pluginSerializers = m_noPhysicsPlugins;
            }
            else
            {
                m_sceneLoader.pluginSerializers = m_plugins;
            }

            // Either side may finish first, so each completion handler checks both flags.
            if (!m_loadLegacyScene)
            {
                m_dataModelProgress = 0;
                // With no data file, or a file without a data model, the scene is converted as
                // legacy. This is decided before the scene load starts, since that load may end
                // within LoadSceneObjects.
                if (File.Exists(p_dataPath) && BinaryDeserializer.HasDatamodel(p_dataPath))
                {
                    // Progress and completion come back through worker events, which feed
                    // TickProgress and the shared completion check.
                    var l_worker = new Worker(m_application.DataModel.CreateLoadSceneTask(p_dataPath));
                    l_worker.TaskProgressChanged += OnLoadingDataModelProgress;
                    l_worker.TaskCompleted += OnLoadingDataModelEnded;
                    l_worker.Execute(TaskCancellation.Empty);
                }
                else
                {
                    m_loadLegacyScene = true;
                }
            }

            // The path is set before the load starts, because the loader is shared with the saver,
            // which also sets scenePath.
            m_sceneLoader.scenePath = p_scenePath;
            m_sceneLoader.LoadSceneObjects();
        }
        public void TickProgress()
        {
            // Legacy scenes show only the scene progress; otherwise both sides are averaged, e.g.
            // scene 0.8 and data 0.4 give 0.6.
            var l_progress = m_loadLegacyScene ? m_sceneLoader.LoadingProgress : (m_sceneLoader.LoadingProgress + m_dataModelProgress) / 2;
            m_loadingSceneProgress.ProgressBarManager.SetProgress(l_progress);
        }

        void InitLoadingProgressDialog()
        {
            var l_existingDialog = m_application.WindowManager.CreateDialogWindow(m_progressCmd);
            l_existingDialog.HeaderText = "Open XR project";
            m_loadingSceneProgress = l_existingDialog.GetDialogContent<ProgressDialog>().First();
            m_loadingSceneProgress.Init("Loading Scene file", "Please Wait ...", 1, 1, 1);
            // Clearing the field on close lets AddPlayerIfNoneExist tell whether it can still wait
            // for the dialog to close.
            m_loadingSceneProgress.Closed += OnProgressClosed;
        }
        void OnProgressClosed(DialogContent p_content)
        {
            m_loadingSceneProgress = null;
        }
        void OnLoadingDataModelProgress(object p_sender, TaskProgressChangedEventArgs p_event)
        {
            m_dataModelProgress = p_event.Progress;
        }
        /// <summary>
        /// For a legacy scene the data flag is never set, so this handler alone ends the load.
        /// </summary>
        void OnLoadingXrsceneEnded()
        {
            m_hasLoadedXrScene = true;
            Debug.Log("[" + GetType().Name + "] XRScene " + m_sceneLoader.scenePath + " loaded");
            if (m_loadLegacyScene)
            {
                OnLoadLegacySceneEnd();
            }
            else if (m_hasLoadedXrdata && m_hasLoadedXrScene)
            {
                OnLoadSceneEnd();
            }
        }
        void OnLoadingDataModelEnded(object p_sender, TaskCompletedEventArgs p_args)
        {
            m_hasLoadedXrdata = true;
            // The task is read back from the worker so FinalizeLoad receives the deserialized
            // result; a sender of another type leaves the field null.
            m_deserializerTask = (p_sender as Worker).Task as DeserializerTask;
            Debug.Log("[" + GetType().Name + "] XRData " + m_deserializerTask?.Path + " loaded");

            if (m_hasLoadedXrdata && m_hasLoadedXrScene)
            {
                OnLoadSceneEnd();
            }
        }
        void OnLoadLegacySceneEnd()
        {
            LoadLegacyScene();
            FinalizeSceneLoad(m_loadLegacyScene);
        }
        void LoadLegacyScene()
        {
            var l_gameObjects = new List<GameObject>();
            // Only direct children are visited; Unity defers Destroy to the end of the frame, so
            // removing environment objects here does not disturb the loop.
            foreach (Transform l_child in m_sceneLoader.sceneObjects.transform)
            {
                if (l_child.GetComponent<EnvironmentSingleton>())
                {
                    GameObject.Destroy(l_child.gameObject);
                    continue;
                }

                l_gameObjects.Add(l_child.gameObject);
            }

            m_application.DataModel.ParseObjects(l_gameObjects, false);
            CleanScenario();
            // The default environment is then created inside a creation operation, and the scene
            // part provider, when set, receives the new current environment.
            Environment l_environment = m_application.EnvironmentLibrary.Environments.FirstOrDefault(p_env => p_env.identifier == m_defaultEnvironmentIdentifier);
            m_application.DataModel.Managers.Environments.BeginOperation(EntityOperation.CREATION);
            m_application.DataModel.Managers.Environments.CreateEnvironment(l_environment.identifier);
            m_application.DataModel.Managers.Environments.ScenePartProvider?.Invoke(m_application.DataModel.Managers.Environments.Current);
            m_application.DataModel.Managers.Environments.EndOperation();
            // Mesh colliders are built over all entities, including those just parsed from the
            // legacy objects.
            InteractionUtils.CreateMeshCollider(m_application.DataModel.Entities);
        }
        void CleanScenario()
        {
            // Runs after ParseObjects, so the entity lookup below covers the parsed step objects.
            XdeAsbStep[] l_nodes = m_sceneObjectGo.GetComponentsInChildren<XdeAsbStep>();
            XdeAsbScenario l_root = m_sceneObjectGo.GetComponentInChildren<XdeAsbScenario>();
            // Scenario nodes are left out, so only plain steps are moved under their owning
            // scenario, or under the first scenario found when ScenarioManager returns none.
            foreach (XdeAsbStep l_step in l_nodes.Where(p_step => p_step is not XdeAsbScenario).ToArray())
            {
                XdeAsbScenario l_scenario = ScenarioManager.GetScenario(l_step);
                if (l_scenario == null)
                {
                    l_scenario = l_root;
                }

                // Steps already under the right scenario keep their place; only misplaced steps
                // are reparented.
                if (l_step.transform.parent != l_scenario.transform)
                {
                    l_step.transform.SetParent(l_scenario.transform);
                }

                var l_entity = m_application.DataModel.GetEntityFromObject(l_step.gameObject);
                l_entity.ClearScenePart();
                m_application.DataModel.Managers.Nodes.CleanEntity(l_entity);
            }
        }
        void OnLoadSceneEnd()
        {
            // The deserialized task from the data worker is applied before the shared finishing
            // steps.
            m_application.DataModel.FinalizeLoad(m_deserializerTask);
            FinalizeSceneLoad(m_loadLegacyScene);
        }
        void FinalizeSceneLoad(bool p_isLegacyScene)
        {
            // The player step runs before the dialog closes, so the warning can wait for the
            // dialog's Closed event; legacy scenes get a default player without a warning.
            AddPlayerIfNoneExist(!p_isLegacyScene);
            m_loadingSceneProgress.CloseDialog();
            m_collisions.IntegrateRule(m_collisions.rules[0]);
            // Detaching here keeps the next LoadScene call from registering the handler twice.
            m_sceneLoader.PostLoadingEnded -= OnLoadingXrsceneEnded;
            Debug.Log("[" + GetType().Name + "] Loading ended");

            // Listeners hear of the finished load before the mode switch, and IsWorking stays true
            // until the end.
            SceneLoaded?.Invoke(p_isLegacyScene);
            m_application.SwitchMode(m_targetMode);

            m_deserializerTask = null;
            IsWorking = false;
        }
        void AddPlayerIfNoneExist(bool p_notify)
        {
            // A default player is created only when the data model holds no player entity, inside
            // a creation operation.
            if (!m_application.DataModel.Managers.Players.Entities.Any())
            {
                m_application.DataModel.Managers.Players.BeginOperation(EntityOperation.CREATION);
                m_application.DataModel.Managers.Players.CreateDefaultPlayer();
                m_application.DataModel.Managers.Players.EndOperation();

                if (p_notify)
                {
                    if (m_loadingSceneProgress != null)
                    {
                        m_loadingSceneProgress.Closed += NotifyDefaultPlayerAdded;
                    }
                    else
                    {
                        NotifyDefaultPlayerAdded();
                    }
                }
            }
        }
        /// <summary>
        /// The optional parameter lets this serve as a Closed handler and also as a direct call; it
        /// detaches itself after showing the warning, so it runs only once per load.
        /// </summary>
        void NotifyDefaultPlayerAdded(DialogContent p_dialogContent = null)
        {
            var l_dialog = m_application.WindowManager.CreateDialogWindow("warning");

            l_dialog.HeaderText = "Player";
            var l_warningPrompt = l_dialog.GetDialogContent<WarningDialog>().FirstOrDefault();
            if (l_warningPrompt == null)
            {
                // With no warning content the new window is closed straight away and nothing is
                // shown.
                l_dialog.Close();
                return;
            }

            l_warningPrompt.Init(
                m_application.IconLibrary.FetchDialog("warning").icon,
                "Continue",
                "",
                "User was not found. A default one has been created.", ""
            );

            if (m_loadingSceneProgress != null)
            {
                m_loadingSceneProgress.Closed -= NotifyDefaultPlayerAdded;
            }
        }
    }
}
