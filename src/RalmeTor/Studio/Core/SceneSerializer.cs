using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using RalmeTor.Studio.SerializerV8;
using xde_types;
using xde.unity.math;
using RalmeTor.Studio.Metadata;

namespace RalmeTor.Studio
{
    /// <summary>
    /// The Studio's scene files and recordings, written through the plug-ins' serializers. A file
    /// starts with the tag "RalmeTor.Studio" and its version. A scene is the list of the objects
    /// under sceneObjects, parents first (GameObjectSerializer), each followed by its component
    /// records, then the records of the singleton components. A record is its key, its length and
    /// its bytes: since version 8 the key is the component's type name, before it the integer id of
    /// the version's table (LegacyPluginSerializer). Objects marked DontSave or by a SerializerCuller
    /// are left out. Reading maps each written id to its new object in oldUidToNewGO, adds every
    /// component, then reads them, so a record may name any object of the file. From version 8.6
    /// the version is followed by the file's metadata (MetadataSet.Write), kept in metadata.
    /// </summary>
    public class SceneSerializer : MonoBehaviour
    {
        /// <summary>The version written; 8.6 frame records follow the 8.5 ones.</summary>
        public const float Xde_SCENESERIALIZER_VERSION = 8.6f;
        public const float METADATA_VERSION = 8.6f;
        protected const string Tag = "RalmeTor.Studio";

        public static Dictionary<int, GameObject> oldUidToNewGO = new Dictionary<int, GameObject>();

        /// <summary>The version of the file being read.</summary>
        public static float Version = Xde_SCENESERIALIZER_VERSION;

        public delegate void LoadingStartedHandler();
        public delegate void LoadingEndedHandler(bool success);
        public delegate void PostLoadingEndedHandler();
        public delegate void SavingStartedHandler();
        public delegate void SavingEndedHandler(bool success);

        public event LoadingStartedHandler LoadingStarted;
        public event LoadingEndedHandler LoadingEnded;
        public event PostLoadingEndedHandler PostLoadingEnded;
        public event SavingStartedHandler SavingStarted;
        public event SavingEndedHandler SavingEnded;

        public GameObject sceneObjects;
        /// <summary>The file read or written.</summary>
        public string scenePath = "";
        public List<PluginSerializer> pluginSerializers = new List<PluginSerializer>();
        /// <summary>The metadata of the file last read, written with the next file.</summary>
        public MetadataSet metadata = new MetadataSet();

        public float LoadingProgress { get; protected set; }
        public float SavingProgress { get; protected set; }

        /// <summary>
        /// From version 7 a stored rotation holds (w, x, y, z) in the slots read as (x, y, z, w):
        /// readers of older records put the components back in place.
        /// </summary>
        public static void SwapQuaternion(ref Quaternion q)
        {
            q = new Quaternion(q.y, q.z, q.w, q.x);
        }

        public static void SwapDisplacement(ref Displacement d)
        {
            SwapQuaternion(ref d.rotation);
        }

        protected void OnLoadingStarted() { LoadingProgress = 0; LoadingStarted?.Invoke(); }
        protected void OnLoadingEnded(bool success)
        {
            LoadingProgress = 1;
            LoadingEnded?.Invoke(success);
            PostLoadingEnded?.Invoke();
        }
        protected void OnSavingStarted() { SavingProgress = 0; SavingStarted?.Invoke(); }
        protected void OnSavingEnded(bool success) { SavingProgress = 1; SavingEnded?.Invoke(success); }

        // ---- the serializers of the plug-ins

        protected IEnumerable<PluginSerializer> Plugins => pluginSerializers.Where(p => p != null).OrderByDescending(p => p.Priority);

        protected Dictionary<Type, IComponentSerializer> Table(Func<PluginSerializer, Dictionary<Type, IComponentSerializer>> pick)
        {
            var table = new Dictionary<Type, IComponentSerializer>();
            foreach (var plugin in Plugins)
                foreach (var entry in pick(plugin))
                    if (!table.ContainsKey(entry.Key))
                        table[entry.Key] = entry.Value;
            return table;
        }

