/*
 * Connects the replay side of the application to the SceneRecorder and to the
 * XRTimelineController. It registers itself in the IOC container, where the timeline resolves it
 * and calls SubscribeSampleChanged, and as the handler of the loadreplay command, which points the
 * recorder at the project's selected replay and loads it. Scrubbing the timeline moves the
 * recorder to a frame, the play toggle starts, resumes or pauses replay, and while playing Update
 * copies the recorder's current frame back to the timeline. OnReplayEnded is attached on entering
 * REPORTING mode and detached on leaving it.
 */
using Battlehub.UIControls.DockPanels;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using RalmeTor.Studio;

namespace XRTwin
{
    public class ReplayController : MonoBehaviour, ICommandHandler
    {
        [SerializeField]
        private XRApplication m_application;
        [SerializeField]
        private WindowLayout m_layout;
        [SerializeField]
        private XRTwinProjectManager m_project;
        [SerializeField]
        private SceneRecorder m_sceneRecorder;
        [SerializeField]
        private AppLogic.Scene.SceneSerializationController m_sceneSerializationController;
        [SerializeField]
        private MainWindow m_window;

        private const string LOAD_REPLAY_CMD = "loadreplay";

        private XRTimelineController m_xrTimelineController;
        /// <summary>
        /// True only between a play request and a pause or the end of replay; it gates the
        /// per-frame sync in Update.
        /// </summary>
        private bool m_autoReplay;

        public string RecordPath
        {
            get => m_sceneRecorder.recordPath;
        }

        public float ReplayTime
        {
            get => m_sceneRecorder.ReplayTime;
        }

        /// <summary>
        /// Record time in seconds.
        /// </summary>
        public float RecordTime
        {
            get => m_sceneRecorder.LastFrameTime;
        }

        public int FrameCount
        {
            get => m_sceneRecorder.FrameCount;
        }

        /// <summary>
        /// Record frame rate in frames/s.
        /// </summary>
        public float FrameRate
        {
            // Average frames per second over the whole record, e.g. 900 frames over 30 s gives 30;
            // as this is float division, a LastFrameTime of 0 gives infinity, or NaN with no
            // frames.
            get => m_sceneRecorder.FrameCount / m_sceneRecorder.LastFrameTime;
        }

        public string[] Commands 
        { 
            // A new array on each call, holding only the loadreplay command.
            get => new string[]{ LOAD_REPLAY_CMD };
        }
        
        void OnEnable()
        {
            Battlehub.RTCommon.IOC.Register( this );
            m_autoReplay = false;

            m_application.RegisterHandler( this );

            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Entered += SubscribeReplayEnded;
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Exited += UnsubscribeReplayEnded;
        }

        void OnDisable()
        {
            m_application.UnregisterHandler( this );

            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Entered -= SubscribeReplayEnded;
            m_application.ApplicationModeMachine[XRApplicationMode.REPORTING].Exited -= UnsubscribeReplayEnded;
        }

        public bool Validate( MenuItemValidationArgs p_args )
        {
            return true;
        }

        public async void Execute( string p_cmd )
        {
            if( p_cmd == LOAD_REPLAY_CMD )
            {
                LoadReplay();
            }
        }

        public void SubscribeReplayLoaded()
        {
            m_sceneRecorder.ReplayLoaded += OnReplayLoaded;
        }

        public void SubscribeReplayEnded()
        {
            m_sceneRecorder.ReplayEnded += OnReplayEnded;
        }

        public void UnsubscribeReplayLoaded()
        {
            m_sceneRecorder.ReplayLoaded -= OnReplayLoaded;
        }

        public void UnsubscribeReplayEnded()
        {
            m_sceneRecorder.ReplayEnded -= OnReplayEnded;
        }

        public void SubscribeSampleChanged( XRTimelineController p_timelineController )
        {
            m_xrTimelineController = p_timelineController;
            m_xrTimelineController.SampledChanged += OnSampledChanged;
            m_xrTimelineController.PlayStopReplay += OnPlayPauseReplay;
        }

