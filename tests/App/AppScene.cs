using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using XdeNetwork;
using XRTwin;
using XRTwin.AppLogic;
using Xunit;
using Forms = System.Windows.Forms;
using Object = UnityEngine.Object;

namespace Tests.App
{
    /// <summary>
    /// The application's main scene, built by the start program's own BuildMain as the program loads it, with the
    /// client settings pointing at 127.0.0.1 on a free port: nothing answers there unless the test calls Serve(),
    /// which starts the physics server stand-in on it; the projects folder and the licence settings folder are folders of the test's own. Frames() runs the frame loop; Command() types a line into the
    /// program (not "closeapplication": the frame loop would end for every later test). After each test the application quits as Unity quits it (without ending the frame loop for the
    /// next tests) and everything is destroyed.
    /// </summary>
    public abstract class AppScene : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly int port;
        Process server;
        readonly ScriptableObject[] before = Object.FindObjectsOfType<ScriptableObject>(true);
        static bool s_added;

        protected XRApplication Application => XRTwinPlayer.Program.s_application;

        /// <summary>The scene, its projects folder (PlayerPrefs' ProjectsRootDirectory) holding the given projects (blank scene files).</summary>
        protected AppScene(string[] projects = null)
        {
            Directory.CreateDirectory(dir);
            // the program is the player (the runner has no entry assembly): Application.version is its version
            typeof(UnityEngine.Application).GetField("s_Program", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, typeof(XRTwinPlayer.Program).Assembly.GetName());
            foreach (string project in projects ?? new string[0])
            {
                // a project folder: named by a guid, holding its scene file (<guid>.xrscene) and the folders the application makes in it
                foreach (string folder in new[] { "screenshots", "assets", "replays" }) Directory.CreateDirectory(Path.Combine(dir, "projects", project, folder));
                File.WriteAllBytes(Path.Combine(dir, "projects", project, project + ".xrscene"), new byte[0]);
            }
            PlayerPrefs.SetString("ProjectsRootDirectory", Path.Combine(dir, "projects"));
            // the licence settings of a first start (none saved yet), in the test's folder
            LicenseManager.Utils.Configuration.Folder = Path.Combine(dir, "licence");
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var settings = ScriptableObject.CreateInstance<ClientSettings>();
            settings.desc = new ClientDescription { isPrimary = true, id = "primary", role = "primary", appName = "app-tests" };
            settings.desc.connection = ScriptableObject.CreateInstance<ConnectionSettings>();
            settings.desc.connection.serverAddress = "127.0.0.1";
            PlayerLoop.AddResource(ClientSettings.fname, settings);

            if (!s_added) PlayerLoop.AddScene("Main", XRTwinPlayer.Program.BuildMain);
            s_added = true;
            SceneManager.LoadScene("Main");
            // the application took the port of its command line (5555) in Awake; the servers start in Start
            settings.desc.connection.serverPort = port;
        }