        /// <summary>
        /// The ids of a version 4 to 7 file: those of its version's tables, then, for a record that
        /// kept an older layout, those of the older versions.
        /// </summary>
        protected Dictionary<int, LegacyComponentSerializer> LegacyTable(int version)
        {
            var table = new Dictionary<int, LegacyComponentSerializer>();
            for (int v = version; v >= 4; v--)
                foreach (var plugin in Plugins.OfType<LegacyPluginSerializer>())
                    foreach (var entry in plugin.LegacySerializers(v))
                        if (!table.ContainsKey(entry.Key))
                            table[entry.Key] = entry.Value;
            return table;
        }

        protected static IComponentSerializer Find(Dictionary<Type, IComponentSerializer> table, Type type)
        {
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                IComponentSerializer serializer;
                if (table.TryGetValue(t, out serializer))
                    return serializer;
            }
            return null;
        }

        // ---- writing

        protected internal class Writer
        {
            readonly MemoryStream stream = new MemoryStream();
            void Put(byte[] buffer, int length) { stream.Write(buffer, 0, length); }
            public void Int(int v) { var b = new byte[xde_int.size(ref v)]; Put(b, xde_int.serialize(b, v, 0)); }
            public void Float(float v) { var b = new byte[xde_float.size(ref v)]; Put(b, xde_float.serialize(b, v, 0)); }
            public void String(string v) { var b = new byte[xde_string.size(ref v)]; Put(b, xde_string.serialize(b, v, 0)); }
            public void Pose(Transform t)
            {
                Vector3 p = t.localPosition;
                Quaternion q = t.localRotation;
                var b = new byte[xde_vector3f.size(ref p) + xde_quaternionf.size(ref q)];
                Put(b, xde_vector3f.serialize(b, p, 0) + xde_quaternionf.serialize(b, q, xde_vector3f.size(ref p)));
            }
            public void Bytes(byte[] b, int offset, int length) { stream.Write(b, offset, length); }
            public void Object(GameObject go, int parentUid) { var b = new byte[GameObjectSerializer.Size(go, parentUid)]; Put(b, GameObjectSerializer.Serialize(b, go, parentUid, 0)); }
            public void Record(IComponentSerializer serializer, Component c)
            {
                String(serializer.Type().FullName);
                var b = new byte[serializer.Size(c)];
                int length = serializer.Serialize(b, c, 0);
                Int(length);
                Put(b, length);
            }
            public void Metadata(MetadataSet m) { var b = new BinaryWriter(stream); m.Write(b); b.Flush(); }
            public byte[] ToArray() { return stream.ToArray(); }
        }

        protected internal static void WriteHeader(Writer w, float version, MetadataSet metadata)
        {
            w.String(Tag);
            w.Float(version);
            if (version >= METADATA_VERSION)
                w.Metadata(metadata);
        }

        protected static void Collect(Transform parent, List<GameObject> objects)
        {
            foreach (Transform child in parent)
            {
                GameObject go = child.gameObject;
                if ((go.hideFlags & HideFlags.DontSave) != 0 || go.GetComponent<SerializerCuller>() != null)
                    continue;
                objects.Add(go);
                Collect(child, objects);
            }
        }

        /// <summary>The objects under root with the components the table knows, then its singletons.</summary>
        protected static void WriteObjects(Writer w, GameObject root, Dictionary<Type, IComponentSerializer> table)
        {
            var objects = new List<GameObject>();
            Collect(root.transform, objects);
            w.Int(objects.Count);
            foreach (GameObject go in objects)
            {
                w.Object(go, go.transform.parent == root.transform ? -1 : go.transform.parent.gameObject.GetInstanceID());
                var records = go.GetComponents<Component>()
                    .Select(c => new KeyValuePair<Component, IComponentSerializer>(c, c != null ? Find(table, c.GetType()) : null))
                    .Where(r => r.Value != null && !r.Value.IsSingleton()).ToList();
                w.Int(records.Count);
                foreach (var r in records)
                    w.Record(r.Value, r.Key);
            }
            WriteSingletons(w, table);
        }

