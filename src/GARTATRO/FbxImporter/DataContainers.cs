/*
 * Plain data containers that the native Sdk fills and Importer turns into Unity objects. They are
 * linked by integer ids: scenes list root node ids, nodes hold parent, child and mesh ids, and
 * materials hold texture ids.
 */
using System;

using UnityEngine;

namespace GARTATRO.FbxImporter
{
    /// <summary>
    /// Metadatas : Version
    /// </summary>
    public class Metadata
    {
        public string version;
    }

    /// <summary>
    /// Scene Data Container
    /// </summary>
    public class Scene
    {
        public int id;
        public string name;
        public int[] root_ids;
    }

    /// <summary>
    /// Node Data Container
    /// </summary>
    public class Node
    {
        public int id;
        public string name;
        /// <summary>
        /// Importer maps -1 to the scene root object and writes -2 to mark top-level nodes.
        /// </summary>
        public int parent_id;
        public int[] children_ids;
        public UnityEngine.Vector3 local_position;
        public UnityEngine.Quaternion local_rotation;
        public UnityEngine.Vector3 local_scale;
        /// <summary>
        /// Importer treats a negative value as no mesh.
        /// </summary>
        public int mesh_id;
    }

    /// <summary>
    /// Material Data Container
    /// </summary>
    public class Material
    {
        public enum AlphaMode
        {
            Opaque = 0,
            Cutout,
            Transparent,
        }

        public int id;
        public string name;
        public UnityEngine.Color base_color;
        /// <summary>
        /// A negative id means no texture, for this field and normal_texture_id alike.
        /// </summary>
        public int base_texture_id;
        public int normal_texture_id;
        public float normal_texture_scale;
        public float metallic_factor;
        public float smoothness_factor;
        public AlphaMode alpha_mode;
        public float alpha_cutoff;
    }
}
