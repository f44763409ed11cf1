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
    /// Product metadata (properties, components, geometries) and process metadata (properties,
    /// motions) are the entries whose keywords start with the prefixes below. The manager holds them,
    /// by object name, as imported from xmlFile or extracted from the scene, until they are applied
    /// to the scene objects of that name. xmlFile reads
    /// &lt;Metadata&gt;&lt;Object name=".."&gt;&lt;Entry keyword=".." value=".."/&gt;…&lt;/Object&gt;…&lt;/Metadata&gt;.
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

        public const string PRODUCT_PROPERTY = "product.property.", PRODUCT_COMPONENT = "product.component.", PRODUCT_GEOMETRY = "product.geometry.";
        public const string PROCESS_PROPERTY = "process.property.", PROCESS_MOTION = "process.motion.";
        const string PRODUCT = "product.", PROCESS = "process.";

        public event Action ImportEnded;
        public event Action ExtractEnded;

        readonly Dictionary<string, MetadataSet> metadata = new Dictionary<string, MetadataSet>();

        static IEnumerable<ObjectMetadata> SceneHolders(GameObject target) => target != null ? target.GetComponentsInChildren<ObjectMetadata>(true) : FindObjectsOfType<ObjectMetadata>();

        static IEnumerable<MetadataSet.Entry> Entries(IEnumerable<MetadataSet> sets) => sets.SelectMany(set => set.values);

        /// <summary>Counts the entries in all, then those of each product and process kind.</summary>
        static void Count(IEnumerable<MetadataSet.Entry> entries, out int count, out int productProperties, out int productComponents, out int productGeometries, out int processProperties, out int processMotions)
        {
            var keywords = entries.Select(e => e.keyword ?? "").ToList();
            int Of(string prefix) => keywords.Count(k => k.StartsWith(prefix));
            count = keywords.Count;
            productProperties = Of(PRODUCT_PROPERTY); productComponents = Of(PRODUCT_COMPONENT); productGeometries = Of(PRODUCT_GEOMETRY);
            processProperties = Of(PROCESS_PROPERTY); processMotions = Of(PROCESS_MOTION);
        }

        IEnumerable<MetadataSet> Held(GameObject target) => target == null ? metadata.Values
            : target.GetComponentsInChildren<Transform>(true).Select(t => t.name).Distinct().Where(metadata.ContainsKey).Select(n => metadata[n]);

        /// <summary>The held metadata of the object and its children.</summary>
        public void GetMetadataCount(GameObject target, out int count, out int productProperties, out int productComponents, out int productGeometries, out int processProperties, out int processMotions)
            => Count(Entries(Held(target)), out count, out productProperties, out productComponents, out productGeometries, out processProperties, out processMotions);

        public void GetAllMetadataCount(out int count, out int productProperties, out int productComponents, out int productGeometries, out int processProperties, out int processMotions)
            => GetMetadataCount(null, out count, out productProperties, out productComponents, out productGeometries, out processProperties, out processMotions);

        /// <summary>The metadata on the object and its children.</summary>
        public void GetSceneMetadataCount(GameObject target, out int count, out int productProperties, out int productComponents, out int productGeometries, out int processProperties, out int processMotions)
            => Count(Entries(SceneHolders(target).Select(h => h.metadata)), out count, out productProperties, out productComponents, out productGeometries, out processProperties, out processMotions);

        public void GetAllSceneMetadataCount(out int count, out int productProperties, out int productComponents, out int productGeometries, out int processProperties, out int processMotions)
            => GetSceneMetadataCount(null, out count, out productProperties, out productComponents, out productGeometries, out processProperties, out processMotions);

        static bool Kept(string keyword, bool products, bool processes) => keyword != null && (products && keyword.StartsWith(PRODUCT) || processes && keyword.StartsWith(PROCESS));

        /// <summary>The chosen kinds of metadata held are replaced by those of xmlFile.</summary>
        public void ImportMetadata(bool products, bool processes)
        {
            foreach (MetadataSet set in metadata.Values) set.values.RemoveAll(e => Kept(e.keyword, products, processes));
            foreach (XElement obj in XDocument.Load(xmlFile).Root.Elements("Object"))
            {
                string name = (string)obj.Attribute("name") ?? "";
                if (!metadata.TryGetValue(name, out MetadataSet set)) metadata[name] = set = new MetadataSet();
                foreach (XElement entry in obj.Elements("Entry").Where(e => Kept((string)e.Attribute("keyword"), products, processes)))
                    set.AddMetadata((string)entry.Attribute("value") ?? "", (string)entry.Attribute("keyword"));
            }
            ImportEnded?.Invoke();
        }

        /// <summary>The product and process metadata on the object and its children become the held ones of their names.</summary>
        public void ExtractMetadataFromScene(GameObject target)
        {
            foreach (ObjectMetadata holder in SceneHolders(target))
            {
                var set = new MetadataSet();
                foreach (MetadataSet.Entry e in holder.metadata.values.Where(e => Kept(e.keyword, true, true))) set.AddMetadata(e.value, e.keyword);
                metadata[holder.name] = set;
            }
            ExtractEnded?.Invoke();
        }

        public void ExtractAllMetadataFromScene() => ExtractMetadataFromScene(null);

        /// <summary>The held metadata go onto the object and its children of the same names.</summary>
        public void ApplyMetadata(GameObject target)
        {
            var objects = target != null ? target.GetComponentsInChildren<Transform>(true) : FindObjectsOfType<Transform>();
            foreach (Transform t in objects)
            {
                if (!metadata.TryGetValue(t.name, out MetadataSet set)) continue;
                foreach (MetadataSet.Entry e in set.values) AddMetadata(t.gameObject, e.value, e.keyword);
            }
        }

        public void ApplyAllMetadata() => ApplyMetadata(null);

        /// <summary>Writes xmlFile with the product and process metadata on the object and its children.</summary>
        public void ExportSceneMetadata(GameObject target)
        {
            new XDocument(new XElement("Metadata", SceneHolders(target).Select(h => new XElement("Object", new XAttribute("name", h.name),
                h.metadata.values.Where(e => Kept(e.keyword, true, true)).Select(e => new XElement("Entry", new XAttribute("keyword", e.keyword), new XAttribute("value", e.Value)))))))
                .Save(xmlFile);
        }

        public void ExportAllSceneMetadata() => ExportSceneMetadata(null);

        public void ClearProducts(GameObject target) { foreach (ObjectMetadata h in SceneHolders(target)) h.metadata.values.RemoveAll(e => Kept(e.keyword, true, false)); }

        public void ClearAllProducts() => ClearProducts(null);

        public void ClearProcesses(GameObject target) { foreach (ObjectMetadata h in SceneHolders(target)) h.metadata.values.RemoveAll(e => Kept(e.keyword, false, true)); }

        public void ClearAllProcesses() => ClearProcesses(null);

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
    }
}
