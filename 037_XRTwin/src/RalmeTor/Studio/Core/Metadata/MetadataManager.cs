using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using RalmeTor.Studio.Metadata;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Keeps the metadata of the scene objects: each object's MetadataSet lives on a component of
    /// the object, so it follows the object when it is duplicated and goes with it when it is
    /// destroyed. Custom metadata (CustomMetadata) declare the keywords a project adds to its
    /// scenes and recordings. xmlFile is the file the metadata popup imports from or exports to.
    /// The file's metadata are kept per object name apart from the scene's until they are applied
    /// to the objects of that name; extracting takes the scene's into them. A keyword
    /// "product.property.*", "product.component.*", "product.geometry.*", "process.property.*" or
    /// "process.motion.*" tells what it describes. The file is
    /// &lt;metadata&gt;&lt;object name=".."&gt;&lt;entry keyword=".."&gt;value&lt;/entry&gt;..&lt;/object&gt;..&lt;/metadata&gt;.
    /// </summary>
    public class MetadataManager : MonoBehaviour
    {
        /// <summary>Declares the keywords of a project's own metadata and how they are kept.</summary>
        public abstract class CustomMetadata : MonoBehaviour
        {
            public abstract Dictionary<string, MetadataInfo> MetadataInfos { get; }
        }

        /// <summary>The metadata of one object.</summary>
        public class ObjectMetadata : MonoBehaviour
        {
            public MetadataSet metadata = new MetadataSet();
        }

        public string xmlFile = "";

        public event Action ImportEnded;
        public event Action ExtractEnded;

        const string PRODUCT = "product.", PROCESS = "process.";
        static readonly string[] s_kinds = { "product.property.", "product.component.", "product.geometry.", "process.property.", "process.motion." };

        readonly Dictionary<string, MetadataSet> m_fileMetadata = new Dictionary<string, MetadataSet>();

        /// <summary>The object's metadata, empty (and attached) when it has none yet.</summary>
        public static MetadataSet GetMetadata(GameObject target)
        {
            ObjectMetadata holder = target.GetComponent<ObjectMetadata>();
            return (holder != null ? holder : target.AddComponent<ObjectMetadata>()).metadata;
        }

        public static void AddMetadata(GameObject target, object value, string keyword)
        {
            GetMetadata(target).AddMetadata(value, keyword);
        }

        public static void SetTargetMetadataValue(GameObject target, string keyword, string value)
        {
            GetMetadata(target).AddMetadata(value, keyword);
        }

        /// <summary>Removes all the object's metadata.</summary>
        public static void ClearTargetMetadata(GameObject target)
        {
            GetMetadata(target).values.Clear();
        }

        /// <summary>Removes the object's metadata entry at the index.</summary>
        public static void ClearTargetMetadata(GameObject target, int index)
        {
            MetadataSet set = GetMetadata(target);
            if (index >= 0 && index < set.values.Count)
                set.values.RemoveAt(index);
        }

        public void ClearMetadata(GameObject target)
        {
            foreach (ObjectMetadata holder in target.GetComponentsInChildren<ObjectMetadata>())
                holder.metadata.values.Clear();
        }

        public void ClearAllMetadata()
        {
            foreach (ObjectMetadata holder in FindObjectsOfType<ObjectMetadata>())
                holder.metadata.values.Clear();
        }

        public void ClearProducts(GameObject target) => Remove(target.GetComponentsInChildren<ObjectMetadata>(), PRODUCT);
        public void ClearAllProducts() => Remove(FindObjectsOfType<ObjectMetadata>(), PRODUCT);
        public void ClearProcesses(GameObject target) => Remove(target.GetComponentsInChildren<ObjectMetadata>(), PROCESS);
        public void ClearAllProcesses() => Remove(FindObjectsOfType<ObjectMetadata>(), PROCESS);

        static void Remove(IEnumerable<ObjectMetadata> holders, string prefix)
        {
            foreach (ObjectMetadata holder in holders)
                holder.metadata.values.RemoveAll(e => e.keyword.StartsWith(prefix));
        }

        /// <summary>Counts the file's metadata of the target and its children: all, then each kind.</summary>
        public void GetMetadataCount(GameObject target, out int all, out int productProperties, out int productComponents, out int productGeometries, out int processProperties, out int processMotions)
        {
            var sets = target.GetComponentsInChildren<Transform>().Select(t => m_fileMetadata.TryGetValue(t.name, out MetadataSet set) ? set : null);
            Count(sets, out all, out productProperties, out productComponents, out productGeometries, out processProperties, out processMotions);
        }

        public void GetAllMetadataCount(out int all, out int productProperties, out int productComponents, out int productGeometries, out int processProperties, out int processMotions)
        {
            Count(m_fileMetadata.Values, out all, out productProperties, out productComponents, out productGeometries, out processProperties, out processMotions);
        }

        /// <summary>Counts the metadata the target and its children hold in the scene.</summary>
        public void GetSceneMetadataCount(GameObject target, out int all, out int productProperties, out int productComponents, out int productGeometries, out int processProperties, out int processMotions)
        {
            Count(target.GetComponentsInChildren<ObjectMetadata>().Select(h => h.metadata), out all, out productProperties, out productComponents, out productGeometries, out processProperties, out processMotions);
        }

        public void GetAllSceneMetadataCount(out int all, out int productProperties, out int productComponents, out int productGeometries, out int processProperties, out int processMotions)
        {
            Count(FindObjectsOfType<ObjectMetadata>().Select(h => h.metadata), out all, out productProperties, out productComponents, out productGeometries, out processProperties, out processMotions);
        }

        static void Count(IEnumerable<MetadataSet> sets, out int all, out int productProperties, out int productComponents, out int productGeometries, out int processProperties, out int processMotions)
        {
            var entries = sets.Where(set => set != null).SelectMany(set => set.values).ToList();
            int Kind(int k) => entries.Count(e => e.keyword.StartsWith(s_kinds[k]));
            all = entries.Count;
            productProperties = Kind(0); productComponents = Kind(1); productGeometries = Kind(2);
            processProperties = Kind(3); processMotions = Kind(4);
        }

        /// <summary>Reads the file's product and/or process metadata, in place of those held before.</summary>
        public void ImportMetadata(bool products, bool processes)
        {
            XElement root = XElement.Load(xmlFile);
            foreach (MetadataSet set in m_fileMetadata.Values)
                set.values.RemoveAll(e => products && e.keyword.StartsWith(PRODUCT) || processes && e.keyword.StartsWith(PROCESS));
            foreach (XElement item in root.Elements("object"))
            {
                string name = (string)item.Attribute("name") ?? "";
                if (!m_fileMetadata.TryGetValue(name, out MetadataSet set))
                    m_fileMetadata[name] = set = new MetadataSet();
                foreach (XElement entry in item.Elements("entry"))
                {
                    string keyword = (string)entry.Attribute("keyword") ?? "";
                    if (products && keyword.StartsWith(PRODUCT) || processes && keyword.StartsWith(PROCESS))
                        set.AddMetadata(entry.Value, keyword);
                }
            }
            ImportEnded?.Invoke();
        }

        public void ExportSceneMetadata(GameObject target) => Export(target.GetComponentsInChildren<ObjectMetadata>());
        public void ExportAllSceneMetadata() => Export(FindObjectsOfType<ObjectMetadata>());

        void Export(IEnumerable<ObjectMetadata> holders)
        {
            new XElement("metadata", holders.Where(h => h.metadata.values.Count > 0).Select(h =>
                new XElement("object", new XAttribute("name", h.name), h.metadata.values.Select(e =>
                    new XElement("entry", new XAttribute("keyword", e.keyword), e.Value))))).Save(xmlFile);
        }

        /// <summary>Gives the objects (the target and its children) the file's metadata of their name.</summary>
        public void ApplyMetadata(GameObject target) => Apply(target.GetComponentsInChildren<Transform>());
        public void ApplyAllMetadata() => Apply(FindObjectsOfType<Transform>());

        void Apply(IEnumerable<Transform> objects)
        {
            foreach (Transform t in objects)
                if (m_fileMetadata.TryGetValue(t.name, out MetadataSet set))
                    foreach (MetadataSet.Entry e in set.values)
                        AddMetadata(t.gameObject, e.value, e.keyword);
        }

        /// <summary>Takes the metadata the objects (the target and its children) hold into the file's.</summary>
        public void ExtractMetadataFromScene(GameObject target) => Extract(target.GetComponentsInChildren<ObjectMetadata>());
        public void ExtractAllMetadataFromScene() => Extract(FindObjectsOfType<ObjectMetadata>());

        void Extract(IEnumerable<ObjectMetadata> holders)
        {
            foreach (ObjectMetadata holder in holders)
            {
                if (!m_fileMetadata.TryGetValue(holder.name, out MetadataSet set))
                    m_fileMetadata[holder.name] = set = new MetadataSet();
                foreach (MetadataSet.Entry e in holder.metadata.values)
                    set.AddMetadata(e.value, e.keyword);
            }
            ExtractEnded?.Invoke();
        }
    }
}
