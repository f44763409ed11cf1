/*
 * Procedural shape components use these helpers. SetupMesh refills the MeshFilter's shared mesh in
 * place from vertex and index arrays, creating that mesh only when none is assigned. FixCollider
 * then points an XdeMeshCollider at the same mesh object.
 */
using UnityEngine;

namespace RalmeTor.Core.Analytic
{
[DisallowMultipleComponent]
[AddComponentMenu("")]
public class AnalyticObject: MonoBehaviour
{
    protected void SetupMesh(Vector3[] vertices, int[] triangles)
    {
        MeshFilter mf = this.GetComponent(typeof(MeshFilter)) as MeshFilter;
        if(mf.sharedMesh==null)
        {
            mf.sharedMesh = new Mesh();
        }
        // Clearing first drops the old triangles, so they cannot index past a shorter new vertex
        // array.
        mf.sharedMesh.Clear();
        // Commit some new vertices
        mf.sharedMesh.vertices = vertices;
        // Then some new triangles
        mf.sharedMesh.triangles = triangles;
        // And recalculate normals & bounds
        mf.sharedMesh.RecalculateBounds();
        mf.sharedMesh.RecalculateNormals();
    }

    protected void FixCollider()
    {
        XdeMeshCollider col = this.GetComponent(typeof(XdeMeshCollider)) as XdeMeshCollider;
        MeshFilter mf = this.GetComponent(typeof(MeshFilter)) as MeshFilter;
        col.mesh = mf.sharedMesh;
    }
}
}