        public void Dispose()
        {
            try
            {
                foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.gameObject.activeInHierarchy))
                {
                    try { mb.GetType().GetMethod("OnApplicationQuit", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(mb, null); }
                    catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException); }
                }
                foreach (var go in Object.FindObjectsOfType<GameObject>(true).Where(g => g.transform.parent == null))
                    Object.DestroyImmediate(go);
                foreach (var asset in Object.FindObjectsOfType<ScriptableObject>(true).Except(before))
                    Object.DestroyImmediate(asset);
                PlayerLoop.AddResource(ClientSettings.fname, null);
                // the program's end: its licence services go with it, and the Studio's mode it was left in
                LicenseManager.LicenseServiceManager.Instance.Services.Clear();
                RalmeTor.Studio.ApplicationManager.CurrentMode = RalmeTor.Studio.ApplicationManager.ApplicationMode.PREPARATION;
            }
            finally
            {
                if (server != null)
                {
                    server.Kill();
                    server.WaitForExit();
                }
                Directory.Delete(dir, true);
            }
        }

        /// <summary>The physics server stand-in on the port of the client settings, in the realm of the embedded server that the application connects to.</summary>
        protected void Serve()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xsm-server.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port " + port + " --realm xsm_server") { UseShellExecute = false });
            var watch = Stopwatch.StartNew();
            while (true)
            {
                try { using (new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) { if (watch.Elapsed.TotalSeconds > 20) throw; System.Threading.Thread.Sleep(50); }
            }
        }

        /// <summary>The state a valid licence opens, set by the test itself.</summary>
        protected void ValidLicence()
        {
            LicenseManager.LicenseValidator validator = Application.License;
            typeof(LicenseManager.LicenseValidator).GetProperty("Status").SetValue(validator, new LicenseManager.LicenseStatus { state = LicenseManager.LicenseState.VALID, reason = LicenseManager.LicenseReason.NONE });
            typeof(LicenseManager.LicenseValidator).GetMethod("OnStateChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(validator, new object[] { validator.Status });
        }

        /// <summary>The features a licence would grant, given by the test itself.</summary>
        protected void Grant(params FeatureRegistry.Feature[] p_features) =>
            ((System.Collections.Generic.HashSet<FeatureRegistry.Feature>)typeof(FeatureRegistry).GetField("m_availableFeatures", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Application.FeatureRegistry)).UnionWith(p_features);

        /// <summary>A line typed into the program (a menu command, "projects", "select n"), then frames for its work.</summary>
        protected static void Command(string line, int frames = 30)
        {
            XRTwinPlayer.Program.Command(line);
            PlayerLoop.Run(frames);
        }

        /// <summary>
        /// Runs what opens a modal WinForms dialog and answers the dialog as a user does, once it shows; the answer is given again
        /// while the dialog stays (a click on a form not yet shown does nothing). An answer that throws, a dialog shown over the one
        /// being answered (a message box), or a dialog still open after the seconds given, closes the dialogs and fails the test
        /// with what the dialog held. The answer runs from the dialog's messages, not in the timer's tick (a tick that waits on a
        /// message box stops the timer).
        /// </summary>
        protected static void Answered(Action p_open, Action<Forms.Form, Forms.Control[]> p_answer, double p_seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            string failure = null;
            Forms.Form answered = null;
            var timer = new Forms.Timer { Interval = 300 };
            timer.Tick += (sender, args) =>
            {
                Forms.Form form = Forms.Application.OpenForms.Cast<Forms.Form>().LastOrDefault(f => f.Modal);
                if (form == null || !form.Visible || form == answered) return;
                Forms.Control[] controls = All(form).ToArray();
                string held = form.GetType().Name + " '" + (form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form) ?? form.Text) + "' [" + string.Join(", ", controls.Select(c => c.GetType().Name + " '" + c.Text + "'")) + "]";
                if (failure == null && answered != null) failure = held + ": shown over the dialog answered";
                if (failure == null && watch.Elapsed.TotalSeconds > p_seconds) failure = held + ": not answered in " + p_seconds + " s";
                if (failure != null)
                {
                    form.DialogResult = Forms.DialogResult.Cancel;
                    return;
                }
                answered = form;
                form.BeginInvoke(new Action(() =>
                {
                    try { p_answer(form, controls); }
                    catch (Exception e)
                    {
                        failure = failure ?? held + ": " + e;
                        form.DialogResult = Forms.DialogResult.Cancel;
                    }
                    finally { answered = null; }
                }));
            };
            timer.Start();
            try { p_open(); }
            finally { timer.Dispose(); }
            Assert.True(failure == null, failure);
        }

        /// <summary>
        /// A file dialog answered as a user does: Personal clicked in its places (it opens in the folder last used, which may be gone
        /// by now, a test's folder or a Desktop the machine hasn't, and refuses a file while it stands there), then the file's
        /// folder typed, then the file, each with Open (or Save).
        /// </summary>
        protected static void ChooseFile(Forms.Control[] p_controls, string p_file)
        {
            Forms.Control personal = p_controls.First(c => c.GetType().Name == "PopupButton" && c.Text == "Personal");
            personal.GetType().GetMethod("PerformClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(personal, null);
            Listed();
            Forms.ComboBox name = p_controls.OfType<Forms.ComboBox>().First(c => c.DropDownStyle == Forms.ComboBoxStyle.DropDown);
            Forms.Button open = p_controls.OfType<Forms.Button>().First(b => b.Text.Replace("&", "") == "Open" || b.Text.Replace("&", "") == "Save");
            foreach (string text in new[] { Path.GetDirectoryName(p_file), p_file })
            {
                name.Text = text;
                open.PerformClick();
                if (text != p_file) Listed();
            }
        }

        // the dialog lists a folder on a thread of its own, which hands the list to the dialog: the dialog closed before that
        // (a user is slower) throws on that thread and ends the test run, so the list is let in first
        static void Listed()
        {
            for (int i = 0; i < 10; i++)
            {
                Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
        }

        static System.Collections.Generic.IEnumerable<Forms.Control> All(Forms.Control p_control) =>
            p_control.Controls.Cast<Forms.Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>Runs frames until the condition holds, for at most the given wall-clock seconds.</summary>
        protected static bool Frames(Func<bool> condition, double seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            return PlayerLoop.RunUntil(() => condition() || watch.Elapsed.TotalSeconds > seconds) && condition();
        }
    }
}
