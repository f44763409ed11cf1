using UnityEngine;
using System.Collections.Generic;
using RalmeTor.Core;
using xde.unity.math;
using System;
using System.Linq;

namespace XdeRendering
{
/// <summary>
/// Spline renderer added to beams.  The component deals with displaying some representation of the beam
/// with a given line-like geometry. Child classes do not have to worry about how the geometry data is managed, 
/// they have only to decide how to display it.
/// <para /> To activate it, activate its containing gameobject.
/// The gameobject must also host a <see cref="XdeCircularBeam"/>
/// </summary>
	[AddComponentMenu("")] // not in menu anymore since deprecated
	[ExecuteInEditMode]
    [Obsolete("Use XdeBeamMeshRenderer instead")]
	public class XdeSplineRenderer : XdeFlexibleRenderer
	{
        /// <summary>
        /// number of spline steps that can be included in a segment to smooth it, not used with compressed data
        /// </summary>
        [Tooltip("number of spline steps that can be included in a segment to smooth it, not used with compressed data")]
        public int maxSubDivisions = 2;
        /// <summary>
        /// each tangent is computed by multiplying this with the distance between points
        /// </summary>
        [Tooltip("each tangent is computed by multiplying this with the distance between points")]
        public float tangentFactor = 2f;

        [SerializeField]
        [RalmeTor.Core.ReadOnly]
        [UnityEngine.Serialization.FormerlySerializedAs("_radius")]
        float radius = 0.01f;

        // required to have a mesh filter in the same object
        MeshFilter meshFilter;

        
        /// <summary>
        /// Per-point record copied into the compute buffer: three Vector3 make 9 floats, 36 bytes,
        /// which must match the stride passed to the ComputeBuffer in FillBuffer.
        /// </summary>
        public struct BeamPoint
        {
            public Vector3 pos;
            public Vector3 coY;
            public Vector3 coZ;
        };

        /// <summary>
        /// Only the points kept by AddPosition, after hidden start and end nodes are removed; the
        /// buffer and the mesh are built from these.
        /// </summary>
        List<BeamPoint> points = new List<BeamPoint>();
        List<Vector3> positions = new List<Vector3>();
        List<int> indices = new List<int>();

        public bool useTexture;
        [RalmeTor.Core.ReadOnly]
        [Tooltip("number of positions sent by server, actually displays more")]
        public int nbDisplayedPoints;

        [HideInInspector]
        public bool URPMode;

        [HideInInspector]
        public Material templateMaterial;
        Material wireMaterial;
        Material localMaterial;

        /// <summary>
        /// Catmull-Rom style cubic between A and B, with control points shifted from A by -Ta and
        /// from B by -Tb. At u=0 it returns A and at u=1 it returns B, so the callers skip both
        /// ends to avoid duplicate points.
        /// </summary>
        internal static Vector3 Interpolate(Vector3 A, Vector3 B, Vector3 Ta, Vector3 Tb, float u)
        {
            Vector3 TA = -Ta + A;
            Vector3 tempo1 = TA;

            Vector3 tempo2 = A;
            Vector3 tempo3 = B;

            Vector3 tempo4 = -Tb + B;
            return 0.5f * (
                (-tempo1 + 3f * tempo2 - 3f * tempo3 + tempo4) * (u * u * u) +
                (2f * tempo1 - 5f * tempo2 + 4f * tempo3 - tempo4) * (u * u) +
                (-tempo1 + tempo3) * u +
                2f * tempo2
             );
        }
        /// <summary>
        /// Local axes applied to each node rotation: X orients the tangents, while Y and Z give the
        /// coY and coZ frame vectors stored for the shader.
        /// </summary>
        Vector3 X = Vector3.left;
        Vector3 Y = Vector3.up;
        Vector3 Z = Vector3.forward;

        /// <summary>
        /// Number of nodes hidden at the start of the curve; zero or negative hides none. It is
        /// counted in theoretical nodes, including interpolated ones.
        /// </summary>
        public int ignoredStartNodes;
        /// <summary>
        /// Number of nodes hidden at the end of the curve. A value of 0 or less hides none.
        /// </summary>
        public int ignoredEndNodes = -1;

