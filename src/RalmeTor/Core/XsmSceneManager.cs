/*
 * Runs a physics simulation hosted on a server, from loading through stepping to teardown. At
 * start, registered components get their client side built. The primary client then uploads meshes
 * and the scene, asks the server to create, configure and register components, starts or pauses
 * the run, and writes each component's state. Other clients skip the upload and wait until the
 * server reports components registered. Each tick pumps the client, performs a pending single
 * step, reads newly published component states and interpolates bodies. m_state and starting_state
 * gate what Tick, StartPhysic and StopPhysic do. Physics locks nest through a counter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using System.Threading.Tasks;
using System.Linq;
using xde.client.core;
using XdeNetwork;
using RalmeTor.Core.Utils;
using Collider = xde.client.core.Collider;

namespace RalmeTor.Core
{
    public class XsmSceneManager : IInitializable, ITickable, IDisposable
    {
        public delegate Task SimulationStartedHandler();
        public delegate Task SimulationEndedHandler();
        public delegate void SimulationLoadingHandler();
        public delegate Task PostconfigurationHandler();
        public delegate void LogPublisher(string value);

        public event SimulationStartedHandler SimulationStarted;
        public event SimulationEndedHandler SimulationEnded;
        public event SimulationLoadingHandler SimulationLoadingStart;
        public event SimulationLoadingHandler SimulationLoadingEnd;
        public event PostconfigurationHandler OnPostConfiguration;
        public event LogPublisher LogReport;
        /// <summary>
        /// The steps of a start (0 meshes uploaded, 1 components created, 2 configured, 3 written,
        /// 4 ended) and of a stop (5 stopped, 6 state applied, 7 components destroyed): each is
        /// reported at 0, then with the ratio done.
        /// </summary>
        public delegate void ProgressHandler(int step, float ratio);
        public event ProgressHandler Progress;

        /// <summary>
        /// FAILED is set at the start of CompleteServerStart and on any start failure, and it stays
        /// until a later step resets it. Tick only reads server state while this is DONE.
        /// </summary>
        enum STARTING_STATE { OFF, RUNNING, DONE, FAILED };

        [Inject]
        ClientConfig client_config;

        [Inject]
        XsmClient m_client;

        [Inject]
        XdeInterpolation m_interpolation;

        [Inject]
        XdeStopWatchManager m_watch_manager;

        [Inject]
        XdeAutoReduction m_auto_reduction;

        /// <summary>
        /// Creation, configuration and writing walk this list forward. Destruction walks it
        /// backward, so later components are destroyed first.
        /// </summary>
        List<Component.IUnityComponent> m_components = new List<Component.IUnityComponent>();

        XdeStopWatch m_read_watch;

        /// <summary>
        /// Zenject calls this after injection. The subscription is what makes a server connection
        /// set connected and possibly auto-start.
        /// </summary>
        [Inject]
        public void PostInject()
        {
            m_read_watch = new XdeStopWatch(m_watch_manager, "scene update");
            m_client.OnServerConnection += OnConnectedToServer;
        }

        public bool ServerOK
        {
            get { return m_client != null && m_client.serverOK; }
        }

        public xde.client.XdeClient Client
        {
            get { return m_client.client; }
        }

        public Dictionary<long, Component.IUnityComponent> ComponentMap
        {
            get
            {
                return componentMap;
            }
        }

        /// <summary>
        /// This is null until the first PrepareClientSide. It is keyed by each client component's
        /// id.
        /// </summary>
        Dictionary<long, Component.IUnityComponent> componentMap;
        /// <summary>
        /// This and colliderMap are replaced with empty maps at each start. Until the first start
        /// they are null, so registering or looking up before then throws.
        /// </summary>
        Dictionary<Body, XdeBody> bodyMap;
        Dictionary<Collider, XdeMeshCollider> colliderMap;

        XdeContactLaws contactLaws;
        
        float startPhyTime;

        public float StartingPhyTime
        {
            get { return startPhyTime; }
        }

        bool autoStart = true;
        [UnityEngine.Serialization.FormerlySerializedAs("slaveAutoStart")]
        bool replicaAutoStart = true;
        bool autoConnect = true;

        /// <summary>
        /// This is the nesting depth of LockPhysic calls. Only the 0 to 1 transition sends a lock
        /// to the server.
        /// </summary>
        int lockLevel = 0;
        /// <summary>
        /// StepSimulation sets this and Tick clears it after running one synchronous step.
        /// </summary>
        bool stepping;
        /// <summary>
        /// Only OnConnectedToServer sets this. StartPhysic refuses to run until it is true.
        /// </summary>
        bool connected = false;

        bool startInPausedMode = false;
        
        public bool dumpScene = false;
        public XdeStateSaver stateSaver;

        public void RegisterContactLaws(XdeContactLaws cl)
        {
            contactLaws = cl;
        }

        public void RegisterCollider(Collider ccoll, XdeMeshCollider xcoll)
        {
            // Dictionary.Add throws if the same collider is registered twice within one start.
            colliderMap.Add(ccoll, xcoll);
        }

        public void RegisterBody(Body cbody, XdeBody sbody)
        {
            bodyMap.Add(cbody, sbody);
        }

        public XdeMeshCollider GetCollider(Collider coll)
        {
            if (colliderMap.ContainsKey(coll))
                return colliderMap[coll];
            else
                return null;
        }

        public XdeBody GetBody(Body body)
        {
            if (bodyMap.ContainsKey(body))
                return bodyMap[body];
            else
                return null;
        }

        public int NumComponents
        {
            get { return m_components.Count; }
        }

        SIMULATION_STATE m_state = SIMULATION_STATE.INACTIVE;
        STARTING_STATE starting_state = STARTING_STATE.OFF;

        public bool AutoStart
        {
            get { return autoStart; }
            set { autoStart = value; }
        }

        [Obsolete("use ReplicaAutoStart")]
        public bool SlaveAutoStart
        {
            set { replicaAutoStart = value; }
        }
        public bool ReplicaAutoStart
        {
            set { replicaAutoStart = value; }
        }

        public bool AutoConnect
        {
            set { autoConnect = value; }
        }

        public bool StartInPausedMode
        {
            set { startInPausedMode = value; }
        }

        public SIMULATION_STATE SimulationState
        {
            get { return m_state; }
        }

        /// <summary>
        /// A component added after a start has no client side until the next start. Tick skips
        /// reading it meanwhile.
        /// </summary>
        public void RegisterComponent(Component.IUnityComponent c)
        {
            m_components.Add(c);
        }

        public void UnRegisterComponent(Component.IUnityComponent c)
        {
            m_components.Remove(c);
        }

        public void Initialize()
        {
            // This keeps Unity updating while the window is unfocused, so the server connection
            // keeps being serviced.
            Application.runInBackground = true;
            if (autoConnect)
                ConnectToServer();
        }

        public void ConnectToServer()
        {
            m_client.TryServerConnection();
        }

        bool isPrimary()
        {
            return client_config.isPrimary;
        }

        bool isReplica()
        {
            return client_config.isReplica;
        }

        /// <summary>
        /// Builds the client side in a fixed order: fresh maps, layers, cleared client, welder
        /// reset, kinematic reduction, then Create on every component before any Configure. This
        /// way configuration can see all created components. Components whose behaviour is
        /// generated skip Create and Configure but still get GenericConfigure.
        /// </summary>
        void PrepareClientSide()
        {
            try
            {
                colliderMap = new Dictionary<Collider, XdeMeshCollider>();
                bodyMap = new Dictionary<Body, XdeBody>();

                InitLayers();
            
                m_client.client.Clear();
                componentMap = new Dictionary<long, Component.IUnityComponent>(m_components.Count);

                Component.UCWeldableJoint.ResetWelder();

                m_auto_reduction.ResolveKinematicGraphReduction(true);

                foreach (var c in m_components)
                {
                    if (c.GetBehaviour() == null || !c.GetBehaviour().generated)
                        c.Create();
                }
                foreach (var c in m_components)
                {
                    if (c.GetBehaviour() != null)
                        c.GenericConfigure();
                    if (c.GetBehaviour() == null || !c.GetBehaviour().generated)
                        c.Configure();
                }

                foreach (var c in m_components)
                {
                    // The indexer overwrites, so if two components report the same id, the later
                    // one in the list wins.
                    var key = c.ICComponent.getId();
                    componentMap[key] = c;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                // The exception is logged and then rethrown, so StartPhysic's catch can mark the
                // start failed and clean up.
                throw e;
            }

            try {
                // Every XdeBody in the scene must have been injected. A single one without its
                // interface or client component aborts the whole start.
                var bodies = GameObject.FindObjectsOfType<XdeBody>();
                foreach (var x in bodies)
                {
                    if (x.BodyInterface == null || x.BodyClientComponent == null)
                    {
                        Debug.LogError("The body " + x.name + " was not injected", x);
                        throw new Exception("The body " + x.name + " was not injected");
                    }
                    x.BodyInterface.RegisterInterpolation();
                    
                }
                // This runs only after every body has registered its interpolation.
                XdeRigidBodyStateMap.FillBodyMap();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw e;
            }

        }

        void InitLayers()
        {
            // Layers are emptied first, so bodies registered in an earlier run don't linger before
            // each body re-registers.
            var layers = GameObject.FindObjectsOfType<XdeLayers>();
            foreach(var l in layers)
                l.ClearBodies();
            var bodies = GameObject.FindObjectsOfType<XdeBody>();
            foreach (var x in bodies)
                x.RegisterLayers();
        }

        /// <summary>
        /// Returns -1 if any mesh upload fails. Otherwise it returns whatever send_scene_to_server
        /// returns. Meshes from non-generated mesh components are uploaded smallest vertex count
        /// first.
        /// </summary>
        async  Task<int> UploadStartData()
        {
            DateTime start = DateTime.Now;
            List< Task> tasks = new List<Task>();
            // The trimesh clear shares the first wave's task list, so it is awaited together with
            // that wave.
            tasks.Add(Client.CLEAR_TRIMESHESAsync());

            List<Component.IMeshComponent> meshes = new List<Component.IMeshComponent>();
            foreach(var c in m_components)
            {
                if (c is Component.IMeshComponent && !c.GetBehaviour().generated)
                    meshes.Add(c as Component.IMeshComponent);
            }

            var slist = (from a in meshes orderby a.VertexCount select a).ToList();

            int meshPerWave = 200;
            
            int numCompute = 0;
            int numWaves = 0;
            foreach(var c in slist)
            {
                tasks.Add(c.UploadMesh(Client));
                numCompute++;
                // A wave is awaited once it holds more than meshPerWave uploads, that is 201. For
                // 450 meshes, waits happen after mesh 201, after mesh 402, and for the last 48,
                // giving 3 waves.
                if (numCompute > meshPerWave)
                {
                    try
                    {
                        // Task.WhenAll throws if any upload in the wave faulted. The catch turns
                        // that into the -1 result.
                        await Task.WhenAll(tasks);
                        tasks.Clear();
                        
                        numCompute = 0;
                        numWaves++;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.ToString());
                        if (LogReport != null)
                            LogReport(e.Message);
                        return -1;
                    }
                }
            }

            if (numCompute > 0)
            {
                try
                {
                    await Task.WhenAll(tasks);
                    numWaves++;
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                    if (LogReport != null)
                        LogReport(e.Message);
                    return -1;
                }
            }
            var span = DateTime.Now - start;
            Debug.Log("Mesh uploaded in " + span.TotalSeconds + " seconds in " + numWaves + " waves.");

            return await m_client.client.send_scene_to_server();
        }



        async System.Threading.Tasks.Task ConfigureServerComponents()
        {
            await m_client.client.CONFIGURE_COMPONENTSAsync();
        }

        async System.Threading.Tasks.Task CompleteServerStart()
        {
            // starting_state stays FAILED unless every step below finishes. That is the condition
            // CleanupFailedLoading checks.
            starting_state = STARTING_STATE.FAILED;

            // Contact-law registration is started here but not awaited, so it runs alongside the
            // steps below.
            if (contactLaws != null)
                contactLaws.ConfigureContactLaws();


            if (dumpScene)
            {
                await m_client.client.DUMPAsync();
            }
            if (OnPostConfiguration != null)
                await OnPostConfiguration();

            // The server is told to run or to pause. Either way, components are written and the
            // state becomes ACTIVE.
            if (!startInPausedMode)
            {
                await m_client.client.START_SIMULATIONAsync();
            }
            else
            {
                await m_client.client.PAUSE_SIMULATIONAsync();
            }

            Progress?.Invoke(3, 0);
            int written = 0;
            foreach (var c in m_components)
            {
                // The ratio is taken before the increment. With 4 components it reports 0, 0.25,
                // 0.5 and 0.75, and step 4 then reports 1.
                Progress?.Invoke(3, (float)written++ / m_components.Count);
                // Null entries are skipped but still counted in the ratio.
                if (c == null) continue;
                if (c.GetBehaviour() != null)
                {
                    c.Write();
                }
                else
                {
                    
                    Debug.LogError("A component of type " + c.GetType()?.ToString() + " was not properly unregistered. ");
                }
                
            }
            starting_state = STARTING_STATE.DONE;
            m_state = SIMULATION_STATE.ACTIVE;
            Progress?.Invoke(4, 1);
            if (SimulationStarted != null)
                await SimulationStarted();

            // The start time is recorded only after all SimulationStarted handlers have finished.
            startPhyTime = Time.realtimeSinceStartup;
            m_interpolation.InitPhyTimeStep();
        }

        /// <summary>
        /// Acts only in ACTIVE or FAILED. Calls in any other state do nothing. When the server is
        /// reachable, the primary stops it, optionally round-trips the saved state through memory
        /// and applies it, and resets reduction. Every client then destroys components in reverse
        /// order. The primary also unregisters components and clears the server scene.
        /// </summary>
        public async Task StopPhysic()
        {
            if (m_state == SIMULATION_STATE.ACTIVE)
            {
                Progress?.Invoke(5, 0);
                if (m_client.serverOK)
                {
                    if (isPrimary())
                    {
                        await m_client.client.STOP_SIMULATIONAsync();
                        Progress?.Invoke(5, 1);
                        Progress?.Invoke(6, 0);

                        if (XdeBehaviour.EnabledInHierarchy(stateSaver))
                        {
                            var sstate = await stateSaver.SaveStateToMemoryAsync("Stop physic");
                            var sstate2 = XdeStateSaver.LoadStateFromMemory(sstate);
                            XdeStateSaver.ApplyState(sstate2, true);
                        }
                        m_auto_reduction.ResetReduction();
                        Progress?.Invoke(6, 1);
                    }
                    starting_state = STARTING_STATE.OFF;
                    for (int i = m_components.Count - 1; i >= 0; i--)
                    {
                        // With 4 components, the ratios are 0, 0.25, 0.5 and 0.75 as i runs from 3
                        // down to 0.
                        Progress?.Invoke(7, (float)(m_components.Count - 1 - i) / m_components.Count);
                        m_components[i].Destroy();
                    }
                    
                    if (isPrimary())
                    {
                        await m_client.client.UNREGISTER_COMPONENTS();
                        if (await m_client.client.CLEAR_SCENEAsync() == -1)
                        {
                            Debug.LogError("Fail during component cleanup");
                            var cm = await m_client.client.GET_LAST_ERRORSAsync(true);
                            foreach (var m in cm.data)
                            {
                                if (LogReport != null) LogReport(m);
                                Debug.LogError(m);
                            }
                        }
                    }

                    // The local client side is cleared on every role once the server was
                    // reachable.
                    m_client.client.Clear();
                }
                else
                {
                    // With no server, only the local components are torn down.
                    starting_state = STARTING_STATE.OFF;
                    for (int i = m_components.Count - 1; i >= 0; i--)
                        m_components[i].Destroy();
                }
                m_state = SIMULATION_STATE.INACTIVE;
                if (SimulationEnded != null)
                    await SimulationEnded();
            }
            else if (m_state == SIMULATION_STATE.FAILED)
            {
                // A failed load was already torn down by CleanupFailedLoading, so only the state
                // and event remain.
                starting_state = STARTING_STATE.OFF;
                m_state = SIMULATION_STATE.INACTIVE;
                if (SimulationEnded != null)
                    await SimulationEnded();
            }
        }

        /// <summary>
        /// Acts only while loading with a failed start. It sets m_state to FAILED, which lets
        /// StartPhysic retry and StopPhysic reset to INACTIVE. Component destruction is wrapped in
        /// a physics lock and unlock.
        /// </summary>
        async Task CleanupFailedLoading()
        {
            if (m_state == SIMULATION_STATE.LOADING && starting_state == STARTING_STATE.FAILED)
            {
                m_state = SIMULATION_STATE.FAILED;
                if (SimulationLoadingEnd != null)
                    SimulationLoadingEnd();
                if (m_client.serverOK)
                {
                    if (isPrimary())
                    {
                        await m_client.client.STOP_SIMULATIONAsync();
                    }
                    starting_state = STARTING_STATE.OFF;
                    await LockPhysic(false);
                    for (int i = m_components.Count - 1; i >= 0; i--)
                       m_components[i].Destroy();
                    await UnlockPhysic();
                    if (isPrimary())
                    {
                        await m_client.client.CLEAR_SCENEAsync();
                    }
                }
                else
                {
                    starting_state = STARTING_STATE.OFF;
                }
            }
        }

        /// <summary>
        /// Fetches the server's last errors and sends each to LogReport and the Unity console.
        /// </summary>
        async Task logError()
        {
            var cm = await m_client.client.GET_LAST_ERRORSAsync(true);
            foreach (var m in cm.data)
            {
                if (LogReport != null) LogReport(m);
                Debug.LogError(m);
            }
        }

        /// <summary>
        /// Accepts only INACTIVE or FAILED and needs a connection. On the primary, each server
        /// stage that returns -1 logs the server errors, marks the start failed, cleans up and
        /// throws. Progress steps 0 to 2 bracket upload, create and configure.
        /// </summary>
        public async Task StartPhysic()
        {

            if (!(m_state == SIMULATION_STATE.INACTIVE || m_state == SIMULATION_STATE.FAILED))
                return;

            if (!connected)
            {
                Debug.LogWarning("Can't start simulation until connected to server");
                return;
            }

            // LOADING is set before any await, so a second call during loading returns at the
            // state check.
            m_state = SIMULATION_STATE.LOADING;

            if (SimulationLoadingStart != null)
                SimulationLoadingStart();

            try
            {
                PrepareClientSide();
            }
            catch(Exception e)
            {
                if (LogReport != null)
                    LogReport(e.Message);
                starting_state = STARTING_STATE.FAILED;
                await CleanupFailedLoading();
                throw new Exception("Failure during PrepareClient " + e?.ToString());
            }
            if (isPrimary())
            {
                Progress?.Invoke(0, 0);
                if (await UploadStartData() == -1)
                {
                    await logError();
                    starting_state = STARTING_STATE.FAILED;
                    await CleanupFailedLoading();
                    throw new Exception("Failure during Scene Upload");
                }
                Progress?.Invoke(0, 1);
                Progress?.Invoke(1, 0);
                if (await m_client.client.CREATE_COMPONENTSAsync() == -1)
                {
                    await logError();
                    starting_state = STARTING_STATE.FAILED;
                    await CleanupFailedLoading();
                    throw new Exception("Failure during Create");
                }
                Progress?.Invoke(1, 1);
                Progress?.Invoke(2, 0);
                if (await m_client.client.CONFIGURE_COMPONENTSAsync() == -1)
                {
                    await logError();
                    starting_state = STARTING_STATE.FAILED;
                    await CleanupFailedLoading();
                    throw new Exception("Failure during Configure");
                }
                Progress?.Invoke(2, 1);
                if (await m_client.client.REGISTER_COMPONENTS() == -1)
                {
                    await logError();
                    starting_state = STARTING_STATE.FAILED;
                    await CleanupFailedLoading();
                    throw new Exception("Failure during REGISTER_COMPONENTS");
                }

                await CompleteServerStart();
                if (SimulationLoadingEnd != null)
                    SimulationLoadingEnd();

                starting_state = STARTING_STATE.DONE;
                m_state = SIMULATION_STATE.ACTIVE;

            }
            else
            {
                // Non-primary clients yield each frame until the server reports components
                // registered. There is no timeout.
                while (!m_client.client.ComponentsRegistered)
                    await Task.Yield();

                starting_state = STARTING_STATE.DONE;
                m_state = SIMULATION_STATE.ACTIVE;
                // Here SimulationStarted is raised before SimulationLoadingEnd. The primary path
                // raises SimulationStarted inside CompleteServerStart, so it has the same order.
                if (SimulationStarted != null)
                    await SimulationStarted();
                if (SimulationLoadingEnd != null)
                    SimulationLoadingEnd();

            }
        }

        async Task OnConnectedToServer()
        {
            connected = true;
            Debug.Log("Connected to Phy server ");
            // autoStart governs the primary and replicaAutoStart governs every other client.
            if (autoStart && isPrimary())
                await StartPhysic();
            if (replicaAutoStart && !isPrimary())
                await StartPhysic();
        }

        public void Tick()
        {
            XsmUIDManager.Update();

            if (m_client.xsmClient == null)
                return;
            m_client.xsmClient.Update();

            // A step requested before the start completes stays pending and runs on the first tick
            // after starting_state becomes DONE.
            if (stepping && starting_state == STARTING_STATE.DONE)
            {
                Debug.Log("Stepping");

                if (m_client.serverOK)
                {
                    Task t = m_client.client.sync_step();
                    // This blocks the frame, pumping the client until the synchronous step task
                    // completes.
                    while (!t.IsCompleted)
                    {
                        m_client.xsmClient.Update();
                    }
                }
                stepping = false;
            }

            if (m_client.serverOK && starting_state == STARTING_STATE.DONE)
            {

                // Components are read and physics times updated only when new state arrived.
                // Interpolation time values advance every frame regardless.
                if (m_client.client.update_components_state())
                {
                    for (int i = 0; i < m_components.Count; i++)
                    {
                        // A component registered after the scene was sent has no client component, so no state.
                        if (m_components[i].ICComponent != null && m_components[i].ICComponent.Published)
                            m_components[i].Read();
                    }
                    m_interpolation.UpdatePhyTimes();
                }
                m_interpolation.UpdateTimeValues();

                foreach (var kv in bodyMap)
                {
                    // Each registered body interpolates, told whether its component's state is
                    // published.
                    kv.Value.BodyInterface.Interpolate(kv.Value.UnityComponent.ICComponent.Published);
                }
            }
        }

        public async Task<int> PauseSimulation()
        {
            int rv = 0;
            stepping = false;
            if (m_client.serverOK && isPrimary())
                rv = await m_client.client.PAUSE_SIMULATIONAsync();
            return rv;
        }

        public async Task<int> ResumeSimulation()
        {
            // Clearing this makes a later start run instead of pausing.
            startInPausedMode = false;
            stepping = false;
            int rv = 0;
            if (m_client.serverOK && isPrimary())
            {
                // During loading, resume is not sent and 0 is returned.
                if (SimulationState != SIMULATION_STATE.LOADING)
                    rv = await m_client.client.RESUME_SIMULATIONAsync();
            }
            return rv;
        }

        public int StepSimulation()
        {
            // Tick consumes this flag. See the check there.
            stepping = true;
            return 0;
        }

        public async Task<bool> LockPhysic(bool toplevel = false)
        {
            // With toplevel set, the call fails whenever any lock is already held.
            if (toplevel && lockLevel > 0) return false;
            int rv = 0;
            if (lockLevel == 0 && m_client.serverOK)
                rv = await m_client.client.LOCK_PHYSICAsync();
            // Without a server, rv stays 0, so the level still rises. A non-zero server reply
            // leaves the level unchanged and returns false. Two calls give level 2 with one server
            // request.
            if (rv == 0) lockLevel++;
            return rv == 0;
        }

        public async Task<int> UnlockPhysic()
        {
            // From level 2, the call only drops to 1 and returns 1. From level 1, or from 0, it
            // sends the unlock when the server is up and returns 0.
            if (lockLevel > 1)
            {
                lockLevel--;
            }
            else
            {
                if (m_client.serverOK)
                    await m_client.client.UNLOCK_PHYSICAsync();
                lockLevel = 0;
            }

            return lockLevel;
        }


        public void Dispose()
        {
            // Only the primary does any cleanup on dispose.
            if (!isPrimary()) return;

            if (m_state == SIMULATION_STATE.ACTIVE)
            {
                Task t = StopPhysic();
                int i = 0;
                while (!t.IsCompleted)
                {
                    // The 10000-iteration give-up applies only while starting_state is not OFF.
                    // StopPhysic sets OFF before destroying components, so after that the loop
                    // waits without limit.
                    if (starting_state != STARTING_STATE.OFF && i > 10000)
                    {
                        UnityEngine.Debug.LogError("Connection with the server seems lost. Aborting cleanup. We advise you to restart the server before starting a new simulation");
                        break;
                    }
                    m_client.client.XsmClient.Update();
                    i++;
                }
            }
            else
            {
                // Clamping to 1 makes the single UnlockPhysic below release the lock fully.
                lockLevel = Math.Min(1, lockLevel);
                if (lockLevel > 0)
                {
                    Task t = UnlockPhysic();
                    int i = 0;
                    while (!t.IsCompleted)
                    {
                        if (starting_state != STARTING_STATE.OFF && i > 10000)
                        {
                            UnityEngine.Debug.LogError("Connection with the server seems lost. Aborting cleanup. We advise you to restart the server before starting a new simulation");
                            break;
                        }
                        m_client.client.XsmClient.Update();
                        i++;
                    }
                }
            }
        }

        
    }
}
