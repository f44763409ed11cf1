/*
 * Builds a box hollowed by an inner box that is inset by per-side thicknesses. That gives 16
 * vertices: 0–7 are the outer corners and 8–15 the inner corners in the same order. The x and z
 * thicknesses must be positive, or an error is logged and the mesh is left as it was. Negative y
 * thicknesses are clamped to zero. Which y walls exist selects one of three triangle lists. The
 * mesh is rebuilt on Reset and Awake, and an XdeMeshCollider without a mesh is pointed at it.
 */
using UnityEngine;

namespace RalmeTor.Core.Analytic
{
[RequireComponent(typeof(MeshFilter),typeof(MeshRenderer))]
[ExecuteAlways]
[AddComponentMenu("XDE/Analytic Objects/Hollow Box")]
public class HollowBox:  AnalyticObject
{
    public float sizeX = 1.0f;
    public float sizeY = 1.0f;
    public float sizeZ = 1.0f;
    public float zUpThickness   = 0.1f;
    public float zDownThickness = 0.1f;
    public float xUpThickness   = 0.1f;
    public float xDownThickness = 0.1f;
    public float yUpThickness   = 0.0f;
    public float yDownThickness = 0.0f;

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
        float hx = sizeX * 0.5f;
        float hy = sizeY * 0.5f;
        float hz = sizeZ * 0.5f;

        // A non-positive x or z thickness returns before any mesh work, so the previously built
        // mesh stays.
        if(xUpThickness<=0)
        {
            Debug.LogError("xUpThickness must be>0");
            return;
        }
        if(xDownThickness<=0)
        {
            Debug.LogError("xDownThickness must be>0");
            return;
        }
        if(zUpThickness<=0)
        {
            Debug.LogError("zUpThickness must be>0");
            return;
        }
        if(zDownThickness<=0)
        {
            Debug.LogError("zDownThickness must be>0");
            return;
        }
        // The clamp writes back to the public fields, so a negative value set in the inspector
        // becomes 0.
        if(yUpThickness<0)
        {
            yUpThickness = 0;
        }
        if(yDownThickness<0)
        {
            yDownThickness=0;
        }
        // Example inner corner: with sizes 1, x and z thicknesses 0.1 and y thicknesses 0, corner
        // 8 is at (-0.4, -0.5, -0.4), level with the outer bottom.
        Vector3[] vertices = 
        {
            new Vector3(-hx,                        -hy,                       -hz),
            new Vector3(+hx,                        -hy,                       -hz),
            new Vector3(+hx,                        +hy,                       -hz),
            new Vector3(-hx,                        +hy,                       -hz),

            new Vector3(-hx,                        -hy,                       +hz),
            new Vector3(+hx,                        -hy,                       +hz),
            new Vector3(+hx,                        +hy,                       +hz),
            new Vector3(-hx,                        +hy,                       +hz),

            new Vector3(-hx+xDownThickness,        -hy+yDownThickness,       -hz+zDownThickness),
            new Vector3(+hx-xUpThickness,           -hy+yDownThickness,       -hz+zDownThickness),
            new Vector3(+hx-xUpThickness,           +hy-yUpThickness,       -hz+zDownThickness),
            new Vector3(-hx+xDownThickness,        +hy-yUpThickness,       -hz+zDownThickness),

            new Vector3(-hx+xDownThickness,        -hy+yDownThickness,        +hz-zUpThickness),
            new Vector3(+hx-xUpThickness,           -hy+yDownThickness,        +hz-zUpThickness),
            new Vector3(+hx-xUpThickness,           +hy-yUpThickness,        +hz-zUpThickness),
            new Vector3(-hx+xDownThickness,         +hy-yUpThickness,        +hz-zUpThickness)
         };

         //  Here the the 3 main cases: full front and back, open front and char, open front and back.
         // A possible 4th case, close front and open back, may be added.

        if(yUpThickness>0 && yDownThickness>0)
        {
            // With both y walls present only the outer shell's twelve triangles are emitted, the
            // inner corners go unused and the result renders as a plain box.
            int[] triangles = 
            {
                0, 2, 1, 0, 3, 2, // back
                4, 5, 6, 4, 6, 7, // front
                0, 1, 4, 1, 5, 4, // down
                2, 3, 7, 2, 7, 6, // up
                0, 4, 3, 3, 4, 7, 
                1, 2, 5, 2, 6, 5
            };

            SetupMesh(vertices, triangles);
        }

        // After the clamp both y values are at least 0, so these three conditions never overlap.
        // With yUpThickness>0 and yDownThickness==0, none match and SetupMesh is not called.
        if(yUpThickness==0 && yDownThickness>0)
        {
            // The outer top face is dropped. The inner back, front, floor and x walls line the
            // cavity, and the last four pairs join the outer top edge 2,3,7,6 to the inner top
            // edge 10,11,15,14, leaving the top open.
            int[] triangles = 
            {
                0, 2, 1, 0, 3, 2, // back
                4, 5, 6, 4, 6, 7, // front
                0, 1, 4, 1, 5, 4, // down
                0, 4, 3, 3, 4, 7, 
                1, 2, 5, 2, 6, 5,

                8,9,10,   8,10,11,
                12,14,13, 12,15,14,
                8, 12, 9, 9, 12, 13,
                8, 11, 12, 11,15,12,
                9, 13, 10, 10, 13,14,
                2, 3, 10, 10, 3, 11,
                3, 7, 11, 11, 7, 15,
                6, 15, 7, 6, 14, 15,
                6, 2, 10, 6, 10, 14

            };
            SetupMesh(vertices, triangles);
        }

        // Here inner corners 8–11 and 12–15 sit on y=-hy and y=+hy, flush with the outer faces.
        if(yUpThickness==0 && yDownThickness==0)
        {
            // Both outer y faces and the inner floor are omitted. The top rim strips are kept, and
            // the side spars fill the bottom ring between outer 0,1,5,4 and inner 8,9,13,12 in the
            // plane y=-hy.
            int[] triangles = 
            {
                0, 2, 1, 0, 3, 2, // back
                4, 5, 6, 4, 6, 7, 
                0, 4, 3, 3, 4, 7, 
                1, 2, 5, 2, 6, 5,
                8,9,10,   8,10,11,
                12,14,13, 12,15,14,
                8, 11, 12, 11,15,12,
                9, 13, 10, 10, 13,14,
                2, 3, 10, 10, 3, 11,
                3, 7, 11, 11, 7, 15,
                6, 15, 7, 6, 14, 15,
                6, 2, 10, 6, 10, 14,
                // side spars
                0, 1, 9, 9, 8, 0,
                1, 5, 13, 13, 9, 1,
                5, 4, 12, 12, 13, 5,
                4, 0, 8, 8, 12, 4

            };
            SetupMesh(vertices, triangles);
        }
    }
}
}
