using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Studio.Metadata;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Keeps the metadata of the scene objects: each object's MetadataSet lives on a component of
    /// the object, so it follows the object when it is duplicated and goes with it when it is
    /// destroyed. Custom metadata (CustomMetadata) declare the keywords a project adds to its
    /// scenes and recordings. xmlFile is the file the metadata popup imports from or exports to.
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
