/*
 * Owns a native raycast scene and a runnable manager built on it, and registers point-cloud
 * colliders by UID so rays can be cast against them. When the server is stopped or paused, calls
 * go straight to the scene and answer at once. Otherwise rays are queued on the manager, Update
 * advances it each frame, and hit reads the results back. Before every cast, each collider's world
 * pose and the resolution are sent to whichever side is in use. Adding or removing a collider
 * while the server runs stops it, changes the scene and starts it again.
 */
using System.Collections.Generic;
using UnityEngine;


using cysario.unity;
using cysario.unity.octopcl.bindings;

namespace cysario.unity {
    public class OctopclRaycastScene : MonoBehaviour {
        /// <summary>
        /// Sent to the native side at Start and before every cast; estimateResolution can suggest a
        /// value.
        /// </summary>
        [SerializeField]
        public     float   resolution = 0.1f;

        // create a C++ RaycastScene object
        nint    _scene = System.IntPtr.Zero;
        // create a RUNNABLE C++ RaycastScene object
        nint    _manager = System.IntPtr.Zero;

        // server_is_running. If FALSE then sychrone mode
        bool    _server_is_running = false;

        /// <summary>
        /// Only matters while running: synchrone treats a paused server like a stopped one.
        /// </summary>
        bool    _server_is_pause = false;


        public nint Scene { get { return _scene; } }
        public nint Manager { get { return _manager; } }

        /// <summary>
        /// Maps each PointCloudUID to its collider; the id from a native hit is looked up here.
        /// Several methods create it on demand in case Start has not run.
        /// </summary>
        Dictionary <int, OctopclTreeCollider>    _colliders = null;

        /// <summary>
        /// The scene is created first because the manager is built from it. Nothing is created
        /// again while a handle is non-zero.
        /// </summary>
        public void Init() {
            if(_scene == System.IntPtr.Zero) {
                _scene = RaycastScene.create_scene();
            }
            if(_manager == System.IntPtr.Zero) {
                _manager = RaycastSceneManager.create_manager(_scene);
            }
        }
            
        /// <summary>
        /// The manager is deleted before the scene it was created from.
        /// </summary>
        void OnDestroy()
        {
            if(_manager != System.IntPtr.Zero) {
                RaycastSceneManager.delete_manager(_manager);
            }
            if(_scene != System.IntPtr.Zero) {
                RaycastScene.delete_scene(_scene);
            }
        }

        /// <summary>
        /// The flags follow these calls only; no current native state is queried.
        /// </summary>
        public void    StartServer() {
            Init();
			RaycastSceneManager.start(_manager);
            _server_is_running = true;
        }

        public void    StopServer() {
            Init();
			RaycastSceneManager.stop(_manager);
            _server_is_running = false;
        }

        public void PauseServer() {
            Init();
			RaycastSceneManager.pause(_manager);
            _server_is_pause = true;
        }

        public void ResumeServer() {
            Init();
			RaycastSceneManager.resume(_manager);
            _server_is_pause = false;
        }

        /// <summary>
        /// True when the server is stopped or paused; the expression reduces to !running || paused.
        /// </summary>
        bool synchrone() {
            return !_server_is_running || (_server_is_running && _server_is_pause);
        }


        /// <summary>
        /// Rotation is passed as quaternion components x, y, z, w after the world position.
        /// </summary>
        void        UpdatePositions()
        {
            foreach(KeyValuePair<int, OctopclTreeCollider> it in _colliders) {
                Vector3     position = it.Value.transform.position;
                Quaternion  orientation = it.Value.transform.rotation;
                if (synchrone ()) {
                    RaycastScene.set_octree_position(_scene, it.Value.PointCloudUID(), position.x, position.y, position.z, orientation.x, orientation.y, orientation.z, orientation.w);
                }
                else {
                    RaycastSceneManager.set_octree_position(_manager, it.Value.PointCloudUID(), position.x, position.y, position.z, orientation.x, orientation.y, orientation.z, orientation.w);
                }
            }

            if (synchrone ()) {
                RaycastScene.set_resolution(_scene, resolution);
            }
            else {
                RaycastSceneManager.set_resolution(_manager, resolution);
            }
        }


