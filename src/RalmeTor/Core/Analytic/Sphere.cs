using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace RalmeTor.Core.Analytic
{
    /// <summary> This class describe a base sphere in the way that it build the mesh by following a specific pattern </summary>
    /// <remarks> To build the mesh it replicates closed circonferences for every different height of the sphere </remarks>
    [AddComponentMenu("XDE/Analytic Objects/Sphere")]
    [ExecuteAlways]
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class Sphere : AnalyticObject
    {
        /// <summary> rhe radius of the mesh </summary>
        public float radius = 1f;
        /// <summary> Number of rings of vertexes forming the mesh by circonferences for every row </summary>
        public int n = 20;

        /// <summary> it makes the mesh in editor mode </summary>
        private void Reset()
        {
            ComputeMesh();
        }

        /// <summary> It recompute the mesh cause of the play mode has been set </summary>
        private void Awake()
        {
            ComputeMesh();
            var scollider = GetComponent(typeof(XdeMeshCollider)) as XdeMeshCollider;
            if (scollider != null && scollider.mesh == null)
            {
                FixCollider();
            }
        }

        /// <summary> It describe the procedure to compute the mesh with n rings of circonferences of vertices separated by n lines of triangles with two faces each  </summary>
        public void ComputeMesh()
        {
            // Layout: south pole at 0, then n rings of n points from south to north, then the
            // north pole at n*n+1.
            Vector3[] Vertices = new Vector3[n * n + 2];

            Vertices[0] = new Vector3(0f, -radius, 0f); // creates the south point

            int pos = 1;
            for (int i = 0; i < n; i++)
            {
                // The latitudes skip both poles: (i+1)*PI/(n+1) - PI/2 for i in 0..n-1. With n =
                // 20 the lowest ring sits about 81 degrees below the equator.
                double Yangle = ((Math.PI / (n + 1)) * (i + 1)) - Math.PI / 2; // compute the vertical angle
                for (int j = 0; j < n; j++)
                {
                    double Zangle = (2 * Math.PI / n) * j; // compute the horizontal angle


                    //apply the radius rotating it by the x- and y-axis following the computed angles
                    double x = radius * Math.Cos(Zangle) * Math.Cos(Yangle);
                    double z = radius * Math.Sin(Zangle) * Math.Cos(Yangle);
                    double y = radius * Math.Sin(Yangle);


                    Vertices[pos] = new Vector3((float)x, (float)y, (float)z);
                    pos++;
                }
            }

            Vertices[pos] = new Vector3(0f, radius, 0f);// creates the north point

            List<int> Triangles = new List<int>();

           // creates the triangles that form the spheres
            for (int i = 0; i < n - 1; i++)
            {
                // The winding here is the reverse of HollowSphere.ComputeSphereMesh, so the faces
                // point outward without needing an index swap.
                Triangles.Add(0);
                Triangles.Add(i + 1);
                Triangles.Add(i + 2);
            }

            // This closes the south fan from the last vertex of the first ring (index n) back to
            // its first vertex (index 1).
            Triangles.Add(0);
            Triangles.Add(n);
            Triangles.Add(1);

           // Works around the sphere by building triangles between vertices circonferences
            for (int i = 0; i < n - 1; i++)
            {

                for (int j = 0; j < n - 1; j++)
                {
                    Triangles.Add(i * n + 1 + j);
                    Triangles.Add((i + 1) * n + 2 + j);
                    Triangles.Add(i * n + 2 + j);

                    Triangles.Add(i * n + 1 + j);
                    Triangles.Add((i + 1) * n + 1 + j);
                    Triangles.Add((i + 1) * n + 2 + j);
                }

                // close the "cylinder like mesh" from the last vertices to the first on this row
                Triangles.Add(i * n + n);
                Triangles.Add((i + 1) * n + 1);
                Triangles.Add(i * n + 1);

                Triangles.Add(i * n + n);
                Triangles.Add((i + 1) * n + n);
                Triangles.Add((i + 1) * n + 1);
            }


            // The first index of the northernmost ring. With n = 20 it is 402-1-20 = 381.
            int upperArc = Vertices.Length - 1 - n;

            // close the superior part of the sphere

            for (int i = 0; i < n - 1; i++)
            {
                Triangles.Add(upperArc + i);
                Triangles.Add(Vertices.Length - 1);
                Triangles.Add(upperArc + i + 1);
            }

            // close the "cylinder like mesh" from the last vertices to the first on this row
            Triangles.Add(upperArc + n - 1);
            Triangles.Add(Vertices.Length - 1);
            Triangles.Add(upperArc);

            SetupMesh(Vertices, Triangles.ToArray());
        }
    }
}
