using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GARTATRO.RuntimeEditor;
using NPOI.XSSF.UserModel;
using RalmeTor.Studio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using XRTwin.AppLogic.Scene;
using XRTwin;
using XRTwin.AppLogic;
using ReportManager = XRTwin.ReportManager;
using Object = UnityEngine.Object;

namespace Tests.App
{
    /// <summary>
    /// The simulation and reporting jobs: record and replay of a simulation, and the risk report written from the
    /// replay's activities into the Excel template beside the program.
    /// </summary>
    public class SimulationTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "sim-tests-" + Guid.NewGuid().ToString("N"));

        public SimulationTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            foreach (var go in Object.FindObjectsOfType<GameObject>(true).Where(g => g.transform.parent == null))
                Object.DestroyImmediate(go);
            Directory.Delete(dir, true);
        }

        /// <summary>Runs frames, a few milliseconds apart, until the condition holds (at most about 20 s).</summary>
        static bool Frames(Func<bool> condition, int frames = 2000)
        {
            for (int i = 0; i < frames && !condition(); i++)
            {
                PlayerLoop.Step();
                System.Threading.Thread.Sleep(10);
            }
            return condition();
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>The popup prefab the report shows its progress and result in, under the GUI canvas.</summary>
        static LSPopup Popup()
        {
            new GameObject("GUI") { tag = "GUI" };
            var holder = new GameObject("prefabs");
            holder.SetActive(false);
            LSPopup popup = Child<LSPopup>(holder, "LSPopup");
            popup.m_popupTitle = Child<Text>(popup.gameObject, "Title");
            popup.m_popupMessage = Child<Text>(popup.gameObject, "Message");
            popup.m_applyButton = Child<Button>(popup.gameObject, "Apply");
            popup.m_cancelButton = Child<Button>(popup.gameObject, "Cancel");
            popup.m_close = Child<Button>(popup.gameObject, "Close");
            popup.m_applyText = Child<Text>(popup.gameObject, "ApplyText");
            popup.m_cancelText = Child<Text>(popup.gameObject, "CancelText");
            popup.m_slider = Child<Slider>(popup.gameObject, "Slider");
            popup.m_popupEvent = new UnityEngine.Events.UnityEvent();
            return popup;
        }

        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
        }

        [Fact]
        public void ReportWritesTheSessionTheHazardSheetsAndThePriorityList()
        {
            // the template's cells, as the scene's ReportTemplate asset points at them
            var template = ScriptableObject.CreateInstance<ReportTemplate>();
            XRTwinPlayer.Program.ReportCells(template);

            LSPopup popup = Popup();
            SceneRecorder recorder = new GameObject("Recorder").AddComponent<SceneRecorder>();
            var session = new GameObject("Session");
            CustomSessionData data = session.AddComponent<CustomSessionData>();
            data.enabled = false;
            // the scene's parts that the session data holds (it leaves them when it is destroyed)
            data.m_sceneRecorder = recorder;
            Set(data, "m_sceneLoader", recorder.gameObject.AddComponent<SceneLoader>());
            Set(data, "m_objectManager", session.AddComponent<ObjectManager>());
            KeysComponent keys = session.AddComponent<KeysComponent>();
            ReportManager report = new GameObject("Report").AddComponent<ReportManager>();
            Set(report, "m_reportTemplate", template);
            Set(report, "m_lsPopup", popup);
            PlayerLoop.Step();

            data.m_sessionName = "Line 3";
            data.m_author = "QA";
            data.m_imagesPath = dir;
            data.m_reportPath = Path.Combine(dir, "Line 3.xlsx");
            data.m_recordName = "Line 3.xrreplay";
            foreach (var (title, frame, hrn) in new[] { ("Lifting", 10u, 8f), ("Cutting", 20u, 120f) })
            {
                var activity = new XrTwinActivity { m_title = title, m_frameId = frame, m_hrnPreMeasures = hrn, m_preMeasuresDescription = title + " before", m_riskPreMeasures = keys.RateRisk(hrn) };
                keys.AddActivity(activity);
                keys.SaveImage(new Texture2D(4, 4), activity.m_guid);
            }

            keys.AddTask(new XrTwinTask { m_frameId = 0, m_endFrameId = 100 });

            report.CreateReport(keys);
            Assert.True(Frames(() => Object.FindObjectsOfType<LSPopup>().Any(p => p.m_popupMessage.text.Contains("successfully exported"))));

            using (var stream = File.OpenRead(data.m_reportPath))
            {
                var book = new XSSFWorkbook(stream);
                Assert.Equal(new[] { "Session", "Risk 1.1", "Risk 1.2", "Priority list" }, Enumerable.Range(0, book.NumberOfSheets).Select(i => book.GetSheetName(i)));
                Assert.Equal("Line 3", book.GetSheetAt(0).GetRow(0).GetCell(1).StringCellValue);
                Assert.Equal("QA", book.GetSheetAt(0).GetRow(2).GetCell(1).StringCellValue);
                Assert.Equal("Cutting", book.GetSheetAt(2).GetRow(1).GetCell(1).StringCellValue);
                Assert.Equal(120, book.GetSheetAt(2).GetRow(12).GetCell(1).NumericCellValue);
                Assert.Single(((XSSFDrawing)book.GetSheetAt(2).CreateDrawingPatriarch()).GetShapes());
                // highest hazard rating first
                var priority = book.GetSheetAt(3);
                Assert.Equal("Cutting before", priority.GetRow(3).GetCell(2).StringCellValue);
                Assert.Equal("VERY HIGH RISK", priority.GetRow(3).GetCell(4).StringCellValue);
                Assert.Equal("Lifting before", priority.GetRow(4).GetCell(2).StringCellValue);
            }
        }
    }

    /// <summary>
    /// The simulation's record and its replay, through the application's own commands in the main scene: the top bar's
    /// startrecording/stoprecording (behind the licence's SAVE_RECORD), the replay list's loadreplay and the reporting window's buttons.
    /// </summary>
    public class RecordTests : AppScene
    {
        /// <summary>A command run by the button that stands for it, then frames for its work.</summary>
        void Run(string p_command)
        {
            Application.OnExecuteCommand(p_command);
            PlayerLoop.Run(30);
        }

        [Fact]
        public void RecordIsLicensedAndItsReplayLoadsIntoTheReportingWindow()
        {
            Serve();
            var server = Object.FindObjectOfType<global::Interact.Server.XdeServer>();
            Assert.True(Frames(() => server.IsClientConnected));
            var project = Resources.FindObjectsOfTypeAll<XRTwinProjectManager>().Single();
            typeof(DesktopProjectManager).GetField("m_rootDirectory", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(project, dir);
            project.CreateProject("Cell");
            Assert.True(Frames(() => project.CurrentProject != null && File.Exists(project.CurrentProject.DataPath)));
            // the project saved and listed, it is the one opened
            string guid = project.CurrentProject.Guid;
            PlayerLoop.Run(30);
            project.CurrentProjectID = guid;
            var recorder = Object.FindObjectOfType<SceneRecorder>();
            new GameObject("Part").transform.SetParent(recorder.sceneObjects.transform, false);

            // the licence refuses: no record (the top bar's toggle runs the command, the launcher shows no menu to type it in)
            Run("startrecording");
            Assert.False(recorder.IsRecording);

            // the state the licence would open, set by the test itself
            var features = (HashSet<FeatureRegistry.Feature>)typeof(FeatureRegistry).GetField("m_availableFeatures", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Application.FeatureRegistry);
            features.Add(FeatureRegistry.Feature.SAVE_RECORD);
            Run("startrecording");
            Assert.True(recorder.IsRecording);
            Run("startrecording");
            Run("stoprecording");
            Assert.False(recorder.IsRecording);
            string record = Directory.GetFiles(project.CurrentProject.ReplaysPath, "*." + project.ReplayExtension).Single();
            Assert.Equal(record, recorder.recordPath);

            int loaded = 0;
            recorder.ReplayLoaded += () => loaded++;
            project.SelectedReplay = record;
            // the replay list's item runs it
            Run("loadreplay");
            Assert.Equal(1, loaded);
            Assert.InRange(recorder.FrameCount, 30, 70);
            // the replay loaded from the launcher opens its project in reporting
            Assert.True(Frames(() => Application.ApplicationModeMachine.CurrentState.Mode == XRApplicationMode.REPORTING));

            // the reporting window's buttons, from the start's lines: an activity at the current sample, the report exported
            for (int i = 0; i < 5; i++) Command("press nextFrameButton");
            Command("press Add activity");
            Assert.Equal(2, Object.FindObjectOfType<XRTimelineController>().GetReplayMetas().recordActivityNotes.m_Activities.Count);
            // the report's keys hold no activity (the timeline's activities are the replay's): the report's own answer
            Command("press Export report");
            Assert.Equal("Can not export file, it requires at least one activity.", Object.FindObjectsOfType<LSPopup>().Single().m_popupMessage.text);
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
            var features = (HashSet<FeatureRegistry.Feature>)typeof(FeatureRegistry).GetField("m_availableFeatures", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Application.FeatureRegistry);
            features.Add(FeatureRegistry.Feature.SAVE_RECORD);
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
            // the state a valid licence opens, set by the test itself
            LicenseManager.LicenseValidator validator = Application.License;
            typeof(LicenseManager.LicenseValidator).GetProperty("Status").SetValue(validator, new LicenseManager.LicenseStatus { state = LicenseManager.LicenseState.VALID, reason = LicenseManager.LicenseReason.NONE });
            typeof(LicenseManager.LicenseValidator).GetMethod("OnStateChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(validator, new object[] { validator.Status });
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
