/*
 * Scene-side trajectory player that passes play, pause, stop, loop, smoothing and load requests to
 * an injected UCRobotArticularTrajectoryPlayer and mirrors the outcome in its own fields. Zenject
 * calls Register after injection; it attaches the behaviour to the component when enabled and
 * subscribes to the scene manager's start and end events, which OnDestroy removes. Play, pause,
 * stop and load calls do nothing unless HasComponent is true, meaning both the component and its
 * client object exist. The async void wrappers give fire-and-forget entry points to the Task
 * methods. It can also copy a stored keypoint into the initial positions of a robot chain.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using xde.client.robots;
using RalmeTor.Core;
using Zenject;
using RalmeTor.Robots.Component;

namespace RalmeTor.Robots
{
    [AddComponentMenu("XDE/Robots/Xde Trajectory Player")]
    public class XdeRobotArticularTrajectoryPlayer : XdeBehaviour
    {
        [Inject]
        private XsmSceneManager m_manager;
        [Inject]
        private UCRobotArticularTrajectoryPlayer m_component;

        public override Core.Component.IUnityComponent UnityComponent => m_component;

        /// <summary>
        /// Zenject runs this [Inject] method once fields are injected. It registers with the
        /// component only when enabled in the hierarchy, but it subscribes to simulation events in
        /// every case.
        /// </summary>
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }

            RegisterEvents();
        }


        /// <summary>
        /// Removes the handlers added in RegisterEvents, so the scene manager stops calling a
        /// destroyed player.
        /// </summary>
        protected void OnDestroy()
        {
            UnregisterEvents();
        }

        public void RegisterEvents()
        {
            if (m_manager != null)
            {
                m_manager.SimulationStarted += OnSimulationStarted;
                m_manager.SimulationEnded += OnSimulationStopped;
            }
        }

        public void UnregisterEvents()
        {
            if (m_manager != null)
            {
                m_manager.SimulationStarted -= OnSimulationStarted;
                m_manager.SimulationEnded -= OnSimulationStopped;
            }
        }

        /// <summary>
        /// At simulation start isPlaying takes the value of enableAtStartup. No request is sent to
        /// the component here.
        /// </summary>
        public async Task OnSimulationStarted()
        {
            isPlaying = enableAtStartup;
            await Task.FromResult(0);
        }

        public async Task OnSimulationStopped()
        {
            // Both flags are cleared when the simulation ends, whatever state playback was in.
            isPlaying = isPaused = false;
            await Task.FromResult(0);
        }

        /// <summary>
        /// Keypoints are chosen by index in SetRobotInitialPositionAsKeypoint. Each one's positions
        /// hold the DOFs of the whole robot chain, laid out in depth-first order.
        /// </summary>
        public List<RobotKeypoint> keypoints = new List<RobotKeypoint>();

        [Header("Options")]
        public bool enableAtStartup = true;

        /// <summary>
        /// Hidden from the inspector and changed only through EnableLoop, so the component receives
        /// every change.
        /// </summary>
        [SerializeField, HideInInspector]
        private bool loopEnabled = true;
        public bool LoopEnabled => loopEnabled;

        async public void EnableLoop(bool value)
        {
            await EnableLoopAsync(value);
        }

        /// <summary>
        /// The flag is stored even without a component. It is forwarded only when m_component is
        /// set, and the client object is not checked here.
        /// </summary>
        async public Task EnableLoopAsync(bool value)
        {
            loopEnabled = value;
            if (m_component != null) await m_component.EnableLoop(value);
        }

        [SerializeField, HideInInspector]
        private bool smoothingEnabled = false;
        public bool SmoothingEnabled => smoothingEnabled;

        async public void EnableSmoothing(bool value)
        {
            await EnableSmoothingAsync(value);
        }

        async public Task EnableSmoothingAsync(bool value)
        {
            smoothingEnabled = value;
            if (m_component != null) await m_component.EnableSmoothing(value);
        }

        void OnEnable()
        {
        }

        public XdeRobotPDController controller;
        [Header("Sources")]
        public XdeRobotArticularTrajectoryRecorder recorder;
        public string filename;

        [ReadOnly]
        public bool isPlaying;

        [ReadOnly]
        public bool isPaused;

        public async void Play()
        {
            await PlayAsync();
        }

        /// <summary>
        /// The flags change only after the component's Play completes. If that call throws, they
        /// keep their previous values.
        /// </summary>
        public async Task PlayAsync()
        {
            if (HasComponent)
            {
                await m_component.Play();
                isPlaying = true;
                isPaused = false;
            }

        }

        public async void Pause()
        {
            await PauseAsync();
        }

        /// <summary>
        /// Pausing sets isPaused but leaves isPlaying true. A later PlayAsync clears isPaused.
        /// </summary>
        public async Task PauseAsync()
        {
            if (HasComponent)
            {
                await m_component.Pause();
                isPaused = true;
            }
        }

        public async void Stop()
        {
            await StopAsync();
        }

        public async Task StopAsync()
        {
            if (HasComponent)
            {
                await m_component.Stop();
                isPaused = isPlaying = false;
            }
        }

        [HideInInspector]
        [ReadOnly]
        public int index;

        [HideInInspector]
        [ReadOnly]
        public int total;

        [HideInInspector]
        [ReadOnly]
        public double timing;

        [HideInInspector]
        [ReadOnly]
        public double duration;

        public async void LoadRecordedTrajectory()
        {
            await LoadRecordedTrajectoryAsync(recorder);
        }

        /// <summary>
        /// Returns false without a component, otherwise whatever the component reports. The data
        /// argument may be a different recorder from the recorder field.
        /// </summary>
        public async Task<bool> LoadRecordedTrajectoryAsync(XdeRobotArticularTrajectoryRecorder data)
        {
            var result = HasComponent;
            if (result)
            {
                result = await m_component.LoadRecordedTrajectoryAsync(data);
            }
            return result;
        }

        public async void SetKeypoints()
        {
            await SetKeypointsAsync();
        }

        public async Task<bool> SetKeypointsAsync()
        {
            var result = HasComponent;
            if (result)
            {
                result = await m_component.SetKeypoints();
            }
            return result;
        }


        public async Task<bool> LoadTrajectoryAsync(String file)
        {
            var result = HasComponent;
            if (result)
            {
                result = await m_component.LoadTrajectoryAsync(file);
            }
            return result;
        }


        /// <summary>
        /// Walks the robot and its runtime child robots depth-first. Each robot gets a NumDofs-long
        /// slice of positions starting at start, and the method returns how many values the whole
        /// subtree used. Example: a 6-DOF arm with a 2-DOF gripper child, starting at 0. The arm
        /// takes [0..5], the gripper is called with start 6 and takes [6..7] and returns 2, so the
        /// arm returns 8 - 0 = 8.
        /// </summary>
        int SetRobotInitialPositionAsKeypoint(XdeRobot robot, double[] positions, int start)
        {
            if (robot == null)
            {
                // A missing robot consumes no values, so siblings that follow keep their offsets.
                return 0;
            }
            int startaux = start;
            int numDofs = robot.NumDofs;
            // GetRange throws if positions holds fewer than start + NumDofs entries.
            robot.InitialPosition = new List<double>(positions).GetRange(start, robot.NumDofs).ToArray();
            // Copy the value from the position controller
            if (robot.GetComponent<XdeRobotPDController>() != null)
            {
                // The PD controller resyncs and takes the new initial position as its desired
                // position.
                robot.GetComponent<XdeRobotPDController>().CopyInitialPosition();
            }
            else
            {
                Debug.LogWarning("[" + name + "] Xde Trajectory Player: robot " + robot.name + " does not have a PD controller", this);
            }
            start += numDofs;
            foreach (XdeRobot.RuntimeConnection connection in robot.semanticLayer.runtimeConnections)
            {
                // Each child starts where the previous slice ended, because start grows after
                // every recursive call.
                start += SetRobotInitialPositionAsKeypoint(connection.childRobot, positions, start);
            }
            // The difference from the entry offset is the count used by this robot and all its
            // descendants.
            return start - startaux;
        }

        /// <summary>
        /// Logs an error and returns when there is no controller or the index is out of range.
        /// Otherwise it applies the keypoint to the controller's robot chain starting at offset 0.
        /// </summary>
        public void SetRobotInitialPositionAsKeypoint(int keypointIndex)
        {
            if (controller == null)
            {
                Debug.LogError("Unable to set the initial position: no valid controller", this);
                return;
            }
            if (keypointIndex < 0 || keypointIndex >= keypoints.Count)
            {
                Debug.LogError($"Unable to set the initial position: the desired index {keypointIndex} is invalid (num keypoints {keypoints.Count}) ", this);
                return;
            }
            SetRobotInitialPositionAsKeypoint(controller.robot, keypoints[keypointIndex].positions, 0);
        }

        /// <summary>
        /// False when the injected component or its client object is missing.
        /// </summary>
        private bool HasComponent => m_component != null && m_component.ClientComponent != null;

        /// <summary>
        /// When the component is reset in the editor, picks up the PD controller on the same
        /// GameObject.
        /// </summary>
        void Reset()
        {
            controller = GetComponent<XdeRobotPDController>();
        }

        /// <summary>
        /// Fills controller only when it is unset, so a reference assigned in the inspector is
        /// kept.
        /// </summary>
        void Awake()
        {
            if (controller == null)
            {
                controller = GetComponent<XdeRobotPDController>();
            }
        }

        /// <summary>
        /// One stored sample. Only positions is read in this class.
        /// </summary>
        [Serializable]
        public struct RobotKeypoint
        {
            public double timing;
            public double[] positions;
            public double[] velocities;
        }
    }
}
