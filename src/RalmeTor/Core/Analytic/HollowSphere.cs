using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace RalmeTor.Core.Analytic
{
    /// <summary>It describes an hollow sphere with two different radius for the external and the internal sphere</summary>
    /// <remarks> It builds the mesh with the extRadius, like a normal sphere, and after with intRadius to describe the internal concavity</remarks>
    [AddComponentMenu("XDE/Analytic Objects/Hollow Sphere")]
    [ExecuteAlways]
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class HollowSphere : AnalyticObject
    {
        /// <summary> external radius </summary>
        public float extRadius = 1f;
        /// <summary> internal radius </summary>
        public float intRadius = 0.2f;
        /// <summary> number of rows in the sphere </summary>
        public int n = 20;

        /// <summary>
        /// it makes the mesh in editor mode
        /// </summary>
        private void Reset()
        {
            ComputeMesh();
        }

        /// <summary>
        /// it makes the mesh in play mode
        /// </summary>
        private void Awake()
        {
            ComputeMesh();
            var scollider = GetComponent(typeof(XdeMeshCollider)) as XdeMeshCollider;
            if (scollider != null && scollider.mesh == null)
            {
                FixCollider();
            }
        }

        /// <summary>
        /// Upload the mesh of the two spheres in one combined mesh and setup it
        /// </summary>
        public void ComputeMesh()
        {

            // These initial arrays are replaced by the out parameter. Only the arrays that
            // ComputeSphereMesh returns are used.
            Vector3[] extVertices = new Vector3[1]; // global list of the vectices of the external sphere
            List<int> extTriangles = new List<int>();
            ComputeSphereMesh(extRadius, out extVertices, out extTriangles); // compute the mesh of the external sphere

            Vector3[] intVertices = new Vector3[1]; // global list of the vectices of the internal sphere
            List<int> intTriangles = new List<int>();
            ComputeSphereMesh(intRadius, out intVertices, out intTriangles); // compute the mesh of the internal sphere

            // Combined layout: the outer sphere's vertices come first, then the inner sphere's.
            // With n = 20 each sphere has n*n+2 = 402 vertices, so the inner indices start at 402.
            Vector3[] Vertices = new Vector3[extVertices.Length + intVertices.Length];
            int[] Triangles = new int[extTriangles.Count + intTriangles.Count];

            for (int i = 0; i < extVertices.Length; i++)// combine the vertices of the two objects
            {
                Vertices[i] = extVertices[i];
            }

            for (int i = 0; i < intVertices.Length; i++)
            {
                Vertices[i + extVertices.Length] = intVertices[i];
            }

            // The outer triangles have their second and third indices swapped. Together with the
            // ComputeSphereMesh winding, this makes the outer surface face away from the centre
            // while the inner sphere keeps the opposite orientation.
            for (int i = 0; i < extTriangles.Count / 3; i++)// combine the triangles of the two objects
            {
                Triangles[3 * i] = extTriangles[3 * i];
                Triangles[3 * i + 1] = extTriangles[3 * i + 2]; //change the order of the vertices inside every triangles
                Triangles[3 * i + 2] = extTriangles[3 * i + 1]; //because the mesh of the internal sphere is like a turned inside out mesh of the external sphere so the vertices have to be ordinated in opposed directions of the previous

            }
            // Inner triangles keep their winding unchanged but must be offset by the outer vertex
            // count, or they would reference outer vertices.
            for (int i = 0; i < intTriangles.Count / 3; i++)
            {
                Triangles[extTriangles.Count + 3 * i] = extVertices.Length + intTriangles[3 * i];
                Triangles[extTriangles.Count + 3 * i + 1] = extVertices.Length + intTriangles[3 * i + 1];
                Triangles[extTriangles.Count + 3 * i + 2] = extVertices.Length + intTriangles[3 * i + 2];
            }

            SetupMesh(Vertices, Triangles);
        }

        /// <summary>
        /// Build the mesh of a sphere from the number of vertexes and the radius of the mesh; It elaborates seriess of circonference with vertices and build triangles between the different rows of this sequent circonferences of nodes.
        /// </summary>
        /// <param name="Radius">the radius of the sphere</param>
        /// <param name="vertices"> the sort of circonferences of vertices that have been generated; it will contain also:  the north and the south point of the sphere </param> 
        /// <param name="triangles"> all the triangles built combining the vertices </param>
        private void ComputeSphereMesh(float Radius, out Vector3[] vertices, out List<int> triangles)
        {
            // Layout: index 0 is the south pole, then n rings of n points each from south to
            // north, and the last index is the north pole.
            vertices = new Vector3[n * n + 2]; //creates the vertices

            vertices[0] = new Vector3(0f, -Radius, 0f); // creates the south point of the sphere

            int pos = 1;
            // it creates the rows of vertices
            for (int i = 0; i < n; i++)
            {
                // The latitude splits the half-turn into n+1 steps and skips both ends, so no ring
                // collapses onto a pole. With n = 1 the single ring lies on the equator.
                double Yangle = ((Math.PI / (n + 1)) * (i + 1)) - Math.PI / 2; // compute the angles of the height for the sphere
                for (int j = 0; j < n; j++)
                {
                    double Zangle = ((2 * Math.PI) / (n)) * j;   // compute the angles in plane x*z for the sphere
                    double x = (Radius * Math.Cos(Zangle) * Math.Cos(Yangle));
                    double z = (Radius * Math.Sin(Zangle) * Math.Cos(Yangle));
                    double y = (Radius * Math.Sin(Yangle));

                    vertices[pos] = new Vector3((float)x, (float)y, (float)z);
                    pos++;
                }
            }

            vertices[pos] = new Vector3(0f, Radius, 0f); // creates the north point of the sphere

            triangles = new List<int>();

            // The value is held as a double but is always an integer index, so it is cast back
            // when used.
            double upperArc = 0;

            // A fan from the south pole to the first ring. The final triangle below closes the
            // wrap from ring vertex n back to vertex 1.
            for (int i = 0; i < n - 1; i++) // creates the triangles that form the spheres
            {
                triangles.Add(0);
                triangles.Add(i + 2);
                triangles.Add(i + 1);
            }

            //close the opened south part
            triangles.Add(0);
            triangles.Add(1);
            triangles.Add(n);

            // Works around the sphere by building triangles between vertices circonferences
            for (int i = 0; i < n - 1; i++)
            {

                for (int j = 0; j < n - 1; j++)
                {
                    // Ring i occupies indices i*n+1 through i*n+n. Each quad joins ring i to ring
                    // i+1 for columns j and j+1.
                    triangles.Add(i * n + 1 + j);
                    triangles.Add(i * n + 2 + j);
                    triangles.Add((i + 1) * n + 2 + j);

                    triangles.Add(i * n + 1 + j);
                    triangles.Add((i + 1) * n + 2 + j);
                    triangles.Add((i + 1) * n + 1 + j);
                }

                // close the "cylinder like mesh" from the last vertices to the first on this row
                triangles.Add(i * n + n);
                triangles.Add(i * n + 1);
                triangles.Add((i + 1) * n + 1);

                triangles.Add(i * n + n);
                triangles.Add((i + 1) * n + 1);
                triangles.Add((i + 1) * n + n);
            }


            // This is the first index of the last ring: the total count minus the north pole minus
            // n. With n = 20 it is 402-1-20 = 381.
            upperArc = vertices.Length - 1 - n;

            // close the superior part of the sphere

            for (int i = 0; i < n - 1; i++)
            {
                triangles.Add((int)(upperArc + i));
                triangles.Add((int)(upperArc + i + 1));
                triangles.Add(vertices.Length - 1);
            }

            // close the "cylinder like mesh" from the last vertices to the first on this row

            triangles.Add((int)(upperArc + n - 1));
            triangles.Add((int)(upperArc));
            triangles.Add(vertices.Length - 1);

        }
    }
}