        // radius with setter and getter for the shader, also use in the beam
        public override float Radius
        {
            get
            {
                return radius;
            }

            // The shader reads _Radius, so the material is updated here as well; before
            // InitMaterial runs, only the field changes.
            set
            {
                radius = value;
                if (wireMaterial != null)
                {
                    wireMaterial.SetFloat("_Radius", radius);
                }
            }
        }
        #region init
        public void InitRadius()
        {
            // try to get the radius defined by the beam
            XdeCircularBeam tubeCreator = GetComponent<XdeCircularBeam>();
            if (tubeCreator != null && tubeCreator.beamMaterial != null)
            {
                radius = tubeCreator.beamMaterial.Radius;
            }
        }

        public void InitMaterial()
        {
            if (templateMaterial == null)
            {
                Debug.LogWarning("beam renderer requires a template material");
                return;
            }

            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            if (Application.isPlaying)
            {
                // gets the clone material
                meshRenderer.sharedMaterial = templateMaterial;
                // In play mode, reading .material gives a per-renderer instance, so setting the
                // radius or color does not change the shared template.
                wireMaterial = meshRenderer.material;
            }
            else
            {
                // In edit mode, .material is not used; an explicit copy is made and assigned as
                // the shared material instead.
                localMaterial = new UnityEngine.Material(templateMaterial);
                wireMaterial = localMaterial;
                meshRenderer.sharedMaterial = localMaterial;
            }
            wireMaterial.SetFloat("_Radius", radius);
        }

        /// <summary>
        /// To call before managing the renderer, it ensures required components are created
        /// </summary>
        void InitRendering()
        {
            if (initDone)
            {
                return;
            }
            if (meshFilter == null)
            {
                if (GetComponent<MeshFilter>() != null)
                {
                    meshFilter = GetComponent<MeshFilter>();
                }
            }

            // If there is no MeshFilter on the object, this line throws; the component relies on
            // one being present.
            meshFilter.sharedMesh = new Mesh();
            initDone = true;

            // Fresh lists on init, so indices.Count starts at 0 and the first SetPositions always
            // rebuilds the index list.
            points = new List<BeamPoint>();
            positions = new List<Vector3>();
            indices = new List<int>();

            if (wireMaterial == null)
            {
                InitRadius();
                InitMaterial();
            }
        }

        #endregion

        #region buffer
        // buffer wrapper and creation
        ComputeBuffer beamBuffer;

        /// <summary>
        /// The buffer is reallocated only when it has to grow. A smaller point count reuses the
        /// larger buffer and overwrites only its start.
        /// </summary>
        void FillBuffer()
        {
            if (beamBuffer != null)
            {
                // Release gracefully
                if (points.Count > beamBuffer.count)
                {
                    beamBuffer.Release();
                    beamBuffer = null;
                }
            }

            if (beamBuffer == null)
                beamBuffer = new ComputeBuffer(points.Count, 36);

            beamBuffer.SetData(points);
        }
        #endregion
        #region copy tube creator params
        // do not use inheritance as we must do the init even if not going through the creator

        void Reset()
        {
            // this is necessary !! otherwise the rendering is broken
            ReinitRendering();
        }

        

        /// <summary>
        /// Reloads the template material for the current pipeline, then asks the beam to push its
        /// geometry again, because a new material has no _BeamBuffer bound.
        /// </summary>
        public void ReinitRendering()
        {
            // reset the initial values
            Material temp; 
            if (URPMode)
            {
                temp = (Resources.Load("Beam/SplineLWRP") as Material);
            }
            else
            {
                temp = (Resources.Load("Beam/SplineMaterial") as Material);
            }
            templateMaterial = temp;

            InitMaterial(); // create the material if not existing
            XdeCircularBeam beam = GetComponent<XdeCircularBeam>();
            if (beam != null)
                beam.UpdateRendering(true);
        }

        void OnEnable()
        {
            // former OnActivate
            InitRendering();
        }

        public void SetColor(Color c)
        {
            wireMaterial.SetColor("_Color", c);
        }

