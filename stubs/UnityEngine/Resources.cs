// Stand-in for the Unity engine: Resources. An asset is one the program added in code (PlayerLoop.AddResource),
// or, for a ScriptableObject type, a JSON file Resources/<path>.json next to the program (JsonUtility's form);
// anything else loads as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (s_Assets.TryGetValue(path, out asset) && asset && systemTypeInstance.IsInstanceOfType(asset)) return asset;
            string file = Path.Combine(Application.dataPath, "Resources", path + ".json");
            if (!typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) || systemTypeInstance.IsAbstract || !File.Exists(file)) return null;
            var so = ScriptableObject.CreateInstance(systemTypeInstance);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
            so.name = Path.GetFileName(path);
            return s_Assets[path] = so;
        }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = path.TrimEnd('/') + "/";
            var found = s_Assets.Where(p => (path.Length == 0 || p.Key.StartsWith(prefix)) && p.Value && systemTypeInstance.IsInstanceOfType(p.Value)).Select(p => p.Value);
            string dir = Path.Combine(Application.dataPath, "Resources", path);
            var files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.json").Select(f => Load(prefix + Path.GetFileNameWithoutExtension(f), systemTypeInstance)) : Enumerable.Empty<Object>();
            return found.Concat(files).Where(o => o != null).Distinct().ToArray();
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindObjectsOfType<T>(true); }
        /// <summary>
        /// Nothing is unloaded here, and s_Assets keeps every asset it holds, unlike Unity, which
        /// frees assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(() => { }); }
    }
}
