/*
 * Builds a closed cylinder centred on the origin along y, with the given radius and height and n
 * points per ring, regenerating it on Reset and Awake. Vertex 0 is the bottom centre, 1..n the
 * bottom ring, n+1 the top centre and n+2..2n+1 the top ring, the two rings matching point for
 * point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core.Analytic
{
[RequireComponent(typeof(MeshFilter),typeof(MeshRenderer))]
[ExecuteAlways]
[AddComponentMenu("XDE/Analytic Objects/Cylinder")]
public class Cylinder: AnalyticObject
{
    public float radius  = 0.5f;
    public float height  = 1.0f;
    public int   n    = 20;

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
        // The array holds two rings plus two centres: n=20 gives 42 vertices.
        Vector3[] vertices = new Vector3[2*n+2]; 

        for (int i = 0; i < n; i++) 
        { 
            double angle   = System.Math.PI * 2.0f / n * i; 
            double x  = radius * System.Math.Cos(angle);
            double z  = radius * System.Math.Sin(angle);
            // Bottom and top points share x and z, so column i joins i+1 to n+2+i.
            vertices[i+1] = new Vector3((float)x,-height/2,(float)z);
            vertices[n+2+i] = new Vector3((float)x,height/2,(float)z);
        }   
        // add the End points points
        vertices[0] = new Vector3(0.0f,-height/2,0.0f);    
        vertices[n+1] = new Vector3(0.0f,height/2,0.0f);    
        
        // setup triangles
        List<int> triangles = new List<int>();
        // Each step emits a lower cap triangle, the upper cap triangle with reversed order, and
        // the two side triangles between columns i and i+1.
        for (int i = 0; i < n - 1; i++) 
        { 
            // lower cap
            triangles.Add(0); 
            triangles.Add(i + 1); 
            triangles.Add(i + 2); 
            // upper cap
            triangles.Add(n+1); 
            triangles.Add(n+3+i); 
            triangles.Add(n+2+i); 
            // faces
            triangles.Add(i+2); 
            triangles.Add(i+1); 
            triangles.Add(n+i+2); 
            triangles.Add(i+2); 
            triangles.Add(n+i+2); 
            triangles.Add(n+i+3); 
        }
        // lower cap
        triangles.Add(0); 
        triangles.Add(n); 
        triangles.Add(1); 
        // upper cap
        triangles.Add(n+1); 
        triangles.Add(n+2); 
        triangles.Add(2*n+1); 
        // faces
        triangles.Add(1);
        triangles.Add(n); 
        triangles.Add(2*n+1);
        triangles.Add(1); 
        triangles.Add(2*n+1); 
        triangles.Add(n+2); 

        SetupMesh(vertices, triangles.ToArray());
    }   
}
}
