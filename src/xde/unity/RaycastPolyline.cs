/*
 * Casts a straight polyline of _polyline_size points along this GameObject's local x axis into the
 * first OctopclRaycastScene found, and draws it as a hidden black line mesh with a red hit marker.
 * UpdatePolyline rebuilds the points in world space from the current transform, and Awake builds
 * both meshes from them. Each frame, Update rebuilds the points, sends them to the scene,
 * collapses every point past the first hit onto the hit point, and rewrites the meshes. Start
 * picks the scene and starts its server.
 */
using UnityEngine;
using cysario.unity;
using RaycastHit = cysario.unity.RaycastHit;
using cysario.unity.octopcl.bindings;

namespace xde.unity
{
    public class RaycastPolyline : MonoBehaviour
    {
        public float max_distance = 10.0f;

        private OctopclRaycastScene _scene;
        private Vector3[] _polyline;
        private GameObject _graph_polyline;
        private GameObject _graph_hit;
        /// <summary>
        /// Must be at least 2: the step divides by _polyline_size - 1, and Awake reads index
        /// _polyline_size - 2.
        /// </summary>
        private int _polyline_size = 5;

        void Awake() 
        {   
            UpdatePolyline();

            // create graph ray            
            _graph_polyline = new GameObject("xde.unity.polyline");
            _graph_polyline.hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy;

            MeshFilter graph_ray_filter = _graph_polyline.AddComponent<MeshFilter>();
            Mesh graph_ray_mesh = new Mesh();
            // vertices
            graph_ray_mesh.vertices = _polyline;
            // mesh topology
            int[] meshLineIndices = new int[2 * (_polyline_size - 1)];
            for(int i=0;i<_polyline_size-1;i++){
                meshLineIndices[2 * i] = i;
                meshLineIndices[2 * i + 1] = i + 1;
            }
            graph_ray_mesh.SetIndices(meshLineIndices, MeshTopology.Lines, 0);
            graph_ray_mesh.RecalculateBounds();
            graph_ray_filter.sharedMesh = graph_ray_mesh;
            // rendering
            MeshRenderer meshRenderer = _graph_polyline.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
            meshRenderer.sharedMaterial.color = new Color(0,0,0);

            // create graph hit
            _graph_hit = new GameObject("xde.unity.hit");
            _graph_hit.hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy;

            MeshFilter graph_hit_filter = _graph_hit.AddComponent<MeshFilter>();
            Mesh graph_hit_mesh = new Mesh();
            // vertices
            Vector3[] graph_hit_vertices = new Vector3[2];
            // lines
            graph_hit_vertices[0] = _polyline[_polyline_size - 1];
            // The initial marker is a unit-length segment from the last point back toward the one
            // before it.
            graph_hit_vertices[1] = _polyline[_polyline_size - 1] + (_polyline[_polyline_size - 2] - _polyline[_polyline_size - 1]).normalized;
            // mesh
            graph_hit_mesh.vertices = graph_hit_vertices;
            // mesh topology
            meshLineIndices = new int[]{0, 1};
            graph_hit_mesh.SetIndices(meshLineIndices, MeshTopology.Lines, 0);
            graph_hit_mesh.RecalculateBounds();
            graph_hit_filter.sharedMesh = graph_hit_mesh;
            // rendering
            meshRenderer = _graph_hit.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
            meshRenderer.sharedMaterial.color = new Color(1,0,0);
        }

        /// <summary>
        /// Points are spaced evenly from local x = 0 to x = max_distance, then converted to world
        /// space. With max_distance 10 and 5 points the step is 2.5, giving local x 0, 2.5, 5, 7.5
        /// and 10.
        /// </summary>
        void UpdatePolyline()
        {
            _polyline = new Vector3[_polyline_size];
            float distance_step = max_distance / (_polyline_size - 1);
            for(int i=0;i<_polyline_size;i++){
                _polyline[i].x = distance_step * i;
                _polyline[i].y = 0.0f;
                _polyline[i].z = 0.0f;
                _polyline[i] = this.transform.TransformPoint(_polyline[i]);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            // find scene
            OctopclRaycastScene[] scenes = FindObjectsOfType<OctopclRaycastScene>();
            if (scenes.Length > 0)
            {
                // Only the first scene returned is used; with none, _scene stays null and Update
                // does nothing.
                _scene = scenes[0];

                _scene.StartServer();
            }
        }

        // Update is called once per frame
        void Update()
        {
            if(_scene == null){
                return;
            }

            UpdatePolyline();

            // The polyline overload sends all points at once; only hits[0] is used below.
            RaycastHit[] hits = _scene.Raycast(this.gameObject.GetInstanceID(), _polyline, max_distance);

            // Without a hit, both marker vertices keep their default Vector3.zero, so the marker
            // collapses to a single point at the world origin.
            Vector3[] graph_hit_vertices = new Vector3[2];
            if (hits.Length > 0)
            {
                float distance_step = max_distance / (_polyline.Length - 1);
                float distance = 0.0f;
                for(int i=0;i<_polyline.Length;i++){
                    // Strict comparison, so a point whose running distance equals hits[0].distance
                    // stays in place. With step 2.5 and a hit at distance 6, the points at 7.5 and
                    // 10 move to the hit point, while those at 0, 2.5 and 5 stay.
                    if(distance > hits[0].distance){
                        _polyline[i] = hits[0].point;
                    }
                    distance += distance_step;
                }

                // graph
                graph_hit_vertices[0] = hits[0].point;
                graph_hit_vertices[1] = hits[0].point + hits[0].normal;
            }
            _graph_polyline.GetComponent<MeshFilter>().sharedMesh.vertices = _polyline;
            // Bounds are recalculated after each vertex change so that culling follows the moved
            // points.
            _graph_polyline.GetComponent<MeshFilter>().sharedMesh.RecalculateBounds();
            _graph_hit.GetComponent<MeshFilter>().sharedMesh.vertices = graph_hit_vertices;
            _graph_hit.GetComponent<MeshFilter>().sharedMesh.RecalculateBounds();
        }
    }
}
