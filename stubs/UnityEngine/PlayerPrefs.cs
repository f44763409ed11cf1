// Stand-in for the Unity engine: PlayerPrefs, kept in the file PlayerPrefs.txt under persistentDataPath
// (one "key<TAB>type<TAB>value" line each), written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps only int and string values; Unity's PlayerPrefs also has GetFloat, SetFloat, HasKey,
    /// DeleteKey and DeleteAll, which this stub lacks.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, KeyValuePair<char, string>> s_Values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, KeyValuePair<char, string>> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, KeyValuePair<char, string>>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var p = line.Split(new[] { '\t' }, 3);
                        if (p.Length == 3 && p[1].Length == 1) s_Values[Unescape(p[0])] = new KeyValuePair<char, string>(p[1][0], Unescape(p[2]));
                    }
                return s_Values;
            }
        }
        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each set rewrites the whole file, whereas Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        static void Set(string key, char type, string value) { Values[key] = new KeyValuePair<char, string>(type, value); Save(); }
        static string Get(string key, char type) { KeyValuePair<char, string> v; return Values.TryGetValue(key, out v) && v.Key == type ? v.Value : null; }

        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, 's', value); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p => Escape(p.Key) + "\t" + p.Value.Key + "\t" + Escape(p.Value.Value)));
        }
    }
}
