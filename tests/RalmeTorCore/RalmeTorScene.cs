using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using RalmeTor.Core;
using Object = UnityEngine.Object;

namespace Tests.RalmeTorCore
{
    /// <summary>
    /// A scene built in code as the application's is: XdeBehaviours, then a SceneContext running
    /// RalmeTor.Core.Installer, which injects them and drives the services from the frame loop.
    /// Everything is destroyed after each test (the services are disposed with the context).
    /// </summary>
    public abstract class RalmeTorScene : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "ralmetor-tests-" + Guid.NewGuid().ToString("N"));
        protected SceneContext context;

        protected RalmeTorScene() { Directory.CreateDirectory(dir); }

        public virtual void Dispose()
        {
            foreach (var go in Object.FindObjectsOfType<GameObject>(true).Where(g => g.transform.parent == null))
                Object.DestroyImmediate(go);
            Directory.Delete(dir, true);
        }

        /// <summary>Loads a scene built by the given code, as the application loads its scenes.</summary>
        protected static void Load(Action build)
        {
            string name = "RalmeTorTest" + Guid.NewGuid().ToString("N");
            PlayerLoop.AddScene(name, build);
            SceneManager.LoadScene(name);
        }

        /// <summary>Adds the SceneContext with the core installer, which installs and injects at once.</summary>
        protected SceneContext Boot()
        {
            var go = new GameObject("SceneContext");
            go.SetActive(false);
            var installer = go.AddComponent<Installer>();
            context = go.AddComponent<SceneContext>();
            context.Installers.Add(installer);
            go.SetActive(true);
            return context;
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
            var watch = System.Diagnostics.Stopwatch.StartNew();
            return PlayerLoop.RunUntil(() => condition() || watch.Elapsed.TotalSeconds > seconds) && condition();
        }
    }
}
