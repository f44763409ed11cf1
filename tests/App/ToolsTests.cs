/*
 * Drives design mode's tools with text commands on a bracket imported by ImportBracket, then
 * checks tool prompts, the measure readout, statistics counts, the optimize section, the top bar
 * toggle, camera and screenshot, combining, CAD export and the webservice dialogs. Every test but
 * the toggle one starts from ImportBracket, which imports the bracket, adds it to the scene and
 * selects it. The tests then read results from components found with FindObjectOfType, from the
 * data model's selection and entities, and from TMP texts looked up by object name through Text.
 * Steps whose results come after a command or dialog are checked by passing a condition to Frames
 * rather than testing it once. Private UI fields are reached by reflection where a test must read
 * or replace them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using XRTwin;
using XRTwin.AppLogic;
using XRTwin.Data;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.App
{
    /// <summary>The tools and counters of design mode, on the bracket imported through its dialogs.</summary>
    public partial class DesignTests
    {
        /// <summary>The bracket imported through the file dialog and the import settings, then selected (a click in the hierarchy).</summary>
        SceneEntity ImportBracket()
        {
            // The import settings dialog must be open before its Add to scene button is pressed,
            // and the entity must exist before it is selected, so each wait comes before the next
            // step.
            CommandWithFile("importfile", Path.Combine(data, "bracket.fbx"));
            Assert.True(Frames(() => OpenDialog("Import settings") != null));
            Command("press Add to scene");
            Assert.True(Frames(() => Entity("bracket") != null));
            // The selection is set on the data model directly, as the summary's hierarchy click
            // would set it; the tools, statistics and combine steps all read this selection.
            Application.DataModel.Selection.Entities = new[] { Entity("bracket") };
            return Entity("bracket");
        }

        /// <summary>
        /// Single throws unless exactly one TMP_Text has the name, so every name read through Text
        /// must be unique among the scene's text objects.
        /// </summary>
        static string Text(string p_name) => Object.FindObjectsOfType<TMPro.TMP_Text>().Single(t => t.name == p_name).text;

        [Fact]
        public void The_tools_prompt_their_first_step_and_cancel_goes_back_to_selection_then_unselects()
        {
            ImportBracket();
            var tools = Object.FindObjectOfType<ToolsController>();
            // design mode gave the measure its gizmos (the points it snaps to)
            Assert.NotNull(Object.FindObjectOfType<MeasureController>().GetComponent<GizmoController>());
            // Each pair is a command and the tooltip its tool shows for its first step; after each
            // cancel the current tool must be SELECTION again.
            foreach ((string command, string prompt) in new[] { ("measure", "1. Select first point"), ("objectsnapping", "1. Select the face from the object to be snapped"), ("movepivot", "1. Select new origin") })
            {
                Command(command);
                Assert.Equal(prompt, Application.CursorSkinController.ToolTipText);
                Command("cancel");
                Assert.Equal(InteractiveTool.SELECTION, tools.CurrentTool);
            }
            // With the selection tool already active, a further cancel clears the selection, which
            // the empty Selection.Entities shows.
            Command("cancel");
            Assert.Empty(Application.DataModel.Selection.Entities);
        }

        [Fact]
        public void The_measure_tool_measures_between_its_two_clicks()
        {
            ImportBracket();
            Command("measure");
            // the tool's own hits (the engine's physics casts no ray): two points of the plate 1 m apart
            Transform plate = Entity("bracket").ScenePart.GetComponentInChildren<MeshFilter>().transform;
            // The MEASURE tool's click action is taken from the ToolsController and called once
            // per point, as two clicks on the plate would.
            InteractionAction click = Object.FindObjectOfType<ToolsController>().GetMouseInteractions(InteractiveTool.MEASURE).Click;
            foreach (Vector3 point in new[] { new Vector3(0.5f, 0, 0.5f), new Vector3(1.5f, 0, 0.5f) })
                click.OnActionOnClosestHit(new UniversalRaycastHit { transform = plate, point = plate.TransformPoint(point), normal = Vector3.up });
            // After the second click the MeasureLine's label shows the distance with three
            // decimals, and the tooltip is back at the first step, ready for the next measure.
            Assert.Equal("1.000 m", Object.FindObjectOfType<MeasureLine>().GetComponentInChildren<TMPro.TMP_Text>().text);
            Assert.Equal("1. Select first point", Application.CursorSkinController.ToolTipText);
        }

        [Fact]
        public void Statistics_count_the_objects_and_polygons_of_the_scene_and_of_the_selection()
        {
            ImportBracket();
            Command("statistics");
            // the scene and the selection: the bracket, its plate's two triangles
            Assert.Equal(new[] { "1", "2", "1", "2" }, new[] { "objectCount", "polygonCount", "selectionObjectCount", "selectionPolygonCount" }.Select(Text));
        }

        /// <summary>The statistics' optimize section: closed (hidden) at the start, shown when it opens, hidden again when it closes.</summary>
        [Fact]
        public void The_optimize_section_of_the_statistics_is_hidden_at_the_start_and_shown_while_open()
        {
            ImportBracket();
            var animation = Object.FindObjectOfType<StatisticsAnimation>();
            // m_optimizeSection is private, so reflection needs Instance and NonPublic to read its
            // RectTransform from the StatisticsAnimation instance.
            GameObject section = ((RectTransform)typeof(StatisticsAnimation).GetField("m_optimizeSection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(animation)).gameObject;
            Assert.True(Frames(() => !section.activeSelf));
            animation.OpenOptimizeSection();
            Assert.True(Frames(() => section.activeSelf));
            animation.CloseOptimizeSection();
            Assert.True(Frames(() => !section.activeSelf));
        }

        /// <summary>The top bar's statistics toggle (the player's bar has none: one is given here), set by code, then toggled.</summary>
        [Fact]
        public void The_statistics_toggle_set_by_code_then_toggled_asks_no_mode_change()
        {
            XRTopBar topBar = Object.FindObjectOfType<XRTopBar>();
            // The field is looked up on GARTATRO.XRSuite.UI.TopBar and set on the XRTopBar
            // instance; a new XRToggle on a fresh GameObject fills it before SetStatisticsButton
            // uses it.
            typeof(GARTATRO.XRSuite.UI.TopBar).GetField("m_statistics", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(topBar, new GameObject("statistics").AddComponent<GARTATRO.XRSuite.UI.XRToggle>());
            int modeChanges = 0;
            // The handler counts ApplicationModeChanged events; setting the button by code and
            // then turning IsOn on must both leave the count at 0.
            topBar.ApplicationModeChanged += p => modeChanges++;
            topBar.SetStatisticsButton(false);
            topBar.Statistics.IsOn = true;
            Assert.Equal(0, modeChanges);
        }

        [Fact]
        public void A_camera_is_added_with_its_screen_and_the_view_is_saved_as_a_screenshot()
        {
            ImportBracket();
            // addcamera gives two entities: a VirtualCameraEntity named Camera and a ModelEntity
            // named Screen Camera.
            Command("addcamera");
            Assert.IsType<VirtualCameraEntity>(Entity("Camera"));
            Assert.IsType<ModelEntity>(Entity("Screen Camera"));
            Command("screenshot");
            // Resources.FindObjectsOfTypeAll also returns inactive objects; exactly one project
            // manager must exist, and its current project's screenshot folder must hold exactly
            // one png.
            Assert.Single(Directory.GetFiles(Resources.FindObjectsOfTypeAll<XRTwinProjectManager>().Single().CurrentProject.ScreenshotsPath, "*.png"));
        }

        /// <summary>Two nodes of two brackets each (the hierarchy's drop makes the brackets children of the node): one merged as selected, the other by the optimize dialog.</summary>
        [Fact]
        public void A_selection_is_combined_and_the_optimize_dialog_combines_the_rest()
        {
            ImportBracket();
            // The import plus three duplicates gives four entities whose names start with bracket;
            // brackets 0 and 1 go under the first node, 2 and 3 under the second.
            for (int i = 0; i < 3; i++) Command("duplicateentity");
            SceneEntity[] brackets = Application.DataModel.Entities.Where(e => e.Name.StartsWith("bracket")).ToArray();
            var nodes = new List<SceneEntity>();
            for (int i = 0; i < 2; i++)
            {
                Command("cancel");
                Command("node");
                // The node command leaves the new node as the only selected entity, so Single
                // reads it.
                nodes.Add(Application.DataModel.Selection.Entities.Single());
                Application.DataModel.SetParent(brackets[2 * i], nodes[i]);
                Application.DataModel.SetParent(brackets[2 * i + 1], nodes[i]);
            }
            // Only the first node is selected, so combineselection merges its two brackets into
            // the entity named Group.
            Application.DataModel.Selection.Entities = new[] { nodes[0] };
            Command("combineselection");
            Assert.True(Frames(() => Entity("Group")?.HasFeature(Feature.COMBINED) == true));

            Command("optimize");
            // The optimize dialog finds the second node's two brackets as the one mergeable group
            // left, and its Optimize button yields Group (1).
            Assert.Equal("2 static objects found mergeable in 1 group", Text("mainText"));
            Command("press Optimize");
            Assert.True(Frames(() => Entity("Group (1)")?.HasFeature(Feature.COMBINED) == true));
        }

        [Fact]
        public void The_selection_exported_as_a_cad_file_stops_at_the_cad_exchanger_licence()
        {
            ImportBracket();
            // twice, each failure with its own file (beside the binaries: the file dialogs start in the folder last used)
            foreach (string name in new[] { "first", "second" })
            {
                // The name joins the last segment of dir with first or second, so each round
                // writes a different file in the application base directory.
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(dir) + name + ".stl");
                // Answered runs exportcad and answers its file dialog by choosing that path.
                Answered(() => Command("exportcad"), (form, controls) => ChooseFile(controls, file));
                Assert.True(Frames(() => OpenDialog("Export failed") != null));
                // The failure dialog shows the licence message as mainText and the chosen file as
                // secondText; pressing OK closes it before the next round.
                Assert.Equal(new[] { "Failed to activate CAD Exchanger license.", file }, new[] { "mainText", "secondText" }.Select(Text));
                Command("press OK");
            }
        }

        [Fact]
        public void The_webservice_settings_send_a_command_to_the_service_and_the_link_dialogs_open()
        {
            // the state a licence with the IOT feature opens
            Grant(FeatureRegistry.Feature.IOT);
            // Binding to port 0 lets the system pick a free port; the port is read and the
            // TcpListener stopped so HttpListener can use it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int servicePort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (var service = new HttpListener())
            {
                // HttpListener prefixes must end with a slash.
                service.Prefixes.Add("http://127.0.0.1:" + servicePort + "/");
                service.Start();
                string asked = null;
                // One request is accepted asynchronously; the callback keeps its path and query in
                // asked and closes the response so the request completes.
                service.BeginGetContext(p_result => { HttpListenerContext request = service.EndGetContext(p_result); asked = request.Request.Url.PathAndQuery; request.Response.Close(); }, null);

                // The lines open the settings, type the URL with the chosen port, turn on
                // commands, type the first command and send it.
                foreach (string line in new[] { "webservicesettings", "type webserviceUrl http://127.0.0.1:" + servicePort, "press commandsToggle", "type command1 /start?speed=2", "press send1" })
                    Command(line);
                // Once the warning text reports success, asked holds the path and query of the
                // request the service received.
                Assert.True(Frames(() => Text("warningMessage") == "Web request success."));
                Assert.Equal("/start?speed=2", asked);
            }
            // Each link dialog is opened by its command, found by its header, then closed with
            // Cancel.
            foreach ((string command, string header) in new[] { ("webservicesubscriber", "Webservice Subscribers"), ("webservicepublisher", "Webservice Publishers"), ("webservicemisc", "Webservice Misc") })
            {
                Command(command);
                Assert.NotNull(OpenDialog(header));
                Command("press Cancel");
            }
        }
    }
}
