/*
 * Streams the visible parts of a native octree point cloud into pooled Unity meshes. LoadFile
 * opens the database with a native manager, reads its bounds and display settings, and creates the
 * mesh pool. While a manager and pool exist, each refresh sends the camera to the native side,
 * which builds the visible node set. New visible sub clouds are then copied into meshes through
 * pinned arrays, and sub clouds that are no longer visible are despawned. Clear and destroyManager
 * undo this in order: pool and streamed entries first, then the native manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using cysario.unity.octopcl.bindings;

namespace cysario.unity
{
    /// <summary>
    /// A point cloud served from an octree database file (.db) by the native library. Each frame the
    /// nodes the camera sees within pointBudget are streamed into pooled mesh objects under this
    /// transform, at most downstreamChunk new sub clouds a frame and pointBudgetMem points in all;
    /// nodes no longer visible go back to the pool. Colours follow the field shown by OctopclFields
    /// when the file is loaded.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(OctopclAppearance))]
    [RequireComponent(typeof(OctopclFields))]
    public class OctopclTreeServer : OctopclAbstractTree
    {
        [SerializeField] public string filePath = "";
        [SerializeField] [HideInInspector] public Material material;
        /// <summary>
        /// Passed to the native visibility pass, clamped to int range first.
        /// </summary>
        [SerializeField] public uint pointBudget = 2000000;
        /// <summary>
        /// Caps the total vertex count held in streamed meshes, counted again each refresh.
        /// </summary>
        [SerializeField] public uint pointBudgetMem = 20000000;
        [SerializeField] public float minProjectedSize = 80f;
        /// <summary>
        /// Maximum number of sub clouds newly streamed in one refresh; the rest wait for later
        /// frames.
        /// </summary>
        [SerializeField] public int downstreamChunk = 16;
        [SerializeField] public Camera viewCamera;

        public OctopclPool pc_pool;
        /// <summary>
        /// Maps each node key and sub cloud index to the pooled mesh object that holds it.
        /// </summary>
        Dictionary<KeyValuePair<UInt64, int>, OctopclPool.Object> streamed = new Dictionary<KeyValuePair<UInt64, int>, OctopclPool.Object>();
        const int maxPoolSize = 4096;

        IntPtr createManager()
        {
            return OctreeServer.create_manager();
        }

        void destroyManager()
        {
            if (validManager())
                OctreeServer.delete_manager(manager);
            // Reset to zero so validManager reports false and a second call deletes nothing.
            manager = IntPtr.Zero;
        }

        bool validManager()
        {
            return manager != IntPtr.Zero;
        }

        public bool CheckFilename()
        {
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                return true;
            Debug.LogError("Octopcl : no database file '" + filePath + "'");
            return false;
        }

        public void Clear()
        {
            if (pc_pool != null)
                pc_pool.Dispose();
            pc_pool = null;
            streamed.Clear();
        }

        public bool Initialize()
        {
            // Pooled meshes and streamed entries belong to the old manager's nodes, so they are
            // dropped before the manager is replaced.
            Clear();
            destroyManager();
            manager = createManager();
            return validManager();
        }

        /// <summary>
        /// Opens filePath and reads the octree bounds; returns false when the file is missing or
        /// unreadable.
        /// </summary>
        public bool LoadFile()
        {
            if (!CheckFilename())
                return false;
            if (!validManager() && !Initialize())
                return false;
            // Drops meshes from a previously loaded file before the new one is read.
            Clear();
            if (!OctreeServer.load_file(Manager, filePath))
            {
                Debug.LogError("Octopcl : cannot load '" + filePath + "'");
                return false;
            }

            // Each vector is zeroed, then filled through ref arguments by the native getters.
            octree_origin = Vector3.zero;
            OctreeServer.origin(Manager, ref octree_origin.x, ref octree_origin.y, ref octree_origin.z);
            octree_top = Vector3.zero;
            OctreeServer.top(Manager, ref octree_top.x, ref octree_top.y, ref octree_top.z);
            octree_extend = OctreeServer.extend(Manager);
            _pc_origin = Vector3.zero;
            OctreeServer.pc_origin(Manager, ref _pc_origin.x, ref _pc_origin.y, ref _pc_origin.z);
            _pc_top = Vector3.zero;
            OctreeServer.pc_top(Manager, ref _pc_top.x, ref _pc_top.y, ref _pc_top.z);
            _pc_extend = Vector3.zero;
            OctreeServer.pc_extend(Manager, ref _pc_extend.x, ref _pc_extend.y, ref _pc_extend.z);
            pointCount = OctreeServer.get_size(Manager);

            OctopclFields fields = GetComponent<OctopclFields>();
            // Display settings are sent before any node colours are fetched in stream.
            if (fields != null)
                OctreeServer.set_display(Manager, (int)fields.field, (int)fields.colormap, fields._min_distance, fields._max_distance, fields._limited_colormap, fields._min_scalar, fields._max_scalar);
            // The pool is made last, so UpdateRenderer does nothing until a file has loaded.
            pc_pool = new OctopclPool(0, maxPoolSize, material);
            return true;
        }

        public bool LoadDB()
        {
            return LoadFile();
        }

        /// <summary>
        /// Stops of the CUSTOM distance colour map, packed as position, r, g, b.
        /// </summary>
        public void setCustomColorMap(int nbColorPos, ColorPos[] colorPos)
        {
            // Four floats per stop; for example, 2 stops give 8 floats: p0, r0, g0, b0, p1, r1,
            // g1, b1. colorPos needs at least nbColorPos entries.
            float[] stops = new float[4 * nbColorPos];
            for (int i = 0; i < nbColorPos; i++)
            {
                stops[4 * i] = colorPos[i].position;
                stops[4 * i + 1] = colorPos[i].color.r;
                stops[4 * i + 2] = colorPos[i].color.g;
                stops[4 * i + 3] = colorPos[i].color.b;
            }
            // Pinning keeps the array from being moved while native code reads it; the handle is
            // freed right after the call.
            GCHandle pinned = GCHandle.Alloc(stops, GCHandleType.Pinned);
            OctreeServer.set_custom_colormap(Manager, nbColorPos, pinned.AddrOfPinnedObject());
            pinned.Free();
        }

        /// <summary>
        /// Places the centre of the cloud at the parent space origin.
        /// </summary>
        public void CenterOrigin()
        {
            // Sets the world position to minus the cloud's centre; for example, origin (0,0,0) and
            // top (10,4,2) give (-5,-2,-1).
            gameObject.transform.position = -(_pc_origin + _pc_top) / 2;
            gameObject.GetComponent<OctopclAppearance>().UpdateMaterial();
        }

        /// <summary>
        /// Moves the cloud vertically so that its lowest point rests at height 0.
        /// </summary>
        public void AlignFloor()
        {
            // Keeps x and z; for example, a cloud origin y of -3.5 gives a height of 3.5.
            gameObject.transform.position = new Vector3(gameObject.transform.position.x, -_pc_origin.y, gameObject.transform.position.z);
            gameObject.GetComponent<OctopclAppearance>().UpdateMaterial();
        }

        void stream(UInt64 key, int id)
        {
            OctopclPool.Object pooled = pc_pool.Spawn();
            // A null spawn leaves the sub cloud out of streamed, so it is tried again on a later
            // refresh.
            if (pooled == null)
                return;
            GameObject go = pooled.go;
            go.transform.parent = transform;
            // Native points are relative to the octree origin, matching the camera position sent
            // in UpdateRenderer.
            go.transform.localPosition = octree_origin;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            go.GetComponent<MeshRenderer>().sharedMaterial = material;

            Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
            mesh.Clear();
            // The native calls below write size elements into each array, so all three arrays are
            // allocated at this size.
            uint size = OctreeServer.node_get_pc_size(Manager, key, id);
            Vector3[] points = new Vector3[size];
            GCHandle pinned = GCHandle.Alloc(points, GCHandleType.Pinned);
            OctreeServer.node_get_pc_point(Manager, key, id, pinned.AddrOfPinnedObject());
            pinned.Free();
            mesh.vertices = points;
            if (OctreeServer.has_normal_field(Manager))
            {
                Vector3[] normals = new Vector3[size];
                pinned = GCHandle.Alloc(normals, GCHandleType.Pinned);
                OctreeServer.node_get_pc_normal(Manager, key, id, pinned.AddrOfPinnedObject());
                pinned.Free();
                mesh.normals = normals;
            }
            Color32[] colors = new Color32[size];
            pinned = GCHandle.Alloc(colors, GCHandleType.Pinned);
            OctreeServer.node_get_pc_colors(Manager, key, id, pinned.AddrOfPinnedObject());
            pinned.Free();
            mesh.colors32 = colors;
            // Each vertex is drawn as a single point, indices 0 to size-1.
            mesh.SetIndices(Enumerable.Range(0, (int)size).ToArray(), MeshTopology.Points, 0);
            mesh.RecalculateBounds();
            streamed[new KeyValuePair<UInt64, int>(key, id)] = pooled;
        }

        void UpdateRenderer()
        {
            if (!validManager() || pc_pool == null)
                return;
            // Camera.current is used only when no camera is assigned, and is then kept in
            // viewCamera.
            if (viewCamera == null)
                viewCamera = Camera.current;
            if (viewCamera == null)
                return;
            ViewFrustum.set_camera_intrinsics(Manager, viewCamera.fieldOfView, viewCamera.aspect);
            ViewFrustum.set_camera_orthographic(Manager, viewCamera.orthographic);
            ViewFrustum.set_camera_orthographic_size(Manager, viewCamera.orthographicSize);
            ViewFrustum.set_camera_clip_plane(Manager, viewCamera.nearClipPlane, viewCamera.farClipPlane);
            ViewFrustum.set_camera_pixel_size(Manager, viewCamera.pixelHeight, viewCamera.pixelWidth);
            // The camera pose is expressed in the cloud's local frame and shifted by the octree
            // origin, the same frame in which the meshes are placed.
            Quaternion camera_rot = Quaternion.Inverse(transform.rotation) * viewCamera.transform.rotation;
            Vector3 camera_pos = transform.InverseTransformPoint(viewCamera.transform.position) - octree_origin;
            ViewFrustum.set_camera_position(Manager, camera_pos.x, camera_pos.y, camera_pos.z, camera_rot.x, camera_rot.y, camera_rot.z, camera_rot.w);
            // pointBudget is a uint, so it is clamped; for example, 3,000,000,000 becomes
            // 2,147,483,647.
            OctreeServer.build_visibility(Manager, (int)Math.Min(pointBudget, int.MaxValue), minProjectedSize);

            // The array is sized from get_nb_keys, and get_keys fills it in place.
            UInt64[] keys = new UInt64[OctreeServer.get_nb_keys(Manager)];
            GCHandle pinned = GCHandle.Alloc(keys, GCHandleType.Pinned);
            OctreeServer.get_keys(Manager, pinned.AddrOfPinnedObject());
            pinned.Free();

            HashSet<KeyValuePair<UInt64, int>> visible = new HashSet<KeyValuePair<UInt64, int>>();
            // Starts from the vertices already held, so pointBudgetMem counts every streamed mesh.
            long loaded = streamed.Values.Sum(o => (long)o.go.GetComponent<MeshFilter>().sharedMesh.vertexCount);
            int chunk = downstreamChunk;
            foreach (UInt64 key in keys)
            {
                if (OctreeServer.is_visible_node(Manager, key) <= 0)
                    continue;
                for (int id = 0; id < OctreeServer.node_get_nb_pc(Manager, key); id++)
                {
                    var subCloud = new KeyValuePair<UInt64, int>(key, id);
                    // Every visible sub cloud is recorded even when it is not streamed now, so sub
                    // clouds already streamed are kept.
                    visible.Add(subCloud);
                    uint size = OctreeServer.node_get_pc_size(Manager, key, id);
                    // A sub cloud too large for the budget is skipped, but later, smaller ones can
                    // still fit. For example, with a budget of 20,000,000, 19,990,000 loaded and a
                    // size of 20,000, the total would be 20,010,000, so this one is skipped.
                    if (!streamed.ContainsKey(subCloud) && chunk > 0 && loaded + size <= pointBudgetMem)
                    {
                        stream(key, id);
                        loaded += size;
                        chunk--;
                    }
                }
            }
            // ToList copies the keys, so entries can be removed from streamed during the loop.
            foreach (var subCloud in streamed.Keys.Where(k => !visible.Contains(k)).ToList())
            {
                pc_pool.Despawn(streamed[subCloud].id);
                streamed.Remove(subCloud);
            }
        }

        void Start()
        {
            // A component restored with its file path reloads it.
            if (!validManager() && !string.IsNullOrEmpty(filePath) && Initialize())
                LoadFile();
        }

        void Update()
        {
            // In play mode, and in builds, the refresh runs once per Update.
            if (!Application.isEditor || Application.isPlaying)
                UpdateRenderer();
        }

        void OnRenderObject()
        {
            // In the editor outside play mode, the refresh runs on OnRenderObject, while a camera
            // is rendering.
            if (Application.isEditor && !Application.isPlaying)
                UpdateRenderer();
        }

        void OnDestroy()
        {
            // The pool is disposed before the manager it was filled from is deleted.
            Clear();
            destroyManager();
        }
    }
}
