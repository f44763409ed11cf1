/*
 * Connects the Unity scene behaviour to the simulation's scene component and its scene manager.
 * RegisterBehaviour must run first: it stores the behaviour, copies the start and dump flags into
 * the manager, registers this component and subscribes to manager events. Configure then copies
 * physics parameters such as timestep, gravity, solver and contact settings into the component,
 * and Write updates only the LMD maximum each cycle. Manager events move the behaviour's
 * simulation state through ACTIVE, INACTIVE, LOADING and FAILED, while the remaining methods
 * forward physics start and stop and material or contact-law registration.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using xde.unity.math;
//---- remote ICC ---
using xde.client;

namespace RalmeTor.Core.Component
{
    public class UCScene : UnityComponent<xde.client.core.Scene, XdeScene>
    {
        //Public Properties
        public XsmSceneManager Manager
        {
            get { return m_manager; }
        }

        public SIMULATION_STATE SimulationState
        {
            // Reads the manager's state, not the behaviour's, which is what OnLoadSimEnd compares
            // against.
            get { return m_manager.SimulationState; }
        }

        public void RegisterBehaviour(XdeScene scene)
        {
            // The behaviour must be stored before RegisterEvents, which binds this behaviour's
            // PostConfigure to the manager.
            m_behaviour = scene;
            m_manager.AutoStart = m_behaviour.autoStart;
            m_manager.ReplicaAutoStart = m_behaviour.replicaAutoStart;
            m_manager.dumpScene = m_behaviour.dumpScene;
            m_manager.RegisterComponent(this);
            RegisterEvents();
        }
        public void SetStateSaver(XdeStateSaver stateSaver)
        {
            m_manager.stateSaver = stateSaver;
        }
        //------------------------------------------

        //--------------------------------------------------------------------------
        public void RegisterEvents()
        {
            // Each handler is wrapped in a new delegate; UnregisterEvents can still remove them
            // because delegates compare equal by target and method.
            if (m_manager is not null)
            {
                //Subscribe sceneManager events
                m_manager.OnPostConfiguration += new XsmSceneManager.PostconfigurationHandler(m_behaviour.PostConfigure);
                m_manager.SimulationStarted += new XsmSceneManager.SimulationStartedHandler(OnStartSim);
                m_manager.SimulationEnded += new XsmSceneManager.SimulationEndedHandler(OnStopSim);
                m_manager.SimulationLoadingStart += new XsmSceneManager.SimulationLoadingHandler(OnLoadSim);
                m_manager.SimulationLoadingEnd += new XsmSceneManager.SimulationLoadingHandler(OnLoadSimEnd);
            }
        }
        //--------------------------------------------------------------------------
        public void UnregisterEvents()
        {
            // Removes handlers in reverse order; PostConfigure is removed only while the behaviour
            // exists, since that delegate needs its instance.
            if (m_manager is not null)
            {
                //Unsubscribe sceneManager events
                m_manager.SimulationLoadingEnd -= new XsmSceneManager.SimulationLoadingHandler(OnLoadSimEnd);
                m_manager.SimulationLoadingStart -= new XsmSceneManager.SimulationLoadingHandler(OnLoadSim);
                m_manager.SimulationEnded -= new XsmSceneManager.SimulationEndedHandler(OnStopSim);
                m_manager.SimulationStarted -= new XsmSceneManager.SimulationStartedHandler(OnStartSim);
                if (m_behaviour != null)
                {
                    m_manager.OnPostConfiguration -= new XsmSceneManager.PostconfigurationHandler(m_behaviour.PostConfigure);
                }
            }
        }

        public override void Configure()
        {
            // The instance ID suffix keeps names distinct when two scene objects share a name, so
            // two objects both called World get different scene names.
            m_icc.p_name = m_behaviour.name + "_scene_" + m_behaviour.GetInstanceID();
            m_icc.p_timestep = m_behaviour.timeStep;
            xde.unity.math.Quaterniond xde_earth_rot = xde.unity.math.Quaterniond.CastAndNormalize(m_behaviour.EarthRotation);
            // Fixed axes: Y is up, X and Z are horizontal, and frames are left-handed, matching
            // Unity's coordinate convention.
            m_icc.p_vertical_direction_up = Vector3.up;
            m_icc.p_earth_rotation = xde_earth_rot;
            m_icc.p_first_horizontal_direction = Vector3.right;
            m_icc.p_second_horizontal_direction = Vector3.forward;
            m_icc.p_frames_are_left_handed = true;
            m_icc.p_gravity = m_behaviour.gravity;
            // The largest numeric value of the solver enum is the valid upper bound; if the enum
            // ran from 0 to 2, an engine value of 5 would log an error and fall back to LMD.
            int maxCollisionSolver = Enum.GetValues(typeof(xde_types.core.collision_solver)).Cast<int>().Max();
            if((int)m_behaviour.engine > maxCollisionSolver)
            {
                Debug.LogError($"The engine specified is not valid ({m_behaviour.engine}). Using LMD instead.");
                m_icc.p_CollisionEngine = xde_types.core.collision_solver.LMD;
            }
            else
            {
                m_icc.p_CollisionEngine = m_behaviour.engine;
            }
            m_icc.p_LMDmax = m_behaviour.LMDmax;
            m_icc.p_angle_tolerance = m_behaviour.angleTolerance;
            m_icc.p_voxel_size = m_behaviour.voxelSize;
            m_icc.p_contact_monitoring = m_behaviour.contactMonitoring;
            m_icc.p_embedded = m_behaviour.embedded;
            m_icc.p_contact_restitution_mode = m_behaviour.contactMode;
            m_icc.p_uc_relaxation_factor = m_behaviour.ucRelaxationFactor;
            m_icc.p_contact_penalty_stiffness = m_behaviour.contactPenaltyStiffness;
            m_icc.p_gauss_seidel_tolerance = m_behaviour.gaussSeidelTolerance;
            m_icc.p_gauss_seidel_min_iter = m_behaviour.gaussSeidelMinIter;
            m_icc.p_gauss_seidel_max_iter = m_behaviour.gaussSeidelMaxIter;
            m_icc.p_fdvr_factor = m_behaviour.fdvrFactor;
            m_icc.p_persistence_subfolder = m_behaviour.PersistenceSceneSubFolder;
            m_icc.p_direct_solver_flag = m_behaviour.directSolverType;
            m_icc.p_limiter_mode = m_behaviour.limiter;
            m_icc.p_enable_temporal_coherency = m_behaviour.enableTemporalCoherency;
            m_icc.p_use_velocity_monitoring = m_behaviour.enableRigidBodyVelocityMonitoring;
            m_icc.p_linear_velocity_threshold = m_behaviour.linearVelocityThreshold;
            m_icc.p_angular_velocity_threshold = m_behaviour.angularVelocityThreshold;
            m_icc.p_autosleep = m_behaviour.enableAutoSleep;
            m_icc.p_auto_sleep_threshold = m_behaviour.autoSleepThreshold;
            var threshold = m_behaviour.LMDThreshold;
            // A zero timestep only produces a warning; configuration still completes.
            if (m_behaviour.timeStep == 0) Debug.LogWarning("XdeScene : timeStep=0, physicalized objects will stay idle", m_behaviour);
        }

        /// <summary>
        /// Only the LMD maximum is resent after configuration; every other scene setting keeps the
        /// value Configure gave it.
        /// </summary>
        public override void Write()
        {
            //Write LMDMax
            m_icc.write_lmd_max(m_behaviour.LMDmax); 
        }

        public Task OnStartSim()
        {
            // Returns a completed task so the method fits the manager's started and ended handler
            // types.
            m_behaviour.SetSimulationState(SIMULATION_STATE.ACTIVE);
            return Task.FromResult(0);
        }

        public Task OnStopSim()
        {
            m_behaviour.SetSimulationState(SIMULATION_STATE.INACTIVE);
            return Task.FromResult(0);
        }

        public void OnLoadSim()
        {
            m_behaviour.SetSimulationState(SIMULATION_STATE.LOADING);
        }

        public void OnLoadSimEnd()
        {
            // Only a FAILED manager state is copied; otherwise this handler leaves the behaviour's
            // state as it was, for example LOADING from OnLoadSim.
            if(SimulationState == SIMULATION_STATE.FAILED)
            {
                m_behaviour.SetSimulationState(SIMULATION_STATE.FAILED);
            }
        }

        /// <summary>
        /// Physics start and stop go through the manager, not through the scene component.
        /// </summary>
        public async Task StartPhysic()
        {
            await m_manager.StartPhysic();
        }
        public async Task StopPhysic()
        {
            await m_manager.StopPhysic();
        }
        public async Task RegisterMaterial(string mat)
        {
            await m_icc.call_add_contact_materialAsync(mat);
        }
        public async Task RegisterContactLaw(xde_types.core.contact_law law)
        {
            await m_icc.call_add_contact_lawAsync(law);
        }
    }
} //end namespace RalmeTor.Core.Component
