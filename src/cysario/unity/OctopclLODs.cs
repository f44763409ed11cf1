/*
 * Imports a point-cloud file into a native LOD octree and turns it into Unity LODGroups. Awake
 * creates the native manager, OnDestroy deletes it, and Reset replaces it. The expected order is
 * Initialize, which checks the extension, removes child objects and makes sure a manager exists,
 * then LoadFile, which imports the file once per path, then Build. Build sets the resolution and
 * converts depth_mask into a list of depths. It asks native code to build those LODs and makes one
 * shared splat material per nonzero depth. Then, for each patch key, it creates an object with a
 * LODGroup whose levels hold point-topology meshes copied out of native memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using cysario.unity.legacy.octopcl.bindings;

namespace cysario.unity
{
    // Class to import LODs

    [Obsolete]
    public class OctopclLODs : MonoBehaviour
    {
        [SerializeField]
        private string file_path_ = "";

        [SerializeField]
        private bool invert_YZ = true;

        /// <summary>
        /// Native manager handle owned by this component; it is zero after OnDestroy.
        /// </summary>
        IntPtr manager;
        /// <summary>
        /// Set once the current file_path_ has been imported; it stops LoadFile from importing the
        /// same file twice.
        /// </summary>
        bool file_imported;

        public GameObject root_gameObject;

        [SerializeField]
        public float resolution = 0.01f;

        [SerializeField]
        public int root_LOD = 8;

        /// <summary>
        /// Converted into the depth list by OctreeLODs.mask_to_lods in BuidMapsLods.
        /// </summary>
        [SerializeField]
        public int depth_mask = 47; // 16 + 32 + 2 ^ i LODs (root=16, 0 = 32, 1 = 1, 2 = 2, 3 = 4, 5 = 13)

        /// <summary>
        /// Screen-relative transition heights, used by position: entry i applies to the i-th depth
        /// in depth_LODs, so the depth list can use at most these 17 entries. Unity's LODGroup
        /// expects the heights to decrease from one level to the next.
        /// </summary>
        [SerializeField]
        public float[] depth_LOD_transitions = {
                                                   0.80f, 0.50f, 0.20f, 0.05f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f,
                                                   0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f};

        int[] depth_LODs = {0, 1, 2, 3, 5}; // To fill in build.

        [SerializeField]
        public static String mask_file = "Materials/alpha_splat";

        /// <summary>
        /// Materials keyed by LOD depth and shared by every patch key; depth 0 is kept separately
        /// in pc_lod17_material.
        /// </summary>
        public Dictionary<int, Material> pc_lod_material = new Dictionary<int, Material>();
        /// <summary>
        /// Per-key materials for depth 0, whose splat size is taken per key.
        /// </summary>
        public Dictionary<UInt64, Material> pc_lod17_material = new Dictionary<UInt64, Material>();

        public string file_path
        {
            get
            {
                return file_path_;
            }

            set
            {
                // Only a different path clears the import flag, so assigning the same path does
                // not trigger a reimport.
                if (file_path_ != value)
                {
                    file_imported = false;
                }
                file_path_ = value;
            }
        }

        // Use this for initialization
        void Awake()
        {
            manager = OctreeLODs.create_manager();
            file_imported = false;
        }

        void OnDestroy()
        {
            // The handle is zeroed afterwards, so a second call does not delete the manager again.
            if (manager != IntPtr.Zero)
            {
                OctreeLODs.delete_manager(manager);
            }

            manager = IntPtr.Zero;
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset; the old manager is
        /// deleted and a fresh, empty one replaces it.
        /// </summary>
        void Reset()
        {
            if (manager != IntPtr.Zero)
            {
                OctreeLODs.delete_manager(manager);
            }
            manager = OctreeLODs.create_manager();
            file_imported = false;
        }

        // Use this for initialization
        void Start()
        {
        }

        public void Initialize()
        {
            // On a bad extension nothing is cleared or created.
            if(!Importer.IsValidExtension(file_path_))
            {
                Debug.LogError("octopcl bad file extension");
                return;
            }

            // Clear removes generated children and materials but keeps the manager and the import
            // flag, so a file that is already loaded is not imported again.
            Clear();

            if (manager == IntPtr.Zero)
            {
                manager = OctreeLODs.create_manager();
                file_imported = false;
            }
        }

        public void LoadFile()
        {
            if (!file_imported)
            {
                LoadFile(manager, file_path_);
                file_imported = true;
            }
        }

        public void Build()
        {
            BuidMapsLods();
        }

        void Clear()
        {
            // Reverse buffers the children before it yields them, so destroying them does not
            // disturb the iteration.
            foreach (var child in transform.Cast<Transform>().Reverse())
            {
                DestroyImmediate(child.gameObject);
            }
            pc_lod_material.Clear();
            pc_lod17_material.Clear();
        }

        /// <summary>
        /// Matching checks only all-lowercase or all-uppercase suffixes. A path ending in ".Las"
        /// matches no branch, but the import is still logged.
        /// </summary>
        void LoadFile(IntPtr manager, String path)
        {
            if (path.EndsWith(".pts") || path.EndsWith(".PTS"))
            {
                Importer.import_PTS(manager, path, invert_YZ);
            }
            else if (path.EndsWith(".ptx") || path.EndsWith(".PTX"))
            {
                Importer.import_PTX(manager, path, invert_YZ);
            }
            else if (path.EndsWith(".e57") || path.EndsWith(".E57"))
            {
                Importer.import_E57(manager, path, invert_YZ);
            }
            else if (path.EndsWith(".las") || path.EndsWith(".LAS"))
            {
                Importer.import_LAS(manager, path, invert_YZ);
            }

            Debug.Log("import " + path);
        }

        void BuidMapsLods()
        {
            OctreeLODs.set_resolution(manager, this.resolution);

            depth_LODs = OctreeLODs.mask_to_lods(this.depth_mask);

            // The array is pinned so native code can read it through the raw pointer; it is
            // unpinned right after the call.
            GCHandle gch = GCHandle.Alloc(depth_LODs, GCHandleType.Pinned);
            IntPtr p = gch.AddrOfPinnedObject();
            OctreeLODs.build_LODs(manager, this.root_LOD, depth_LODs.Length, p);
            gch.Free();

            for (int i = 0; i < depth_LODs.Length; i++)
            {
                // Depth 0 is skipped here because BuildPointCloudMapLOD makes a separate material
                // for each key.
                if (depth_LODs[i] != 0)
                {
                    pc_lod_material[depth_LODs[i]] = new Material(Shader.Find("Custom/VertexTSplat"));
                    pc_lod_material[depth_LODs[i]].name = "pc_material_lod_" + depth_LODs[i].ToString();
                    float splatsize = OctreeLODs.Patch.get_splatsize(manager, depth_LODs[i]);
                    pc_lod_material[depth_LODs[i]].SetFloat("_SplatSize", splatsize);
                }
            }

            // Example: file_path "data/site.e57" gives a root object named "site", placed under
            // this component's object.
            root_gameObject = new GameObject(Path.GetFileNameWithoutExtension(file_path));
            root_gameObject.transform.parent = this.gameObject.transform;

            // The array is sized from the native key count before native code fills it, so the two
            // calls must agree.
            UInt64[] keys = new UInt64[OctreeLODs.Patch.get_nb_keys(manager)];
            GCHandle gch2 = GCHandle.Alloc(keys, GCHandleType.Pinned);
            IntPtr p2 = gch2.AddrOfPinnedObject();
            OctreeLODs.Patch.get_keys(manager, p2);
            gch2.Free();

            foreach (UInt64 key in keys)
            {
                BuildMapLOD(root_gameObject, key);
            }
        }

        /// <summary>
        /// Creates one LODGroup per patch key, with one LOD level for each entry of depth_LODs in
        /// the same order.
        /// </summary>
        void BuildMapLOD(GameObject root, UInt64 key)
        {
            // LODGroup key
            GameObject gameObject = new GameObject("key_" + key.ToString());
            gameObject.transform.parent = root.transform;
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = Quaternion.identity;
            gameObject.transform.localScale = Vector3.one;

            // LODGroup
            LODGroup lodGroup = gameObject.AddComponent<LODGroup>();

            LOD[] lods = new LOD[depth_LODs.Length];
            for (int i = 0; i < depth_LODs.Length; i++)
            {
                // lod mesh child
                List<GameObject> meshObjects = BuildPointCloudMapLOD(gameObject, key, depth_LODs[i]);
                Renderer[] renderers = new Renderer[meshObjects.Count];
                for (int j = 0; j < meshObjects.Count; j++)
                {
                    renderers[j] = meshObjects[j].GetComponent<MeshRenderer>();
                }
                // The renderers of every object returned for this depth form one level.
                lods[i] = new LOD(depth_LOD_transitions[i], renderers);
            }
            lodGroup.SetLODs(lods);

            // Bounds are recomputed after the levels are set, so they cover the renderers that
            // were just assigned.
            lodGroup.RecalculateBounds();
        }

        /// <summary>
        /// Returns the depth's container object first, followed by any per-sub-LOD child objects.
        /// </summary>
        List<GameObject> BuildPointCloudMapLOD(GameObject root, UInt64 key, int lod)
        {
            List<GameObject> objects = new List<GameObject>();
            // lod mesh
            GameObject gameObject_lod = new GameObject("lod_" + lod.ToString());
            gameObject_lod.transform.parent = root.transform;
            gameObject_lod.transform.localPosition = Vector3.zero;
            gameObject_lod.transform.localRotation = Quaternion.identity;
            gameObject_lod.transform.localScale = Vector3.one;

            objects.Add(gameObject_lod);

            Material material;
            if (lod == 0)
            { // special LOD0
                float splatsize = OctreeLODs.Patch.get_subLOD_splatsize(manager, key, lod);
                material = new Material(Shader.Find("Custom/VertexTSplat"));
                material.name = "pc_material_" + lod.ToString() + "_" + key.ToString();
                material.SetFloat("_SplatSize", splatsize);
                pc_lod17_material[key] = material;
            }
            else
            {
                // Relies on BuidMapsLods having created a material for this depth.
                material = pc_lod_material[lod];
            }

            UInt32 nb_Patch = OctreeLODs.Patch.get_nb_subLODs(manager, key, lod);


            int i = 0;
            // With a single sub-LOD, the mesh sits on the container itself. Otherwise each sub-LOD
            // gets its own child named "lod_<depth>_<index>", and all of them share the material.
            if (nb_Patch == 1)
            {
                // mesh no batch
                Mesh mesh = BuildPointCloudMapMesh(key, lod, i);

                MeshFilter meshFilter = gameObject_lod.AddComponent<MeshFilter>();
                meshFilter.mesh = mesh;

                MeshRenderer meshRenderer = gameObject_lod.AddComponent<MeshRenderer>();
                meshRenderer.material = material;
                meshRenderer.receiveShadows = false;
                meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            else
            {
                // mesh batch
                for (i = 0; (UInt32)i < nb_Patch; i++)
                {
                    // mesh
                    GameObject gameObject = new GameObject("lod_" + lod.ToString() + "_" + i.ToString());
                    gameObject.transform.parent = gameObject_lod.transform;
                    gameObject.transform.localPosition = Vector3.zero;
                    gameObject.transform.localRotation = Quaternion.identity;
                    gameObject.transform.localScale = Vector3.one;

                    objects.Add(gameObject);

                    Mesh mesh = BuildPointCloudMapMesh(key, lod, i);

                    MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
                    meshFilter.mesh = mesh;

                    MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
                    meshRenderer.material = material;
                    meshRenderer.receiveShadows = false;
                    meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
            return objects;
        }

        /// <summary>
        /// Example: key k, lod 3, id 0 gives a mesh named "LOD 3"; id 2 gives "LOD 3_2".
        /// </summary>
        Mesh BuildPointCloudMapMesh(UInt64 key, int lod, int id = 0)
        {
            Mesh out_mesh = new Mesh();
            out_mesh.name = "LOD " + lod.ToString();

            if (id > 0)
            {
                out_mesh.name = out_mesh.name + "_" + id.ToString();
            }

            UInt32 npoints = OctreeLODs.Patch.get_subLOD_size(manager, key, lod, id);

            // Native code writes npoints entries straight into the pinned arrays, three floats per
            // Vector3 and four floats per RGBA Color.
            Vector3[] points = new Vector3[npoints];
            GCHandle gch = GCHandle.Alloc(points, GCHandleType.Pinned);
            IntPtr p = gch.AddrOfPinnedObject();
            OctreeLODs.Patch.get_subLOD_point(manager, key, lod, id, p);
            gch.Free();
            out_mesh.vertices = points;

            Color[] scols = new Color[npoints];
            GCHandle gch2 = GCHandle.Alloc(scols, GCHandleType.Pinned);
            IntPtr p2 = gch2.AddrOfPinnedObject();
            OctreeLODs.Patch.get_subLOD_RGBAcolor(manager, key, lod, id, p2);
            gch2.Free();
            out_mesh.colors = scols;

            // Indices 0..npoints-1 with Points topology draw every vertex as its own point.
            int[] indices = Enumerable.Range(0, (int)npoints).ToArray();
            out_mesh.SetIndices(indices, MeshTopology.Points, 0);

            float[] boxdata = new float[4];
            GCHandle gch3 = GCHandle.Alloc(boxdata, GCHandleType.Pinned);
            IntPtr p3 = gch3.AddrOfPinnedObject();
            OctreeLODs.Patch.get_aabb(manager, key, p3);
            gch3.Free();
            // The first three floats are the box centre and the fourth is used as the size on all
            // three axes. Every sub-LOD of a key therefore gets the same cubic bounds.
            out_mesh.bounds = new Bounds(new Vector3(boxdata[0], boxdata[1], boxdata[2]), new Vector3(boxdata[3], boxdata[3], boxdata[3]));

            return out_mesh;
        }

        // Update is called once per frame
        void Update()
        {

        }

        void OnDisable()
        {
        }
    }
}