        public void UnsubscribeSampleChanged()
        {
            // Requires an earlier SubscribeSampleChanged; otherwise m_xrTimelineController is null
            // and this throws.
            m_xrTimelineController.SampledChanged -= OnSampledChanged;
            m_xrTimelineController.PlayStopReplay -= OnPlayPauseReplay;
        }

        public async void ExitReportingMode()
        {
            if( m_sceneRecorder.IsReplaying )
            {
                // The one-shot handler is attached before stopping, so the switch to LAUNCHER
                // happens once the replay has ended, and it removes itself so later replay ends do
                // not switch mode again.
                m_sceneRecorder.ReplayEnded += GoToLauncherOnReplayEnded;
                StopReplay();
            }
            else
            {
                await m_application.SwitchMode( XRApplicationMode.LAUNCHER );
            }
        }

        private async void GoToLauncherOnReplayEnded()
        {
            m_sceneRecorder.ReplayEnded -= GoToLauncherOnReplayEnded;

            await m_application.SwitchMode( XRApplicationMode.LAUNCHER );
        }

        private void OnReplayEnded()
        {
            m_autoReplay = false;
            
            // Resets the play toggle through the no-notify setters, so the end of replay does not
            // come back as a pause request.
            m_xrTimelineController.TogglePlayStop( false );
        }

        private void OnSampledChanged( int p_frame )
        {
            // A frame past the end jumps back to frame 0; a frame equal to FrameCount is also
            // past the end.
            m_sceneRecorder.GoToFrame( m_sceneRecorder.FrameCount > p_frame ? p_frame : 0 );
        }

        private void OnPlayPauseReplay( bool p_play )
        {
            if( p_play )
            {
                m_autoReplay = true;
            
                // A paused replay continues where it stopped; otherwise a new replay is started.
                if( m_sceneRecorder.IsPaused )
                {
                    m_sceneRecorder.ResumeCurrentOperation();
                }
                else
                {
                    m_sceneRecorder.ReplaySceneAsync( false );
                }
            }
            else
            {
                m_autoReplay = false;

                m_sceneRecorder.PauseCurrentOperation();

                m_xrTimelineController.PlayStop.SetIsOnWithoutNotify( false );
            }
        }

        public void ApplyReplayLayout()
        {
            m_window.LayoutController.ApplyLayout( m_window, m_layout, true, true, (Region)null );
        }

        private void LoadReplay()
        {
            // The selected replay must be set as the record path first, since LoadReplayScene is
            // called without a path.
            m_sceneRecorder.recordPath = m_project.SelectedReplay;

            m_sceneRecorder.LoadReplayScene();
        }

        public void StopReplay()
        {
            // Resumes first and then stops, so a paused replay is running again when the stop is
            // requested.
            m_sceneRecorder.ResumeCurrentOperation();
            m_sceneRecorder.StopCurrentOperation();
        }

        /// <summary>
        /// Opens the project in reporting at the next frame: its load ends within the call and enters
        /// REPORTING, which the replay's other listeners (subscribed after the launcher was entered
        /// at the program's start) would take for a replay loaded in reporting.
        /// </summary>
        private async void OnReplayLoaded()
        {
            await System.Threading.Tasks.Task.Yield();
            m_sceneSerializationController.OpenCurrentProject( XRApplicationMode.REPORTING );
        }

        public void SaveReplay()
        {
            // Needs SubscribeSampleChanged to have run, as the metadata comes from the timeline;
            // it is written against the current record path.
            m_project.WriteElementRecordMeta( m_sceneRecorder.recordPath, m_xrTimelineController.GetReplayMetas() );
        }

        void Update()
        {
            if(  m_autoReplay )
            {
                // Without notify, so the timeline's sample-changed event, which would call
                // GoToFrame through OnSampledChanged, is not raised by this per-frame sync.
                m_xrTimelineController.SetSampleWithoutNotify( m_sceneRecorder.CurrentFrame );
            }
        }
    }
}
