// The start of the application outside Unity: builds the main scene in code (Scene.cs fills what the scene file
// would), runs the Unity stand-in's frame loop until the application quits, and hands each line typed on
// standard input to the application as the menu command it names, through the application's own routing
// (OnValidateCommand, then OnExecuteCommand, as a menu item does). Two lines play the user's mouse where the
// launcher has no command: "select <n|name>" clicks a project of the launcher's grid, "projects" lists them;
// three play it on the dialogs and windows shown (Ui.cs): "dialog", "type <name> <text>", "press <name>"; four on the
// hierarchy and the 3D view (Hierarchy.cs): "click <name>", "ctrlclick <name>", "rightclick <name>", "viewclick <name>".
// The application's log (Debug) goes to the console.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.Launcher;
using GARTATRO.XRSuite.UI;
using LicenseManager;
using LicenseManager.View;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using XRTwin;
using Zenject;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
// the product's version (Unity's Application.version), stamped in the projects it saves and checked when it opens them
[assembly: System.Reflection.AssemblyVersion("1.0.0")]

namespace XRTwinPlayer
{
    static partial class Program
    {
        internal static XRApplication s_application;
        static bool s_environmentAdded;

        [STAThread]
        static int Main(string[] p_args)
        {
            Scene.Verbose = p_args.Contains("--verbose");
            PlayerLoop.Paced = true;
            PlayerLoop.AddScene("Main", BuildMain);
            SceneManager.LoadScene("Main");

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            WatchWindows(lines);

            int idleFrames = 0;
            while (!PlayerLoop.HasQuit)
            {
                // one line at a time, the frames between them letting the command's work go on
                if (idleFrames <= 0 && lines.TryTake(out string line))
                {
                    s_inCommand = true;
                    // a line whose command throws is logged, as the engine logs a script's exception, and the frames go on
                    try { Command(line.Trim()); }
                    catch (Exception e) { Debug.LogException(e); }
                    s_inCommand = false;
                    idleFrames = 30;
                }
                else if (idleFrames <= 0 && lines.IsCompleted)
                {
                    Application.Quit();
                }
                PlayerLoop.Step();
                idleFrames--;
            }
            return 0;
        }

        internal static void Command(string p_line)
        {
            if (p_line.Length == 0) return;
            Debug.Log("> " + p_line);
            string[] words = p_line.Split(new[] { ' ' }, 2);
            switch (words[0])
            {
                case "select": Select(words.Length > 1 ? words[1] : ""); return;
                case "projects": Projects(); return;
                case "page": Page(words.Length > 1 ? words[1] : ""); return;
                case "dialog": ShowDialog(); return;
                case "type": TypeInto(words.Length > 1 ? words[1] : ""); return;
                case "press": Press(words.Length > 1 ? words[1] : ""); return;
                case "click": case "ctrlclick": case "rightclick": HierarchyClick(words[0], words.Length > 1 ? words[1] : ""); return;
                case "viewclick": ViewClick(words.Length > 1 ? words[1] : ""); return;
            }
            var args = new MenuItemValidationArgs(p_line, false);
            s_application.OnValidateCommand(args);
            if (!args.IsValid || !Shown(p_line) || !MenuShown(p_line))
            {
                Debug.Log("[player] " + p_line + ": not available now");
                return;
            }
            s_application.OnExecuteCommand(p_line);
        }

        static IList<LauncherItemData> GridItems(out LauncherGridController p_grid)
        {
            p_grid = UnityEngine.Object.FindObjectOfType<LauncherGridController>();
            return p_grid?.Model?.Data?.ToList() ?? new List<LauncherItemData>();
        }

        static void Projects()
        {
            IList<LauncherItemData> items = GridItems(out LauncherGridController grid);
            if (grid == null) { Debug.Log("[player] the launcher is not showing"); return; }
            for (int i = 0; i < items.Count; i++)
                Debug.Log("[player] " + (i + 1) + ". " + items[i].Name + (items[i] == grid.SelectedItemData ? "  (selected)" : ""));
            if (items.Count == 0) Debug.Log("[player] no project");
        }

