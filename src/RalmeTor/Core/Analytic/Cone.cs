/*
 * Builds a cone or frustum mesh around the local y axis. A bottom ring of n points at y=0 has
 * radius bottomRadius. Above it sits either a top ring of radius topRadius at y=height, offset
 * along x by shift, or a single apex when topRadius is not positive. Vertex 0 is the bottom
 * centre, 1..n the bottom ring, n+1 the top point and n+2..2n+1 the top ring. Reset and Awake
 * regenerate the mesh, and Awake hands it to a collider that lacks one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core.Analytic
{
[RequireComponent(typeof(MeshFilter),typeof(MeshRenderer))]
[ExecuteAlways]
[AddComponentMenu("XDE/Analytic Objects/Cone")]
public class Cone: AnalyticObject
{
    public float bottomRadius = 0.5f;
    public float topRadius    = 0.3f;
    public float height       = 1.0f;
    public float shift        = 0.0f;
    public int   n            = 20;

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
        // Index 0 is the centre of the bottom cap fan.
        vertices.Add(new Vector3(0.0f,0.0f,0.0f));    
        
        // add the bottom base points    
        for (int i = 0; i < n; i++) 
        { 
            // With n=20 the points are 18° apart; i stops at n-1, so the first point is not
            // duplicated at the end.
            float angle   = Mathf.PI * 2.0f / n * i; 
            float x  = bottomRadius * (float)System.Math.Cos(angle);
            float z  = bottomRadius * (float)System.Math.Sin(angle);
        
            vertices.Add(new Vector3(x, 0.0f, z)); 
        }   
        // add the up point
        vertices.Add(new Vector3(shift, height, 0.0f)); 
        // Add top base points   
        if(topRadius>0)
        {
            // The top ring lands at indices n+2..2n+1, right after the top point n+1 added above.
            for (int j = 0; j < n; j++) 
            { 
                double angle  = System.Math.PI * 2 / n * j; 
                double x = shift + topRadius * System.Math.Cos(angle);
                double z = topRadius * System.Math.Sin(angle);
               	vertices.Add(new Vector3((float)x, height, (float)z)); 
            }   
        }
        // setup triangles
        List<int> triangles = new List<int>();
        // The bottom cap is a fan from centre 0 across consecutive ring points i+1 and i+2.
        for (int i = 0; i < n - 1; i++) 
        { 
            triangles.Add(0); 
            triangles.Add(i + 1); 
            triangles.Add(i + 2); 
        }
        // This closing fan triangle wraps from the last bottom point n back to point 1.
        triangles.Add(0); 
        triangles.Add(n); 
        triangles.Add(1); 
        if(topRadius>0)
        {
            // Each side quad joins bottom points i+1, i+2 to top points n+2+i, n+3+i (written
            // n+1+i+1 and n+1+i+2) as two triangles.
            for (int i = 0; i < n - 1; i++) 
            { 
                triangles.Add(i+1); 
                triangles.Add(n+1+i+1); 
                triangles.Add(i+2);

                triangles.Add(i+2); 
                triangles.Add(n+1+i+1); 
                triangles.Add(n+1+i+2);
            }
        
            // These close the side between bottom points n, 1 and top points 2n+1, n+2.
            triangles.Add(1);   
            triangles.Add(n);   
            triangles.Add(n+2);
                
            triangles.Add(n+2);   
            triangles.Add(n);   
            triangles.Add(n+1+n);

            // The top cap fans around n+1 with the order opposite to the bottom fan, so the two
            // caps face opposite ways.
            for (int i = 0; i < n - 1; i++) 
            { 
                triangles.Add(n+1); 
                triangles.Add(n+1+i+2); 
                triangles.Add(n+1+i+1); 
            }

            triangles.Add(n+2); 
            triangles.Add(2*n+1); 
            triangles.Add(n+1); 
        }
        else
        {
            // setup top
            for (int i = 0; i < n - 1; i++) 
            { 
                // In the apex case each side triangle rises from bottom points i+1, i+2 to the
                // single point n+1.
                triangles.Add(i+1); 
                triangles.Add(n+1); 
                triangles.Add(i+2); 
            }
        
            // This closes the apex fan from bottom point n back to point 1.
            triangles.Add(n); 
            triangles.Add(n+1); 
            triangles.Add(1); 
        }

        SetupMesh(vertices.ToArray(), triangles.ToArray());
    }   
}
}
