using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GARTATRO.RuntimeEditor;
using Interact.Immersion.Navigation;
using NPOI.XSSF.UserModel;
using RalmeTor.Studio;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Management;
using Xunit;
using XRTwin.AppLogic.Scene;
using XRTwin;
using XRTwin.AppLogic;
using Cameras = XRTwin.AppLogic.Scene.Cameras;
using Object = UnityEngine.Object;

namespace Tests.App
{
    /// <summary>
    /// The simulation's record and its replay, through the application's own commands in the main scene: the record of a
    /// simulation (startrecording/stoprecording, behind the licence's SAVE_RECORD), the launcher's replay list
    /// (displayreplay) whose watch button opens the replay in reporting, the reporting window's buttons and the risk
    /// report written from the replay's activities into the Excel template beside the program.
    /// </summary>
    public class RecordTests : AppScene
    {
        XRApplicationMode Mode => Application.ApplicationModeMachine.CurrentState.Mode;

        /// <summary>
        /// A project opened from the launcher (in simulation) with the licence's state set by the test itself, recorded
        /// while p_recording runs, left for the launcher; then its replay listed by the replay list and opened by its
        /// watch button (p_watch's line, from the list shown; else the first tile's), in reporting.
        /// </summary>
        SceneRecorder RecordAndWatch(Action p_recording, Func<string> p_watch = null)
        {
            Serve();
            var server = Object.FindObjectOfType<global::Interact.Server.XdeServer>();
            Assert.True(Frames(() => server.IsClientConnected));
            ValidLicence();
            var project = Resources.FindObjectsOfTypeAll<XRTwinProjectManager>().Single();
            typeof(DesktopProjectManager).GetField("m_rootDirectory", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(project, dir);
            PlayerLoop.Step();
            project.CreateProject("Cell");
            Assert.True(Frames(() => Object.FindObjectOfType<GARTATRO.XRSuite.Launcher.LauncherGridController>().Model.Data.Count() == 1 && !Object.FindObjectsOfType<Dialog>().Any()));
            Command("select Cell");
            Command("openproject");
            Assert.True(Frames(() => Mode == XRApplicationMode.SIMULATION));

            var recorder = Object.FindObjectOfType<SceneRecorder>();
            // the licence grants no SAVE_RECORD: no record; the feature a licence would grant, set by the test itself
            Command("startrecording");
            Assert.False(recorder.IsRecording);
            Grant(FeatureRegistry.Feature.SAVE_RECORD);
            p_recording();
            Command("startrecording");
            Assert.True(recorder.IsRecording);
            Command("stoprecording");
            Assert.False(recorder.IsRecording);
            // the keys as a new start of the program holds them: none (a replay brings its own)
            KeysComponent.ClearAll();
            Command("stopsimulation");
            Assert.True(Frames(() => Mode == XRApplicationMode.DESIGN));
            Command("gotolauncher");
            Command("press Leave project");
            Assert.True(Frames(() => Mode == XRApplicationMode.LAUNCHER));

            // the replay list of the project selected: a tile per replay of the project's replays folder
            Command("select Cell");
            Command("displayreplay");
            Assert.Equal("Replay", Object.FindObjectOfType<Dialog>().HeaderText);
            string[] replays = Directory.GetFiles(project.CurrentProject.ReplaysPath, "*." + project.ReplayExtension);
            Assert.Contains(recorder.recordPath, replays);
            Assert.Equal(replays.Length, Object.FindObjectsOfType<ReplayItem>().Length);
            Command(p_watch?.Invoke() ?? "press Watch");
            Assert.True(Frames(() => Mode == XRApplicationMode.REPORTING));
            Assert.Empty(Object.FindObjectsOfType<ReplayItem>());
            return recorder;
        }

        [Fact]
        public void A_recording_made_in_simulation_is_listed_and_its_watch_button_opens_it_in_reporting()
        {
            SceneRecorder recorder = RecordAndWatch(() => { });
            Assert.InRange(recorder.FrameCount, 20, 80);

            // the reporting window's buttons, from the start's lines: the replay's samples, an activity at the current sample
            for (int i = 0; i < 5; i++) Command("press nextFrameButton");
            Assert.Equal(5, recorder.CurrentFrame);
            Command("press Add activity");
            Assert.Equal(2, Object.FindObjectOfType<XRTimelineController>().GetReplayMetas().recordActivityNotes.m_Activities.Count);
            // the report's keys hold no activity (the timeline's activities are the replay's): the report's own answer
            Command("press Export report");
            Assert.Equal("Can not export file, it requires at least one activity.", Object.FindObjectsOfType<LSPopup>().Single().m_popupMessage.text);
        }

        /// <summary>
        /// Three recordings: the replay list shows each one's date and duration, written as it ended; a tile named by its
        /// number in the list (as "dialog" prints them) is deleted, after the user's answer, then another one watched.
        /// </summary>
        [Fact]
        public void The_replay_list_shows_each_recordings_date_and_duration_and_deletes_or_watches_the_one_named_by_its_number()
        {
            var recorded = new List<string>();
            SceneRecorder recorder = RecordAndWatch(() =>
            {
                // two recordings before the helper's own, each named by the second it starts
                for (int i = 0; i < 2; i++, System.Threading.Thread.Sleep(1000))
                {
                    Command("startrecording");
                    Command("stoprecording");
                    recorded.Add(Object.FindObjectOfType<SceneRecorder>().recordPath);
                }
            }, () =>
            {
                // a recording's number in the list: its tile's, found by its date
                Func<string, int> number = p_replay =>
                {
                    Command("dialog");
                    string[][] tiles = Object.FindObjectOfType<Dialog>().GetComponentsInChildren<ReplayItem>()
                        .Select(p_tile => new[] { "date", "duration" }.Select(p_text => p_tile.transform.Find(p_text).GetComponent<TMPro.TextMeshProUGUI>().text).ToArray()).ToArray();
                    Assert.All(tiles, p_tile => Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d \d\d:\d\d:\d\d$", string.Join(" ", p_tile)));
                    Assert.True(Resources.FindObjectsOfTypeAll<XRTwinProjectManager>().Single().ReadReplayMeta(p_replay, out var meta));
                    return Array.FindIndex(tiles, p_tile => p_tile[0] == meta.lastModifiedTime) + 1;
                };
                Command("press Delete " + number(recorded[1]));
                Assert.Equal("Delete replay", Object.FindObjectsOfType<Dialog>().Last().HeaderText);
                Command("press Delete");
                Assert.False(File.Exists(recorded[1]));
                Assert.Equal(2, Object.FindObjectsOfType<ReplayItem>().Length);
                // its description typed on its tile, kept in its metadata
                int watched = number(recorded[0]);
                var description = Object.FindObjectOfType<Dialog>().GetComponentsInChildren<TMPro.TMP_InputField>()[watched - 1];
                description.text = "Line 3";
                description.onEndEdit.Invoke("Line 3");
                return "press Watch " + watched;
            });
            Assert.Equal(recorded[0], recorder.recordPath);
            // the timeline's own activity, as a recording without activities holds it
            var metas = Object.FindObjectOfType<XRTimelineController>().GetReplayMetas();
            Assert.Equal(("Line 3", 1), (metas.description, metas.recordActivityNotes.m_Activities.Count));
        }

        /// <summary>
        /// The risk report of a recording whose keys hold risk activities in a task (nothing in the program adds one: the
        /// test adds them while it records, then forgets them, as a new start of the program would): the replay's load
        /// brings them back, the report copies the template's sheets (an activity without picture takes the hazard
        /// table's placeholder) and the program goes on; watched again from the list, its own keys once and its report
        /// written again, each named after the recording.
        /// </summary>
        [Fact]
        public void The_risk_report_of_a_recording_with_activities_writes_the_session_the_hazard_sheets_and_the_priority_list()
        {
            KeysComponent keys = Object.FindObjectOfType<KeysComponent>();
            SceneRecorder recorder = RecordAndWatch(() =>
            {
                foreach (var (title, frame, hrn) in new[] { ("Lifting", 10u, 8f), ("Cutting", 20u, 120f) })
                    keys.AddActivity(new XrTwinActivity { m_title = title, m_frameId = frame, m_hrnPreMeasures = hrn, m_preMeasuresDescription = title + " before", m_riskPreMeasures = keys.RateRisk(hrn) });
                keys.AddTask(new XrTwinTask { m_frameId = 0, m_endFrameId = 100 });
                keys.m_customSessionData.m_author = "QA";
            });
            Assert.Equal(new[] { "Cutting", "Lifting" }, keys.Activities.Select(p_activity => p_activity.m_title).OrderBy(p_title => p_title));

            Command("press Export report");
            Assert.True(Frames(() => Object.FindObjectsOfType<LSPopup>().Any(p => p.m_popupMessage.text.Contains("successfully exported"))));
            // beside the record, named after it
            string report = Path.ChangeExtension(recorder.recordPath, ".xlsx");
            using (var stream = File.OpenRead(report))
            {
                var book = new XSSFWorkbook(stream);
                Assert.Equal(new[] { "Session", "Risk 1.1", "Risk 1.2", "Priority list" }, Enumerable.Range(0, book.NumberOfSheets).Select(i => book.GetSheetName(i)));
                Assert.Equal("QA", book.GetSheetAt(0).GetRow(2).GetCell(1).StringCellValue);
                Assert.Equal("Cutting", book.GetSheetAt(2).GetRow(1).GetCell(1).StringCellValue);
                Assert.Equal(120, book.GetSheetAt(2).GetRow(12).GetCell(1).NumericCellValue);
                // the template's placeholder, and the activity's picture (none taken: the placeholder's)
                Assert.Equal(2, ((XSSFDrawing)book.GetSheetAt(2).CreateDrawingPatriarch()).GetShapes().Count);
                // highest hazard rating first
                var priority = book.GetSheetAt(3);
                Assert.Equal("Cutting before", priority.GetRow(3).GetCell(2).StringCellValue);
                Assert.Equal("VERY HIGH RISK", priority.GetRow(3).GetCell(4).StringCellValue);
                Assert.Equal("Lifting before", priority.GetRow(4).GetCell(2).StringCellValue);
            }
            // the program goes on: the popup's Continue, then the replay's samples
            Command("press Continue");
            Assert.Empty(Object.FindObjectsOfType<LSPopup>());
            Command("press nextFrameButton");
            Assert.Equal(1, recorder.CurrentFrame);
            // watched again from the list: its own keys once (those of the first watch gone with the reporting), its report
            // written again
            File.Delete(report);
            Command("gotolauncher");
            Command("press Leave");
            Assert.True(Frames(() => Mode == XRApplicationMode.LAUNCHER));
            Command("select Cell");
            Command("displayreplay");
            Command("press Watch");
            Assert.True(Frames(() => Mode == XRApplicationMode.REPORTING));
            Assert.Equal((2, 1), (keys.Activities.Count, keys.Tasks.Count));
            Command("press Export report");
            Assert.True(Frames(() => Object.FindObjectsOfType<LSPopup>().Any(p => p.m_popupMessage.text.StartsWith("Report " + Path.GetFileNameWithoutExtension(report) + " successfully exported."))));
            using (var stream = File.OpenRead(report))
            {
                var book = new XSSFWorkbook(stream);
                Assert.Equal(new[] { "Session", "Risk 1.1", "Risk 1.2", "Priority list" }, Enumerable.Range(0, book.NumberOfSheets).Select(i => book.GetSheetName(i)));
            }
            Command("press Continue");
            Assert.Empty(Object.FindObjectsOfType<LSPopup>());
        }

        /// <summary>A task shortened so that its activity falls inside no task, then another task added: the activity has no task.</summary>
        [Fact]
        public void An_activity_a_shortened_task_leaves_outside_every_task_has_no_task()
        {
            PlayerLoop.Run(2);
            KeysComponent keys = Object.FindObjectOfType<KeysComponent>();
            var activity = new XrTwinActivity { m_frameId = 50 };
            var task = new XrTwinTask { m_frameId = 0, m_endFrameId = 100 };
            keys.AddActivity(activity);
            keys.AddTask(task);
            Assert.Same(task, KeysComponent.FindTaskFromActivity(activity));
            task.m_endFrameId = 40;
            keys.UpdateTask(task);
            keys.AddTask(new XrTwinTask { m_frameId = 200, m_endFrameId = 300 });
            Assert.Null(KeysComponent.FindTaskFromActivity(activity));
        }
    }
}

namespace Tests.App
{
    /// <summary>
    /// The simulation mode of an opened project, over the physics server stand-in: the checks before it, its run with
    /// its record, its stop back to design.
    /// </summary>
    public class SimulationModeTests : AppScene
    {
        XRApplicationMode Mode => Application.ApplicationModeMachine.CurrentState.Mode;

