/*
 * Records and replays remote input through a UCRemoteInputReplay component, with a
 * RemoteRecordDataHandler subclass supplying and receiving the raw byte data. Each public action
 * has an async void wrapper for UI or inspector calls and a Task version that awaits the
 * component. Every action does nothing while no data handler is assigned. The state field switches
 * to Playing before a replay starts and back to None after a stop. Update drives the component's
 * periodic work, keeping at most one OnUpdate task in flight.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Subclasses receive recorded bytes through OnRecord and return bytes from OnReplay, with a
    /// start hook for each mode and a frame count.
    /// </summary>
    public abstract class RemoteRecordDataHandler : MonoBehaviour
    {
        public abstract void OnStartRecord();

        public abstract void OnRecord(byte[] data);

        public abstract void OnStartReplay();

        public abstract byte[] OnReplay();

        public abstract int FrameCount();
    }

    public class XdeRemoteInputReplay : XdeBehaviour
    {
        [Inject]
        private UCRemoteInputReplay m_component;
        [SerializeField]
        public RemoteRecordDataHandler dataHandler;

        [Tooltip("Period between two recuperations of data from the server." +
            "A short period causes more frequent operation calls of short duration, " +
            " while a long period may introduce longer break - but more rarely")]
        public double recordPeriod = 0.01;//record every x seconds

        [Tooltip("Period between two sending of data to replay [seconds]." +
            "A short period will send more data (so the historic on the server side will be big) and can take some time, " +
            "A long period can create period during which the server side is waiting for data")]
        public double replayPeriod = 0.01;//replay every x seconds

        [Tooltip("Start recording as soon as the simulation starts")]
        public bool recordAtStartup = false;

        /// <summary>
        /// Shown read-only in the inspector; only the replay and stop methods of this class change
        /// it.
        /// </summary>
        [ReadOnly]
        public RecordState state = RecordState.None;

        [ReadOnly]
        public float replayCompletion;

        private Task component_udpate = null;

        [Inject]
        private void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public UCRemoteInputReplay Component { get { return m_component; } }

        public override IUnityComponent UnityComponent { get { return m_component; } }

        public async void StartRecording()
        {
            await StartRecordingAsync();
        }

        public async Task StartRecordingAsync()
        {
            if (dataHandler == null)
                return;
            // StartRecordingAsync leaves state as it is; only the stop and replay methods change
            // it.
            await m_component.StartRecordingAsync();
        }

        public async void StopRecording()
        {
            await StopRecordingAsync();
        }

        public async Task StopRecordingAsync()
        {
            if (dataHandler == null)
                return;
            await m_component.StopRecording();
            // State is reset only after the component has finished stopping, so it still reads its
            // old value while the stop is pending.
            state = RecordState.None;
        }

        public async void Replay(bool restore_configuration)
        {
            await ReplayAsync(restore_configuration);
        }

        public async Task ReplayAsync(bool restore_configuration)
        {
            if (dataHandler == null)
                return;
            // Set before the await, so it reads Playing while the replay is in progress.
            state = RecordState.Playing;
            await m_component.Replay(restore_configuration);
        }

        public async void ReplayPositions()
        {
            await ReplayPositionsAsync();
        }

        public async Task ReplayPositionsAsync()
        {
            if (dataHandler == null)
                return;
            state = RecordState.Playing;
            await m_component.ReplayPositions();
        }

        public async void StopReplay()
        {
            await StopReplayAsync();
        }

        public async Task StopReplayAsync()
        {
            if (dataHandler == null)
                return;
            await m_component.StopReplay();
            state = RecordState.None;
        }

        void Update()
        {
            // A new OnUpdate task starts only after the previous one has been cleared, so the
            // component's update work never overlaps with itself across frames.
            if (m_component != null && dataHandler != null)
                if (component_udpate == null)
                    component_udpate = m_component.OnUpdate();
            // Finished tasks are dropped here so the next frame can start another; a task started
            // this frame that has already completed is cleared at once.
            if (component_udpate != null && component_udpate.IsCompleted)
                component_udpate = null;
        }
    }
}
