/*
 * Builds a conical tube. Its outer and inner walls run between rings at y=0 and rings at y=height
 * shifted along x by shift, with flat rings joining the walls at each end. Vertices come in four
 * rings of n: outer bottom (0..n-1), outer top (n..2n-1), inner bottom (2n..3n-1) and inner top
 * (3n..4n-1). A positive bottomThickness or topThickness adds a centre vertex and a fan over that
 * end's opening; only the sign of these fields is read. Reset and Awake regenerate the mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core.Analytic
{
[RequireComponent(typeof(MeshFilter),typeof(MeshRenderer))]
[ExecuteAlways]
[AddComponentMenu("XDE/Analytic Objects/Hollow Cone")]
public class HollowCone: AnalyticObject
{
    public float bottomRadius = 0.5f;
    public float topRadius    = 0.3f;
    public float height       = 1.0f;
    public float shift        = 0.0f;
    public int   n            = 20;
    public float bottomThickness = 0.0f;
    public float internalBottomRadius = 0.4f;
    public float topThickness    = 0.0f;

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
        List<Vector3> vertices = new List<Vector3>();

        // add the external bottom base points    
        for (int i = 0; i < n; i++) 
        { 
            // With n=20 consecutive points are 18° apart, and i stops at n-1 so no point repeats.
            float angle   = Mathf.PI * 2.0f / n * i; 
            float x  = bottomRadius * (float)System.Math.Cos(angle);
            float z  = bottomRadius * (float)System.Math.Sin(angle);
        
            vertices.Add(new Vector3(x, 0.0f, z)); 
        }   
        // Add the external top base points   
        for (int j = 0; j < n; j++) 
        { 
            double angle  = System.Math.PI * 2 / n * j; 
            double x = shift + topRadius * System.Math.Cos(angle);
            double z = topRadius * System.Math.Sin(angle);
            vertices.Add(new Vector3((float)x, height, (float)z)); 
        }   
        // add the internal bottom base points    
        for (int i = 0; i < n; i++) 
        { 
            float angle   = Mathf.PI * 2.0f / n * i; 
            float x  = internalBottomRadius * (float)System.Math.Cos(angle);
            float z  = internalBottomRadius * (float)System.Math.Sin(angle);
        
            vertices.Add(new Vector3(x, 0.0f, z)); 
        }   
        // Add the internal top base points   
        double upInternalRadius = topRadius + (internalBottomRadius-bottomRadius); 
        for (int j = 0; j < n; j++) 
        { 
            double angle  = System.Math.PI * 2 / n * j; 
            double x = shift + upInternalRadius * System.Math.Cos(angle);
            double z = upInternalRadius * System.Math.Sin(angle);
            vertices.Add(new Vector3((float)x, height, (float)z)); 
        }   
        // setup triangles
        List<int> triangles = new List<int>();
        // Outer wall quads join bottom i, i+1 to top n+i, n+i+1.
        for (int i = 0; i < n - 1; i++) 
        { 
            triangles.Add(i); 
            triangles.Add(n+i); 
            triangles.Add(i + 1); 
            triangles.Add(i + 1); 
            triangles.Add(n+i); 
            triangles.Add(n+i+1); 
        }
        // This closes the outer wall from the last column n-1 back to column 0.
        triangles.Add(n-1); 
        triangles.Add(n-1+n); 
        triangles.Add(0); 
        triangles.Add(0); 
        triangles.Add(n-1+n); 
        triangles.Add(n); 

        // Inner wall quads use rings 2n and 3n with the opposite order from the outer wall, so
        // they face the other way.
        for (int i = 0; i < n - 1; i++) 
        { 
            triangles.Add(2*n+i); 
            triangles.Add(2*n+i+1); 
            triangles.Add(2*n+n+i); 

            triangles.Add(2*n+i+1); 
            triangles.Add(2*n+n+i+1); 
            triangles.Add(2*n+n+i); 
        }
        // This closes the inner wall between columns n-1 and 0.
        triangles.Add(2*n+n-1); 
        triangles.Add(2*n); 
        triangles.Add(2*n+n-1+n); 
        triangles.Add(2*n); 
        triangles.Add(2*n+n); 
        triangles.Add(2*n+n-1+n); 

        // The bottom annulus joins outer ring point i to inner ring point 2n+i.
        for (int i = 0; i < n - 1; i++) 
        { 
            triangles.Add(i); 
            triangles.Add(i+1); 
            triangles.Add(i+1+2*n); 

            triangles.Add(i+2*n); 
            triangles.Add(i); 
            triangles.Add(i+1+2*n); 
        }
        // This closes the bottom annulus between columns n-1 and 0.
        triangles.Add(n-1); 
        triangles.Add(0); 
        triangles.Add(2*n); 

        triangles.Add(n-1+2*n); 
        triangles.Add(n-1); 
        triangles.Add(2*n); 

        // The top annulus joins outer top n+i to inner top 3n+i, ordered opposite to the bottom
        // annulus.
        for (int i = 0; i < n - 1; i++) 
        { 
            triangles.Add(n+i); 
            triangles.Add(n+i+1+2*n); 
            triangles.Add(n+i+1); 

            triangles.Add(n+i+2*n); 
            triangles.Add(n+i+1+2*n); 
            triangles.Add(n+i); 
        }
        // This closes the top annulus between columns n-1 and 0.
        triangles.Add(n+n-1); 
        triangles.Add(n+2*n); 
        triangles.Add(n); 

        triangles.Add(n+n-1+2*n); 
        triangles.Add(n+2*n); 
        triangles.Add(n+n-1); 

        // The fan runs over the ring starting at index 2n, the inner bottom ring, around a centre
        // at the origin added after all ring points.
        if(bottomThickness>0)
        {
            int center_bottom = vertices.Count;
            vertices.Add(new Vector3(0.0f,0.0f,0.0f));    
            int offset_ext_down_points = 2*n;
            for (int i=offset_ext_down_points;i<offset_ext_down_points+n;i++)
            {
                int i1 = i;
                // 2n is a multiple of n, so (i+1)%n gives the next ring position. With n=20, i=59
                // yields 60%20=0 and wraps to index 40.
                int i2 = offset_ext_down_points + (i+1)%n;
                triangles.Add(i1);
                triangles.Add(i2);
                triangles.Add(center_bottom);
            }
        }

        // The top fan uses the ring from 3n around a centre at (shift, height, 0), in reverse
        // order to the bottom fan.
        if(topThickness > 0)
        {
            int center_top = vertices.Count;
            vertices.Add(new Vector3(shift,height,0.0f));    
            int offset_ext_top_points = 3*n;
            for (int i=offset_ext_top_points;i<offset_ext_top_points+n;i++)
            {
                int i1 = i;
                // 3n is also a multiple of n, so the same modulo wrap returns to index 3n after
                // the last point.
                int i2 = offset_ext_top_points + (i+1)%n;
                triangles.Add(i2);
                triangles.Add(i1);
                triangles.Add(center_top);
            }
        }

        SetupMesh(vertices.ToArray(), triangles.ToArray());
    }


}
}