        /// <summary>A new project opened in design (once the physics engine's start has closed its progress dialog: one progress dialog at a time).</summary>
        XRTwinProjectManager Design()
        {
            var project = Resources.FindObjectsOfTypeAll<XRTwinProjectManager>().Single();
            typeof(DesktopProjectManager).GetField("m_rootDirectory", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(project, dir);
            PlayerLoop.Step();
            var serialization = Object.FindObjectOfType<SceneSerializationController>();
            int saved = 0;
            serialization.SceneSaved += () => saved++;
            project.CreateProject("Cell");
            Assert.True(Frames(() => saved == 1 && !Object.FindObjectsOfType<Dialog>().Any()));
            serialization.OpenCurrentProject(XRApplicationMode.DESIGN);
            Assert.True(Frames(() => Mode == XRApplicationMode.DESIGN));
            return project;
        }

        [Fact]
        public void The_simulation_runs_on_the_physics_server_with_its_record_and_stops_back_to_design()
        {
            Serve();
            var server = Object.FindObjectOfType<global::Interact.Server.XdeServer>();
            Assert.True(Frames(() => server.IsClientConnected));
            XRTwinProjectManager project = Design();

            Command("gotosimulation");
            Assert.True(Frames(() => Mode == XRApplicationMode.SIMULATION && server.IsPhysicsStarted));
            // the simulation shows the desktop user's camera (the rules' DESKTOP, the view from outside the user)
            Assert.True(Application.SceneCameraManager.CameraSelector.DisplayedCamera.IsValid());
            // the top bar's record toggle, with the feature a licence would grant set by the test itself
            Grant(FeatureRegistry.Feature.SAVE_RECORD);
            var recordButton = Object.FindObjectOfType<XRTopBar>().RecordButton;
            var recorder = Object.FindObjectOfType<SceneRecorder>();
            recordButton.isOn = true;
            Assert.True(recorder.IsRecording);
            PlayerLoop.Run(20);
            recordButton.isOn = false;
            Assert.False(recorder.IsRecording);
            Assert.Equal(project.CurrentProject.ReplaysPath, Path.GetDirectoryName(recorder.recordPath));
            Assert.True(File.Exists(recorder.recordPath));

            Command("stopsimulation");
            Assert.True(Frames(() => Mode == XRApplicationMode.DESIGN && !server.IsPhysicsStarted));
        }

        /// <summary>A solo project opened from the launcher opens in simulation; its design imports, then the launcher is back.</summary>
        [Fact]
        public void The_design_entered_from_a_simulation_opened_from_the_launcher_imports_and_goes_back_to_the_launcher()
        {
            Serve();
            var server = Object.FindObjectOfType<global::Interact.Server.XdeServer>();
            Assert.True(Frames(() => server.IsClientConnected));
            ValidLicence();
            var project = Resources.FindObjectsOfTypeAll<XRTwinProjectManager>().Single();
            typeof(DesktopProjectManager).GetField("m_rootDirectory", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(project, dir);
            PlayerLoop.Step();
            project.CreateProject("Cell");
            Assert.True(Frames(() => Object.FindObjectOfType<GARTATRO.XRSuite.Launcher.LauncherGridController>().Model.Data.Count() == 1 && !Object.FindObjectsOfType<Dialog>().Any()));

            Command("select Cell");
            Command("openproject");
            Assert.True(Frames(() => Mode == XRApplicationMode.SIMULATION));
            Command("stopsimulation");
            Assert.True(Frames(() => Mode == XRApplicationMode.DESIGN));
            Answered(() => Command("importfile"), (form, controls) => ChooseFile(controls, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App", "Data", "bracket.fbx")));
            Assert.True(Frames(() => Object.FindObjectsOfType<Dialog>().Any(d => d.HeaderText == "Import settings")));
            Command("press Add to scene");
            Assert.True(Frames(() => Application.DataModel.Entities.Any(e => e.Name == "bracket")));
            Command("gotolauncher");
            Command("press Leave project");
            Assert.True(Frames(() => Mode == XRApplicationMode.LAUNCHER));
        }

        /// <summary>A VR camera activated where the XR loader finds no headset (the stand-in's), then a desktop camera: the VR inputs go off again.</summary>
        [Fact]
        public void A_desktop_camera_after_a_VR_start_that_found_no_headset_turns_the_VR_inputs_off()
        {
            PlayerLoop.Run(5);
            XRGeneralSettings.Instance = ScriptableObject.CreateInstance<XRGeneralSettings>();
            XRGeneralSettings.Instance.Manager = ScriptableObject.CreateInstance<XRManagerSettings>();
            const BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
            var vr = (VRController)typeof(XRApplication).GetField("m_vrController", field).GetValue(Application);
            var menu = ((InputActionAsset)typeof(VRController).GetField("m_menuInputs", field).GetValue(vr)).AddActionMap("Menu");
            menu.AddAction("Open");
            // the VR rig's camera, with the navigation the VR start resets
            var camera = new GameObject("VR rig", typeof(XdeNetwork.XdeIdentity)).AddComponent<Camera>();
            var navigation = camera.gameObject.AddComponent<NavigationController>();
            typeof(NavigationController).GetField("m_navigationInputs", field).SetValue(navigation, ScriptableObject.CreateInstance<InputActionAsset>());
            typeof(NavigationController).GetField("m_navigationStrategies", field).SetValue(navigation, new string[0]);
            try
            {
                vr.OnActiveCameraChanged(new[] { new Cameras.CameraData(camera, Cameras.ViewType.VR, Cameras.Mode.PLAY, Cameras.Role.ACTOR) });
                Assert.True(menu.enabled);
                vr.OnActiveCameraChanged(new[] { new Cameras.CameraData(camera, Cameras.ViewType.DESKTOP, Cameras.Mode.PLAY, Cameras.Role.ACTOR) });
                Assert.False(menu.enabled);
            }
            finally { XRGeneralSettings.Instance = null; }
        }

        [Fact]
        public void Without_the_physics_server_the_simulation_is_refused_with_a_warning()
        {
            Design();
            Command("gotosimulation");
            Assert.Equal(XRApplicationMode.DESIGN, Mode);
            var texts = Object.FindObjectOfType<WarningDialog>().GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text).ToList();
            Assert.Contains("Cannot start simulation.", texts);
            Assert.Contains(texts, t => t.StartsWith("The physics server is not responding."));
        }
    }
}
