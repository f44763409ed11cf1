// Stand-in for the Unity engine: Material, a shader with named property values and keywords. A
// property exists once it has been set (the shaders that would declare them are not in the tree).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; m_Name = ""; }
        public Material(Material source)
        {
            shader = source.shader; m_Name = source.name;
            foreach (var p in source.m_Values) m_Values[p.Key] = p.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }

        public Shader shader { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public bool SetPass(int pass) { return true; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        /// <summary>
        /// Unity's getter gives the shader's queue while no override is set, -1 only meaning "use
        /// the shader's" when assigned; this stub returns -1 until set.
        /// </summary>
        public int renderQueue { get; set; } = -1;
        public bool enableInstancing { get; set; }

        public string[] shaderKeywords { get { return m_Keywords.ToArray(); } set { m_Keywords.Clear(); m_Keywords.UnionWith(value); } }
        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        public bool HasProperty(string name) { return m_Values.ContainsKey(name); }
        T Get<T>(string name) { object v; return m_Values.TryGetValue(name, out v) && v is T ? (T)v : default(T); }

        public void SetFloat(string name, float value) { m_Values[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetInt(string name, int value) { m_Values[name] = value; }
        public int GetInt(string name) { return Get<int>(name); }
        public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
        public Vector4 GetVector(string name) { return Get<Vector4>(name); }
        public void SetColor(string name, Color value) { m_Values[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.NameOf(nameID), value); }
        public Color GetColor(string name) { return Get<Color>(name); }
        public void SetMatrix(string name, Matrix4x4 value) { m_Values[name] = value; }
        public Matrix4x4 GetMatrix(string name) { return Get<Matrix4x4>(name); }
        public void SetTexture(string name, Texture value) { m_Values[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.NameOf(nameID), value); }
        public Texture GetTexture(string name) { return Get<Texture>(name); }
        public string[] GetTexturePropertyNames() { return m_Values.Where(p => p.Value is Texture).Select(p => p.Key).ToArray(); }
        /// <summary>
        /// Unity keeps scale and offset together in the Vector4 named name_ST, so GetVector reads
        /// them back; here a Vector2 is stored, which GetVector, wanting a Vector4, reads as zero.
        /// </summary>
        public void SetTextureScale(string name, Vector2 value) { m_Values[name + "_ST"] = value; }
        public void SetBuffer(string name, ComputeBuffer value) { m_Values[name] = value; }
        public void SetVectorArray(string name, Vector4[] values) { m_Values[name] = values == null ? null : (Vector4[])values.Clone(); }
        public Vector4[] GetVectorArray(string name) { return Get<Vector4[]>(name); }
        readonly Dictionary<string, string> m_Tags = new Dictionary<string, string>();
        public void SetOverrideTag(string tag, string val) { m_Tags[tag] = val; }
    }
}
