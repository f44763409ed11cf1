/*
 * Unity component that holds the physics-simulation settings of a scene and connects Unity objects
 * to the simulation server through the injected UCScene, XsmClient and ClientConfig. When Zenject
 * injects it, Register creates a hidden in-memory state saver, registers the scene with its
 * component and re-raises the client's server and session connection events as this scene's own
 * events. The static persistence helpers all go through RunServerAction, which reuses the scene's
 * client only in edit mode and otherwise opens a temporary connection. The instance methods start
 * and stop physics, take and release the physics lock, and spawn, activate, deactivate or destroy
 * objects so that each one is injected and its network identities are handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using XdeNetwork;
using RalmeTor.Core.Component;
using System.Threading.Tasks;
using UnityEngine.Serialization;
using xde.client;
using xde_types.core;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Xde Scene")]
    // Base class defining the XDE scene.
    public class XdeScene : XdeBehaviour
    {
        // inject zenject diContainer
        [Inject]
        DiContainer m_container = null;

        /// <summary>
        /// Scene component that Register hands the state saver and this behaviour to; most runtime
        /// calls go through its Manager, and OnDestroy and StopPhysicAsync check it for null first.
        /// </summary>
        [Inject]
        UCScene m_component = null;
        /// <summary>
        /// Register subscribes to this client's connection events, and ConnectToServer reads its
        /// xsmClient to see whether a connection already exists.
        /// </summary>
        [Inject]
        XsmClient m_client = null;
        /// <summary>
        /// Shared client configuration: OnDestroy removes the saver child only when isPrimary is
        /// set, and ConnectToServer writes the new client description into it.
        /// </summary>
        [Inject]
        ClientConfig m_config = null;

        /// <summary>
        /// Name of the child GameObject that holds the state saver; Register creates it under this
        /// name and OnDestroy looks it up by the same name.
        /// </summary>
        const string saverGoName = "xsm_physics_save";
        /// ReadOnly. Access current simulation state (via enum SIMULATION_STATE)
        [XdeSyncVar("SimulationStateChanged")]
        [Header("Simulation")]
        [ReadOnly]
        public SIMULATION_STATE SimulationState = SIMULATION_STATE.STOPPED;        

        /// Dump scene in .yml file
        [Tooltip("Dump scene in .yml file")]
        public bool dumpScene = false;
        /// Start the simulation immediately after play
        [Tooltip("Start the simulation immediately after play")]
        public bool autoStart = true;

        /// Uncheck in order to allow late network connection
        [Tooltip("Uncheck in order to allow late network connection")]
        public bool autoConnect = true;

        /// Integration step (s)
        [Bounds(0.0, true, "", tooltip = "Integration step (s)")]
        public double timeStep = 0.01;

        /// Engine used
        [Header("Collision")]
        [Tooltip("Engine used")]
        public collision_solver engine = collision_solver.LMD;

        [SerializeField, HideInInspector]
        public bool embedded = false;

        /// Maximum allowed overlap of bodies (Meters).
        [SerializeField, HideInInspector]
        public double LMDmax = 0.05;

        /// <summary>
        /// Keeps values that were serialized under the old name; the LMDThreshold getter sets it to
        /// -1 once it has been read, so -1 means the value has already been migrated.
        /// </summary>
        [SerializeField, HideInInspector, FormerlySerializedAs("LMDThreshold")]
        double obsoleteLMDThreshold = 0.01;

        /// Contact restitution mode
        [Tooltip("Contact restitution mode")]
        public contact_restitution_mode contactMode = contact_restitution_mode.NON_SMOOTH;

        /// Disregard interpenetration at startup
        [Tooltip("Disregard interpenetration at startup")]
        public bool contactMonitoring = false;

        [SerializeField, HideInInspector]
        public double customServerPeriod;

        /// Angle tolerance used for contact normals (radian)
        [SerializeField, HideInInspector]
        public double angleTolerance = 0.05;

        /// Size of one side of a voxel cell (meters)
        /// Only used when engine == collision_solver.CDDIF 
        [SerializeField, HideInInspector]
        public double voxelSize = 0.02;

        /// Force multiplier between contact points (N/m)
        [SerializeField, HideInInspector]
        public double contactPenaltyStiffness = 50000.0;

        /// Relative tolerance for iterative solvers
        [SerializeField, HideInInspector]
        public double gaussSeidelTolerance = 0.000001;

        /// Minimum and maximum number of iterations for iterative solvers
        [SerializeField, HideInInspector]
        public int gaussSeidelMinIter = 75;
        [SerializeField, HideInInspector]
        public int gaussSeidelMaxIter = 150;

        /// Specify type of direct solver (see GVM_DIRECT_TYPE)
        [SerializeField, HideInInspector]
        public gvm_direct_solver directSolverType;

        // Configure the type of limiter used to limit velocity errors
        [SerializeField, HideInInspector]
        public limiter_mode limiter;

        /// Unilateral constraint relaxation
        /// R = R0*ucRelaxationFactor, 
        /// where R0 is div(stiffness*h)
        [SerializeField, HideInInspector]
        public double ucRelaxationFactor = 1;

        /// Error term proportional to the across velocity error (between contact points)
        /// Vb = a*biasedVelocity
        /// with a the across velocity error
        [SerializeField, HideInInspector]
        public double fdvrFactor = 0.2;
        /// Activate velocity monitoring for relevant rigid bodies (debug purpose)
        [SerializeField, HideInInspector]
        public bool enableRigidBodyVelocityMonitoring = false;

        /// Velocity threshold for rigid body monitoring
        [SerializeField, HideInInspector]
        public float linearVelocityThreshold = 10f;
        /// Velocity threshold for rigid body monitoring
        [SerializeField, HideInInspector]
        public float angularVelocityThreshold = 10f;

        /// Activate temporal coherency between step iterations
        [SerializeField, HideInInspector]
        public bool enableTemporalCoherency = false;

        /// Allow North vector rotation
        [SerializeField, HideInInspector]
        public UnityEngine.Vector2 northVector = new UnityEngine.Vector2(1.0f, 0.0f);

        /// Gravity (m/s^2) : Main.Gravity().Norm()
        [SerializeField, HideInInspector]
        public double gravity = 9.80665;

        /// Auto Sleep Threshold (m/s)
        /// Below threshold all bodies go to sleep mode
        /// Only used when engine == collision_solver.CDDIF
        [SerializeField, HideInInspector]
        public double autoSleepThreshold = 0.00001;
        
        /// Check to perform auto-sleep (VoxMap only)
        [SerializeField, HideInInspector]
        public bool enableAutoSleep = false;

        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the old field name, so existing
        /// scenes still load them.
        /// </summary>
        [SerializeField, HideInInspector, FormerlySerializedAs("slaveAutoStart")]
        public bool replicaAutoStart = true;

        /// <summary>
        /// Read only through PersistenceSceneSubFolder; an empty value or a drive-letter path falls
        /// back to the scene build index.
        /// </summary>
        [HideInInspector]
        public string persistenceSceneCustomSubFolder;

        /// <summary>
        /// Set through ApplicationIsPaused; while it is true, Update steps the simulation by hand.
        /// </summary>
        bool applicationIsPaused = false;

        // inject XdeComponent
        [Inject]
        void Register()
        {
            // Builds a child GameObject with an XdeStateSaver in Memory mode, injects the saver
            // through the same container so its dependencies resolve, hides it in the inspector
            // and gives it to the scene component.
            var go = new GameObject(saverGoName);
            go.transform.parent = transform;
            var saver = go.AddComponent<XdeStateSaver>();
            saver.saveMode = XdeStateSaver.SaveMode.Memory;
            m_container.Inject(saver);
            saver.hideFlags = HideFlags.HideInInspector;
            m_component.SetStateSaver(saver);

            // A scene that is disabled in the hierarchy still gets its saver and event
            // subscriptions, but it is not registered with the component.
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                // trigger s3d.client initialization event
                m_component.RegisterBehaviour(this);
            }

            // The Cb methods re-raise these client events as this scene's OnServerConnection and
            // OnSessionConnection events.
            m_client.OnServerConnection += OnServerConnectionCb;
            m_client.OnSessionConnection += OnSessionConnectionCb;

            // ConnectToServer refuses to run while autoConnect is true, so a late connection needs
            // this flag cleared before injection.
            if (XdeBehaviour.EnabledInHierarchy(this)) {
                m_component.Manager.AutoConnect = autoConnect;
            }
        }

        /// <summary>
        /// Component events are always unregistered, but only a primary client destroys the state
        /// saver child that Register created.
        /// </summary>
        void OnDestroy()
        {
            if (m_component != null)
            {
                // unregister events
                m_component.UnregisterEvents();
                if (m_config.isPrimary) {
                    var t = transform.Find(saverGoName);
                    if (t != null) Destroy(t.gameObject);
                }
            }
        }

        ///////////////////////// IXdeBehaviour implementation
        override public IUnityComponent UnityComponent { get { return m_component; } }

        ///////////////////////// scene 

        #region XdeScene properties

        /// event called when simulation state change
        public delegate void SimulationStateChangedHandler(SIMULATION_STATE state);
        /// <summary>
        /// Raised only from SetSimulationState, and only when the state really changes.
        /// </summary>
        public event SimulationStateChangedHandler SimulationStateChangedEvent;
            
        ///the deprecated LMDThreshold parameter
        public double LMDThreshold {
            // One-time migration of the old threshold: with a serialized 0.03 and engine CDDIF,
            // the first read logs the warning, copies 0.03 into LMDmax, stores -1 and returns
            // 0.03. With any other engine the old value is dropped and LMDmax stays as it was.
            // Later reads just return LMDmax.
            get {
                if (obsoleteLMDThreshold != -1) {
                    if (engine == collision_solver.CDDIF) {
                        Debug.LogWarning("The variable LMDThreshold is now deprecated. Use LMDmax instead in the future. Note: LMDmax was just set to the last value of LMDThreshold.");
                        LMDmax = obsoleteLMDThreshold;
                    }
                    obsoleteLMDThreshold = -1;
                }
                return LMDmax;
            }
        }

        // sub-scene persistence folder
        public string PersistenceSceneSubFolder {
            // A custom folder counts as absolute when it is longer than two characters and its
            // second character is ':' (for example "C:\data"). Empty or absolute values fall back
            // to the active scene's build index. In edit mode a scene that is not in the build
            // list (index -1) uses sceneCountInBuildSettings instead, so with 5 build scenes the
            // result is "5". Otherwise the custom name is returned with its diacritics removed.
            get {
                var isNullOrEmpty = string.IsNullOrEmpty(persistenceSceneCustomSubFolder);
                var isAbsolute = !isNullOrEmpty && persistenceSceneCustomSubFolder.Length > 2 && persistenceSceneCustomSubFolder[1] == ':';
                if (isAbsolute) {
                    Debug.LogError("XdeScene persistence sub folder cannot be absolute. Use the XsmServerSettings to set an absolute path for the persistence folder", this);
                }
                if (isNullOrEmpty || isAbsolute) {
                    int sceneNum = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
                    if (!Application.isPlaying && sceneNum == -1) {
                        sceneNum = UnityEngine.SceneManagement.SceneManager.sceneCountInBuildSettings;
                    }
                    return sceneNum.ToString();
                }
                return XdeRigidBody.RemoveDiacritics(persistenceSceneCustomSubFolder);
            }
        }
        #endregion
        #region XdeScene static functions

        /// <summary>
        /// Gets a client and runs action on it. In edit mode it reuses the client of the first
        /// XdeScene found. In play mode, or when no scene exists, it opens a temporary
        /// SuperComponentResolve connection. If that connection fails, it returns default (false, 0
        /// or null) and runs neither action nor postAction.
        /// </summary>
        public static async Task<T> RunServerAction<T>(Func<XdeClient, Task<T>> action, Action<T> postAction) {
            XdeClient client = null;
            SuperComponentResolve scr = null;
            if (!Application.isPlaying) {
                var xdescene = FindObjectOfType<XdeScene>();
                if (xdescene != null) {
                    var comp = xdescene.UnityComponent;
                    if (comp is UCScene) {
                        client = (comp as UCScene).Manager.Client;
                    }
                }
            }
            if (client == null) {
                scr = new SuperComponentResolve();
                if (await scr.InitializeServerConnection()) {
                    client = scr.Client;
                }
                else {
                    return (T)default;
                }
            }

            T result = (T)default;
            // With a temporary connection no regular update loop serves the client, so the loop
            // calls XsmClient.Update and yields until the task finishes.
            if (scr != null) {
                var running = action(client);
                while (!(running.IsCompleted || running.IsFaulted)) {
                    client.XsmClient.Update();
                    await Task.Yield();
                }
                if (!running.IsFaulted) {
                    result = running.Result;
                }
                else {
                    // On a fault every inner exception is logged, postAction is skipped, the
                    // temporary connection is ended and default is returned; the scene-client
                    // branch instead lets the exception propagate from the await.
                    Debug.LogError("Editor action faulted, error=" + running.Exception.Message);
                    foreach (var e in running.Exception.InnerExceptions) {
                        Debug.LogError(e.Message);
                    }
                    scr?.EndResolveComponentsClientSide();
                    return result;
                }
            }
            else {
                result = await action(client);
            }

            // postAction runs only after a successful result, and the temporary connection is
            // closed only after it.
            postAction?.Invoke(result);
            scr?.EndResolveComponentsClientSide();

            return result;
        }

        /// <summary>
        /// Remove all persistence files
        /// </summary>
        public async static Task<bool> RemoveAllPersistenceAsync() {
            // Clears all persistence files on the server; if the server returns true, every
            // XdeRigidBody in the loaded scenes has its deprecated-persistence mark cleared.
            return await RunServerAction(
                client => client.CLEAR_PERSISTENCESAsync(),
                result => {
                    if (result) {
                        var rbs = FindObjectsOfType<XdeRigidBody>();
                        foreach (var rb in rbs) {
                            rb.MarkPersistenceAsDeprecated(false);
                        }
                    }
                });
        }

        /// <summary>
        /// Same as RemoveAllPersistenceAsync, but limited to this scene's persistence subfolder, or
        /// to every other scene's folder when allButThisScene is true.
        /// </summary>
        public async Task<bool> RemoveScenePersistenceAsync(bool allButThisScene) {
            return await RunServerAction(
                client => client.CLEAR_SCENE_PERSISTENCESAsync(PersistenceSceneSubFolder, allButThisScene),
                result => {
                    if (result) {
                        var rbs = FindObjectsOfType<XdeRigidBody>();
                        foreach (var rb in rbs) {
                            rb.MarkPersistenceAsDeprecated(false);
                        }
                    }
                });
        }

        /// <summary>
        /// Collects the PersistenceFilename of every body that uses mesh-collider persistence and
        /// is marked deprecated. When there are none it returns true without contacting the server.
        /// The method returns true whatever the server answers.
        /// </summary>
        public async Task<bool> ClearDeprecatedPersistencesAsync() {
            xde_types.vector_string rbNames = new xde_types.vector_string();
            rbNames.data = new XSMList<string>();
            var rbs = FindObjectsOfType<XdeRigidBody>();
            foreach (var rb in rbs) {
                if (rb.useMeshColliderPersistence && rb.deprecatedPersistence) {
                    rbNames.data.Add(rb.PersistenceFilename);
                }
            }
            if (rbNames.data.Count == 0) {
                return true;
            }
            await RunServerAction(
                client => client.CLEAR_BODIES_PERSISTENCESAsync(this.PersistenceSceneSubFolder, rbNames, false),
                result => {
                    // Walks rbs in the same order and with the same filter used to build rbNames,
                    // so result.data[i] belongs to the i-th name: for bodies A (qualifies), B
                    // (does not), C (qualifies) and result [true, false], only A is unmarked.
                    int i = 0;
                    foreach (var rb in rbs) {
                        if (rb.useMeshColliderPersistence && rb.deprecatedPersistence) {
                            if (result.data[i++]) {
                                rb.MarkPersistenceAsDeprecated(false);
                            }
                        }
                    }
                });
            return true;
        }

        /// <summary>
        /// A null or empty list returns null without contacting the server; otherwise the names are
        /// copied into an XSMList and sent with true as the last argument, and no postAction runs.
        /// </summary>
        public async static Task<xde_types.vector_bool> ClearBodiesPersistencesAsync(string subfolder, List<string> rbNames) {
            if (rbNames == null || rbNames.Count == 0) {
                return null;
            }
            xde_types.vector_string vs = new xde_types.vector_string();
            vs.data = new XSMList<string>(rbNames.Count);
            foreach (var name in rbNames) {
                vs.data.Add(name);
            }
            return await RunServerAction(
                client => client.CLEAR_BODIES_PERSISTENCESAsync(subfolder, vs, true),
                null);
        }

        /// <summary>
        /// Plain pass-through with no postAction; if the connection fails, the result is null.
        /// </summary>
        public async static Task<xde_types.vector_pair_string_double> BrowsePersistenceAsync() {
            return await RunServerAction(
                client => client.BROWSE_PERSISTENCESAsync(),
                null);
        }

        /// <summary>
        /// Plain pass-through; returns 0 if no connection could be made.
        /// </summary>
        public async static Task<int> GetPersistenceModeAsync() {
            return await RunServerAction(
                client => client.GET_PERSISTENCE_MODEAsync(),
                null);
        }

        /// <summary>
        /// The enum is sent as its int value; returns false if no connection could be made.
        /// </summary>
        public async static Task<bool> SetPersistenceModeAsync(persistence_mode mode) {
            return await RunServerAction(
                client => client.SET_PERSISTENCE_MODEAsync((int)mode),
                null);
        }

        #endregion

        // called right before OnEnable(), OnStart() .. of each xde behaviour otherwise or before start on each if instance created otherwise 
        public delegate Task ScenePostConfigure();
        public event ScenePostConfigure OnScenePostConfigure;
        /// <summary>
        /// Invoking a multicast delegate returns the Task of its last subscriber, so only that Task
        /// is awaited here.
        /// </summary>
        public async Task PostConfigure() {
            if (OnScenePostConfigure != null) {
                await OnScenePostConfigure();
            }
        }

        #region network

        // events called after initialisation client client
        public event XsmClient.OnSessionConnectionHandle OnSessionConnection;
        /// <summary>
        /// As with PostConfigure, with several subscribers only the Task of the last one is
        /// awaited.
        /// </summary>
        async Task OnSessionConnectionCb(ulong id)
        {
            if (OnSessionConnection != null)
                await OnSessionConnection(id);
        }

        /// <summary>
        /// Scene can connect or reconnect to a host host
        /// </summary>
        public void ConnectToServer(ClientDescription desc)
        {
            // Manual connection is allowed only when autoConnect is false and the underlying
            // xsmClient exists and is not connected yet. The description is stored in the shared
            // ClientConfig before the manager is asked to connect.
            if (autoConnect) {
                Debug.LogError("The api ConnectToServer cannot be used when autoConnect==true");
                return;
            }

            if (m_client?.xsmClient == null)
            {
                Debug.LogError("not ready to connect");
                return;
            }
            if (m_client.xsmClient.ConnectedToServer)
            {
                Debug.LogWarning("ConnectToServer : already connected to server");
                return;
            }

            m_config.desc = desc;
            m_component.Manager.ConnectToServer();
        }

        // event called after onserverconnection
        public event XsmClient.OnServerConnectionHandle OnServerConnection;
        async Task OnServerConnectionCb()
        {
            if (OnServerConnection != null)
                await OnServerConnection();
        }

        #endregion network


        /// <summary>
        /// Engine-specific presets: LMD uses non-smooth contacts with LMDmax 0.02 and no penalty
        /// stiffness, and CDDIF uses penalty contacts with 0.02 voxels and LMDmax 0.01. Any other
        /// engine only gets the iteration cap, which every engine raises to 300 over the field
        /// default of 150.
        /// </summary>
        public void SetDefaultParameters()
        {
            switch (engine) {
                case collision_solver.LMD:
                    contactMode = contact_restitution_mode.NON_SMOOTH;
                    LMDmax = 0.02;
                    angleTolerance = 0.05;
                    contactPenaltyStiffness = 0.0;
                    break;
                case collision_solver.CDDIF:
                    contactMode = contact_restitution_mode.PENALTY;
                    voxelSize = 0.02;
                    LMDmax = 0.01;
                    contactPenaltyStiffness = 50000.0;
                    break;
            }
            gaussSeidelMaxIter = 300;
        }

        /// <summary>
        /// Named by the XdeSyncVar attribute on SimulationState; ACTIVE starts physics, STOPPED
        /// stops it, and any other state does nothing.
        /// </summary>
        public void SimulationStateChanged(SIMULATION_STATE newState)
        {
            if (newState == SIMULATION_STATE.ACTIVE)
                StartPhysic();
            else if (newState == SIMULATION_STATE.STOPPED)
                StopPhysic();
        }

        /// <summary>
        /// Setting the state it already has does nothing, so subscribers never get the same state
        /// twice in a row.
        /// </summary>
        public void SetSimulationState(SIMULATION_STATE newState)
        {
            if (SimulationState == newState) return;
            SimulationState = newState;
            if (SimulationStateChangedEvent != null)
                SimulationStateChangedEvent(newState);
        }

        /// <summary>
        /// Returns the server's integer reply unchanged; ResumeSimulation and EnableScheduling
        /// below do the same.
        /// </summary>
        async public Task<int> PauseSimulation() {
            return await m_component.Manager.Client.PAUSE_SIMULATIONAsync();
        }

        async public Task<int> ResumeSimulation() {
            return await m_component.Manager.Client.RESUME_SIMULATIONAsync();
        }

        async public Task<int> EnableScheduling(bool enabled) {
            return await m_component.Manager.Client.ENABLE_SCHEDULINGAsync(enabled);
        }

        /// <summary>
        /// async void: callers cannot await this or catch its exceptions; use StartPhysicAsync when
        /// they need to.
        /// </summary>
        async public void StartPhysic()
        {
            await StartPhysicAsync();
        }
        async public Task StartPhysicAsync()
        {
            // Starts physics only from STOPPED, while StopPhysicAsync has no state check and only
            // needs the component to exist.
            if (SimulationState == SIMULATION_STATE.STOPPED)
                await m_component.StartPhysic();
        }

        async public void StopPhysic()
        {
            await StopPhysicAsync();
        }

        async public Task StopPhysicAsync()
        {
            if (m_component != null)
                await m_component.StopPhysic();
        }

        /// <summary>
        /// LockPhysic(false) takes the normal lock, and AcquireTopLevelLock below passes true
        /// instead.
        /// </summary>
        public async Task<bool> AcquireLock() {
            return await m_component.Manager.LockPhysic(false);
        }

        public async Task<bool> AcquireTopLevelLock() {
            return await m_component.Manager.LockPhysic(true);
        }

        /// <summary>
        /// The lock is released even if f throws; the result of AcquireLock is not checked.
        /// </summary>
        public async Task RunWithLockAsync(Func<Task> f) {
            await AcquireLock();
            try { await f(); }
            finally { await ReleaseLock(); }
        }

        /// <summary>
        /// Blocking form of RunWithLockAsync: it keeps calling XsmClient.Update on the calling
        /// thread until the lock, f and the release finish. A fault is rethrown as the task's
        /// AggregateException.
        /// </summary>
        public void RunWithLock(Func<Task> f) {
            var task = Action();
            while (!task.IsCompleted) {
                m_component.Manager.Client.XsmClient.Update();
            }
            if(task.Status == TaskStatus.Faulted) {
                throw task.Exception;
            }
            async Task Action() {
                await AcquireLock();
                try { await f(); }
                finally { await ReleaseLock(); }
            }
        }

        public async Task ReleaseLock() {
            await m_component.Manager.UnlockPhysic();
        }

        #region dynamic xdebehaviour instantiation/destruction

        /// <summary>
        /// AddComponent runs Awake first, and the component's [Inject] members, such as a Register
        /// method, run only when the container injects it afterwards.
        /// </summary>
        public T InstantiateXdeBehaviour<T>(GameObject go) where T : UnityEngine.Component
        {
            var xdeB = go.AddComponent<T>();
            m_container.Inject(xdeB);
            return xdeB;
        }

        /// <summary>
        /// The copy is injected and its identities activated before it is returned.
        /// </summary>
        public GameObject InstantiateGameObject(GameObject go)
        {
            var spawn_go = Instantiate(go);
            ActivateGameObject(spawn_go);
            return spawn_go;
        }

        /// <summary>
        /// Injects the whole hierarchy first so every behaviour has its component before
        /// XdeIdentity.ActivateIdentity runs on the active identities.
        /// </summary>
        public void ActivateGameObject(GameObject go)
        {
            // inject all dependents IXdeBehaviours
            m_container.InjectGameObject(go);

            var identities = go.GetComponentsInChildren<XdeIdentity>();
            foreach (var i in identities)
            {
                i.ActivateIdentity();
            }
        }

        public async void DeactivateGameObject(GameObject go, bool includeInactive = false)
        {
            await DeactivateGameObjectAsync(go, includeInactive);
        }

        /// <summary>
        /// Unregisters every XdeBehaviour's component from the manager first, then deactivates the
        /// XdeIdentity components one at a time, awaiting each; includeInactive also covers
        /// disabled children.
        /// </summary>
        public async Task DeactivateGameObjectAsync(GameObject go, bool includeInactive = false)
        {
            var behaviours = go.GetComponentsInChildren<XdeBehaviour>(includeInactive);
            for (int i = 0; i < behaviours.Length; i++)
            {
                m_component.Manager.UnRegisterComponent(behaviours[i].UnityComponent);
            }
            var ids = go.GetComponentsInChildren<XdeIdentity>(includeInactive);
            for (int i = 0; i < ids.Length; i++)
            {
                await ids[i].DeactivateIdentityAsync();
            }
        }

        public async void DestroyGameObject(GameObject go, bool includeInactive = false)
        {
            await DestroyGameObjectAsync(go, includeInactive);
        }

        /// <summary>
        /// The object is destroyed immediately, but only after all of its behaviours and identities
        /// have been deactivated.
        /// </summary>
        public async Task DestroyGameObjectAsync(GameObject go, bool includeInactive = false)
        {
            await DeactivateGameObjectAsync(go, includeInactive);
            DestroyImmediate(go);
        }

        /// <summary>
        /// Create game object with network features
        /// </summary>
        /// <param name="prefab">prefab to instantiate</param>
        /// <param name="identity_data">binary network data containing communication ids</param>
        /// <returns>GameObject</returns>
        public GameObject SpawnNetworkObject(GameObject prefab, ref byte[] identity_data)
        {
            // Injects the new copy, activates its local identities, then sizes and serializes
            // their id list into identity_data. The receiving side passes these bytes to
            // SpawnRemoteNetworkObject.
            var go = Instantiate(prefab);
            m_container.InjectGameObject(go);
            var ids = XdeIdentity.ActivateLocalIdentities(go);
            var vi = new xde_types.vector_int();
            vi.data = ids;
            int data_size = xde_types.xde_vector_int.size(ref vi);
            identity_data = new byte[data_size];
            xde_types.xde_vector_int.serialize(identity_data, vi, 0);
            return go;
        }

        /// <summary>
        /// Mirror of SpawnNetworkObject: it reads the id list from offset 0 of identity_data and
        /// activates the remote identities with those ids.
        /// </summary>
        public GameObject SpawnRemoteNetworkObject(GameObject prefab, byte[] identity_data)
        {
            var go = Instantiate(prefab);
            m_container.InjectGameObject(go);
            var vi = new xde_types.vector_int();
            xde_types.xde_vector_int.deserialize(identity_data, ref vi, 0);
            XdeIdentity.ActivateRemoteIdentities(go, vi.data);
            return go;
        }

        #endregion dynamic xdebehaviour instantiation/destruction


        public bool ApplicationIsPaused {
            get { return applicationIsPaused; }
            set { applicationIsPaused = value; }
        }

        // Update is called once per frame
        void Update()
        {
            // Manual stepping happens only while paused and when the frame has time; with
            // Time.timeScale at 0, deltaTime is 0 and no step is made.
            if (applicationIsPaused && Time.deltaTime > 0.0f) {
                m_component.Manager.StepSimulation();
            }
        }

        /// <summary>
        /// The component writes its values only while the simulation is ACTIVE.
        /// </summary>
        public void WriteLMDValue() {
            if (SimulationState == SIMULATION_STATE.ACTIVE) {
                m_component.Write();
            }
        }

        /// <summary>
        /// Only in play mode with an ACTIVE simulation is LMDmax refreshed from the server;
        /// otherwise the local field is returned unchanged.
        /// </summary>
        public async Task<double> GetLMDValueAsync()
        {
            if (Application.isPlaying && SimulationState == SIMULATION_STATE.ACTIVE) {
                LMDmax = await m_component.ClientComponent.call_getLMDThresholdAsync();
            }
            return LMDmax;
        }

        /// <summary>
        /// Normalized NORTH vector
        /// </summary>
        public Vector3 North {
            // Puts the 2D north vector on the horizontal XZ plane, with a zero vector falling back
            // to (1,0): northVector (0,2) becomes (0,0,1).
            get {
                var v = (northVector.sqrMagnitude > 0) ? northVector.normalized : new UnityEngine.Vector2(1.0f, 0.0f);
                return new UnityEngine.Vector3(v.x, 0.0f, v.y);
            }
        }

        /// <summary>
        /// Earth orientation
        /// </summary>
        public Quaternion EarthRotation {
            // qZUpYUp turns +Z onto +Y, and qWorldYUp turns about the vertical so that +Z points
            // along north × up. With the default north (1,0,0) the cross product is (0,0,1), so
            // qWorldYUp is the identity and the result is only the Z-to-Y rotation.
            get {
                var north = North;
                var up = UnityEngine.Vector3.up;
                Quaternion qWorldYUp = UnityEngine.Quaternion.LookRotation(Vector3.Cross(north, up), up);
                Quaternion qZUpYUp = UnityEngine.Quaternion.FromToRotation(UnityEngine.Vector3.forward, UnityEngine.Vector3.up);
                return qWorldYUp * qZUpYUp;
            }
        }

        /// <summary>
        /// Null until the scene component has been injected.
        /// </summary>
        public XsmSceneManager Manager { get { if (m_component == null) return null; return m_component.Manager; } }
    }
}
