/*
 * Turns a sequence of beam node frames into a tube mesh. SetPositions moves the incoming
 * world-space displacements into this object's local frame and can insert spline-interpolated
 * frames between nodes, storing everything in m_points. UpdateMesh then builds a ring of NB_EDGES
 * vertices around each point and stitches consecutive rings into triangles. Hidden start and end
 * nodes are filtered in AddPosition by a running node counter. In curvature mode each ring is
 * colored from the osculating radius at its point, and events fire when the cable crosses the
 * minimum bend radius; InitRendering must have run before any positions are accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interact.Simulation;
using UnityEngine;
using UnityEngine.Serialization;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Vector3 = UnityEngine.Vector3;
using xde.unity.math;
using RalmeTor.Core;

namespace Interact.XdeExtension
{
    /// <summary>
    /// Displays the result of the computation of the beam
    /// using the mesh and MeshFilter Unity components
    /// 
    /// This is an alternative to the default XdeBeamLineRenderer using
    /// the LineRenderer component which has issues with distance and loss of thickness
    /// </summary>
    [AddComponentMenu("XDE/Rendering/Xde Beam Mesh Renderer")]
    [ExecuteInEditMode]
    public class XdeBeamMeshRenderer : XdeRendering.XdeFlexibleRenderer
    {
        /// <summary>
        /// Looked up by name when the shared curvature material is first needed;
        /// UpdateDefaultMaterial also compares shader names against it so a curvature material is
        /// never kept as the default.
        /// </summary>
        private const string CURVATURE_SHADER = "Particles/Standard Surface";
        
        /// <summary>
        /// Each tangent is computed by multiplying this with the distance between points
        /// </summary>
        [Tooltip("each tangent is computed by multiplying this with the distance between points")]
        public float m_tangentFactor = 2f;

        /// <summary>
        /// m_x (left) rotated by a node's quaternion gives the cable direction used for spline
        /// tangents, while m_y and m_z rotated the same way span the circular cross-section.
        /// </summary>
        private readonly Vector3 m_x = Vector3.left;
        private readonly Vector3 m_y = Vector3.up;
        private readonly Vector3 m_z = Vector3.forward;

        /// <summary>
        /// Copied from the beam material in InitRadius and used whenever m_radiusOverride is not
        /// positive.
        /// </summary>
        [SerializeField]
        [ReadOnly]
        public float m_radius = 0.01f;

        /// <summary>
        /// Passed to the bend-radius color converter: one for points bent tighter than
        /// m_minimumBendRadius, the other for points within it.
        /// </summary>
        public Color32 m_lowerThanMinimumBendRadiusColor = Color.red;
        public Color32 m_greaterThanMinimumBendRadiusColor = Color.green;

        /// <summary>
        /// Most recent checker on the curvature radius validity
        /// </summary>
        public bool m_cableHasValidCurvature = true;

        /// <summary>
        /// Structure used to map points from the spline to the neighboring points
        /// Gives accessors to the positions and frame transforms from the spline
        /// </summary>
        public struct BeamPoint
        {
            /// <summary>
            /// pos is the local-space point, coY and coZ are the rotated up and forward axes
            /// spanning the ring, and q is the frame rotation used again by SubDivise.
            /// </summary>
            public Vector3 pos;
            public Vector3 coY;
            public Vector3 coZ;
            public Quaternion q;

            /// <summary>
            /// Shallow copy constructor
            /// </summary>
            /// <param name="bp">Object to copy from</param>
            public BeamPoint(BeamPoint bp)
            {
                this.pos = bp.pos;
                this.coY = bp.coY;
                this.coZ = bp.coZ;
                this.q = bp.q;
            }
        }

        /// <summary>
        /// Rebuilt from scratch on every SetPositions call, then read by BuildGeometry and the
        /// curvature coloring.
        /// </summary>
        public List<BeamPoint> m_points = new List<BeamPoint>();

        // New Cable Rendering //

        List<Vector3> positions = new List<Vector3>();
        /// <summary>
        /// Vertex buffers reused across builds; they are cleared each time but keep their capacity,
        /// so steady point counts avoid reallocation.
        /// </summary>
        List<Vector3> normals = new List<Vector3>();

        /*
        1  2  3  …
        □  □  □  □  …
        □  □  □  □  …
        4  5  6  …

        */

        private XdeCircularBeam m_circularBeam;
        private MeshFilter m_meshFilter;
        public XdeCircularBeam CircularBeam { get { return m_circularBeam; } }

        /// <summary>
        /// The two SetPositions overloads read this differently: the array overload treats it as a
        /// section count, while the beam_positions overload resamples the result through SubDivise
        /// when it is above 0.
        /// </summary>
        [Tooltip("number of spline steps that are included in a segment to smooth it")]
        public int m_subDivisions;

        [Tooltip("if > 0 will use this radius instead of one provided by a beam")]
        public float m_radiusOverride;
        
        /// <summary>
        /// Copied into m_ignored on each beam_positions SetPositions call, with negative values
        /// becoming 0.
        /// </summary>
        public int m_ignoredStartNodes;
        

        public int m_ignoredEndNodes;

        /// <summary>
        /// m_theoricalIndex counts nodes of the uncompressed beam as they are added and
        /// m_theoricalMax holds their total; a node is kept when its index lies in [m_ignored,
        /// m_theoricalMax - m_ignoredLast).
        /// </summary>
        private int m_theoricalIndex;
        private int m_theoricalMax;

        private int m_ignored;
        private int m_ignoredLast;

        /// <summary>
        /// When the point count differs from the previous build, m_sizeChanged makes UpdateMesh
        /// clear the mesh and rebuild the triangle indices; otherwise only vertices, normals and
        /// colors are rewritten.
        /// </summary>
        private int m_lastLength;
        private bool m_sizeChanged;

        /// <summary>
        /// Lets InitRendering run once, so the mesh, point list and radius are not reset on later
        /// calls.
        /// </summary>
        private bool m_initDone;

        /// <summary>
        /// Vertices per ring; vertex counts and color array sizes are always the point count times
        /// this.
        /// </summary>
        public const int NB_EDGES = 8;

        public enum Rendering
        {
            [InspectorName("Raw material")]
            RAW_MATERIAL,
            [InspectorName("Curvature")]
            CURVATURE
        }

        [Header("Rendering mode")]
        [SerializeField]
        [FormerlySerializedAs("m_currentRenderingMode")]
        [Tooltip("Enable or disable the dynamic color of the cable according to local curvatures")]
        private Rendering m_renderingMode;

        /// <summary>
        /// Starts at RAW_MATERIAL, the enum default, so a first request for RAW_MATERIAL changes
        /// nothing and materials are swapped only when the mode really changes.
        /// </summary>
        private Rendering m_lastRenderingMode;

        /// <summary>
        /// Object notifying the renderer of any updated rendering mode
        /// </summary>
        public Rendering RenderingMode
        {
            get { return m_renderingMode; }
            set 
            {
                // Every assignment, even with an unchanged value, goes through
                // UpdateRenderingMode, which is where the renderer's material is swapped.
                m_renderingMode = value;
                UpdateRenderingMode();
            }
        }

        /// <summary>
        /// Defines the minimum bending radius the cable can handle (in m)
        /// </summary>
        [Min(0)] 
        [Tooltip("Smallest allowed radius the cable is allowed to be bent around (In meters)")]
        public float m_minimumBendRadius = 0f;
        /// <summary>
        /// Event notifying lower curvature that the one defined
        /// </summary>
        public event OnLowerThanMinimumBendRadius onLowerThanMinimumBendRadius;
        /// <summary>
        /// Event notifying greater curvature that the one defined
        /// </summary>
        public event OnGreaterThanMinimumBendRadius onGreaterThanMinimumBendRadius;

        /// <summary>
        /// Material restored in RAW_MATERIAL mode, captured from the renderer before the curvature
        /// material replaces it.
        /// </summary>
        [SerializeField]
        private Material m_cableDefaultMaterial;
        /// <summary>
        /// Kept between builds and reallocated only when the point count times NB_EDGES changes.
        /// </summary>
        public Color32[] m_cableVertexColors;
        private static Material s_curvatureMaterial;

        public override float Radius
        {
            get
            {
                // A positive override wins: override 0.02 with beam radius 0.01 gives 0.02, while
                // override 0 gives 0.01.
                if (this.m_radiusOverride > 0f)
                {
                    return  this.m_radiusOverride;
                } else
                {
                    return this.m_radius;
                }
            }
            set
            {
                // Always writes m_radius, so the new value has no visible effect while a positive
                // override is set.
                this.m_radius = value;
            }
        }

        private static Material CurvatureMaterial
        {
            get
            {
                // Created on first access and then shared by every instance through the static
                // field.
                if (s_curvatureMaterial == null)
                {
                    s_curvatureMaterial = new Material(Shader.Find(CURVATURE_SHADER));
                };
                return s_curvatureMaterial;
            }
        }

        private void InitRadius()
        {
            // Leaves m_radius unchanged when there is no circular beam or it has no material.
            if (m_circularBeam != null && m_circularBeam.beamMaterial != null)
            {
                m_radius = m_circularBeam.beamMaterial.Radius;
            }
        }

        private void InitRendering()
        {
            if (m_initDone) return;
           // The MeshFilter is looked up before a new Mesh is assigned, m_sizeChanged makes the
           // first UpdateMesh build indices, and OnValidate at the end applies the serialized
           // rendering mode.
           m_circularBeam = GetComponent<XdeCircularBeam>();

            if ((m_meshFilter == null) && (GetComponent<MeshFilter>() != null))
                m_meshFilter = GetComponent<MeshFilter>();

            // Gives this component its own new mesh instead of editing whatever mesh the filter
            // already held.
            m_meshFilter.sharedMesh = new Mesh();
            m_initDone = true;
            m_points = new List<BeamPoint>();
            InitRadius();
            m_sizeChanged = true;
            ClampBendRadius();
            OnValidate();
        }

        private void OnEnable()
        {
            InitRendering();
            // Captures the renderer's current material as the raw-mode material when none was
            // serialized.
            if (m_cableDefaultMaterial == null) 
            {
                UpdateDefaultMaterial();
            }
        }

        /// <summary>
        /// Sets the extremities to be hidden from the rendering
        /// When given number of hidden nodes, entire beam will not be rendered (nothing is drawn when positions are set).
        /// When given node index, only part of the beam will be rendered
        /// </summary>
        /// <param name="p_numHiddenStart"></param>
        /// <param name="p_numHiddenEnd"></param>
        public override void SetHiddenNodes(int p_numHiddenStart, int p_numHiddenEnd)
        {
            // Stored here only; they take effect at the next beam_positions SetPositions call,
            // which copies them into m_ignored and m_ignoredLast.
            m_ignoredStartNodes = p_numHiddenStart;
            m_ignoredEndNodes = p_numHiddenEnd;
        }


        /// <summary>
        /// Every array entry becomes a node, and with m_subDivisions above 1 each gap gets
        /// m_subDivisions - 1 interpolated frames. Fewer than two entries leave m_points empty and
        /// return before UpdateMesh, so the old mesh stays on screen.
        /// </summary>
        public override void SetPositions(Displacement[] p_disp)
        {
            // Outside play mode OnEnable may not have run, so initialization is tried here;
            // without it m_initDone stays false and nothing is accepted.
            if (!Application.isPlaying) InitRendering();
            if (!m_initDone) return;

            m_points.Clear();

            m_theoricalIndex = 0;
            m_theoricalMax = p_disp.Length;

            if (p_disp.Length < 2)
                return;
                        
            // Inverse of this transform's world pose; multiplying each incoming displacement by it
            // yields local frames, matching the mesh's local-space vertices.
            xde.unity.math.Displacement w2l  = xde.unity.math.Displacement.FromTransformWorld(this.transform).inverse;

            // prev starts at the first node, so the first iteration interpolates over a
            // zero-length gap and every point it adds lies on node 0.
            xde.unity.math.Displacement prev = w2l * p_disp[0];

            foreach (Displacement d in p_disp)
            {
                xde.unity.math.Displacement cur = w2l * d;
                AddPositionSpline(cur, prev);
                prev = cur;
            }

            if (m_lastLength != m_points.Count)
            {
                m_sizeChanged = true;
                m_lastLength = m_points.Count;
            }

            UpdateMesh();
        }

        /// <summary>
        /// Accepts full or compressed node lists. In compressed form skipped[i] counts the nodes
        /// dropped between positions i and i+1; they are regenerated by spline so hidden-node
        /// counts still refer to the uncompressed beam. With m_subDivisions above 0 the result is
        /// resampled by SubDivise.
        /// </summary>
        public override void SetPositions(xde_types.core.beam_positions p_pos)
        {
            if (!Application.isPlaying) InitRendering();
            if (!m_initDone) return;

            m_points.Clear();

            m_theoricalIndex = 0;
            m_theoricalMax = 0;

            // Negative hidden counts are treated as zero.
            m_ignored = m_ignoredStartNodes > 0 ? m_ignoredStartNodes : 0;
            m_ignoredLast = m_ignoredEndNodes > 0 ? m_ignoredEndNodes : 0;

            bool onlySplines = m_subDivisions > 0;

            if (p_pos.compressed)
            {
                // compute max node number before compression
                m_theoricalMax = 1;

                // The uncompressed total is the first node plus, for each later kept node, that
                // node and its skipped ones: skipped [2, 0, 3] gives 1 + 3 + 1 + 4 = 9.
                for (int i = 0; i < p_pos.skipped.Count; i++)
                {
                    m_theoricalMax += 1 + p_pos.skipped[i];
                }
            }
            else
            {
                m_theoricalMax = p_pos.positions.Count;
            }

            int np = p_pos.positions.Count;

            // Fewer than two positions leave m_points empty and return before UpdateMesh, so the
            // previous mesh stays displayed.
            if (np < 2)
                return;

            var w2l = xde.unity.math.Displacement.FromTransformWorld(this.transform).inverse;

            // Dropped nodes are regenerated only when there is exactly one skip count per gap;
            // otherwise the stored positions are added as they are.
            if (p_pos.compressed && (p_pos.skipped.Count == np - 1))
            {
                xde.unity.math.Displacement prev = w2l * p_pos.positions[0].displacement;

                // The first node advances m_theoricalIndex like every other node, so it can itself
                // be hidden.
                AddPosition(prev.position, prev.rotation);

                for (int i = 1; i < np; i++)
                {
                    var curDisp = w2l * p_pos.positions[i].displacement;
                    int skipped = p_pos.skipped[i - 1];
                    // Passing skipped as the step count inserts exactly that many counted frames,
                    // one per dropped node; with 0 only the end node is added.
                    AddPositionSpline(curDisp, prev, skipped, true);
                    prev = curDisp;
                }
            }
            else
            {
                foreach (var p in p_pos.positions)
                {
                    var di = w2l * p.displacement;
                    AddPosition(di.position, di.rotation);
                }
            }

            // Runs after hidden-node filtering, so its frames are inserted only between visible
            // points.
            if (onlySplines)
                SubDivise();

            if (m_lastLength != m_points.Count)
            {
                m_sizeChanged = true;
                m_lastLength = m_points.Count;
            }

            UpdateMesh();
        }

        /// <summary>
        /// Rebuilds m_points with m_subDivisions uncounted frames between each pair of existing
        /// points; 3 points with m_subDivisions 2 give 3 + 2·2 = 7. It reads the old list while
        /// AddPosition appends to a new one.
        /// </summary>
        private void SubDivise()
        {
            if (m_points.Count == 0)
                return;
            var bpOld = m_points;
            m_points = new List<BeamPoint>(bpOld.Count * (m_subDivisions + 1));

            var prev = new Displacement(bpOld[0].pos, bpOld[0].q);

            AddPosition(prev.position, prev.rotation, false);

            for (int i = 1; i < bpOld.Count; i++)
            {
                var cur = new Displacement(bpOld[i].pos, bpOld[i].q);
                AddPositionSpline(cur, prev, m_subDivisions, false);
                prev = cur;
            }
        }

        /// <summary>
        /// Adds p_steps frames strictly between p_o and p_d at u = i/(p_steps + 1), then p_d
        /// itself; p_o is never added here, so the caller must have added it. With p_steps 2, u is
        /// 1/3 and 2/3. Tangents are the gap length times m_tangentFactor along each frame's m_x
        /// axis, negated at the start, and rotations blend with Quaternion.Lerp.
        /// </summary>
        private void AddPositionSpline(Displacement p_d, Displacement p_o, int p_steps, bool p_countSteps = false)
        {
            if ((p_steps > 0) && (m_theoricalMax > 0))
            {
                int noNodes = p_steps + 1;
                var o = p_o.position;
                var d = p_d.position;
                var mag = (o - d).magnitude;
                var t0 = mag * m_tangentFactor * -(p_o.rotation * m_x);
                var t1 = mag * m_tangentFactor * (p_d.rotation * m_x);

                float increment = 1.0f / noNodes;

                for (int i = 1; i < noNodes; i++)
                {
                    float u = i * increment;
                    var b_t = Interpolate(o, d, t0, t1, u);
                    var q = Quaternion.Lerp(p_o.rotation, p_d.rotation, u);

                    AddPosition(b_t, q, p_countSteps);
                }
            }
            AddPosition(p_d.position, p_d.rotation, p_countSteps);
        }

        /// <summary>
        /// Here m_subDivisions counts sections: 4 inserts uncounted frames at u = 0.25, 0.5 and
        /// 0.75, while values up to 1 insert none; the end node is added as a counted node.
        /// </summary>
        private void AddPositionSpline(Displacement p_d, Displacement p_o)
        {
            if ((m_subDivisions > 1) && (m_theoricalMax > 0))
            {
                var o = p_o.position;
                var d = p_d.position;
                var mag = (o - d).magnitude;
                var t0 = mag * m_tangentFactor * -(p_o.rotation * m_x);
                var t1 = mag * m_tangentFactor * (p_d.rotation * m_x);

                float increment = 1.0f / m_subDivisions;

                for (int subDiv = 1; subDiv < m_subDivisions; subDiv++)
                {
                    float u = subDiv * increment;
                    var b_t = Interpolate(o, d, t0, t1, u);
                    var q = Quaternion.Lerp(p_o.rotation, p_d.rotation, u);

                    AddPosition(b_t, q, false);
                }
            }
            AddPosition(p_d.position, p_d.rotation);
        }

        /// <summary>
        /// Counted points, which are nodes, are kept only while the running index lies within
        /// [m_ignored, m_theoricalMax - m_ignoredLast) and advance the index even when dropped;
        /// uncounted frames are always kept. With 10 nodes, 2 hidden at the start and 1 at the end,
        /// nodes 2 to 8 remain.
        /// </summary>
        void AddPosition(Vector3 p_p, Quaternion p_q, bool p_countStep = true)
        {
            if (
                (!p_countStep)
                ||  
                ((m_theoricalIndex >= m_ignored) 
                    &&  
                (m_theoricalIndex < m_theoricalMax - m_ignoredLast))
                )
            {
                // coY and coZ are computed once here, so BuildGeometry places ring vertices
                // without rotating again.
                var bp = new BeamPoint() { pos = p_p, coY = p_q * m_y, coZ = p_q * m_z, q = p_q };
                m_points.Add(bp);
            }

            if (p_countStep)
                m_theoricalIndex++;
        }

        // p_nPoints: number of desired points in the circle.
        private static Vector2[] GenerateCircle(int p_nPoints)
        {
            // Holds p_nPoints + 1 entries; BuildGeometry reads only the first NB_EDGES and closes
            // the tube with its own wrap-around triangles.
            var circle = new Vector2[p_nPoints + 1];
            float factor = 1f / p_nPoints;

            for (int i = 0; i < p_nPoints; i++)
            {
                // Angle i·2π/p_nPoints, so 8 points step by 45°.
                float arg = 2 * Mathf.PI * i * factor;
                var v = new Vector2(Mathf.Cos(arg), Mathf.Sin(arg));
                circle[i] = v;
            }

            // Need to close the chain of vertices since the body of the function only goes up to p_nPoints - 1.
            circle[p_nPoints] = circle[0];

            return circle;
        }

        private void BuildGeometry(Mesh p_mesh, bool p_computeIndices)
        {
            // 32-bit indices keep large point counts indexable past the 16-bit range.
            p_mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32; // 32 bits

            int nPoints = m_points.Count;
            int nEdges = NB_EDGES;
            int maxVertices = nPoints * nEdges;

            this.positions.Clear();
            this.normals.Clear();

            if (this.normals.Capacity < maxVertices)
                this.normals.Capacity = maxVertices;
            if (this.positions.Capacity < maxVertices)
                this.positions.Capacity = maxVertices;

            float r = this.Radius;

            Vector2[] circle = GenerateCircle(nEdges);

            for (int p = 0; p < m_points.Count; p++)
            {
                BeamPoint bp = m_points[p];
                Vector3 coY = bp.coY;
                Vector3 coZ = bp.coZ;

                for (int e = 0; e < nEdges; e++)
                {
                    // Vertex p·NB_EDGES + e is the ring vertex of point p at angle e·45° in the
                    // coY/coZ plane; its outward direction doubles as the normal.
                    Vector3 dir = circle[e].x * coY + circle[e].y * coZ; // dir will be normalized since coY and coZ are normalized
                    Vector3 pos = bp.pos + r * dir;
                    positions.Add(pos);
                    normals.Add(dir);
                }
            }

            p_mesh.SetVertices(this.positions);
            p_mesh.SetNormals(this.normals);

            // Triangles depend only on the point count, so they are rebuilt only when
            // m_sizeChanged; otherwise the existing indices are reused.
            if (p_computeIndices)
            {
                // Each gap between rings gives NB_EDGES quads of two triangles: 10 points give
                // 9·6·8 = 432 indices, and zero or one point give none.
                int[] indices = new int[Math.Max(nPoints - 1, 0) * 6 * nEdges];
                int indEm = 0;
                for (int n = 0; n < nPoints - 1; n++)
                {
                    int curVertex = n * nEdges;
                    for (int e = 0; e < nEdges - 1; e++)
                    {
                        // Quad spanning edges e and e+1 of ring n and of ring n+1, split along the
                        // diagonal from e to e+1 of the next ring.
                        indices[indEm++] = curVertex + e;
                        indices[indEm++] = curVertex + e + 1;
                        indices[indEm++] = curVertex + e + 1 + nEdges;
                        indices[indEm++] = curVertex + e;
                        indices[indEm++] = curVertex + e + 1 + nEdges;
                        indices[indEm++] = curVertex + e + nEdges;
                    }

                    // Closing quad joins edge NB_EDGES-1 back to edge 0; for the first ring with 8
                    // edges this gives triangles 7, 0, 8 and 7, 8, 15.
                    indices[indEm++] = curVertex + nEdges - 1;
                    indices[indEm++] = curVertex;
                    indices[indEm++] = curVertex + nEdges;
                    indices[indEm++] = curVertex + nEdges - 1;
                    indices[indEm++] = curVertex + nEdges;
                    indices[indEm++] = curVertex + nEdges + nEdges - 1;
                }
                p_mesh.SetIndices(indices, MeshTopology.Triangles, 0);
            }
            
            // HERE IS THE CONDITIONAL CURVATURE VS NORMAL RENDERING
            if (m_renderingMode == Rendering.CURVATURE)
            {
                // Assignation of the per vertex color for the curvature shading
                if (m_cableVertexColors == null || m_cableVertexColors.Length != m_points.Count * NB_EDGES)
                {
                    m_cableVertexColors = new Color32[m_points.Count * NB_EDGES];
                } 
                ComputeCurvatureAndColors(m_points, ref m_cableVertexColors);
                p_mesh.colors32 = m_cableVertexColors;
            }
        }

        /// <summary>
        /// Colors each ring from the osculating circle radius at its point, with the two end points
        /// treated as straight. Any point at or below m_minimumBendRadius marks the cable invalid.
        /// Events fire only when validity changes from the state kept in m_cableHasValidCurvature,
        /// so a cable that stays too tight raises onLowerThanMinimumBendRadius once, not every
        /// build. The array must hold the point count times NB_EDGES entries.
        /// </summary>
        public void ComputeCurvatureAndColors(List<BeamPoint> p_points, ref Color32[] p_verticesColors)
        {
            Debug.Assert(p_verticesColors.Length == p_points.Count*NB_EDGES);
            Color32 currentNodeColor = new Color32();
            bool isLowerThanMinimumBendRadius = false;
            for (int i = 0; i < p_points.Count; i++)
            {
                float radius = 0f;
                Vector3 center;
                // End points lack a neighbor on one side, so they get an infinite radius instead
                // of an osculating circle.
                if (i != 0 && i != p_points.Count - 1)
                {
                    radius = BendingRadius.CalculateOsculatingCircleRadius(p_points, i, out center);
                }
                else
                {
                    radius = float.PositiveInfinity;
                }
                
                currentNodeColor = BendingRadius.ConvertOsculatingRadiusToColor(radius, m_minimumBendRadius, m_greaterThanMinimumBendRadiusColor, m_lowerThanMinimumBendRadiusColor);
                ColorVertexWithNodeColor(i, ref p_verticesColors, currentNodeColor);
                
                // in this case, it is still not valid
                if (radius <= m_minimumBendRadius && !isLowerThanMinimumBendRadius)
                {
                    isLowerThanMinimumBendRadius = true;
                }
            }

            // isLowerThanMinimumBendRadius? --> previousCurvatureState==true : push the bad message
            if (isLowerThanMinimumBendRadius)
            {
                // Compares against the previous state, so repeated invalid builds stay silent.
                if (m_cableHasValidCurvature)
                {
                    this.onLowerThanMinimumBendRadius?.Invoke(this);
                    m_cableHasValidCurvature = false;
                }
            }
            // not isLowerThanMinimumBendRadius? --> previousCurvatureState==false : push the good message
            else
            {
                if (!m_cableHasValidCurvature)
                {
                    this.onGreaterThanMinimumBendRadius?.Invoke(this);
                    m_cableHasValidCurvature = true;
                }
            }

            #region Extremities Workaround
            if (p_points.Count >= 2)
            {
                // End rings then copy their inner neighbor's color instead of the infinite-radius
                // color: with 5 points ring 0 takes ring 1's and ring 4 takes ring 3's. The first
                // vertex of each neighbor ring is read because the whole ring shares one color.
                ColorVertexWithNodeColor(0, ref p_verticesColors, p_verticesColors[NB_EDGES*1]);
                ColorVertexWithNodeColor(p_points.Count - 1, ref p_verticesColors, p_verticesColors[NB_EDGES * (p_points.Count - 2)]);
            }
            #endregion
        }

        /// <summary>
        /// Color all the edges of a cable point into given color.
        /// </summary>
        /// <param name="p_i">index of the point cloud in the mesh</param>
        /// <param name="p_colors">covnex mesh colors</param>
        /// <param name="p_currentNodeColor">last node color</param>
        public static void ColorVertexWithNodeColor(int p_i, ref Color32[] p_colors, Color32 p_currentNodeColor)
        {
            // Writes one color to indices p_i·NB_EDGES through p_i·NB_EDGES + NB_EDGES - 1.
            for (int j = 0; j < NB_EDGES; j++)
            {
                p_colors[p_i * NB_EDGES + j] = p_currentNodeColor;
            }
        }

        private void OnValidate()
        {
            // Reassigning the property routes the serialized mode through UpdateRenderingMode, so
            // an inspector change swaps the material; InitRendering also calls this.
            RenderingMode = m_renderingMode;
            ClampBendRadius();
        }

        private void UpdateMesh()
        {
            // A lost mesh is recreated and forces a full rebuild. Clearing before a size change
            // lets new vertex and index arrays replace the old data together, and bounds are
            // recalculated every update because the vertices move.
            var mesh = m_meshFilter.sharedMesh;
            if (mesh == null)
            {
                mesh = new Mesh();
                m_meshFilter.sharedMesh = mesh;
                m_sizeChanged = true;
            }

            if (m_sizeChanged) 
                mesh.Clear();

            BuildGeometry(mesh, m_sizeChanged);
            mesh.RecalculateBounds();
            m_sizeChanged = false;
        }

        private void UpdateDefaultMaterial()
        {
            var meshRenderer = GetComponent<Renderer>();
            // Keeps the renderer's material as the raw-mode material unless it is the curvature
            // material or uses the curvature shader, so switching back restores the earlier
            // material.
            if (meshRenderer.sharedMaterial != null &&
                meshRenderer.sharedMaterial != CurvatureMaterial &&
                !meshRenderer.sharedMaterial.shader.name.Equals(CURVATURE_SHADER))
            {
                m_cableDefaultMaterial = meshRenderer.sharedMaterial;
            }
        }

        private void UpdateRenderingMode()
        {
            if (m_renderingMode == m_lastRenderingMode)
            {
                return;
            }
            m_lastRenderingMode = m_renderingMode;
            var meshRenderer = GetComponent<Renderer>();
            // The default must be captured before the switch assigns CurvatureMaterial, or the
            // earlier material would be lost.
            if (m_renderingMode != Rendering.RAW_MATERIAL)
            {
                UpdateDefaultMaterial();
            }

            switch (m_renderingMode)
            {
                case Rendering.RAW_MATERIAL:
                    meshRenderer.material = m_cableDefaultMaterial;
                    break;
                case Rendering.CURVATURE:
                    meshRenderer.material = CurvatureMaterial;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("m_renderingMode", m_renderingMode, null);
            }
        }

        private void ClampBendRadius()
        {
            // An infinite minimum would count even the infinite-radius end points as too tight (∞
            // ≤ ∞), so it is reset to 0.
            if (float.IsPositiveInfinity(m_minimumBendRadius))
            {
                m_minimumBendRadius = 0;
            }
        }

        /// <summary>
        /// Uniform Catmull-Rom segment over control points v0..v3, with phantom points p_a - p_ta
        /// and p_b - p_tb; u = 0 returns p_a and u = 1 returns p_b.
        /// </summary>
        internal static Vector3 Interpolate(Vector3 p_a, Vector3 p_b, Vector3 p_ta, Vector3 p_tb, float p_u)
        {
            Vector3 v0 = -p_ta + p_a;
            Vector3 v1 = p_a;
            Vector3 v2 = p_b;
            Vector3 v3 = -p_tb + p_b;
            return 0.5f * ((-v0 + 3 * v1 - 3 * v2 + v3) * (p_u * p_u * p_u)
                   + (2 * v0 - 5 * v1 + 4 * v2 - v3) * (p_u * p_u)
                   + (-v0 + v2) * p_u
                   + 2 * v1);
        }

        /// <summary>
        /// Handler signature for both curvature events; the sender is the renderer whose validity
        /// changed.
        /// </summary>
        public delegate void OnGreaterThanMinimumBendRadius(XdeBeamMeshRenderer p_sender);

        public delegate void OnLowerThanMinimumBendRadius(XdeBeamMeshRenderer p_sender);
    }
}
