using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using XdeNetwork;
using Object = UnityEngine.Object;

namespace Tests.Modules
{
    /// <summary>
    /// A scene of the RalmeTor modules built in code as the application's is: behaviours on GameObjects, then a
    /// SceneContext running RalmeTor.Core.Installer, which loads the module installers by name. Serve() starts the
    /// physics server stand-in for this test on a free port and points the client settings at it; the scene is
    /// then started against it by the frame loop. Everything is destroyed after each test.
    /// </summary>
    public abstract class ModuleScene : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "modules-tests-" + Guid.NewGuid().ToString("N"));
        protected SceneContext context;
        readonly int port;
        Process server;
        /// <summary>What the server stand-in printed: one line per request it took.</summary>
        protected readonly List<string> serverLog = new List<string>();

        /// <summary>
        /// Client settings of a primary that connects to 127.0.0.1 on a free port, where Serve() starts the server.
        /// </summary>
        protected ModuleScene()
        {
            Directory.CreateDirectory(dir);
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var settings = ScriptableObject.CreateInstance<ClientSettings>();
            settings.desc = new ClientDescription { isPrimary = true, id = "primary", role = "primary", appName = "modules-tests" };
            settings.desc.connection = ScriptableObject.CreateInstance<ConnectionSettings>();
            settings.desc.connection.serverAddress = "127.0.0.1";
            settings.desc.connection.serverPort = port;
            PlayerLoop.AddResource(ClientSettings.fname, settings);
        }

        public void Dispose()
        {
            foreach (var go in Object.FindObjectsOfType<GameObject>(true).Where(g => g.transform.parent == null))
                Object.DestroyImmediate(go);
            PlayerLoop.AddResource(ClientSettings.fname, null);
            if (server != null)
            {
                server.Kill();
                server.WaitForExit();
            }
            Directory.Delete(dir, true);
        }

        /// <summary>The server stand-in on the port of the client settings.</summary>
        protected void Serve()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xsm-server.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port " + port + " --realm xsm")
                { UseShellExecute = false, RedirectStandardOutput = true });
            server.OutputDataReceived += (s, e) => { if (e.Data != null) lock (serverLog) serverLog.Add(e.Data); };
            server.BeginOutputReadLine();
            var watch = Stopwatch.StartNew();
            while (true)
            {
                try { using (new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) { if (watch.Elapsed.TotalSeconds > 20) throw; System.Threading.Thread.Sleep(50); }
            }
        }

        /// <summary>The server's copy of a component of the scene, read by a second client pumped by the frames.</summary>
        protected T OnServer<T>(T component) where T : class, xde.client.IClientComponent
        {
            var xsm = new xsm2.XsmClient("observer") { Logger = new UnityLogger() };
            var xde = new xde.client.XdeClient(xsm);
            xde.loadPlugins();
            Action<System.Threading.Tasks.Task> pumped = t => { Assert(Frames(() => { xsm.Update(); return t.IsCompleted; }), "no answer"); t.Wait(); };
            try
            {
                pumped(xsm.TransportConnect("ws://127.0.0.1:" + port + "/ws", null, false, false));
                pumped(xsm.OpenSession("xsm", "observer", "", "observer", ""));
                Assert(Frames(() => { xsm.Update(); return xsm.ConnectedToServer; }), "no server");
                pumped(xde.init());
                pumped(xde.get_server_scene());
                return (T)xde.getComponent(component.getId());
            }
            finally { xsm.Dispose(); }
        }

        /// <summary>True once the server stand-in printed a line holding every given text (its output comes with a delay).</summary>
        protected bool ServerLogged(params string[] texts)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                lock (serverLog) if (serverLog.Any(l => texts.All(l.Contains))) return true;
                if (watch.Elapsed.TotalSeconds > 5) return false;
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>The SceneContext with the core installer (and the given ones), which installs and injects at once.</summary>
        protected SceneContext Boot(params Type[] installers)
        {
            var go = new GameObject("SceneContext");
            go.SetActive(false);
            context = go.AddComponent<SceneContext>();
            context.Installers.Add(go.AddComponent<Installer>());
            foreach (var t in installers) context.Installers.Add((MonoInstaller)go.AddComponent(t));
            go.SetActive(true);
            return context;
        }

        /// <summary>Boots, then runs frames until the scene manager has started the simulation on the server.</summary>
        protected XsmSceneManager Start(params Type[] installers)
        {
            Boot(installers);
            var manager = context.Container.Resolve<XsmSceneManager>();
            Assert(Frames(() => manager.SimulationState == SIMULATION_STATE.ACTIVE), "the simulation did not start");
            return manager;
        }

        protected static T Add<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        /// <summary>Runs frames until the condition holds, for at most the given wall-clock seconds.</summary>
        protected static bool Frames(Func<bool> condition, double seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            return PlayerLoop.RunUntil(() => condition() || watch.Elapsed.TotalSeconds > seconds) && condition();
        }

        /// <summary>Runs frames until the task is done and gives its result.</summary>
        protected static T Await<T>(System.Threading.Tasks.Task<T> task)
        {
            Assert(Frames(() => task.IsCompleted), "the task did not end");
            return task.Result;
        }

        protected static void Await(System.Threading.Tasks.Task task)
        {
            Assert(Frames(() => task.IsCompleted), "the task did not end");
            task.Wait();
        }

        static void Assert(bool ok, string message) { if (!ok) throw new TimeoutException(message); }
    }
}
