using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalmeTor.Studio;
using RalmeTor.Studio.SerializerV8;
using UnityEngine;
using xde_types;
using Object = UnityEngine.Object;

namespace Tests.Studio
{
    /// <summary>
    /// A Studio scene built in code: the scene objects root, a SceneLoader and a SceneRecorder with
    /// the plug-ins of the Studio modules, as the application sets them up. Everything is destroyed
    /// after each test.
    /// </summary>
    public abstract class StudioScene : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "studio-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly List<PluginSerializer> plugins = new List<PluginSerializer>
        {
            new XdeCoreSerializer(), new OctopclSerializer(), new XdeControlSerializer(), new XdeHapticSerializer(), new XdeRobotsSerializer(), new XdeErgoSerializer()
        };

        protected StudioScene() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            foreach (var go in Object.FindObjectsOfType<GameObject>(true).Where(g => g.transform.parent == null))
                Object.DestroyImmediate(go);
            Directory.Delete(dir, true);
        }

        protected T Serializer<T>(string name) where T : SceneSerializer
        {
            var serializer = new GameObject(name).AddComponent<T>();
            serializer.sceneObjects = new GameObject(name + " objects");
            serializer.pluginSerializers = plugins;
            return serializer;
        }

        protected static T Add<T>(string name, GameObject parent) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>Runs frames until the condition holds, for at most 20 wall-clock seconds (the saves run on the thread pool).</summary>
        protected static bool Frames(Func<bool> condition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < 20)
                PlayerLoop.Step();
            return condition();
        }

        /// <summary>Writes a scene file of the given version as older Studios wrote them: objects, then records.</summary>
        protected class OldFile
        {
            readonly MemoryStream stream = new MemoryStream();
            delegate int Put<T>(byte[] dest, T value, int offset);
            void Write<T>(int size, Put<T> put, T value) { var b = new byte[size]; stream.Write(b, 0, put(b, value, 0)); }
            public OldFile Int(int v) { Write(xde_int.size(ref v), xde_int.serialize, v); return this; }
            public OldFile Float(float v) { Write(xde_float.size(ref v), xde_float.serialize, v); return this; }
            public OldFile String(string v) { Write(xde_string.size(ref v), xde_string.serialize, v); return this; }
            public OldFile(float version) { String("RalmeTor.Studio").Float(version); }
            public OldFile Object(GameObject go, int parentUid = -1)
            {
                var b = new byte[GameObjectSerializer.Size(go, parentUid)];
                stream.Write(b, 0, GameObjectSerializer.Serialize(b, go, parentUid, 0));
                return this;
            }
            public OldFile Record(int id, IComponentSerializer serializer, Component value)
            {
                var b = new byte[serializer.Size(value)];
                int n = serializer.Serialize(b, value, 0);
                Int(id).Int(n);
                stream.Write(b, 0, n);
                return this;
            }
            public string Save(string path) { File.WriteAllBytes(path, stream.ToArray()); return path; }
        }
    }
}
