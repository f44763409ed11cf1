/*
 * Connects a Unity input-replay behaviour to a local input recorder on the client, setting the
 * start-up recording state in Configure and forwarding record, replay, save and load commands.
 * While the behaviour is Playing, each Read polls replay progress and stops the replay once it
 * reaches 1.
 */
using System.Threading.Tasks;
using xde.client.core;
using xde.unity.math;
using UnityEngine;

namespace RalmeTor.Core.Component
{ 

    public class UCInputReplay : UnityComponent<LocalInputRecorder, XdeInputReplay>
    {
        /// <summary>
        /// Set by Replay and ReplayPositions so the first Read after a replay starts ignores a
        /// progress of 1 instead of stopping the new replay at once; that Read then clears it.
        /// </summary>
        bool skipNextCompletionReport=false;

        public override void Configure()
        {
            m_icc.p_record_at_startup = m_behaviour.recordAtStartup;
            m_behaviour.state = m_behaviour.recordAtStartup ? RecordState.Recording : RecordState.None;
        }

        public override void Read()
        {
            if (m_behaviour.state == RecordState.Playing)
            {
                float progress = 0;
                m_icc.read_replay_completion(ref progress);
                if (progress == 1 && !skipNextCompletionReport) {
                    UnityEngine.Debug.Log("End of recorded data");
                    m_behaviour.StopReplay();
                }
                skipNextCompletionReport = false;
                // Progress is a fraction and replayCompletion a percentage, e.g. 0.25 becomes 25.
                m_behaviour.replayCompletion = 100 * progress;
            }
        }

        public async Task StartRecording()
        {
            await m_icc.call_startRecordingAsync();
        }

        public async Task StopRecording()
        {
            await m_icc.call_stopRecordingAsync();
        }

        public async Task Replay(bool restore_configuration)
        {
            skipNextCompletionReport = true;
            await m_icc.call_replayAsync(restore_configuration);
        }

        public async Task ReplayPositions()
        {
            skipNextCompletionReport = true;
            await m_icc.call_replayPositionAsync();
        }

        public async Task StopReplay()
        {
            await m_icc.call_stopRecordingAsync();
        }

        /// <summary>
        /// Both file methods always return 0 once the client call finishes.
        /// </summary>
        public async Task<int> SaveReplayData(string path)
        {
            await m_icc.call_saveReplayDataAsync(path);
            return 0;
        }

        public async Task<int> LoadReplayData(string path)
        {
            await m_icc.call_loadReplayDataAsync(path);
            return 0;
        }

    }
}
