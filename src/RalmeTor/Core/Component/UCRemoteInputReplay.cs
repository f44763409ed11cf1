/*
 * Records and replays remote input between a remote recorder component and the behaviour's data
 * handler, switching on m_behaviour.state. While recording, OnUpdate pulls recorded data every
 * recordPeriod seconds of stopwatch time and passes it to the handler. StopRecording flushes the
 * rest and compares frame counts. Replay and ReplayPositions prefill the remote buffer under the
 * physics lock. After that, OnUpdate pushes one chunk per elapsed replayPeriod, and Read reports
 * completion and sets the state back to None at the end.
 */
using System;
using System.IO;


using System.Threading.Tasks;
using UnityEngine;
using xde.client;

using xde.client.core;
using xde_types;
using System.Diagnostics;
using xde.unity.utils;

namespace RalmeTor.Core.Component
{
	public class UCRemoteInputReplay : UnityComponent<RemoteInputRecorder, XdeRemoteInputReplay>
    {
        [ReadOnlyAttribute] public RecordState state = RecordState.None;
        /// <summary>
        /// chrono measures time since recording or replay began. lastElapsed is the stopwatch time,
        /// in milliseconds, up to which data has been pulled or pushed.
        /// </summary>
        Stopwatch chrono = new Stopwatch();
        /// <summary>
        /// Set when a replay starts, so the next Read ignores a completion value of 1 instead of
        /// ending the new replay at once.
        /// </summary>
        bool skipNextCompletionReport = false;
        long lastElapsed = 0;

        XdeScene scene;
        public override void Create()
        {
            base.Create();
            // The scene supplies timeStep for the replay prefill and the post-configure event used
            // for recording at startup.
            scene = GameObject.FindObjectOfType<XdeScene>();
        }

        public override void Configure()
        {
            m_icc.p_record_at_startup = m_behaviour.recordAtStartup;
            // With recording at startup, recording begins once the scene raises its post-configure
            // event rather than during Configure.
            if (m_icc.p_record_at_startup)
                scene.OnScenePostConfigure += StartRecordingInternalAsync;
        }
        public async Task OnUpdate()
        {
            
            if (m_behaviour.state == RecordState.Recording)
            {
                long currentElapsed = chrono.ElapsedMilliseconds;
                // recordPeriod is in seconds. For example, 0.5 gives a pull once more than 500 ms
                // have passed since the last one.
                if (currentElapsed - lastElapsed > m_behaviour.recordPeriod * 1000)
                {
                    m_behaviour.dataHandler.OnRecord(await m_icc.call_getRecordedDataAsync());
                    lastElapsed = currentElapsed;
                }
            }
            if (m_behaviour.state == RecordState.Playing)
            {
                bool pushValid = true;
                long currentElapsed = chrono.ElapsedMilliseconds;
                long replayPeriodMs = (long)(m_behaviour.replayPeriod * 1000);
                // Catch-up loop: lastElapsed advances by whole periods rather than jumping to now,
                // so each missed period gets one push. With a 100 ms period, lastElapsed 200 and
                // now 450, it pushes at 300 and 400 and then stops. It also stops early when
                // AddReplayData reports no more data.
                if (currentElapsed > lastElapsed + replayPeriodMs)
                {
                    do
                    {
                        pushValid = await AddReplayData();
                        lastElapsed += (long)(m_behaviour.replayPeriod * 1000);
                    } while (currentElapsed > lastElapsed + replayPeriodMs && pushValid);
                }
            }
            
        }
        public override void Read()
        {
            if(m_behaviour.state == RecordState.Playing)
            {
                float completion = 0;
                m_icc.read_replay_completion(ref completion);
                // Completion runs from 0 to 1 and is shown to the user as a percentage. Reaching 1
                // ends playback unless this is the first Read after a replay start.
                if (completion == 1 && !skipNextCompletionReport)
                {
                    UnityEngine.Debug.Log("End of recorded data");
                    m_behaviour.state = RecordState.None;
                }
                skipNextCompletionReport = false;
                m_behaviour.replayCompletion = completion * 100;
            }
        }
        public async Task StartRecordingAsync()
        {
            await StartRecordingInternalAsync();
        }
        private async Task StartRecordingInternalAsync()
        {
            m_behaviour.state = RecordState.Recording;
            m_behaviour.dataHandler.OnStartRecord();
            // The stopwatch starts only after the remote side confirms the start. It is not reset
            // here; StopRecording resets it.
            await m_icc.call_startRecordingAsync();
            chrono.Start();
            lastElapsed = 0;
        }