        public RaycastHit[]   Raycast(int uid, Ray ray, float maxDistance = Mathf.Infinity)
        {
            return Raycast(uid, ray.origin, ray.direction, maxDistance);
        }

        /// <summary>
        /// Returns an empty array without any native call when no colliders are registered, and
        /// otherwise zero or one hit. In server mode the ray is queued under uid, and hit reads
        /// back the manager's result for that same uid.
        /// </summary>
        public RaycastHit[]   Raycast(int uid, Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity)
        {
            Init();
            if(_colliders == null) {
                _colliders = new Dictionary<int, OctopclTreeCollider>();
            }

            if(_colliders.Count == 0) {
                return new RaycastHit[0];
            }

            RaycastHit  hit;
            bool        hit_found = false;
            int         id = -1;
            UpdatePositions();
            if(synchrone()) {
                hit_found = RaycastScene.raycast(_scene, origin, direction, out hit, ref id, maxDistance);
            }
            else {
				RaycastSceneManager.set_ray(_manager, uid, origin, direction, maxDistance);
				hit_found = RaycastSceneManager.hit(_manager, uid, out hit, ref id);
            }

            if (hit_found) {
                // The native id is a collider UID, so the matching collider's Transform is copied
                // into the hit.
                hit.transform = _colliders[id].transform;
                return new RaycastHit[1]{hit};
            }
            return new RaycastHit[0];
        }

        /// <summary>
        /// Same flow as the ray overload, but the cast follows the given polyline.
        /// </summary>
        public RaycastHit[]   Raycast(int uid, Vector3[] polyline, float maxDistance = Mathf.Infinity)
        {
            Init();
            if(_colliders == null) {
                _colliders = new Dictionary<int, OctopclTreeCollider>();
            }

            if(_colliders.Count == 0) {
                return new RaycastHit[0];
            }

            RaycastHit  hit;
            bool        hit_found = false;
            int         id = -1;
            UpdatePositions();
            if(synchrone()) {
                hit_found = RaycastScene.raycast_polyline(_scene, polyline, out hit, ref id, maxDistance);
            }
            else {
				
				RaycastSceneManager.set_polyline(_manager, uid, polyline, maxDistance);
				hit_found = RaycastSceneManager.hit(_manager, uid, out hit, ref id);
            }

            if (hit_found) {
                hit.transform = _colliders[id].transform;
                return new RaycastHit[1]{hit};
            }

            return new RaycastHit[0];
        }

        /// <summary>
        /// Largest grid size over all colliders, or 0 with none; for example, sizes 0.05 and 0.2
        /// give 0.2.
        /// </summary>
        public float  estimateResolution()
        {
            float grid_size = 0.0f;
            if(_colliders == null) {
                _colliders = new Dictionary<int, OctopclTreeCollider>();
            }

            foreach(KeyValuePair<int, OctopclTreeCollider> it in _colliders) {
               grid_size = System.Math.Max(grid_size, GeometryUtils.getGridSize(it.Value.gameObject));
            }

            return grid_size;
        }

        /// <summary>
        /// Removes every registered UID from the native scene, restarting the server around each
        /// removal while it runs, then empties the map.
        /// </summary>
        public void    cleanColliders()
        {
            if(_colliders == null) {
                _colliders = new Dictionary<int, OctopclTreeCollider>();
            }

            foreach(KeyValuePair<int, OctopclTreeCollider> it in _colliders) {
                if (!synchrone ()) 
                {
                    this.StopServer();
                    RaycastScene.remove_octree(_scene, it.Key);
                    this.StartServer();
                }
                else 
                {
                    RaycastScene.remove_octree(_scene, it.Key);
                }
            }

            _colliders.Clear();
        }

