/*
 * Builds a box mesh centred on the local origin from sizeX, sizeY and sizeZ. The mesh is rebuilt
 * on Reset and on Awake, and Awake also assigns it to an XdeMeshCollider that has no mesh yet.
 */
using UnityEngine;

namespace RalmeTor.Core.Analytic
{
[RequireComponent(typeof(MeshFilter),typeof(MeshRenderer))]
[ExecuteAlways]
[AddComponentMenu("XDE/Analytic Objects/Box")]
public class Box:  AnalyticObject
{
    public float sizeX = 1.0f;
    public float sizeY = 1.0f;
    public float sizeZ = 1.0f;

    void Reset()
    {
        ComputeMesh();
    }
    
    void Awake()
    {
        ComputeMesh();
        XdeMeshCollider col = this.GetComponent(typeof(XdeMeshCollider)) as XdeMeshCollider;
        if(col!=null && col.mesh==null)
        {
            FixCollider();
        }
    }

    public void ComputeMesh()    
    {
        // These are half extents: the default size of 1 puts corners at ±0.5 on each axis.
        float hx = sizeX * 0.5f;
        float hy = sizeY * 0.5f;
        float hz = sizeZ * 0.5f;

        // Corners 0–3 lie on the -z face and 4–7 on the +z face, each going (-x,-y), (+x,-y),
        // (+x,+y), (-x,+y).
        Vector3[] vertices = 
        {
            new Vector3(-hx,-hy,-hz),
            new Vector3(+hx,-hy,-hz),
            new Vector3(+hx, +hy,-hz),
            new Vector3(-hx, +hy,-hz),
            new Vector3(-hx, -hy,+hz),
            new Vector3(+hx, -hy,+hz),
            new Vector3(+hx, +hy,+hz),
            new Vector3(-hx, +hy,+hz)
         };

         // There are two triangles per face over only eight shared vertices, so the normals
         // recalculated in SetupMesh are averaged across adjacent faces rather than flat.
         int[] triangles = 
         {
             0, 2, 1, 0, 3, 2, // back
             4, 5, 6, 4, 6, 7, // front
             0, 1, 4, 1, 5, 4, 
             2, 3, 7, 2, 7, 6,
             0, 4, 3, 3, 4, 7,
             1, 2, 5, 2, 6, 5
         };

        SetupMesh(vertices, triangles);

    }
}
}