        protected static void WriteSingletons(Writer w, Dictionary<Type, IComponentSerializer> table)
        {
            var singletons = table.Values.Where(s => s.IsSingleton())
                .Select(s => new KeyValuePair<Component, IComponentSerializer>((Component)FindObjectOfType(s.Type()), s))
                .Where(r => r.Key != null).ToList();
            w.Int(singletons.Count);
            foreach (var r in singletons)
                w.Record(r.Value, r.Key);
        }

        // ---- reading

        protected internal class Reader
        {
            public readonly byte[] src;
            public int offset;
            public Reader(byte[] src) { this.src = src; }
            public bool End => offset >= src.Length;
            public int Int() { int v = 0; offset += xde_int.deserialize(src, ref v, offset); return v; }
            public float Float() { float v = 0; offset += xde_float.deserialize(src, ref v, offset); return v; }
            public string String() { string v = ""; offset += xde_string.deserialize(src, ref v, offset); return v; }
            /// <summary>The metadata of a file of the version: empty before 8.6.</summary>
            public MetadataSet Metadata(float version)
            {
                if (version < METADATA_VERSION)
                    return new MetadataSet();
                using (var stream = new MemoryStream(src, offset, src.Length - offset))
                {
                    MetadataSet m = MetadataSet.Read(new BinaryReader(stream));
                    offset += (int)stream.Position;
                    return m;
                }
            }
            public void Pose(Transform t)
            {
                Vector3 p = Vector3.zero;
                Quaternion q = Quaternion.identity;
                offset += xde_vector3f.deserialize(src, ref p, offset);
                offset += xde_quaternionf.deserialize(src, ref q, offset);
                if (t != null)
                {
                    t.localPosition = p;
                    t.localRotation = q;
                }
            }
        }

        /// <summary>A record read: what it is about, and where its bytes are.</summary>
        protected class Record
        {
            public GameObject go;
            public int goVersion;
            public IComponentSerializer serializer;
            public Type type;
            public int offset, length;
            public Component component;
        }

