using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace RalmeTor.Core.Analytic
{
    /// <summary>It describes the mesh of the Torus with major oand minor radius</summary>
    /// <remarks>This class allows to control for the mesh build the angular interval to build the entire mesh but one can see a subset of the same mesh. In addition it controls the closuring at start and end and faces as well</remarks>
    [AddComponentMenu("XDE/Analytic Objects/Torus")]
    [ExecuteAlways]
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class Torus : AnalyticObject
    {
        /// <summary> major radius </summary>
        public float majorRadius = 1f;
        /// <summary> minor radius </summary>
        public float minorRadius = 0.1f;
        /// <summary> angle to begin the section of torus in degrees</summary>
        public float startAngle = 0f;
        /// <summary> angle to close the section of torus in degrees</summary>
        public float endAngle = 90f;
        /// <summary> number of divisions in the vertical plane </summary>
        public int n = 32;
        /// <summary> when false, the two ends of the section are capped</summary>
        public bool closed = false;

        /// <summary> it makes the mesh in editor mode </summary>
        private void Reset()
        {
            ComputeMesh();
        }

        /// <summary> It recomputes the mesh cause there is different play mode from the editor one </summary>
        private void Awake()
        {
            ComputeMesh();
            var scollider = GetComponent(typeof(XdeMeshCollider)) as XdeMeshCollider;
            if (scollider != null && scollider.mesh == null)
            {
                FixCollider();
            }
        }

        /// <summary> it compute the torus web mesh by following a pattern that allow to see a subset of the final mesh by using the startAngle and the endAngle </summary>
        public void ComputeMesh()
        {
            List<Vector3> Vertices = new List<Vector3>();
            List<int> Triangles = new List<int>();

            for (int i = 0; i < n; i++)
            {
                // construct the rings of vertices of the torus
                float Yangle = ((startAngle + (endAngle - startAngle) * i / (n - 1)) / 180) * (float)Math.PI;
                for (int j = 0; j < n; j++)
                {
                    float Zangle = (((float)Math.PI / ((float)n)) * 2) * j;
                    float x = (majorRadius + minorRadius * Mathf.Cos(Zangle)) * Mathf.Cos(Yangle);
                    float z = (majorRadius + minorRadius * Mathf.Cos(Zangle)) * Mathf.Sin(Yangle);
                    float y = minorRadius * Mathf.Sin(Zangle);

                    Vertices.Add(new Vector3(x, y, z));
                }
            }
            // i stops at n-2 so the last ring is not joined back to the first. A full 360-degree
            // sweep therefore leaves a seam of duplicated vertices.
            for (int i = 0; i < n - 1; i++)
                {// create the triangles splitting in traingles the faces
                int number = i * n;
                for (int j = 0; j < n; j++)
                {
                    int j_plus = ((j + 1) % n);

                    Triangles.Add(number + j);
                    Triangles.Add(number + j_plus);
                    Triangles.Add(number + j + n);

                    Triangles.Add(number + j_plus);
                    Triangles.Add(number + j_plus + n);
                    Triangles.Add(number + j + n);
                }
            }

            // When the torus is not closed, two centre points are appended at startLast and
            // startLast+1. The first ring is fanned to the start centre and the last ring
            // (startLast-n onward) to the end centre, with opposite windings.
            if (!closed)
            { // cut the two faces

                int startLast = Vertices.Count, endLast = startLast+1;
                float Yangle = (startAngle / 180) * (float)Math.PI;
                Vertices.Add(new Vector3(majorRadius * Mathf.Cos(Yangle), 0, majorRadius * Mathf.Sin(Yangle)));
                
                Yangle = (endAngle / 180) * (float)Math.PI;
                Vertices.Add(new Vector3(majorRadius * Mathf.Cos(Yangle), 0, majorRadius * Mathf.Sin(Yangle)));

                for (int i = 0; i < n; i++)
                {
                    Triangles.Add(startLast); 
                    Triangles.Add((i + 1) % n); Triangles.Add(i);
                    
                    Triangles.Add(endLast);
                    Triangles.Add(startLast - n + i); 
                    Triangles.Add(startLast - n + (i + 1) % n);

                }

            }

            SetupMesh(Vertices.ToArray(), Triangles.ToArray());
        }
    }
}