        bool sizeChanged;
        #endregion
        #region update stepping positions
        bool initDone;
        /// <summary>
        /// theoricalIndex counts every node AddPosition is asked for, kept or hidden. theoricalMax
        /// is the total expected, used for the end cut-off. A theoricalMax of 0 disables smoothing.
        /// </summary>
        int theoricalIndex;
        int theoricalMax;

        public override void SetHiddenNodes(int num_hidden_start, int num_hidden_end)
        {
            ignoredStartNodes = num_hidden_start;
            ignoredEndNodes = num_hidden_end;

        }

        public override void SetPositions(Displacement[] disp)
        {
            if (!Application.isPlaying)
            {
                InitRendering();
            }

            if (!initDone)
                return;

            points.Clear();
            positions.Clear();
            // cf other setpositions (further below)
            theoricalIndex = 0;
            // Each displacement, the first included, gets maxSubDivisions-1 extra points. For example,
            // 5 nodes with maxSubDivisions 2 give 10 points, and theoricalMax is 10, so the end
            // cut-off counts in interpolated points.
            theoricalMax = disp.Length * Mathf.Max(1, maxSubDivisions);
            if (disp.Length < 2)
            {
                return;
            }

            // Use segments

            // Get transform
            Displacement inverseTransform = Displacement.FromTransformWorld(transform).inverse;


            // remove transform from first node
            Displacement previousDisp = inverseTransform * disp[0];
            // use all positions, no compression
            for (int i = 0; i < disp.Length; i++)
            {
                // For i = 0 the previous and current nodes are the same, so the distance and
                // tangents are zero and the interpolated points all land on the first node.
                Displacement currentDisp = inverseTransform * disp[i];
                AddPositionSpline(currentDisp, previousDisp);
                previousDisp = currentDisp;
            }

            // appears to be a bug : the size of positions sometimes does not change
            if (positions.Count != indices.Count)
            {
                indices.Clear();

                for (int i = 0; i < positions.Count; i++)
                {
                    indices.Add(i); // it's no triangles, so each value is a node (not 3 nodes)
                }
                sizeChanged = true;
            }
            UpdateMesh();
        }

        public override void SetPositions(xde_types.core.beam_positions pos)
        {
            if (!Application.isPlaying)
            {
                InitRendering();
            }
            
            if (!initDone)
                return;

            points.Clear();
            positions.Clear();
            
            // defining theorical max
            theoricalIndex = 0;
            theoricalMax = 0;
            // With compression, each received position stands for itself plus the nodes skipped
            // before the next one, plus the first position. For example, skipped = {2,3} gives
            // theoricalMax = 1 + 3 + 4 = 8.
            if (pos.compressed)
            {
                theoricalMax = 1;
                for (int i = 0; i < pos.skipped.Count; i++)
                {
                    theoricalMax += 1 + pos.skipped[i];
                }
            }
            else
            {
                theoricalMax = pos.positions.Count;
            }

            // possible compression
            int size = pos.positions.Count;
            nbDisplayedPoints = size;

            if (size < 2)
            {
                return;
            }


            // Use segments

            // Get transform
            Displacement inverseTransform = Displacement.FromTransformWorld(transform).inverse;


            // Spline filling needs exactly one skip count per gap between received positions; any
            // other count falls back to drawing only the raw points.
            if (pos.compressed && pos.skipped.Count == size-1)
            {
                // remove transform from first node
                Displacement previousDisp = inverseTransform * pos.positions[0].displacement;
                AddPosition(previousDisp.position, previousDisp.rotation);
                for (int i = 1; i < size; i++)
                {
                    Displacement currentDisp = inverseTransform * pos.positions[i].displacement;
                    
                    int skip = pos.skipped[i-1];
                    AddPositionSpline(currentDisp, previousDisp, skip);
                    previousDisp = currentDisp;
                }
            }
            else
            {
                // use all positions, no compression
                foreach (xde_types.NormalizedDisplacement q in pos.positions)
                {
                    Displacement disp = inverseTransform * q.displacement;
                    AddPosition(disp.position, disp.rotation);
                }
            }
            
            // appears to be a bug : the size of positions sometimes does not change
            if (positions.Count != indices.Count)
            {
                indices.Clear();

                for (int i = 0; i < positions.Count; i++)
                {
                    indices.Add(i); // it's no triangles, so each value is a node (not 3 nodes)
                }
                sizeChanged = true;
            }
            UpdateMesh();
        }

