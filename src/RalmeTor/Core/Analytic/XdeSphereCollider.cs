using UnityEngine;
using System.Linq;

namespace RalmeTor.Core.Analytic
{
    /// <summary>Sphere collider object. This object will generate the collider as a sphere unincludable.</summary>
    /// <remarks>This object will built a collider 3d object , based on the mesh of a sphere in the origin of the object it is reference at and a certain radius</remarks>
    [AddComponentMenu("XDE/Analytic Objects/Sphere Collider")]
    [RequireComponent(typeof(XdeMeshCollider), typeof(MeshFilter))]
    public class XdeSphereCollider : MonoBehaviour
    {
        /// <summary>Radius of the sphere</summary>
        public float radius = 1f;

        /// <summary> When the component is reset in the editor this module is called </summary>
        private void Reset()
        {
            Build();
        }

        /// <summary>Build the mesh when the scene starts again in play mode </summary>
        private void Awake()
        {
            var scollider = GetComponent(typeof(XdeMeshCollider)) as XdeMeshCollider;
            // The collider is rebuilt only when no mesh is assigned yet, so an existing
            // configuration is kept.
            if (scollider != null && scollider.mesh == null)
            {
                Build();
            }
        }

        /// <summary> The mesh is created at start </summary>
        private void Start()
        {
            BuildMesh();
        }

        /// <summary> Build the single vertex mesh and the collider from it </summary>
        public void Build()
        {
            BuildMesh();
            BuildCollider();
        }

        /// <summary> Build the mesh with only one vertice because the sphere's scale is controlled by the collider component itself </summary>
        private void BuildMesh()
        {
            var meshFilter = GetComponent(typeof(MeshFilter)) as MeshFilter;
            // A new Mesh is created only when none exists. Otherwise the existing shared mesh is
            // overwritten in place, which affects every user of that shared mesh.
            if (meshFilter.sharedMesh == null)
                meshFilter.sharedMesh = new Mesh();
            Vector3[] vertices = new Vector3[1];
            vertices[0] = new Vector3(0, 0, 0);// the vertex is represented by the origin of the local coordiantes of the object.
            meshFilter.sharedMesh.vertices = vertices;
            Vector3[] normals = new Vector3[1];
            normals[0] = new Vector3(0, 1, 0); // for the graphic it can be used any possible point. Thus it is cetered at the ext north of the sphere
            meshFilter.sharedMesh.normals = normals;

            meshFilter.sharedMesh.subMeshCount = 1;
            int[] indices = Enumerable.Range(0, vertices.Length).ToArray();
            // A single index with Points topology. No triangles exist, so any triangle-based
            // processing has nothing to act on.
            meshFilter.sharedMesh.SetIndices(indices, MeshTopology.Points, 0);

            meshFilter.sharedMesh.RecalculateBounds();
        }

        /// <summary> Add a collider from the built mesh </summary>
        private void BuildCollider()
        {
            var meshCollider = GetComponent(typeof(XdeMeshCollider)) as XdeMeshCollider;
            meshCollider.dilation = radius; // compute the dilation from the radius
            // All clean-up passes are disabled. A one-point mesh has no triangles or edges to
            // clean, and removing isolated vertices could leave it empty.
            meshCollider.removeDuplicatedTriangles = false;
            meshCollider.removeDuplicatedVertices = false;
            meshCollider.removeFlatTriangles = false;
            meshCollider.removeIsolatedVertices = false;
            meshCollider.removeZeroLengthEdges = false;
            var meshFilter = GetComponent(typeof(MeshFilter)) as MeshFilter;
            // The mesh is assigned last, after dilation and the flags are set.
            meshCollider.mesh = meshFilter.sharedMesh; //get the mesh
        }

    }

}