        protected void import()
        {
            foreach(KeyValuePair<int, OctopclTreeCollider> it in _colliders) {
                importPointCloud(it.Key, it.Value.gameObject);
            }
        }

        public void  addCollider(OctopclTreeCollider collider)
        {
            Init();

            if(_colliders == null) {
                _colliders = new Dictionary<int, OctopclTreeCollider>();
            }

            // Invalid colliders and UIDs already registered are ignored.
            if(collider.Valid() && !_colliders.ContainsKey(collider.PointCloudUID())) {
                if (!synchrone ()) {
                    this.StopServer();
                    _colliders.Add(collider.PointCloudUID(), collider);

                    importPointCloud(collider.PointCloudUID(), collider.gameObject);
                    this.StartServer();

                } else {
                    _colliders.Add(collider.PointCloudUID(), collider);

                    importPointCloud(collider.PointCloudUID(), collider.gameObject);
                }
            }
        }

        public void      removeCollider(OctopclTreeCollider collider)
        {
            Init();

            if(_colliders == null) {
                _colliders = new Dictionary<int, OctopclTreeCollider>();
            }

            if(collider.Valid() && _colliders.ContainsKey(collider.PointCloudUID())) {
                if (!synchrone ()) {
                    this.StopServer();
                    _colliders.Remove(collider.PointCloudUID());
                    removePointCloud(collider.PointCloudUID());
                    this.StartServer();

                } else {
                    _colliders.Remove(collider.PointCloudUID());
                    removePointCloud(collider.PointCloudUID());
                }
            }
        }

        /// <summary>
        /// Components are checked in order and the first match wins. A local OctopclTree is
        /// exported and added by its manager handle. Next comes an OctopclTreeWan with its path,
        /// end point and realm, then an OctopclTreeServer by path. Returns false if the object is
        /// null, no component matches, or the filename check fails.
        /// </summary>
        private bool     importPointCloud(int uid, GameObject pointcloud) 
        {
            if(pointcloud == null) {
                return false;
            }

            OctopclTree sctree = pointcloud.GetComponent<OctopclTree>();
            if(sctree != null) {
                sctree.ExportAll();
                RaycastScene.add_octree(_scene, uid, sctree.Manager);
                return true;
            }

            OctopclTreeWan wctree = pointcloud.GetComponent<OctopclTreeWan>();
            if(wctree != null && wctree.CheckFilename()) {
                RaycastScene.add_octree_wan(_scene, uid, wctree.filePath, wctree.endPoint, wctree.realm);
                return true;
            }

            OctopclTreeServer svrctree = pointcloud.GetComponent<OctopclTreeServer>();
            if(svrctree != null && svrctree.CheckFilename()) {
                RaycastScene.add_octree_server(_scene, uid, svrctree.filePath);
                return true;
            }

            return false;
        }


        private bool    removePointCloud(int uid)
        {
            RaycastScene.remove_octree(_scene, uid);
            return true;
        }

        // Use this for initialization
        void Start ()
        {
            Init();
            // Replaces the map with every collider found in the scene; when UIDs repeat, the first
            // one found is kept.
            _colliders = new Dictionary<int, OctopclTreeCollider>();
            OctopclTreeCollider[] colliders = FindObjectsOfType<OctopclTreeCollider>();
            foreach(OctopclTreeCollider it in colliders) {
                if (it.Valid() && !_colliders.ContainsKey(it.PointCloudUID())) {
                    _colliders.Add(it.PointCloudUID(), it);
                }
            }

            // Sets the resolution directly on the scene before the colliders are imported into it.
            RaycastScene.set_resolution(_scene, resolution);

            import();
        }

        // Update is called once per frame
        void Update () {
            // In server mode the manager processes the queued rays once per frame.
            if (!synchrone ()) {
                RaycastSceneManager.raycast(_manager);
            }
        }
    }
}