        /// <summary>Reads the tag and the version; false, with an error, for what no reader here can read.</summary>
        protected internal static bool ReadHeader(Reader r, float newest, out float version, bool verbose = true)
        {
            version = 0;
            try
            {
                if (r.String() != Tag)
                {
                    if (verbose) Debug.LogError("Not a Studio file");
                    return false;
                }
                version = r.Float();
            }
            catch (Exception e)
            {
                if (verbose) Debug.LogError("Not a Studio file: " + e.Message);
                return false;
            }
            if (version < 4f || version > newest)
            {
                if (verbose) Debug.LogError("Studio file version " + version + " not supported");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a record's key and bounds from a file of the given version: the serializer is
        /// null, with a warning, for a key that no plug-in knows, and the record is skipped.
        /// </summary>
        protected Record ReadRecord(Reader r, float version, Dictionary<Type, IComponentSerializer> table, Dictionary<int, LegacyComponentSerializer> legacy)
        {
            var record = new Record();
            if (version >= 8f)
            {
                string key = r.String();
                record.serializer = table.Values.FirstOrDefault(s => s.Type().FullName == key);
                if (record.serializer == null)
                    Debug.LogWarning("No serializer for component " + key + ": record skipped");
                record.type = record.serializer?.Type();
            }
            else
            {
                int id = r.Int();
                LegacyComponentSerializer reader;
                if (legacy.TryGetValue(id, out reader))
                {
                    record.serializer = reader.serializer;
                    record.type = reader.type;
                }
                else
                    Debug.LogWarning("No serializer for component id " + id + " of version " + version + ": record skipped");
            }
            record.length = r.Int();
            record.offset = r.offset;
            r.offset += record.length;
            return record;
        }

        /// <summary>
        /// Builds the objects of the file under root and returns their component records, the
        /// components added; the singleton records name the scene's existing instances.
        /// </summary>
        protected List<Record> ReadObjects(Reader r, GameObject root, float version, Dictionary<Type, IComponentSerializer> table)
        {
            Version = version;
            var legacy = version < 8f ? LegacyTable((int)version) : null;
            var records = new List<Record>();
            int count = r.Int();
            for (int i = 0; i < count; i++)
            {
                GameObject go = new GameObject();
                int uid = -1, parentUid = -1;
                r.offset += GameObjectSerializer.Deserialize(r.src, go, ref uid, ref parentUid, r.offset);
                GameObject parent;
                go.transform.SetParent(parentUid != -1 && oldUidToNewGO.TryGetValue(parentUid, out parent) ? parent.transform : root.transform, false);
                oldUidToNewGO[uid] = go;
                int goVersion = GameObjectSerializer.deserializedVersion;
                int components = r.Int();
                for (int c = 0; c < components; c++)
                {
                    Record record = ReadRecord(r, version, table, legacy);
                    record.go = go;
                    record.goVersion = goVersion;
                    if (record.serializer != null)
                        records.Add(record);
                }
                LoadingProgress = 0.5f * (i + 1) / count;
            }
            var seen = new Dictionary<KeyValuePair<GameObject, Type>, int>();
            foreach (Record record in records)
            {
                var key = new KeyValuePair<GameObject, Type>(record.go, record.type);
                int same;
                seen.TryGetValue(key, out same);
                seen[key] = same + 1;
                if (same > 0 && record.go.GetComponents(record.type).Length <= same)
                    record.go.AddComponent(record.type);
                record.offset += record.serializer.Create(r.src, record.go, record.offset);
                Component[] existing = record.go.GetComponents(record.type);
                record.component = existing.Length > same ? existing[same] : existing.LastOrDefault();
            }
            int singletons = r.Int();
            for (int i = 0; i < singletons; i++)
            {
                Record record = ReadRecord(r, version, table, legacy);
                record.component = record.type != null ? (Component)FindObjectOfType(record.type) : null;
                if (record.component != null)
                    records.Add(record);
                else if (record.type != null)
                    Debug.LogWarning("No " + record.type.Name + " in the scene: record skipped");
            }
            return records;
        }

        /// <summary>Reads each record into its component; a record that fails is logged and the others go on.</summary>
        protected void ReadRecords(Reader r, List<Record> records)
        {
            for (int i = 0; i < records.Count; i++)
            {
                Record record = records[i];
                if (record.component == null)
                    continue;
                GameObjectSerializer.deserializedVersion = record.goVersion;
                try
                {
                    record.serializer.Deserialize(r.src, record.component, record.offset);
                }
                catch (Exception e)
                {
                    Debug.LogError("Cannot read " + record.type.Name + " of " + record.component.name + ": " + e.Message);
                }
                LoadingProgress = 0.5f + 0.5f * (i + 1) / records.Count;
            }
            GameObjectSerializer.deserializedVersion = GameObjectSerializer.version;
        }

        /// <summary>Writes a whole scene file of the objects under root.</summary>
        protected byte[] WriteScene(GameObject root)
        {
            var w = new Writer();
            WriteHeader(w, Xde_SCENESERIALIZER_VERSION, metadata);
            WriteObjects(w, root, Table(p => p.Serializers));
            return w.ToArray();
        }

        /// <summary>Reads a whole scene file under root; false, with an error, when it can't.</summary>
        protected bool ReadScene(byte[] data, GameObject root)
        {
            var r = new Reader(data);
            float version;
            if (!ReadHeader(r, Xde_SCENESERIALIZER_VERSION, out version))
                return false;
            oldUidToNewGO.Clear();
            try
            {
                metadata = r.Metadata(version);
                ReadRecords(r, ReadObjects(r, root, version, Table(p => p.Serializers)));
            }
            catch (Exception e)
            {
                Debug.LogError("Scene file damaged: " + e.Message);
                return false;
            }
            return true;
        }
    }
}
