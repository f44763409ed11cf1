/*
 * Turns a game object into a sphere collider by giving an XdeMeshCollider a one-point mesh dilated
 * by the radius. The execution order of -10 runs Awake before scripts with the default order.
 */
using UnityEngine;

namespace RalmeTor.Core
{
    [DefaultExecutionOrder(-10)]
    public class XdeSphere : MonoBehaviour
    {
        /// <summary>
        /// The radius of the sphere (m).
        /// </summary>
        public float radius = 0.5f;

        void CreateSphere()
        {
            MeshFilter mf = gameObject.AddComponent<MeshFilter>();
            Mesh m = new Mesh();
            mf.sharedMesh = m;
            Vector3[] vertices = new Vector3[] { Vector3.zero };
            m.vertices = vertices;
            // A single index 0 refers to the lone vertex, drawn as a point.
            int[] indices = new int[1];
            m.SetIndices(indices, MeshTopology.Points, 0);
            m.bounds = new Bounds(Vector3.zero, radius * Vector3.one);

            XdeMeshCollider col = gameObject.AddComponent<XdeMeshCollider>();
            col.dilation = radius;
            col.mesh = m;
        }

        void Awake()
        {
            CreateSphere();
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, radius);
        }
    }
}