        public async Task StopRecording()
        {
            // The lock is held while the last data is pulled and recording is stopped. The finally
            // releases it even if a remote call throws.
            await m_manager.LockPhysic();
            try
            {
                if(m_behaviour.state == RecordState.Recording)
                {
                    m_behaviour.dataHandler.OnRecord(await m_icc.call_getRecordedDataAsync());
                }
                int remoteFrameCount = await m_icc.call_stopRecordingAsync();
                int localFrameCount = m_behaviour.dataHandler.FrameCount();
                // A frame-count mismatch is only logged; recording still ends normally.
                if (localFrameCount != remoteFrameCount)
                    UnityEngine.Debug.LogWarning("Some frames were lost during recorded: received " + localFrameCount + " / " + remoteFrameCount);
            }
            finally
            {
                await m_manager.UnlockPhysic();
            }
            chrono.Reset();

        }
        public async Task Replay(bool restore_configuration)
        {
            m_behaviour.dataHandler.OnStartReplay();
            lastElapsed = 0;
            chrono.Reset();
            chrono.Start();
            skipNextCompletionReport = true;
            
            bool validDataHandler = true;
            
            await m_manager.LockPhysic();
            try
            {
                await m_icc.call_clearReplayDataAsync();
                // The prefill covers one replay period of simulation steps plus one. For example,
                // replayPeriod 0.1 s with timeStep 0.01 s gives about 11 calls, and a non-positive
                // period falls back to 1000. Each prefilled chunk advances lastElapsed by one
                // period, so OnUpdate resumes after them.
                int numInitialCalls = (m_behaviour.replayPeriod <= 0) ? 1000 : (int)(m_behaviour.replayPeriod / scene.timeStep) + 1;
                for (int i = 0; i < numInitialCalls && validDataHandler; ++i)
                {
                    validDataHandler = await AddReplayData();
                    lastElapsed += (long)(m_behaviour.replayPeriod * 1000);
                }
                // The frame count is read after the prefill and sent with the replay request.
                await m_icc.call_replayAsync(restore_configuration, m_behaviour.dataHandler.FrameCount());
            }
            finally
            {
                await m_manager.UnlockPhysic();
            }
        }

        /// <summary>
        /// Same prefill as Replay, but it starts a position-only replay that takes no restore flag.
        /// </summary>
        public async Task ReplayPositions()
        {
            m_behaviour.dataHandler.OnStartReplay();
            lastElapsed = 0;
            chrono.Reset();
            chrono.Start();
            skipNextCompletionReport = true;

            bool validDataHandler = true;

            await m_manager.LockPhysic();
            try
            {
                await m_icc.call_clearReplayDataAsync();
                int numInitialCalls = (m_behaviour.replayPeriod <= 0) ? 1000 : (int)(m_behaviour.replayPeriod / scene.timeStep) + 1;
                for (int i = 0; i < numInitialCalls && validDataHandler; ++i)
                {
                    validDataHandler = await AddReplayData();
                    lastElapsed += (long)(m_behaviour.replayPeriod * 1000);
                }
                await m_icc.call_replayPositionAsync(m_behaviour.dataHandler.FrameCount());
            }
            finally
            {
                await m_manager.UnlockPhysic();
            }
        }
        public async Task StopReplay()
        {
            
            await m_icc.call_stopReplayAsync();
            
        }

        /// <summary>
        /// Returns false unless the state is already Playing, so the caller must set Playing before
        /// starting a replay or nothing is pushed. Any exception from the handler or the remote
        /// call is treated as end of data, which stops the prefill and catch-up loops.
        /// </summary>
        private async Task<bool> AddReplayData()
        {
            if (m_behaviour.state != RecordState.Playing)
                return false;
            try
            {
                await m_icc.call_addReplayDataAsync(m_behaviour.dataHandler.OnReplay());
            }
            catch (IndexOutOfRangeException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }




    }
}
