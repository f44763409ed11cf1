using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalmeTor.Core.Analytic
{
    /// <summary>Class representing an hollow cylinder object. It builds the 3D model as a pipe between the internalRadius and the externalRadius.</summary>
    /// <remarks> The internal circles of the hollow cylinder can be moved away from the lower and the upper side.</remarks>
    [AddComponentMenu("XDE/Analytic Objects/Hollow Cylinder")]
    [ExecuteAlways]
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class HollowCylinder : AnalyticObject
    {
        /// <summary> external radius </summary>
        public float externalRadius = 0.5f;
        /// <summary> internal radius </summary>
        public float internalRadius = 0.4f;
        /// <summary> height </summary>
        public float height = 1f;
        /// <summary> number of subdivisions of the circles </summary>
        public int n = 20;
        /// <summary> the distance of lower vertexes of the hollow cylinder </summary>
        public float lowerHeight;
        /// <summary> the distance of upper vertexes of the hollow cylinder </summary>
        public float upperHeight;

        /// <summary>
        /// it makes the mesh in editor mode
        /// </summary>
        private void Reset()
        {
            ComputeMesh();
        }

        /// <summary>
        /// it makes the mesh again in play mode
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

        /// <summary> Create the list of the vertices for an upper or lower circle of the cilinder </summary>
        /// <param name="radius"> specify the radius of the considered circle ( externalRadius or internalRadius) </param>
        /// <param name="y"> specify the height of the circle</param>
        /// <returns> the list of the vertices' coordinates of the circle </returns>
        private List<Vector3> CreateVertices(float radius, float y)
        {
            // Returns exactly n points evenly spaced around the Y axis, starting on +X. With n = 4
            // the angles are 0, 90, 180 and 270 degrees. If n is zero the list is empty.
            List<Vector3> Vertices = new List<Vector3>();
            for (int i = 0; i < n; i++)
            {
                float Zangle = ((float)System.Math.PI / (n)) * 2 * i;
                float x = radius * Mathf.Cos(Zangle);
                float z = radius * Mathf.Sin(Zangle);
                Vertices.Add(new Vector3(x, y, z));
            }
            return Vertices;
        }

        /// <summary>
        /// Build the surface mesh of the hollow cylinder by four circonferences of vertices (they originate the points of the circles of the cylinders) and triangles with 3 vertices describing the right parts of the figure 
        /// </summary>
        public void ComputeMesh()
        {
            // Vertex layout: [0,n) is the outer bottom ring and [n,2n) the outer top ring. [2n,3n)
            // is the inner lower ring and [3n,4n) the inner upper ring. The triangle indices below
            // rely on this order.
            List<Vector3> Vertices = new List<Vector3>();
            List<int> Triangles = new List<int>();

            Vertices.AddRange(CreateVertices(externalRadius, -(height * 0.5f)));
            Vertices.AddRange(CreateVertices(externalRadius, (height * 0.5f)));

            // The inner rings are pulled inward from the ends by lowerHeight and upperHeight. When
            // both are zero, the inner and outer rings share their heights and the ends become
            // flat annuli.
            Vertices.AddRange(CreateVertices(internalRadius, -(height * 0.5f) + lowerHeight));

            Vertices.AddRange(CreateVertices(internalRadius, (height * 0.5f) - upperHeight));


            // The centre points are appended only when an offset is non-zero. This means their
            // indices shift depending on which offsets are set.
            if (lowerHeight != 0)
            {
                Vertices.Add(new Vector3(0, -(height * 0.5f), 0));
                Vertices.Add(new Vector3(0, -(height * 0.5f) + lowerHeight, 0));
            }

            // If lowerHeight is also non-zero, these two points come after the lower pair at 4n
            // and 4n+1. That is why the upper cap below recomputes its base index.
            if (upperHeight != 0)
            {
                Vertices.Add(new Vector3(0, (height * 0.5f), 0));
                Vertices.Add(new Vector3(0, (height * 0.5f) - upperHeight, 0));
            }


            for (int i = 0; i < n; i++)
            {
                Triangles.Add(i);
                Triangles.Add(i + n);
                // (i + 1) % n wraps the last segment back to vertex 0 so the side closes. With n =
                // 20, segment 19 joins vertex 19 to vertex 0.
                Triangles.Add((i + 1) % n);
                Triangles.Add((i + 1) % n);
                Triangles.Add(i + n);
                Triangles.Add(((i + 1) % n) + n);

                // The inner wall reuses the outer pattern offset by 2n, with the winding reversed
                // so its faces point toward the axis.
                Triangles.Add(n * 2 + i);
                Triangles.Add(n * 2 + (i + 1) % n);
                Triangles.Add(n * 2 + i + n);

                Triangles.Add(n * 2 + ((i + 1) % n) + n);
                Triangles.Add(n * 2 + i + n);
                Triangles.Add(n * 2 + ((i + 1) % n));
                // With no lower offset, the bottom is a flat ring strip joining the outer bottom
                // ring to the inner lower ring.
                if (lowerHeight == 0)
                {
                    Triangles.Add(i);
                    Triangles.Add(((i + 1) % n));
                    Triangles.Add(n * 2 + i);
                    Triangles.Add(n * 2 + ((i + 1) % n));

                    Triangles.Add(n * 2 + i);
                    Triangles.Add(((i + 1) % n));
                }
                else
                {
                    Triangles.Add(i);
                    Triangles.Add(((i + 1) % n));
                    // Index 4n is the bottom centre point and 4n+1 is the lower inner centre. Both
                    // exist only because lowerHeight != 0 appended them.
                    Triangles.Add(n * 4);
                    Triangles.Add(n * 2 + i);
                    Triangles.Add(n * 4 + 1);
                    Triangles.Add(n * 2 + ((i + 1) % n));
                }

                if (upperHeight == 0)
                {
                    Triangles.Add(n + i);
                    Triangles.Add((3 * n) + i);
                    Triangles.Add(((i + 1) % n) + n);
                    Triangles.Add(((i + 1) % n) + (3 * n));

                    Triangles.Add(((i + 1) % n) + n);
                    Triangles.Add(3 * n + i);
                }
                else
                {
                    // The upper centre pair starts at 4n, or at 4n+2 when the lower pair was added
                    // first. With n = 20 and both offsets set, it starts at 82.
                    int numberOfExistingVertices = 4 * n;
                    if (lowerHeight != 0)
                    {
                        numberOfExistingVertices += 2;
                    }

                    Triangles.Add(n + i);
                    Triangles.Add(numberOfExistingVertices);
                    Triangles.Add(((i + 1) % n) + n);
                    Triangles.Add((3 * n) + i);
                    Triangles.Add((3 * n) + ((i + 1) % n));
                    Triangles.Add(numberOfExistingVertices + 1);
                }
            }
            SetupMesh(Vertices.ToArray(), Triangles.ToArray());
        }
    }
}
