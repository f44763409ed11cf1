/*
 * Mirrors a point-cloud octree held by a native manager as Unity child objects. ImportOctree reads
 * the octree and point-cloud extents, the node keys, and each node's points, normals, colors and
 * scalars into one point-topology mesh per cloud, then frees the native point data. ExportAll
 * sends those meshes back once per manager: the octree header first, then each node. Each frame
 * UpdateRenderer passes the view camera to the native frustum, builds visibility under a point
 * budget and switches each node's renderers on or off, and UpdateShader uploads the visible
 * hierarchy to the material. key_to_pc_go, rebuilt from the child names, is the index most of
 * these passes walk.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using cysario.unity;
using cysario.unity.octopcl.bindings;

namespace cysario.unity
{
    /// <summary>
    /// Runs in edit mode as well, so the per-frame work is split between Update (play mode and
    /// builds) and OnRenderObject (editor only).
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(OctopclAppearance))]
    [RequireComponent(typeof(OctopclFields))]
    public class OctopclTree : OctopclAbstractTree
    {
        /// <summary>
        /// Holds the per-point scalar values of one node. The mesh has nowhere to store them, and
        /// the native copy is freed after import, so they are serialized here and sent back by
        /// ExportNodes.
        /// </summary>
        [System.Serializable]
        public class NodeData
        {
            /// <summary>
            /// Same value as the decimal name of the node's child objects.
            /// </summary>
            public UInt64 key;
            /// <summary>
            /// One value per point across all of the node's clouds, in the same order the clouds
            /// are concatenated in ExportNodes.
            /// </summary>
            public float[] scalar;
        };

        [SerializeField] [HideInInspector] public Material material;
        /// <summary>
        /// ImportOctree overwrites this with the total point count, and UpdateRenderer clamps it to
        /// pointCount.
        /// </summary>
        [SerializeField] public int pointBudget = 2000000;
        /// <summary>
        /// Passed unchanged to the native visibility build on every frame.
        /// </summary>
        [SerializeField] public float minProjectedSize = 80f;
        /// <summary>
        /// When null, checkCamera fills it from Camera.current. Once it is set, it is kept.
        /// </summary>
        [SerializeField] public Camera viewCamera;
        /// <summary>
        /// One child per point cloud, named by its node key. A node with several clouds has several
        /// entries that share a name.
        /// </summary>
        [SerializeField] [HideInInspector] public GameObject[] pc_gos;
        /// <summary>
        /// Unity does not serialize dictionaries, so buildFastAccess rebuilds this from pc_gos
        /// after a load. Within a key, the list keeps the order of pc_gos, and a cloud's position
        /// in that list is the index used in the native per-cloud calls.
        /// </summary>
        public Dictionary<UInt64, List<GameObject>> key_to_pc_go = new Dictionary<ulong, List<GameObject>>(); //key->gos fast access
        [SerializeField] [HideInInspector] public NodeData[] nodes_data;

        /// <summary>
        /// True once ExportAll has filled the current manager. destroyManager and Initialize clear
        /// it so a new manager gets the data again.
        /// </summary>
        bool   export_done = false;

        /// <summary>
        /// Node count plus one. It sizes both octree buffers and is serialized, so UpdateRenderer
        /// can recreate them after a reload.
        /// </summary>
        [SerializeField] [HideInInspector] int max_nodes = 1000;
        /// <summary>
        /// GPU copy of octree_buffer, bound to the material as "_Buffer".
        /// </summary>
        ComputeBuffer octree_computebuffer;
        /// <summary>
        /// Two floats per slot, filled by get_visible_hierarchy in UpdateShader.
        /// </summary>
        float[] octree_buffer;

        IntPtr createManager()
        {
            return Octree.create_manager();
        }

        /// <summary>
        /// Resets export_done along with the handle, so the next ExportAll pushes the mesh data
        /// into whatever manager replaces this one.
        /// </summary>
        void destroyManager()
        {
            if (validManager())
                Octree.delete_manager(Manager);
            manager = IntPtr.Zero;
            export_done = false;
        }

        bool validManager()
        {
            return manager != IntPtr.Zero;
        }

        void checkLicence()
        {
        }

        /// <summary>
        /// Uses DestroyImmediate so children are removed in edit mode as well. Null entries are
        /// skipped.
        /// </summary>
        public void Clear()
        {
            if (pc_gos != null)
                foreach (GameObject go in pc_gos)
                    if(go != null)
                        DestroyImmediate(go);
            pc_gos = null;
            key_to_pc_go.Clear();
        }

        /// <summary>
        /// The order matters: old children and the old manager go first, then a fresh manager is
        /// created. Returns false when creation yields a zero handle.
        /// </summary>
        public bool Initialize()
        {
            Clear();
            destroyManager();
            manager = createManager();
            if (!validManager())
                return false;
            export_done = false;
            return true;
        }

        /// <summary>
        /// Moves the object so that the center of the cloud, in local coordinates, becomes its
        /// position's negation. The child named "1" supplies the bounds when it exists; otherwise
        /// the native point-cloud bounds are used. Example: min (0,0,0) and max (10,4,2) give
        /// center (5,2,1) and position (-5,-2,-1). If a node has several clouds, Find returns only
        /// the first.
        /// </summary>
        public void CenterOrigin()
        {
            Vector3 min = new Vector3();
            Vector3 max = new Vector3();
            {
                Transform node = gameObject.transform.Find("1");
                if (node != null)
                {
                    Mesh node_mesh = node.gameObject.GetComponent<MeshFilter>().sharedMesh;
                    // This replaces the native AABB bounds set in buildPointCloudMesh with the
                    // tight vertex bounds of this mesh.
                    node_mesh.RecalculateBounds();
                    min = transform.InverseTransformPoint(node.TransformPoint(node_mesh.bounds.min));
                    max = transform.InverseTransformPoint(node.TransformPoint(node_mesh.bounds.max));
                }
                else
                {
                    float minx = 0.0f, miny = 0.0f, minz = 0.0f;
                    float maxx = 0.0f, maxy = 0.0f, maxz = 0.0f;
                    Octree.pc_origin(Manager, ref minx, ref miny, ref minz);
                    Octree.pc_top(Manager, ref maxx, ref maxy, ref maxz);
                    min = new Vector3(minx, miny, minz);
                    max = new Vector3(maxx, maxy, maxz);
                }
            }
            Vector3 center = (min + max) / 2;
            gameObject.transform.position = -center;
            // Lets the appearance component refresh its material after the move.
            gameObject.GetComponent<OctopclAppearance>().UpdateMaterial();
        }

        /// <summary>
        /// Shifts only the y position so the lowest point sits at y = 0. For example, min.y = -3
        /// gives position.y = 3. The bounds come from the same two sources as in CenterOrigin.
        /// </summary>
        public void AlignFloor()
        {
            Vector3 min = new Vector3();
            {
                Transform node = transform.Find("1");
                if (node != null)
                {
                    Mesh node_mesh = node.GetComponent<MeshFilter>().sharedMesh;
                    node_mesh.RecalculateBounds();
                    min = transform.InverseTransformPoint(node.TransformPoint(node_mesh.bounds.min));
                }
                else
                {
                    float minx = 0.0f; float minz = 0.0f; //not use, just get miny
                    float miny = 0.0f;
                    Octree.pc_origin(Manager, ref minx, ref miny, ref minz);
                    min = new Vector3(minx, miny, minz);
                }
            }

            gameObject.transform.position = new Vector3(gameObject.transform.position.x, -min.y, gameObject.transform.position.z);
            gameObject.GetComponent<OctopclAppearance>().UpdateMaterial();
        }

        /// <summary>
        /// Reads the raw manager field, so the result depends on a manager already existing.
        /// </summary>
        public bool HasDistanceField()
        {
            return Octree.has_distance_field(manager);
        }
        public bool HasAmbientField()
        {
            return Octree.has_ambient_field(manager);
        }

        /// <summary>
        /// Requires a manager that already holds octree data. Reads the extents, then for each key
        /// creates one child per native cloud, stores its scalars in nodes_data and frees the
        /// native point data. It finishes by indexing the children and sizing the shader buffers.
        /// </summary>
        public void ImportOctree()
        {
            //points, properties
            {
                //octree
                octree_origin = Vector3.zero;
                // Passing the vector components by ref writes straight into the inherited field.
                Octree.origin(Manager, ref octree_origin.x, ref octree_origin.y, ref octree_origin.z);
                octree_top = Vector3.zero;
                Octree.top(Manager, ref octree_top.x, ref octree_top.y, ref octree_top.z);
                octree_extend = Octree.extend(Manager);

                //pointcloud
                _pc_origin = Vector3.zero;
                Octree.pc_origin(Manager, ref _pc_origin.x, ref _pc_origin.y, ref _pc_origin.z);
                _pc_top = Vector3.zero;
                Octree.pc_top(Manager, ref _pc_top.x, ref _pc_top.y, ref _pc_top.z);
                _pc_extend = Vector3.zero;
                Octree.pc_extend(Manager, ref _pc_extend.x, ref _pc_extend.y, ref _pc_extend.z);
                // pointBudget is reset to the total, so at first the budget alone hides no point.
                pointCount = Octree.get_size(Manager);
                pointBudget = (int)pointCount;
            }

            //points, node
            {
                // The keys array is pinned while the native side writes into it and unpinned right
                // after.
                UInt32 nb_keys = Octree.get_nb_keys(Manager);
                UInt64[] keys = new UInt64[nb_keys];
                GCHandle pinnedKeys = GCHandle.Alloc(keys, GCHandleType.Pinned);
                Octree.get_keys(Manager, pinnedKeys.AddrOfPinnedObject());
                pinnedKeys.Free();
                nodes_data = new NodeData[nb_keys];

                List<GameObject> _pc_gos = new List<GameObject>();
                UInt32 _nb_node = 0;
                foreach (UInt64 key in keys)
                {
                    UInt32 nb_pc = Octree.node_get_nb_pc(Manager, key); 
                    UInt32 pc_size = 0;
                    for (UInt32 i = 0; i < nb_pc; i++)
                    {
                        // buildFastAccess parses this name back with Convert.ToUInt64, so it must
                        // stay the decimal key.
                        GameObject go = createPointCloudObject(key.ToString());
                        go.transform.parent = this.transform;
                        // Points are placed relative to octree_origin, matching UpdateRenderer,
                        // which subtracts the same origin from the camera position.
                        go.transform.localPosition = octree_origin;
                        go.transform.localRotation = Quaternion.identity;
                        go.transform.localScale = Vector3.one;
                        // pc_size sums the point counts of all of this node's clouds, for example
                        // 300 + 200 = 500. That total sizes the scalar array.
                        pc_size += buildPointCloudMesh(ref go, key, (int)i);
                        _pc_gos.Add(go);
                    }

                    NodeData nodeData = new NodeData();
                    nodeData.key = key;
                    // If the node has no points, this array is empty.
                    nodeData.scalar = new float[pc_size];
                    GCHandle node_scalar_pinned = GCHandle.Alloc(nodeData.scalar, GCHandleType.Pinned);
                    Octree.node_get_pc_scalar(Manager, key, node_scalar_pinned.AddrOfPinnedObject());
                    node_scalar_pinned.Free();
                    // nodes_data follows the order of the native keys. ExportNodes looks up
                    // nodes_data by key, so the two orders need not agree.
                    nodes_data[_nb_node] = nodeData; _nb_node++;

                    // Native point data is released once it has been copied out. ExportNodes later
                    // rebuilds it from the meshes.
                    Octree.node_free_pc(Manager, key);
                }

                //min, max scalar
                OctopclFields fields = GetComponent<OctopclFields>();
                // Resets the active field to Color and writes the scalar range into the fields
                // component, which ExportOctree sends back later.
                fields.field = Field.Color;
                Octree.get_scalarfield_min_max(Manager, ref fields._min_scalar, ref fields._max_scalar);
                pc_gos = _pc_gos.ToArray();
            }

            //build fast access
            buildFastAccess();

            //shader buffer
            max_nodes = key_to_pc_go.Count + 1;
            // Example: 10 keys give max_nodes 11, a 22-float array and a compute buffer of 11
            // elements of 8 bytes each.
            octree_buffer = new float[2 * max_nodes];
            // The previous GPU buffer is released before it is replaced so it is not left
            // allocated.
            if (octree_computebuffer != null)
                octree_computebuffer.Release();
            octree_computebuffer = new ComputeBuffer(max_nodes, sizeof(float) * 2, ComputeBufferType.Default);
            octree_computebuffer.SetCounterValue(0);
        }

        /// <summary>
        /// Groups children by parsed name, keeping pc_gos order within each key. If pc_gos is null
        /// it returns early and leaves the current map untouched. A non-numeric name makes
        /// Convert.ToUInt64 throw.
        /// </summary>
        void buildFastAccess()
        {
            if (pc_gos == null)
                return;
            key_to_pc_go = new Dictionary<ulong, List<GameObject>>();
            foreach (GameObject go in pc_gos)
            {
                UInt64 key = Convert.ToUInt64(go.name);
                if (!key_to_pc_go.ContainsKey(key))
                    key_to_pc_go[key] = new List<GameObject>();
                key_to_pc_go[key].Add(go);
            }
        }

        /// <summary>
        /// Shadows are disabled, and every child shares the tree's material through sharedMaterial.
        /// </summary>
        GameObject createPointCloudObject(String name)
        {
            GameObject node = new GameObject(name);
            MeshFilter meshFilter = node.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = new Mesh();
            MeshRenderer meshRenderer = node.AddComponent<MeshRenderer>();
            meshRenderer.receiveShadows = false;
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            meshRenderer.sharedMaterial = material;
            return node;
        }

        /// <summary>
        /// id is the cloud's index within its node. When the native size is 0, it returns 0 and
        /// leaves the mesh cleared. Otherwise it fills vertices, normals if the node has any,
        /// colors, point indices and bounds, and returns the point count.
        /// </summary>
        uint buildPointCloudMesh(ref GameObject go, UInt64 key, int id)
        {
            Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
            mesh.Clear();

            UInt32 pc_size = Octree.node_get_pc_size(Manager, key, id);
            if (pc_size == 0)
                return 0;
            
            //points
            {
                // Each pinned array is filled in place by the native side with pc_size entries
                // before being handed to the mesh.
                Vector3[] points = new Vector3[pc_size];
                GCHandle pinnedPoints = GCHandle.Alloc(points, GCHandleType.Pinned);
                Octree.node_get_pc_point(Manager, key, id, pinnedPoints.AddrOfPinnedObject());
                pinnedPoints.Free();
                mesh.vertices = points;
            }

            //normals
            if (Octree.has_normals(Manager, key)) 
            {
                // Meshes of nodes without normals keep an empty normals array, which ExportNodes
                // reads as "no normals".
                Vector3[] normals = new Vector3[pc_size];
                GCHandle pinnedNormals = GCHandle.Alloc(normals, GCHandleType.Pinned);
                Octree.node_get_pc_normal(Manager, key, id, pinnedNormals.AddrOfPinnedObject());
                pinnedNormals.Free();
                mesh.normals = normals;
            }

            //colors
            {
                Color32[] colors = new Color32[pc_size];
                GCHandle pinnedColor = GCHandle.Alloc(colors, GCHandleType.Pinned);
                Octree.node_get_pc_RGBA32(Manager, key, id, pinnedColor.AddrOfPinnedObject());
                pinnedColor.Free();
                mesh.colors32 = colors;
            }
                
            //indices
            int[] indices = Enumerable.Range(0, (int)pc_size).ToArray();
            // One index per vertex with point topology. For example, pc_size 3 gives indices 0, 1,
            // 2.
            mesh.SetIndices(indices, MeshTopology.Points, 0);

            //bounds
            float[] aabb = new float[4];
            // The four floats are a center followed by one edge length used on all three axes. For
            // example, (1,2,3,4) gives a cube centered at (1,2,3) with size 4.
            GCHandle pinnedaabb = GCHandle.Alloc(aabb, GCHandleType.Pinned);
            Octree.get_aabb(Manager, key, pinnedaabb.AddrOfPinnedObject());
            pinnedaabb.Free();
            mesh.bounds = new Bounds(
                new Vector3(aabb[0], aabb[1], aabb[2]),
                new Vector3(aabb[3], aabb[3], aabb[3]));

            return pc_size;
        }

        /// <summary>
        /// Exports first, because the native point data was freed after import. index counts the
        /// clouds within a key, matching the id used at import. A field other than Color or Ambient
        /// leaves all-zero colors.
        /// </summary>
        public void GetColors(Field f)
        {
            ExportAll();

            foreach (KeyValuePair<UInt64, List<GameObject>> gos in key_to_pc_go)
            {
                int index = 0;
                foreach(GameObject go in gos.Value)
                {
                    Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
                    Color32[] colors = new Color32[mesh.vertexCount];
                    GCHandle pinnedcolors = GCHandle.Alloc(colors, GCHandleType.Pinned);
                    switch(f)
                    {
                        case Field.Color:
                            Octree.node_get_pc_RGBA32(Manager, gos.Key, index, pinnedcolors.AddrOfPinnedObject());
                            break;
                        case Field.Ambient:
                            Octree.node_get_pc_ambientRGBA32(Manager, gos.Key, index, pinnedcolors.AddrOfPinnedObject());
                            break;
                    }
                    pinnedcolors.Free();
                    mesh.colors32 = colors;
                    index++;
                }
            }
        }

        /// <summary>
        /// Flattens the color stops into four floats each: position, r, g, b. For example, 2 stops
        /// give 8 floats. nbColorPos must not exceed colorPos.Length.
        /// </summary>
        public void GetDistanceColors(float min_distance, float max_distance, bool limited_colormap, int nbColorPos, ColorPos[] colorPos)
        {
            ExportAll();

            foreach (KeyValuePair<UInt64, List<GameObject>> gos in key_to_pc_go)
            {
                int index = 0;
                foreach(GameObject go in gos.Value)
                {
                    Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
                    Color32[] colors = new Color32[mesh.vertexCount];
                    GCHandle pinnedcolors = GCHandle.Alloc(colors, GCHandleType.Pinned);
                    {
                        float[] pos_colors = new float[nbColorPos * 4];
                        int il = 0;
                        for (int i = 0; i < nbColorPos; i++)
                        {
                            pos_colors[il] = colorPos[i].position;
                            pos_colors[il+1] = colorPos[i].color.r;
                            pos_colors[il+2] = colorPos[i].color.g;
                            pos_colors[il+3] = colorPos[i].color.b;
                            il = il + 4;
                        }
                        GCHandle pos_colors_pinned = GCHandle.Alloc(pos_colors, GCHandleType.Pinned);
                        Octree.node_get_pc_distanceCustomRGBA32(Manager, gos.Key, index, min_distance, max_distance, limited_colormap, nbColorPos, pos_colors_pinned.AddrOfPinnedObject(), pinnedcolors.AddrOfPinnedObject());
                        pos_colors_pinned.Free();
                    }
                    pinnedcolors.Free();
                    mesh.colors32 = colors;
                    index++;
                }
            }
        }

        /// <summary>
        /// The COLORMAP value is passed to the native side as its integer value.
        /// </summary>
        public void GetDistanceColors(float min_distance, float max_distance, bool limited_colormap, COLORMAP colormap)
        {
            ExportAll();

            foreach (KeyValuePair<UInt64, List<GameObject>> gos in key_to_pc_go)
            {
                int index = 0;
                foreach(GameObject go in gos.Value)
                {
                    Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
                    Color32[] colors = new Color32[mesh.vertexCount];
                    GCHandle pinnedcolors = GCHandle.Alloc(colors, GCHandleType.Pinned);
                    Octree.node_get_pc_distanceRGBA32(Manager, gos.Key, index, (int)colormap, min_distance, max_distance, limited_colormap, pinnedcolors.AddrOfPinnedObject());
                    pinnedcolors.Free();
                    mesh.colors32 = colors;
                    index++;
                }
            }
        }

        /// <summary>
        /// Colors each cloud from the native scalar values mapped over the given range.
        /// </summary>
        public void GetScalarColors(float min_scalar, float max_scalar)
        {
            ExportAll();

            foreach (KeyValuePair<UInt64, List<GameObject>> gos in key_to_pc_go)
            {
                int index = 0;
                foreach (GameObject go in gos.Value)
                {
                    Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
                    Color32[] colors = new Color32[mesh.vertexCount];
                    GCHandle pinnedcolors = GCHandle.Alloc(colors, GCHandleType.Pinned);
                    Octree.node_get_pc_scalarRGBA32(Manager, gos.Key, index, min_scalar, max_scalar, pinnedcolors.AddrOfPinnedObject());
                    pinnedcolors.Free();
                    mesh.colors32 = colors;
                    index++;
                }
            }

        }

        /// <summary>
        /// Creates a manager if none exists, then runs the export at most once per manager. The key
        /// index is rebuilt first, because ExportOctree and ExportNodes both walk it. The header is
        /// sent before the nodes.
        /// </summary>
        public void ExportAll()
        {
            if (!validManager())
               manager = createManager();
            if (!validManager())
                return;
            if (!export_done)
            {
                buildFastAccess();
                ExportOctree();
                ExportNodes();
                export_done = true;
            }
        }

        /// <summary>
        /// Sends the node keys and the per-key point totals, summed over each node's meshes. For
        /// example, clouds of 300 and 200 vertices give 500. keys[i] pairs with nb_pcs[i] in
        /// dictionary order. The origin and extent come from import, and the scalar range from the
        /// fields component.
        /// </summary>
        public void ExportOctree()
        {
            if (pc_gos == null)
                return;
            UInt64[] keys = new UInt64[key_to_pc_go.Count];
            UInt64[] nb_pcs = new UInt64[key_to_pc_go.Count];
            //fill        
            {
                int index = 0;
                foreach (KeyValuePair<UInt64, List<GameObject>> gos in key_to_pc_go)
                {
                    keys[index] = gos.Key;
                    UInt64 n = 0;
                    foreach(GameObject go in gos.Value)
                    {
                        Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
                        n += Convert.ToUInt64(mesh.vertexCount);
                    }
                    nb_pcs[index] = n;
                    index++;
                }
            }
            OctopclFields fields = GetComponent<OctopclFields>();
            GCHandle pinneds = GCHandle.Alloc(keys, GCHandleType.Pinned);
            GCHandle pinnedn = GCHandle.Alloc(nb_pcs, GCHandleType.Pinned);
            Octree.import_octree(Manager,
                                    octree_origin.x,
                                    octree_origin.y,
                                    octree_origin.z,
                                    octree_extend,
                                    fields._min_scalar,
                                    fields._max_scalar,
                                    key_to_pc_go.Count,
                                    pinneds.AddrOfPinnedObject(),
                                    pinnedn.AddrOfPinnedObject());
            pinnedn.Free();
            pinneds.Free();
        }

        /// <summary>
        /// Concatenates each node's clouds in list order into one array each for points, colors and
        /// normals, and takes the scalars from nodes_data by key. Normals are sent only when every
        /// cloud of the node has some. Once one cloud lacks them, the check stops.
        /// </summary>
        public void ExportNodes()
        {
            if (pc_gos == null)
                return;
            foreach (KeyValuePair<UInt64, List<GameObject>> gos in key_to_pc_go)
            {
                UInt32 node_size = 0;
                bool with_normals = true;
                foreach (GameObject go in gos.Value)
                {
                    Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
                    node_size += Convert.ToUInt32(mesh.vertexCount);
                    if (with_normals)
                        with_normals &= mesh.normals.Length > 0;
                }
                // Nodes with no points are skipped. nodes_data entries are found by key.
                if(node_size != 0)
                {
                    //assamble all pcs from the node in one array
                    {
                        Vector3[] points = new Vector3[node_size];
                        Color32[] colors = new Color32[node_size];
                        // Running offset into the combined arrays. With clouds of 300 and 200
                        // points, the second cloud starts at 300.
                        UInt32 id = 0;
                        foreach (GameObject go in gos.Value)
                        {                            
                            Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
                            Vector3[] _points = mesh.vertices;
                            for (int j = 0; j < _points.Length; j++)
                            {
                                points[id + j] = _points[j];
                            }
                            Color32[] _colors = mesh.colors32;
                            for (int j = 0; j < _colors.Length; j++)
                            {
                                colors[id + j] = _colors[j];
                            }
                            id += (UInt32)mesh.vertexCount;
                        }
                        GCHandle pinnedpoints = GCHandle.Alloc(points, GCHandleType.Pinned);
                        GCHandle pinnedcolors = GCHandle.Alloc(colors, GCHandleType.Pinned);
                        GCHandle pinnedscalars = GCHandle.Alloc(Array.Find(nodes_data, n => n.key == gos.Key).scalar, GCHandleType.Pinned);
                        Octree.import_node(Manager, gos.Key, Convert.ToUInt32(node_size), pinnedpoints.AddrOfPinnedObject(), pinnedcolors.AddrOfPinnedObject(), pinnedscalars.AddrOfPinnedObject());
                        pinnedpoints.Free(); pinnedcolors.Free(); pinnedscalars.Free();

                        if (with_normals)
                        {
                            // Uses the same offsets as the points, so normals[k] stays paired with
                            // points[k].
                            Vector3[] normals = new Vector3[node_size];
                            UInt32 id0 = 0;
                            foreach (GameObject go in gos.Value)
                            {
                                Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
                                Vector3[] _normal = mesh.normals;
                                for (int j = 0; j < _normal.Length; j++)
                                {
                                    normals[id0 + j] = _normal[j];
                                }
                                id0 += (UInt32)mesh.vertexCount;
                            }
                            GCHandle pinnedNormals = GCHandle.Alloc(normals, GCHandleType.Pinned);
                            Octree.import_node_normals(Manager, gos.Key, Convert.ToUInt32(node_size), pinnedNormals.AddrOfPinnedObject());
                            pinnedNormals.Free();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Camera.current is only set while a camera renders, so this may stay null. UpdateRenderer
        /// then returns early.
        /// </summary>
        void checkCamera()
        {
            if(viewCamera == null) viewCamera = Camera.current;
        }

        /// <summary>
        /// Hides every cloud until a visibility pass enables the visible ones.
        /// </summary>
        void deactivateRenders()
        {
            if(pc_gos != null)
                foreach(GameObject go in pc_gos)
                    go.GetComponent<MeshRenderer>().enabled = false;
        }

        /// <summary>
        /// Both the native manager and the GPU buffer are released on destroy, as in OnDisable.
        /// </summary>
        void OnDestroy()
        {
            destroyManager();
            if (octree_computebuffer != null)
                octree_computebuffer.Release();
            octree_computebuffer = null;
        }

        void Awake()
        { 
            checkLicence();
        }

        /// <summary>
        /// After a load, this recreates the manager, rebuilds the key index from the serialized
        /// children and sends the octree header. Renderers stay hidden until UpdateRenderer decides
        /// visibility. Node data is not sent here, so export_done stays false.
        /// </summary>
        void Start()
        {
            if (!validManager())
                manager = createManager();
            if (!validManager())
                return;
            buildFastAccess();
            ExportOctree();
            deactivateRenders();
        }

        /// <summary>
        /// Recreates the manager and buffers if they are missing, for example after OnDisable or a
        /// reload. It then feeds the camera into the native frustum, builds visibility and enables
        /// only the renderers of visible nodes. It returns early without a camera or a material.
        /// </summary>
        void UpdateRenderer()
        {
            if (!validManager())
            {
                manager = createManager();
                if (!validManager())
                    return;
                buildFastAccess();
                ExportOctree();
                deactivateRenders();
            }
            //check
            if (octree_buffer == null)
            {
                max_nodes = key_to_pc_go.Count + 1;
                octree_buffer = new float[2 * max_nodes];
            }
            if (octree_computebuffer == null)
            {
                octree_computebuffer = new ComputeBuffer(max_nodes, sizeof(float) * 2, ComputeBufferType.Default);
                octree_computebuffer.SetCounterValue(0);
            }
            checkCamera();
            if (viewCamera == null)
                return;
            if (material == null)
                return;
            //set camera
            ViewFrustum.set_camera_intrinsics(Manager, viewCamera.fieldOfView, viewCamera.aspect);
            // The orthographic flag goes to both the material and the native frustum, so shading
            // and culling agree.
            if (viewCamera.orthographic)
            {
                material.SetInt("_orthographic", 1);
                ViewFrustum.set_camera_orthographic(Manager, true);
                ViewFrustum.set_camera_orthographic_size(Manager, viewCamera.orthographicSize);
            }
            else
            {
                material.SetInt("_orthographic", 0);
                ViewFrustum.set_camera_orthographic(Manager, false);
            }
            ViewFrustum.set_camera_clip_plane(Manager, viewCamera.nearClipPlane, viewCamera.farClipPlane);
            // Height is passed before width.
            ViewFrustum.set_camera_pixel_size(Manager, viewCamera.pixelHeight, viewCamera.pixelWidth);
            // Camera rotation is expressed relative to this object's rotation.
            Quaternion camera_rot = Quaternion.Inverse(gameObject.transform.rotation) * viewCamera.transform.rotation;
            // Camera position in the object's local space, shifted by octree_origin. For example,
            // local (10,0,0) with origin (2,0,0) gives (8,0,0).
            Vector3 camera_pos = gameObject.transform.InverseTransformPoint(viewCamera.transform.position) - octree_origin;
            ViewFrustum.set_camera_position(Manager, camera_pos.x, camera_pos.y, camera_pos.z, camera_rot.x, camera_rot.y, camera_rot.z, camera_rot.w);
            //build visibility
            if (pointCount > 0)
                pointBudget = Math.Min(pointBudget, (int)pointCount);            
            // With pointBudget 2000000 and pointCount 500000, the clamp above passes 500000.
            Octree.build_visiblity(Manager, pointBudget, minProjectedSize);
            foreach (KeyValuePair<UInt64, List<GameObject>> gos in key_to_pc_go)
            {
                // A positive result means visible. Every cloud of the key is switched together.
                if (Octree.is_visible_node(Manager, gos.Key) > 0)
                {
                    foreach (GameObject go in gos.Value)
                        go.GetComponent<MeshRenderer>().enabled = true;
                }
                else
                {
                    foreach (GameObject go in gos.Value)
                        go.GetComponent<MeshRenderer>().enabled = false;
                }
            }
        }

        /// <summary>
        /// Runs only when the material has "_Extend". The array is zeroed first so slots the native
        /// side does not write this frame carry no old values, then it is uploaded and bound with
        /// the octree extent.
        /// </summary>
        void UpdateShader()
        {
            if (octree_buffer == null)
                return;
            if (octree_computebuffer == null)
                return;
            if (material.HasProperty("_Extend"))
            {
                Array.Clear(octree_buffer, 0, octree_buffer.Length);
                GCHandle pinBuffer = GCHandle.Alloc(octree_buffer, GCHandleType.Pinned);
                Octree.get_visible_hierarchy(Manager, pinBuffer.AddrOfPinnedObject());
                pinBuffer.Free();
                octree_computebuffer.SetData(octree_buffer);
                material.SetBuffer("_Buffer", octree_computebuffer);
                material.SetFloat("_Extend", octree_extend);
            }            
        }

        /// <summary>
        /// The conditions here and in OnRenderObject are complementary, so exactly one path runs.
        /// OnRenderObject can run once per rendering camera.
        /// </summary>
        void Update()
        {   
            if(!Application.isEditor || Application.isPlaying)
            {
                UpdateRenderer();
                UpdateShader();
            }
        }

        void OnRenderObject()
        {
            if(Application.isEditor && !Application.isPlaying)
            {
                UpdateRenderer();
                UpdateShader();
            }
        }

        /// <summary>
        /// Destroying the manager also clears export_done, so after re-enabling, UpdateRenderer
        /// recreates the manager and the coloring methods export again.
        /// </summary>
        void OnDisable()
        {
            destroyManager();
            if (octree_computebuffer != null)
                octree_computebuffer.Release();
            octree_computebuffer = null;
        }
    }
}