        void AddPositionSpline(Displacement d, Displacement o, int skip)
        {
            // if we don't know the original size from the beginning
            // do not use spline smoothing
            if (skip > 0 && theoricalMax > 0)
            {
                // The gap is split into skip+1 intervals, so skip interpolated points restore the
                // number of nodes the server left out. For example, skip 2 places points at u =
                // 1/3 and 2/3.
                int nbSteps = skip + 1;

                Vector3 P0 = o.position;
                Vector3 P1 = d.position;

                float distance = (P0 - P1).magnitude;
                // The tangents scale with the distance between nodes, so the curve's bulge stays
                // in proportion to the segment. The start tangent uses the negated local X axis.
                Vector3 Ta = distance * tangentFactor * -(o.rotation * X);
                Vector3 Tb = distance * tangentFactor * (d.rotation * X);

                float increment = 1f / nbSteps;
                for (int u = 1; u < nbSteps; u++) // no need for step 0 and step nbParts that would duplicate positions
                {
                    float step = u * increment;
                    // interpolate position
                    Vector3 P = Interpolate(P0, P1, Ta, Tb, step);
                    // interpolate rotations
                    Quaternion R = Quaternion.Lerp(o.rotation, d.rotation, step);

                    AddPosition(P, R);
                }
            }
            AddPosition(d.position, d.rotation);
        }

        void AddPositionSpline(Displacement d, Displacement o)
        {
            // if we don't know the original size from the beginning
            // do not use spline smoothing
            if (maxSubDivisions > 0 && theoricalMax > 0)
            {
                Vector3 P0 = o.position;
                Vector3 P1 = d.position;

                float distance = (P0 - P1).magnitude;
                Vector3 Ta = distance * tangentFactor * -(o.rotation * X);
                Vector3 Tb = distance * tangentFactor * (d.rotation * X);

                float increment = 1f / maxSubDivisions;
                for (int u = 1; u < maxSubDivisions; u++) // no need for step 0 and step nbParts that would duplicate positions
                {
                    float step = u * increment;
                    // interpolate position
                    Vector3 P = Interpolate(P0, P1, Ta, Tb, step);
                    // interpolate rotations
                    Quaternion R = Quaternion.Lerp(o.rotation, d.rotation, step);

                    AddPosition(P, R);
                }
            }
            AddPosition(d.position, d.rotation);
        }

        void AddPosition(Vector3 p, Quaternion q)
        {
            // Nodes are kept when idStart <= index < theoricalMax - idEnd. For example, with max
            // 10, start 2 and end 3, indices 2 to 6 are kept.
            int idStart = ignoredStartNodes>0?ignoredStartNodes:0;
            // if end nodes is negative, do not cut nodes at the end, otherwise cut it
            int idEnd = ignoredEndNodes>0? ignoredEndNodes: 0;
            if (theoricalIndex >= idStart && theoricalIndex < (theoricalMax - idEnd))
            {
                positions.Add(p);
                BeamPoint bpoint = new BeamPoint();
                bpoint.pos = p;
                bpoint.coY = q * Y;
                bpoint.coZ = q * Z;
                points.Add(bpoint);
            }
            theoricalIndex++;
        }

        void UpdateMesh()
        {
            Mesh mesh = meshFilter.sharedMesh;
            if (sizeChanged)
            {
                mesh.Clear();
            }

            // Vertices are replaced every frame, but the indices only on a size change; the index
            // count must always equal positions.Count.
            mesh.vertices = positions.ToArray();


            if (sizeChanged)
            {
                mesh.SetIndices(indices.ToArray(), MeshTopology.LineStrip, 0);
                sizeChanged = false;
            }
            mesh.RecalculateBounds();

            // and buffer
            FillBuffer();
            // The buffer may have been recreated in FillBuffer, so it is rebound to the material
            // every time.
            wireMaterial.SetBuffer("_BeamBuffer", beamBuffer);
        }
        #endregion  
	}
}
