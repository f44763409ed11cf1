/*
 * Drives recording and replay of simulation input through an injected UCInputReplay and mirrors
 * progress in a read-only state field. Each operation has an async Task method, which awaits the
 * component and updates state only after that call completes. Each also has an async void wrapper
 * that awaits it, for callers that cannot await; the caller never sees exceptions from those
 * wrappers. Save and load pass the path straight through and return the component's integer
 * result.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    public class XdeInputReplay : XdeBehaviour
    {
        [Inject]
        UCInputReplay m_component;

        [Tooltip("Start recording as soon as the simulation starts")]
        public bool recordAtStartup;

        /// <summary>
        /// Changed only by the methods below and only after their component call finishes, so a
        /// call that throws leaves it as it was.
        /// </summary>
        [ReadOnly]
        public RecordState state;
        [ReadOnly]
        public float replayCompletion;

        /// <summary>
        /// Registration with the component happens only when this behaviour is enabled in the
        /// hierarchy.
        /// </summary>
        [Inject]
        private void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        public UCInputReplay Component
        {
            get { return m_component; }
        }

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public async void StartRecording()
        {
            await StartRecordingAsync();
        }

        public async Task StartRecordingAsync()
        {
            await m_component.StartRecording();
            state = RecordState.Recording;
        }

        public async void StopRecording()
        {
            await StopRecordingAsync();
        }

        public async Task StopRecordingAsync()
        {
            await m_component.StopRecording();
            state = RecordState.None;
        }

        public async void Replay(bool restore_configuration)
        {
            await ReplayAsync(restore_configuration);
        }

        /// <summary>
        /// Both replay variants set state to Playing, and StopReplayAsync returns it to None.
        /// </summary>
        public async Task ReplayAsync(bool restore_configuration)
        {
            await m_component.Replay(restore_configuration);
            state = RecordState.Playing;
        }

        public async void ReplayPositions()
        {
            await ReplayPositionsAsync();
        }

        public async Task ReplayPositionsAsync()
        {
            await m_component.ReplayPositions();
            state = RecordState.Playing;
        }

        public async void StopReplay()
        {
            await StopReplayAsync();
        }

        public async Task StopReplayAsync()
        {
            await m_component.StopReplay();
            state = RecordState.None;
        }

        /// <summary>
        /// Returns the integer the component reports for this path; this class does not interpret
        /// it.
        /// </summary>
        public async Task<int> SaveReplayDataAsync(string path)
        {
            return await m_component.SaveReplayData(path);
        }

        public async Task<int> LoadReplayDataAsync(string path)
        {
            return await m_component.LoadReplayData(path);
        }
    }
}
