/*
 * Scene-side trajectory recorder that passes reset, start, stop, save and option changes to an
 * injected UCRobotArticularTrajectoryRecorder and tracks the recording state locally. Register
 * attaches the behaviour when it is enabled in the hierarchy. Most calls are skipped when the
 * component or its client object is missing. In that case the option setters update their local
 * field directly instead.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using RalmeTor.Core;
using Zenject;
using RalmeTor.Robots.Component;

namespace RalmeTor.Robots
{
    [AddComponentMenu("XDE/Robots/Xde Trajectory Recorder")]
    public class XdeRobotArticularTrajectoryRecorder : XdeBehaviour
    {
        [Inject]
        private UCRobotArticularTrajectoryRecorder m_component;

        public override Core.Component.IUnityComponent UnityComponent => m_component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }


        [Header("Options")]
        [FormerlySerializedAs("enableAtStartup")]
        public bool recordAtStart = true;
        public bool saveAtStop = true;
        public double period = 0.1;
        public string filename = "";

        public XdeRobot robot;

        [Header("Record")]
        [ReadOnly] public RecordState state;
        [ReadOnly] public double recordDuration;


        public async void ResetRecording()
        {
            await ResetRecordingAsync();
        }

        /// <summary>
        /// Refuses to reset while state is Recording, so an active recording must be stopped first.
        /// </summary>
        public async Task ResetRecordingAsync()
        {
            if (HasComponent && state!=RecordState.Recording)
            {
                await m_component.ResetRecording();
            }
        }

        public async void StartRecording(bool append)
        {
            await StartRecordingAsync(append);
        }

        public async Task StartRecordingAsync(bool append)
        {
            if (HasComponent)
            {
                await m_component.StartRecording(append);
                // state changes only after the component call returns without throwing.
                state = RecordState.Recording;
            }
        }

        public async void StopRecording()
        {
            await StopRecordingAsync();
        }

        public async Task StopRecordingAsync()
        {
            if (HasComponent)
            {
                await m_component.StopRecording();
                // Stopping sets state back to None.
                state = RecordState.None;
            }
        }

        public async void SaveRecording()
        {
            await SaveRecordingAsync();
        }

        public async Task<bool> SaveRecordingAsync()
        {
            return await m_component.SaveRecordingAsync(filename);
        }

        /// <summary>
        /// This overload saves to the given file and ignores the filename field.
        /// </summary>
        public async Task SaveRecordingAsync(string file)
        {
            if (HasComponent)
            {
                await m_component.SaveRecordingAsync(file);
            }
        }

        /// <summary>
        /// Without a client the flag is kept for later. With one, it changes only when the
        /// component accepts the change.
        /// </summary>
        public async Task EnableSaveAtStopAsync(bool save)
        {
            if (!HasComponent || await m_component.EnableSaveAtStopAsync(save))
            {
                saveAtStop = save;
            }
        }

        /// <summary>
        /// Uses the same rule as EnableSaveAtStopAsync: local-only without a client, otherwise only
        /// when the component accepts the new name.
        /// </summary>
        public async Task SetFilenameAsync(string new_name)
        {
            if (!HasComponent || await m_component.SetFilenameAsync(new_name))
            {
                filename = new_name;
            }
        }

        private bool HasComponent => m_component != null && m_component.ClientComponent != null;

        void OnEnable()
        {
        }


        void Reset()
        {
            robot = GetComponent<XdeRobot>();
        }

        /// <summary>
        /// Fills robot only when it is unset, keeping a robot assigned in the inspector.
        /// </summary>
        void Awake()
        {
            if (robot == null)
            {
                robot = GetComponent<XdeRobot>();
            }
        }
    }
}