        /// <summary>Clicks the launcher's tab of that name, then tells the texts that the page shows.</summary>
        static void Page(string p_name)
        {
            TabView view = UnityEngine.Object.FindObjectOfType<TabView>();
            if (view == null || !view.Pages.TryGetValue(p_name, out TabViewPage page)) { Debug.Log("[player] no page " + p_name); return; }
            page.TabButton.isOn = true;
            PlayerLoop.Run(2);
            foreach (TMPro.TMP_Text text in page.GetComponentsInChildren<TMPro.TMP_Text>())
                if (!string.IsNullOrEmpty(text.text)) Debug.Log("[player] " + p_name + ": " + text.text);
        }

        static void Select(string p_which)
        {
            IList<LauncherItemData> items = GridItems(out LauncherGridController grid);
            LauncherItemData item = int.TryParse(p_which, out int n) && n >= 1 && n <= items.Count ? items[n - 1]
                : items.FirstOrDefault(p_item => p_item.Name == p_which);
            if (item == null) { Debug.Log("[player] no project " + p_which); return; }
            grid.SelectItem(item);
        }

        /// <summary>The main scene, as the scene file holds it.</summary>
        internal static void BuildMain()
        {
            Scene.Clear();
            // --- assets
            var validator = Scene.Asset<XRTwinLicenseValidator>();
            Scene.Set(validator, "m_title", "XR Twin");
            Scene.Set(validator, "m_remainingDays", 30);

            s_application = Scene.Asset<XRApplication>();
            Scene.Set(s_application, "m_isUndoActivated", true);
            Scene.Set(s_application, "m_undoLimitSize", 50);
            Scene.Set(s_application, "m_debugModeKeyCode", new List<KeyCode> { KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.R });

            // the dialogs' icons that the launcher's dialogs and the warnings fetch: blank, as missing art
            var icons = Scene.Asset<XRTwin.UI.IconLibrary>();
            Scene.Set(icons, "m_dialog", new[] { "import", "warning", "error_delete" }.Select(p_name => new XRTwin.UI.DialogSprite { name = p_name }).ToList());
            EntityIcons(icons);
            FilterIcons(icons);

            var project = Scene.Asset<XRTwinProjectManager>();
            Scene.Set(project, "m_archiveExtension", "xrtwin");
            Scene.Set(project, "m_sceneExtension", "xrscene");
            Scene.Set(project, "m_replayExtension", "xrreplay");
            Scene.Set(project, "m_screenshotsFolder", "screenshots");
            Scene.Set(project, "m_assetsFolder", "assets");
            Scene.Set(project, "m_replayFolder", "replays");

            // --- the SceneContext with the RalmeTor installer
            GameObject context = Scene.Root("SceneContext");
            Scene.Add<SceneContext>(context).Installers.Add(Scene.Add<RalmeTor.Core.Installer>(context));

            GameObject events = Scene.Root("EventSystem");
            Scene.Add<EventSystem>(events);
            Scene.Add<InputSystemUIInputModule>(events);

            // the licence checker starts the licence service of the application's validator
            GameObject licence = Scene.Root("License");
            Scene.Set(Scene.Add<LicenseChecker>(licence), "m_licenses", new LicenseValidator[] { validator });

            // --- the physics: the scene of the physics server and the manager of the physics tools (the servers are
            // started by the application's own ApplicationStartServers, so no Interact StartServers)
            GameObject world = Scene.Root("World");
            RalmeTor.Core.XdeScene xdeScene = Scene.Add<RalmeTor.Core.XdeScene>(world);
            xdeScene.autoConnect = false;   // the application's XdeServer connects it
            xdeScene.autoStart = false;     // the simulation mode starts it (SimulationController, from STOPPED)
            GameObject physics = Scene.Root("InteractPhysics");
            Scene.Empty(Scene.Add<Interact.Simulation.InteractPhysicsManager>(physics), "m_startServers");
            // its runtime tools, which the simulation's stop cleans (paintings, measures): the painter's mode manager beside the
            // scene's RPC api, the painting service, the ruler
            GameObject tools = Scene.Child(physics, "RuntimeTools");
            Scene.Add<XdeNetwork.XdeRPCApi>(tools);
            Scene.Add<Interact.RuntimeTools.MyModeManager>(tools);
            Scene.Add<Interact.RuntimeTools.PaintingService>(tools);
            Scene.Add<Interact.RuntimeTools.Ruler>(tools);

            // --- the main window and the editor services that ApplicationDeps registers in IOC
            // the controller of the main window's modes: it starts before the window lays its default layout, whose viewport
            // it takes (its Start makes the widgets' behaviours)
            GameObject windowController = Scene.Root("MainWindowController");
            Scene.Add<MainWindowController>(windowController);
            GameObject window = Scene.Root("MainWindow");
            MainWindow mainWindow = Scene.Add<MainWindow>(window);
            Scene.Add<RTEBase>(window);
            Scene.Add<GARTATRO.RuntimeEditor.ContextMenu>(window);
            Scene.Add<ApplicationDeps>(window);
            EditorRaycaster();
            Scene.Set(s_application, "m_windowDatas", WindowLibrary(validator));
            Physics();
            // the desktop player (display on the desktop, mouse and keyboard, no body tracking): a blank placeholder
            var desktopPlayer = new PlayerLibrary.PlayerTemplate();
            Scene.Set(desktopPlayer, "m_playerRule", new PlayerRule());
            GameObject body = Scene.Prefab("DesktopPlayer");
            Scene.Add<Camera>(Scene.Child(body, "Camera")).tag = "MainCamera";
            Scene.Set(desktopPlayer, "m_player", body);
            Players(desktopPlayer);
            // the collision rules of the scene: one rule, as the editor makes it when the rule set is added (Reset)
            var rules = Scene.Add<RalmeTor.Core.Collision.XdeCollisionRuleSet>(Scene.Root("Collisions"));
            typeof(RalmeTor.Core.Collision.XdeCollisionRuleSet).GetMethod("Reset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(rules, null);
            // the dialog frame that the dialog manager puts the dialogs' contents in
            Scene.Set(Scene.Asset<DialogTemplateLibrary>(), "m_dialogTemplate",
                new[] { new LibraryItem<Dialog> { Name = "default", Item = DialogFrame() } });

            // the top bar: its record button holds its theme's control and its tooltip (where the licence's refusal shows)
            XRTopBar topBar = Scene.Add<XRTopBar>(Scene.Root("TopBar"));
            GameObject recordButton = Scene.Child(topBar.gameObject, "recordButton");
            Scene.Add<UIControl>(recordButton);
            Scene.Add<Tooltip>(recordButton);
            Scene.Set(topBar, "m_recordButton", Scene.Add<XRToggle>(recordButton));
            Battlehub.UIControls.DockPanels.DockPanel dockPanel = Bars(mainWindow, windowController.GetComponent<MainWindowController>(), topBar);
            Regions(dockPanel);

            // --- the application's controllers
            GameObject app = Scene.Root("Application");
            Scene.Add<ApplicationController>(app);
            Scene.Add<ApplicationStartServers>(app);
            // design mode's library parts (loadlibrary, savelibrary): its loader reads into the scene's objects
            var library = Scene.Add<XRTwin.AppLogic.Scene.LibrarySerializationController>(app);
            // the simulation's record (startrecording, stoprecording): its recorder records the scene's objects
            RecordController record = Scene.Add<RecordController>(app);
            // the tools and counters (Tools.cs); the statistics panel reads the application's mode when it wakes
            ToolControllers();
            // the reporting mode's risk report and its session's keys
            Report();
            // the group session: the NetworkManager, the network objects, the users' colours (Session.cs)
            NetworkObjects(body);
            RalmeTor.Studio.ObjectManager objects = Controllers();

            Scene.Wire();
            ((RalmeTor.Studio.LibraryLoader)Scene.Get(library, "m_libraryLoader")).sceneObjects =
                ((ControllerCache)Scene.Get(app.GetComponent<ApplicationController>(), "m_controllerCache")).sceneController.SceneObject;
            SceneObjects(((ControllerCache)Scene.Get(app.GetComponent<ApplicationController>(), "m_controllerCache")).sceneController.SceneObject);
            var recorder = (RalmeTor.Studio.SceneRecorder)Scene.Get(record, "m_sceneRecorder");
            recorder.sceneObjects = ((ControllerCache)Scene.Get(app.GetComponent<ApplicationController>(), "m_controllerCache")).sceneController.SceneObject;
            recorder.pluginSerializers = new List<RalmeTor.Studio.PluginSerializer> { new RalmeTor.Studio.XdeCoreSerializer(), new XRTwinCustomSerializer() };
            Joined(dockPanel, objects, ((ControllerCache)Scene.Get(app.GetComponent<ApplicationController>(), "m_controllerCache")).sceneController.SceneObject);
            // the model shaders the importer gives the imported meshes' materials: blank placeholders
            XRTwin.Data.ResourceController resources = ((ControllerCache)Scene.Get(app.GetComponent<ApplicationController>(), "m_controllerCache")).resourceController;
            Scene.Set(resources, "m_standardShader", Shader.Find("Standard"));
            Scene.Set(resources, "m_transparentShader", Shader.Find("Transparent"));
            MediaReaders(resources);
            Placeholders();
            // the physics scene is active when the SceneContext injects it (as in the scene file), so its manager takes
            // its autoConnect (off: the application's XdeServer connects it) before the manager initializes
            // the scene objects' controller follows the selection, which the application's first launcher entry (in its Awake)
            // clears: it wakes after the application (as the application's services come first in the script order); so does the
            // main window's mode controller, whose launcher entry clears the scene view that its Start makes
            GameObject sceneObjects = ((ControllerCache)Scene.Get(app.GetComponent<ApplicationController>(), "m_controllerCache")).sceneController.gameObject;
            Scene.Enable(new[] { world, context, events, licence, physics, window }, app, sceneObjects, windowController);
            // the triplanar materials that a model is given when its colour is changed (the transparent one for a colour with
            // alpha), handed to the data model's models once it is made: blank placeholders
            s_application.DataModel.Managers.Models.StandardTriplanar = new Material(Shader.Find("Standard")) { name = "StandardTriplanar" };
            s_application.DataModel.Managers.Models.TransparentTriplanar = new Material(Shader.Find("Transparent")) { name = "TransparentTriplanar" };
        }

        /// <summary>The art of the Resources folders that the tree lacks: blank placeholders, with the parts the code reads.</summary>
        static void Placeholders()
        {
            Shader shader = Shader.Find("ContactArrowShader");
            PlayerLoop.AddResource("ContactArrowShader", shader);
            GameObject arrow = Scene.Prefab("ContactArrow");
            Scene.Add<MeshFilter>(arrow).sharedMesh = new Mesh();
            PlayerLoop.AddResource("ContactArrow", arrow);
            PlayerLoop.AddResource("LaserBeam", new Material(shader) { name = "LaserBeam" });
            PlayerLoop.AddResource("Ghost", new Material(shader) { name = "Ghost" });
            GameObject indication = Scene.Prefab("ArrowIndication");
            Scene.Add<MeshRenderer>(indication).sharedMaterial = new Material(shader);
            PlayerLoop.AddResource("ArrowIndication", indication);
            PlayerLoop.AddResource("Prefabs/TaskList", Scene.Prefab("TaskList"));
        }

        /// <summary>
        /// The window library: the launcher in the zone "L" (LoadLauncher's full-screen layout), the hierarchy, the 3D view
        /// and the inspector in the default layout.
        /// </summary>
        static WindowLibrary WindowLibrary(LicenseValidator p_validator)
        {
            var library = Scene.Asset<WindowLibrary>();
            var layout = Scene.Asset<WindowLayout>();
            // the hierarchy, the 3D view on its right, the inspector on the right of both
            Scene.Set(layout, "m_root", new PersistentLayoutInfo { IsOn = true, TabGroup = new[]
            {
                new PersistentLayoutInfo { WindowType = "H", Ratio = 0.2f, IsOn = true },
                new PersistentLayoutInfo { WindowType = "V", Ratio = 0.6f, IsOn = true },
                new PersistentLayoutInfo { WindowType = "I", Ratio = 0.2f, IsOn = true },
            } });
            Scene.Set(library, "m_subwindows", new[]
            {
                Window("launcher", "L", Launcher(p_validator)),
                Window("3dviewer", "V", Viewer()),
                Window("Hierarchy", "H", Hierarchy()),
                // the dialogs of the project jobs: a view holding its dialog content
                Window("progress", "D", Content<GARTATRO.RuntimeEditor.ProgressDialog>("progress")),
                Window("warning", "D", Content<GARTATRO.RuntimeEditor.WarningDialog>("warning")),
                Window("destructive-big", "D", Content<GARTATRO.RuntimeEditor.WarningDialog>("destructive-big")),
                Window("settings", "D", SettingsContent()),
                // the import settings of a model (importfile's loadcad)
                Window("loadcad", "D", Content<XRTwin.UI.ModelImportDialog>("loadcad")),
                Window("closeapplication", "D", CloseContent()),
                // the group session's dialogs (Session.cs)
                Window("createsession", "D", CreateSessionContent()),
                Window("joinsession", "D", JoinSessionContent()),
                Window("lobby-layout", "D", LobbyContent()),
                Window("confirmation-destructive", "D", Content<GARTATRO.RuntimeEditor.WarningDialog>("confirmation-destructive")),
                Window("session-stopped", "D", Content<GARTATRO.RuntimeEditor.WarningDialog>("session-stopped")),
                // the tools' dialogs (Tools.cs): the optimize dialog, the webservice's settings, subscribers, publishers and misc
                Window("optimize", "D", Content<OptimizeDialog>("optimize")),
                Window("webservice-settings", "D", WebserviceSettings()),
                Window("webservice-suscriber", "D", WebserviceSubscribers()),
                Window("webservice-publisher", "D", WebservicePublishers()),
                Window("webservice-misc", "D", WebserviceMisc()),
                // the reporting window, under the 3D view in the reporting mode's layout
                Window("timeline", "T", Reporting()),
                // the launcher's replay list of the project selected (Report.cs)
                Window("replay", "D", ReplayContent()),
                // the dialogs of the menu commands (Dialogs.cs), the environment dialog with the environment library
                Window("about", "D", About()),
                Window("player", "D", PlayerContent()),
                Window("tracker", "D", Tracker()),
                Window("environment", "D", EnvironmentContent()),
                Window("device", "D", AddDevice()),
                Window("gradientcolor", "D", GradientContent()),
                Window("selectcolor", "D", SelectColor()),
                // the windows of the device editor (Inspector.cs): a device's observer frame and advanced settings
                Window("cameraobserver", "D", ObserverFrame()),
                Window("settingconrtoller", "D", DeviceSettingsContent()),
                Window("inspector", "I", Inspector()),
            });
            Scene.Set(library, "m_layouts", new[] { new LibraryItem<WindowLayout> { Name = "default", Item = layout } });
            return library;
        }

        /// <summary>The 3D viewer: the scene view, the viewport the design tools (selection, handles) work in.</summary>
        static GameObject Viewer()
        {
            GameObject viewer = Scene.Prefab("3dviewer");
            XRTwin.UI.Scene.XRSceneView view = Scene.Add<XRTwin.UI.Scene.XRSceneView>(viewer);
            // its own camera, which the design mode displays and navigates (the copy camera beside it renders only to copy
            // its image for a tablet)
            Scene.Set(view, "m_camera", Scene.Add<Camera>(Scene.Child(viewer, "Camera")));
            ViewSelection(viewer, view);
            StatisticsPanel(viewer);
            return viewer;
        }

        static Dialog DialogFrame()
        {
            GameObject frame = Scene.Prefab("dialog");
            Scene.Add<RectTransform>(frame);
            Dialog dialog = Scene.Add<Dialog>(frame);
            Scene.Set(dialog, "m_headerRoot", Scene.Add<RectTransform>(Scene.Child(dialog.gameObject, "header")));
            return dialog;
        }

        static GameObject Content<T>(string p_name) where T : Component
        {
            GameObject content = Scene.Prefab(p_name);
            Scene.Add<RectTransform>(content);
            Scene.Add<T>(content);
            return content;
        }

        /// <summary>The close dialog's content: its save-and-exit and close-without-saving buttons.</summary>
        static GameObject CloseContent()
        {
            GameObject content = Content<CloseApplicationManager>("closeapplication");
            CloseApplicationManager manager = content.GetComponent<CloseApplicationManager>();
            Scene.Set(manager, "m_saveAndExitButton", Scene.Add<UnityEngine.UI.Button>(Scene.Child(content, "saveAndExit")));
            Scene.Set(manager, "m_closeWithoutSavingButton", Scene.Add<UnityEngine.UI.Button>(Scene.Child(content, "closeWithoutSaving")));
            return content;
        }

        static SubWindow Window(string p_name, string p_zone, GameObject p_content)
        {
            return new SubWindow { name = p_name, zones = new[] { p_zone }, descriptor = new WindowDescriptor { m_header = p_name, m_contentPrefab = p_content } };
        }

        /// <summary>The launcher window: its pages (projects, licence) and its action buttons.</summary>
        static GameObject Launcher(LicenseValidator p_validator)
        {
            GameObject launcher = Scene.Prefab("launcher");
            Scene.Add<TabView>(launcher);
            // the action buttons: a themed button, each icon in its own holder (the button shows or hides the holder)
            GameObject button = Scene.Child(launcher, "actionButton");
            Scene.Add<UIControl>(button);
            XRButton xrButton = Scene.Add<XRButton>(button);
            Scene.Set(xrButton, "m_iconLeft", Scene.Add<UnityEngine.UI.Image>(Scene.Child(Scene.Child(button, "left"), "icon")));
            Scene.Set(xrButton, "m_iconRight", Scene.Add<UnityEngine.UI.Image>(Scene.Child(Scene.Child(button, "right"), "icon")));
            Scene.Set(Scene.Add<ActionView>(launcher), "m_prefab", xrButton);
            LauncherController controller = Scene.Add<LauncherController>(launcher);

            GameObject projects = Scene.Prefab("projects");
            XRLauncherController page = Scene.Add<XRLauncherController>(projects);
            // the selected project's panel: its open and create-session buttons in their holder, each a themed button with its own control and its command
            XRTwinLauncherItemInfo info = Scene.Add<XRTwinLauncherItemInfo>(Scene.Child(projects, "info"));
            GameObject panelButtons = Scene.Child(info.gameObject, "buttons");
            foreach ((string field, string label, string command) in new[] { ("m_openProjectButton", "Open project", "openproject"), ("m_createSessionButton", "Create session", "createsession") })
            {
                XRButton panelButton = Labelled<XRButton>(panelButtons, field.Substring(2), label);
                Scene.Set(panelButton, "m_control", Scene.Add<UIControl>(panelButton.gameObject));
                UnityEditor.Events.UnityEventTools.AddStringPersistentListener(panelButton.onClick, s_application.OnExecuteCommand, command);
                Scene.Set(info, field, panelButton);
            }
            Scene.Set(page, "m_launcherItemInfo", info);
            // the projects' grid: a tile per project (its name, a toggle of the grid's group)
            GameObject tile = Scene.Prefab("launcherItem");
            Scene.Add<LauncherItem>(tile);
            Scene.Set(Scene.Add<LauncherGridController>(Scene.Child(projects, "grid")), "m_itemPrefab", tile);
            GameObject license = Scene.Prefab("license");
            Scene.Add<LicensePage>(license);
            // the licence's banner: its title and what the licence service answers (its refusal)
            Scene.Add<LicenseBanner>(Scene.Child(license, "banner"));
            // the licence page's wizards: one per licence of the checker, from the wizard prefab (its parts laid by Wire)
            GameObject wizard = Scene.Prefab("wizard");
            Scene.Add<WizardBase>(wizard);
            WizardFactory factory = Scene.Add<WizardFactory>(license);
            Scene.Set(factory, "m_wizardPrefab", wizard);
            Scene.Set(factory, "m_validators", new LicenseValidator[] { p_validator });
            Type pageType = typeof(LauncherController).GetNestedType("LauncherPage", System.Reflection.BindingFlags.NonPublic);
            Type actionType = typeof(LauncherController).GetNestedType("LauncherAction", System.Reflection.BindingFlags.NonPublic);
            Scene.Set(controller, "m_pages", List(pageType,
                Struct(pageType, ("name", "Projects"), ("prefab", projects.GetComponent<TabViewPage>()), ("defaultPage", true)),
                Struct(pageType, ("name", "License"), ("prefab", license.GetComponent<TabViewPage>()), ("defaultPage", false))));
            Scene.Set(controller, "m_actions", List(actionType,
                Struct(actionType, ("name", "New project"), ("action", CommandEvent("newproject")), ("requireLicense", true)),
                Struct(actionType, ("name", "Import"), ("action", CommandEvent("import")), ("requireLicense", false))));
            return launcher;
        }

        static UnityEvent CommandEvent(string p_command)
        {
            var e = new UnityEvent();
            e.AddListener(() => s_application.OnExecuteCommand(p_command));
            return e;
        }

        static System.Collections.IList List(Type p_type, params object[] p_items)
        {
            var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(p_type));
            foreach (object item in p_items) list.Add(item);
            return list;
        }

        static object Struct(Type p_type, params (string, object)[] p_fields)
        {
            object value = Activator.CreateInstance(p_type);
            foreach ((string field, object v) in p_fields) p_type.GetField(field).SetValue(value, v);
            return value;
        }
    }
}
