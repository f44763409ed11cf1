/*
 * Every frame, casts one ray from this GameObject's position along its forward axis into the first
 * OctopclRaycastScene found. The result is drawn with two hidden line meshes: black for the ray
 * and red for the hit marker. Start picks the scene and starts its server. Update queries it with
 * this GameObject's instance ID and max_distance as range, then rewrites both meshes' vertices.
 * The helper GameObjects are created at the world origin with identity transforms, so their
 * vertices are world coordinates.
 */
using UnityEngine;
using cysario.unity;
using RaycastHit = cysario.unity.RaycastHit;
using cysario.unity.octopcl.bindings;

namespace xde.unity
{
    public class Raycast : MonoBehaviour
    {
        /// <summary>
        /// Ray length in world units; also where the ray and marker lines end when nothing is hit.
        /// </summary>
        public float max_distance = 10.0f;

        private OctopclRaycastScene _scene;
        private Ray _ray;
        private GameObject _graph_ray;
        private GameObject _graph_hit;

        void Awake() 
        {   
            // create graph ray            
            _graph_ray = new GameObject("xde.unity.ray");
            // DontSave keeps the helper objects out of saved scenes, and HideInHierarchy hides
            // them from the hierarchy window.
            _graph_ray.hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy;

            MeshFilter graph_ray_filter = _graph_ray.AddComponent<MeshFilter>();
            Mesh graph_ray_mesh = new Mesh();
            // vertices
            Vector3[] graph_ray_vertices = new Vector3[2];
            // lines
            graph_ray_vertices[0] = this.transform.position;
            // The initial geometry matches the no-hit case: for position (0,0,0), forward (0,0,1)
            // and max_distance 10, the ray runs to (0,0,10).
            graph_ray_vertices[1] = this.transform.position + this.transform.forward * max_distance;
            // mesh
            graph_ray_mesh.vertices = graph_ray_vertices;
            // mesh topology
            int[] meshLineIndices = new int[]{0, 1};
            graph_ray_mesh.SetIndices(meshLineIndices, MeshTopology.Lines, 0);
            graph_ray_filter.sharedMesh = graph_ray_mesh;
            // rendering
            MeshRenderer meshRenderer = _graph_ray.AddComponent<MeshRenderer>();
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
            graph_hit_vertices[0] = this.transform.position + this.transform.forward * max_distance;
            // The marker starts as a 1-unit segment pointing back from the ray end, in the example
            // above from (0,0,10) to (0,0,9).
            graph_hit_vertices[1] = this.transform.position + this.transform.forward * max_distance - this.transform.forward * 1.0f;
            // mesh
            graph_hit_mesh.vertices = graph_hit_vertices;
            // mesh topology
            meshLineIndices = new int[]{0, 1};
            graph_hit_mesh.SetIndices(meshLineIndices, MeshTopology.Lines, 0);
            graph_hit_filter.sharedMesh = graph_hit_mesh;
            // rendering
            meshRenderer = _graph_hit.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
            meshRenderer.sharedMaterial.color = new Color(1,0,0);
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

        void OnDisable()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if(_scene == null){
                return;
            }

            _ray.origin = this.transform.position;
            _ray.direction = this.transform.forward;

            // The instance ID identifies this caster to the scene; only hits[0] is used below.
            RaycastHit[] hits = _scene.Raycast(this.gameObject.GetInstanceID(), _ray, max_distance);

            Vector3[] graph_ray_vertices = new Vector3[2];
            Vector3[] graph_hit_vertices = new Vector3[2];
            if (hits.Length > 0)
            {
                // graph
                graph_ray_vertices[0] = this.transform.position;
                graph_ray_vertices[1] = hits[0].point;
                graph_hit_vertices[0] = hits[0].point;
                // On a hit, the marker runs from the hit point along hits[0].normal, so its length
                // equals the normal's length.
                graph_hit_vertices[1] = hits[0].point + hits[0].normal;
            }else{
                // graph
                graph_ray_vertices[0] = this.transform.position;
                graph_ray_vertices[1] = this.transform.position + this.transform.forward * max_distance;
                // On a miss, both lines return to the layout Awake builds.
                graph_hit_vertices[0] = this.transform.position + this.transform.forward * max_distance;
                graph_hit_vertices[1] = this.transform.position + this.transform.forward * max_distance - this.transform.forward * 1.0f;
            }
            _graph_ray.GetComponent<MeshFilter>().sharedMesh.vertices = graph_ray_vertices;
            _graph_hit.GetComponent<MeshFilter>().sharedMesh.vertices = graph_hit_vertices;
        }
    }
}
