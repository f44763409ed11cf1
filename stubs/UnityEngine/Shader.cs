// Stand-in for the Unity engine: Shader. The project's shaders are not in the tree, so each name that
// is asked for finds a blank shader of that name; global values and keywords are kept, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly HashSet<string> s_Keywords = new HashSet<string>();
        internal static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();

        Shader(string name) { m_Name = name; }

        /// <summary>
        /// Always true here, as there is no graphics device to check against.
        /// </summary>
        public bool isSupported { get { return true; } }

        public static Shader Find(string name)
        {
            Shader s;
            if (name == null) return null;
            if (!s_Shaders.TryGetValue(name, out s) || !s) s_Shaders[name] = s = new Shader(name);
            return s;
        }

        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        /// <summary>
        /// Ids here are the names' string hash codes rather than ids from Unity, so two names with
        /// the same hash share an id and a global value.
        /// </summary>
        public static int PropertyToID(string name) { int id = name.GetHashCode(); s_Names[id] = name; return id; }
        internal static string NameOf(int nameID) { string n; return s_Names.TryGetValue(nameID, out n) ? n : "#" + nameID; }
        public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_Keywords.Contains(keyword); }
        public static void SetGlobalFloat(string name, float value) { s_Globals[name] = value; }
        public static void SetGlobalInt(string name, int value) { s_Globals[name] = value; }
        public static void SetGlobalInt(int nameID, int value) { s_Globals[NameOf(nameID)] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { s_Globals[NameOf(nameID)] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_Globals[name] = value; }
        public static void SetGlobalColor(string name, Color value) { s_Globals[name] = value; }
        public static void SetGlobalColor(int nameID, Color value) { s_Globals[NameOf(nameID)] = value; }
        public static void SetGlobalFloat(int nameID, float value) { s_Globals[NameOf(nameID)] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_Globals[name] = value; }
        public static void SetGlobalTexture(string name, Texture value) { s_Globals[name] = value; }
    }
}
