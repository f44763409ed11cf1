// Stand-in for the Unity engine: UnityEngine.SceneManagement. The stand-in knows only the scenes made in code:
// PlayerLoop.AddScene(name, build) lists a scene and the code that builds its objects; loading runs that code,
// then calls OnAfterDeserialize on the built components that receive serialization callbacks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        public int handle { get { return m_Handle; } }
        SceneManager.Data D { get { SceneManager.Data d; SceneManager.s_Scenes.TryGetValue(m_Handle, out d); return d; } }
        public bool IsValid() { return D != null; }
        public string name { get { return D?.Name; } }
        /// <summary>
        /// The path is always built from the name under Assets/Scenes, whereas Unity gives the path
        /// the scene asset really has.
        /// </summary>
        public string path { get { return D == null ? "" : "Assets/Scenes/" + D.Name + ".unity"; } }
        public bool isLoaded { get { return D != null && D.Loaded; } }
        public int buildIndex { get { string n = name; return n == null ? -1 : PlayerLoop.s_BuildScenes.FindIndex(s => s.Key == n); } }
        public bool isSubScene { get { return D != null && D.SubScene; } set { if (D != null) D.SubScene = value; } }
        public int rootCount { get { return D == null ? 0 : D.Roots.Count; } }
        public GameObject[] GetRootGameObjects() { return D == null ? new GameObject[0] : D.Roots.ToArray(); }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object other) { return other is Scene s && s.m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal sealed class Data { public string Name; public bool Loaded = true, SubScene; public readonly List<GameObject> Roots = new List<GameObject>(); }

        internal static readonly Dictionary<int, Data> s_Scenes = new Dictionary<int, Data>();
        static readonly List<int> s_Loaded = new List<int>();
        const int DontDestroyOnLoadHandle = 1;
        static int s_LastHandle = DontDestroyOnLoadHandle, s_Active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static int Create(string name)
        {
            int h = ++s_LastHandle;
            s_Scenes[h] = new Data { Name = name };
            s_Loaded.Add(h);
            return h;
        }

        public static Scene GetActiveScene()
        {
            if (s_Active == 0) s_Active = Create("Main");
            return new Scene(s_Active);
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            s_Active = scene.handle;
            return true;
        }
        public static int sceneCount { get { GetActiveScene(); return s_Loaded.Count; } }
        public static int sceneCountInBuildSettings { get { return PlayerLoop.s_BuildScenes.Count; } }
        public static Scene GetSceneAt(int index) { GetActiveScene(); return new Scene(s_Loaded[index]); }
        public static Scene GetSceneByName(string name)
        {
            return new Scene(s_Loaded.FirstOrDefault(h => s_Scenes[h].Name == name || new Scene(h).path == name));
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(PlayerLoop.s_BuildScenes[sceneBuildIndex].Key, mode); }
        /// <summary>
        /// Unity finishes a LoadScene on the next frame; this one unloads, builds and announces the
        /// scene before it returns, so code right after the call already sees the new scene loaded.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            int index = PlayerLoop.s_BuildScenes.FindIndex(s => s.Key == sceneName);
            // A name missing from the build list throws here, whereas Unity logs this error and
            // loads nothing.
            if (index < 0) throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            if (mode == LoadSceneMode.Single)
                foreach (int h in s_Loaded.ToArray()) Unload(h);
            int handle = Create(sceneName);
            int active = s_Active;
            s_Active = handle;
            try { PlayerLoop.s_BuildScenes[index].Value?.Invoke(); }
            finally { s_Active = mode == LoadSceneMode.Single || active == 0 ? handle : active; }
            // the built objects are then those of a loaded scene: their serialization callbacks run
            foreach (var root in new Scene(handle).GetRootGameObjects())
                foreach (var r in root.GetComponentsInChildren<Component>(true).OfType<ISerializationCallbackReceiver>()) r.OnAfterDeserialize();
            sceneLoaded?.Invoke(new Scene(handle), mode);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return new AsyncOperation(() => LoadScene(sceneName, mode)); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return new AsyncOperation(() => LoadScene(sceneBuildIndex, mode)); }
        /// <summary>
        /// Unity refuses to unload the last loaded scene; here it is unloaded, the active handle
        /// falls to 0 and the next GetActiveScene makes a fresh scene named Main.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return new AsyncOperation(() => Unload(scene.handle)); }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

        static void Unload(int handle)
        {
            Data d;
            if (!s_Scenes.TryGetValue(handle, out d)) return;
            foreach (var go in d.Roots.ToArray()) Object.DestroyImmediate(go);
            d.Loaded = false;
            s_Scenes.Remove(handle);
            s_Loaded.Remove(handle);
            if (s_Active == handle) s_Active = s_Loaded.FirstOrDefault();
        }

        // --- root objects of the scenes, kept by the GameObjects and Transforms

        internal static void AddRoot(GameObject go, int handle)
        {
            if (!s_Scenes.ContainsKey(handle)) handle = GetActiveScene().handle;
            go.m_SceneHandle = handle;
            s_Scenes[handle].Roots.Add(go);
        }
        internal static void RemoveRoot(GameObject go)
        {
            Data d;
            if (s_Scenes.TryGetValue(go.m_SceneHandle, out d)) d.Roots.Remove(go);
        }
        internal static List<GameObject> Roots(GameObject go)
        {
            Data d;
            return s_Scenes.TryGetValue(go.m_SceneHandle, out d) ? d.Roots : new List<GameObject>();
        }
        internal static void MoveRoot(GameObject go, int index)
        {
            var roots = Roots(go);
            roots.Remove(go);
            roots.Insert(Mathf.Clamp(index, 0, roots.Count), go);
        }
        internal static void MoveToDontDestroyOnLoad(GameObject go)
        {
            if (!s_Scenes.ContainsKey(DontDestroyOnLoadHandle)) s_Scenes[DontDestroyOnLoadHandle] = new Data { Name = "DontDestroyOnLoad" };
            RemoveRoot(go);
            AddRoot(go, DontDestroyOnLoadHandle);
        }
    }
}
