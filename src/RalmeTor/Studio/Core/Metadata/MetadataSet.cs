/*
 * Keeps each set's keyword/value entries in a list, where AddMetadata overwrites a keyword's value
 * instead of adding a second entry. KeywordType and MetadataInfo describe how a custom keyword is
 * kept. Write emits a count followed by, for each entry, its keyword, a kind byte and the value.
 * Read rebuilds a set from that same layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalmeTor.Studio.Metadata
{
    /// <summary>The kinds of value a metadata keyword holds.</summary>
    public enum KeywordType
    {
        STRING,
        BOOLEAN,
        INT32,
        FLOAT,
        DOUBLE,
        DOUBLE_ARRAY,
        BINARY,
        DICT
    }

    /// <summary>How a keyword of a custom metadata is kept: whether it is saved, and its kind.</summary>
    public class MetadataInfo
    {
        public readonly bool serialized;
        public readonly KeywordType type;

        public MetadataInfo(bool serialized, KeywordType type)
        {
            this.serialized = serialized;
            this.type = type;
        }
    }

    /// <summary>
    /// Keyword/value pairs attached to an object, a scene or a recording, in the order they were
    /// added. Values are strings, booleans, ints, floats, doubles, double arrays or byte arrays;
    /// Write/Read give them their binary form in scene and recording files.
    /// </summary>
    public class MetadataSet
    {
        public class Entry
        {
            public string keyword;
            public object value;
            /// <summary>
            /// Byte and double arrays show only their type name, such as "Double[]". Other values
            /// are formatted with the invariant culture, so 1.5f gives "1.5" whatever the machine's
            /// locale.
            /// </summary>
            public string Value => value is byte[] || value is double[] ? value.GetType().Name : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public readonly List<Entry> values = new List<Entry>();

        public bool HasMetadata(string keyword) => values.Any(e => e.keyword == keyword);

        /// <summary>
        /// Returns null when the keyword is absent.
        /// </summary>
        public object GetMetadata(string keyword) => values.FirstOrDefault(e => e.keyword == keyword)?.value;

        /// <summary>Sets the keyword's value, adding the keyword when it is new.</summary>
        public void AddMetadata(object value, string keyword)
        {
            // Keywords are compared with ==, so the match is case-sensitive.
            Entry entry = values.FirstOrDefault(e => e.keyword == keyword);
            if (entry == null)
                values.Add(entry = new Entry { keyword = keyword });
            entry.value = value;
        }

        public void RemoveMetadata(string keyword) => values.RemoveAll(e => e.keyword == keyword);

        /// <summary>
        /// An entry's kind byte is its index in this array, and Read's cases 0 to 6 follow the same
        /// order. Reordering the array breaks files that are already saved.
        /// </summary>
        static readonly Type[] kinds = { typeof(string), typeof(bool), typeof(int), typeof(float), typeof(double), typeof(double[]), typeof(byte[]) };

        public void Write(BinaryWriter w)
        {
            // Types must match exactly, so null values and values of any other type, such as long,
            // are dropped. The count written is the count kept, so Read stays in step.
            var kept = values.Where(e => e.value != null && Array.IndexOf(kinds, e.value.GetType()) >= 0).ToList();
            w.Write(kept.Count);
            foreach (Entry e in kept)
            {
                w.Write(e.keyword);
                int kind = Array.IndexOf(kinds, e.value.GetType());
                w.Write((byte)kind);
                switch (e.value)
                {
                    case string s: w.Write(s); break;
                    case bool b: w.Write(b); break;
                    case int i: w.Write(i); break;
                    case float f: w.Write(f); break;
                    case double d: w.Write(d); break;
                    // The length comes first as an Int32, then each element. For example, {1.0,
                    // 2.0} takes 4 + 16 bytes.
                    case double[] a: w.Write(a.Length); foreach (double d in a) w.Write(d); break;
                    case byte[] bytes: w.Write(bytes.Length); w.Write(bytes); break;
                }
            }
        }

        public static MetadataSet Read(BinaryReader r)
        {
            var set = new MetadataSet();
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string keyword = r.ReadString();
                object value;
                switch (r.ReadByte())
                {
                    case 0: value = r.ReadString(); break;
                    case 1: value = r.ReadBoolean(); break;
                    case 2: value = r.ReadInt32(); break;
                    case 3: value = r.ReadSingle(); break;
                    case 4: value = r.ReadDouble(); break;
                    case 5: value = Enumerable.Range(0, r.ReadInt32()).Select(_ => r.ReadDouble()).ToArray(); break;
                    case 6: value = r.ReadBytes(r.ReadInt32()); break;
                    // One unknown kind byte makes the whole read fail, because the length of its
                    // value cannot be known.
                    default: throw new InvalidDataException("Unknown metadata value of '" + keyword + "'");
                }
                // The entry goes through AddMetadata, so a keyword repeated in the stream keeps
                // its last value.
                set.AddMetadata(value, keyword);
            }
            return set;
        }
    }
}
