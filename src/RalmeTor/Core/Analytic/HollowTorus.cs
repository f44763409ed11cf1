using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace RalmeTor.Core.Analytic
{
    /// <summary> It describe the mesh of a hollow torus, where the mesh is a circular rotation around a cylindric axes</summary>
    /// <remarks> It has inner and exter ecirconferences that have different radius. The generation is controlled by three different radius:the major and two minor radius, one for the inwards part and one for the external part</remarks>
    [AddComponentMenu("XDE/Analytic Objects/Hollow Torus")]
    [ExecuteAlways]
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class HollowTorus : AnalyticObject
    {
        /// <summary> major radius </summary>
        public float majorRadius = 1f;
        /// <summary> external minor radius </summary>
        public float minorRadius = 0.1f;
        /// <summary> internal minor radius</summary>
        public float internalMinorRadius = 0.08f;
        /// <summary> angle to begin the section of torus in degrees</summary>
        public float startAngle = 0f;
        /// <summary> angle to close the section of torus in degrees</summary>
        public float endAngle = 90f;
        /// <summary> number of divisions in the vertical plane </summary>
        public int n = 32;
        /// <summary> the section is closed at start when this value is greater than zero</summary>
        public float startDepth;
        /// <summary> the section is closed at the end when this value is greater than zero</summary>
        public float endDepth;
        /// <summary>
        /// This field is never read in this class. The caps depend on startDepth and endDepth
        /// instead.
        /// </summary>
        public bool closed = false;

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

        /// <summary> it constructs the mesh by the startAngle and endAngle </summary>
        public void ComputeMesh()
        {
            List<Vector3> Vertices = new List<Vector3>();
            List<int> Triangles = new List<int>();

            for (int i = 0; i < n; i++)
            {
                // draws the external parts with n^2 points splitted in circonferences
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

            // The inner shell repeats the outer grid using internalMinorRadius. Its vertices start
            // at index n*n.
            for (int i = 0; i < n; i++)
            {
                // draws the internal parts with n^2 points splitted in circonferences
                float Yangle = ((startAngle + (endAngle - startAngle) * i / (n - 1)) / 180) * (float)Math.PI;
                for (int j = 0; j < n; j++)
                {
                    float Zangle = (((float)Math.PI / ((float)n)) * 2) * j;
                    float x = (majorRadius + internalMinorRadius * Mathf.Cos(Zangle)) * Mathf.Cos(Yangle);
                    float z = (majorRadius + internalMinorRadius * Mathf.Cos(Zangle)) * Mathf.Sin(Yangle);
                    float y = internalMinorRadius * Mathf.Sin(Zangle);
                    Vertices.Add(new Vector3(x, y, z));
                }
            }
            //Add all the external triangles
            for (int i = 0; i < n - 1; i++)
            {
                int number = i * n;
                // j wraps around the tube cross-section, while i only runs to n-2 because the
                // sweep between startAngle and endAngle is not joined end to end.
                for (int j = 0; j < n ; j++)
                {
                    int j_plus_one=((j + 1) % n);

                    Triangles.Add(number + j);
                    Triangles.Add(number + j_plus_one);
                    Triangles.Add(number + j + n);

                    Triangles.Add(number + j_plus_one);
                    Triangles.Add(number + j_plus_one + n);
                    Triangles.Add(number + j + n);
                }
            }


            // add the internal faces of the torus
            for (int i = 0; i < n - 1; i++)
            {
                int number = i * n;
                for (int j = 0; j < n; j++)
                {
                    int j_plus_one=((j + 1) % n);

                    // The inner faces reverse the outer winding so they face into the hollow.
                    Triangles.Add(n * n + number + j);
                    Triangles.Add(n * n + number + j + n);
                    Triangles.Add(n * n + number + j_plus_one);


                    Triangles.Add(n * n + number + j_plus_one);

                    Triangles.Add(n * n + number + j + n);
                    Triangles.Add(n * n + number + j_plus_one + n);
                }
            }

            // link them togheter
            for (int i = 0; i < n; i++)
            {
                int pos = i , upper_pos = (pos + 1) % n;
                // first surface
                int i_plus_n2 = pos + n*n;
                int upper_pos_plus_n2 = upper_pos + n*n;
                Triangles.Add(pos);
                Triangles.Add(i_plus_n2);
                Triangles.Add(upper_pos);

                Triangles.Add(i_plus_n2);
                Triangles.Add(upper_pos_plus_n2);
                Triangles.Add(upper_pos);

                // second surface
                int inc= n * n - n;
                pos+= inc;
                upper_pos+= inc;

                i_plus_n2+= inc;
                upper_pos_plus_n2+= inc;

                Triangles.Add(pos);
                
                Triangles.Add(upper_pos);
                Triangles.Add(i_plus_n2);

                
                Triangles.Add(upper_pos_plus_n2);
                Triangles.Add(i_plus_n2);
                Triangles.Add(upper_pos);
            }

            // Only the outer first ring is fanned to the centre point. The inner ring is not
            // included in this cap.
            if (startDepth > 0) // closes the start of the section
            {
                float Yangle = (startAngle / 180) * (float)Math.PI;
                float x = majorRadius * Mathf.Cos(Yangle);
                float z = majorRadius * Mathf.Sin(Yangle);
                float y = 0;
                int start_position = Vertices.Count;
                Vertices.Add(new Vector3(x, y, z));

                for (int i = 0; i < n; i++)
                {

                    int upper_pos=(i + 1) % n;

                    Triangles.Add(i);
                    Triangles.Add(start_position);
                    Triangles.Add(upper_pos);
                }
            }
            if (endDepth > 0) // closes the end of the section
            {
                float Yangle = (endAngle / 180) * (float)Math.PI;
                float x = majorRadius * Mathf.Cos(Yangle);
                float z = majorRadius * Mathf.Sin(Yangle);
                float y = 0;
                int end_position = Vertices.Count;
                Vertices.Add(new Vector3(x, y, z));

                // 2n*n-n is the first index of the inner shell's last ring. With n = 32 that is
                // 2016. Note that Torus uses the outer last ring instead.
                int basic_pos= 2 * n * n - n;
                for (int i = 0; i < n; i++)
                {
                    int pos = i+basic_pos;
                    int upper_pos=((i + 1) % n)+basic_pos;

                    Triangles.Add(pos);
                    Triangles.Add(upper_pos);
                    Triangles.Add(end_position);
                }
            }
            SetupMesh(Vertices.ToArray(), Triangles.ToArray());
        }
    }
}
