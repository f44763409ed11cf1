/*
 * Renders a beam as a closed tube mesh around a chain of node frames. Each SetPositions call
 * converts incoming world displacements into this object's local space, optionally inserts
 * spline-interpolated frames between nodes, and drops hidden end nodes through a running
 * theoretical node index shared by the AddPosition helpers. UpdateMesh then turns every kept frame
 * into a ring of nbEdges vertices, rebuilding triangle indices only when the number of frames
 * changed since the last build. InitRendering must have run, from OnEnable or from SetPositions
 * outside play mode, before any mesh is written.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using xde.unity.math;
using xde_types;

namespace XdeRendering {
[AddComponentMenu("XDE/Rendering/Xde Beam Mesh Renderer")]
[ExecuteInEditMode]
public class XdeBeamMeshRenderer : XdeFlexibleRenderer
{
    /// <summary>
    /// One kept frame: its local position, the rotated Y and Z axes that span its vertex ring, and
    /// the rotation itself for later subdivision.
    /// </summary>
    public struct BeamPoint
    {
        public Vector3 pos;
        public Vector3 coY;
        public Vector3 coZ;
        public Quaternion q;
    }

    /// <summary>
    /// The getter returns the override when it is positive; the setter only changes the
    /// beam-provided radius, so an override still wins afterwards.
    /// </summary>
    public override float Radius {
        get
        {
            return radiusOverride > 0f ? radiusOverride : radius;
        }
        set
        {
            radius = value;
        }
    }

    [Tooltip("each tangent is computed by multiplying this with the distance between points")]
    public float tangentFactor = 2.0f;
    /* read-only value reflecting the correct radius, it was set, this value is used to display beams */
    [SerializeField]
    [ReadOnly] private float radius = 0.01f;

    [Tooltip("if > 0 will use this radius instead of one provided by a beam")]
    public float radiusOverride = 0f;
    
    private MeshFilter meshFilter;

    [Tooltip("number of spline steps that are included in a segment to smooth it")]
    public int subDivisions = 0;

    [ReadOnly]
    [Tooltip("number of positions sent by server, actually displays more")]
    public int nbDisplayedPoints;

    /** number of nodes at both extremities that are skipped, because vanishing */
    public int ignoredStartNodes = 0;
    /** number of nodes at both extremities that are skipped, because vanishing */
    public int ignoredEndNodes = 0;
    
    public int nbEdges = 8;

    // the points used with spline are read
    private int theoricalIndex = 0;
    /// <summary>
    /// theoricalIndex counts nodes in the full, uncompressed numbering and theoricalMax holds that
    /// total; the hidden-node window is checked against both.
    /// </summary>
    private int theoricalMax = 0;
    /** point to ignore, because of skipped beginning nodes */
    private int ignored = 0;
    /// <summary>
    /// Number of nodes dropped at the end of the theoretical numbering, copied from ignoredEndNodes
    /// by the beam_positions overload with negatives treated as zero.
    /// </summary>
    private int ignored_last = 0;

    private List<BeamPoint> points = new List<BeamPoint>();
    private Vector3 X = Vector3.left;
    private Vector3 Y = Vector3.up;
    private Vector3 Z = Vector3.forward;

    /// <summary>
    /// Point count of the previous build; any difference forces a mesh clear and index rebuild.
    /// </summary>
    private int lastLength = 0;
    private bool sizeChanged = false;

    private List<Vector3> positions = new List<Vector3>();
    private List<Vector3> normals = new List<Vector3>();
    
    private bool initDone = false;
    
    
    public void InitRadius() {
        var beam = GetComponent<XdeCircularBeam>();
        if (beam != null && beam.beamMaterial != null) {
            radius = beam.beamMaterial.Radius;
        }
    }
    
    private void InitRendering() {
        if (initDone) {
            return;
        }
        // The base class requires a MeshFilter, so one is expected here; initDone turns later
        // calls into no-ops, so the fresh mesh and radius are set once per component.
        if (meshFilter == null && GetComponent<MeshFilter>() != null) {
            meshFilter = GetComponent<MeshFilter>();
        }
        meshFilter.sharedMesh = new Mesh();
        initDone = true;
        points = new List<BeamPoint>();
        InitRadius();
        sizeChanged = true;
    }
    
    private void Reset() {
    }

    void OnEnable() {
        InitRendering();
    }
    
    /// <summary>
    /// The values only take effect on the next beam_positions SetPositions call, which copies them
    /// into the filtering window.
    /// </summary>
    public override void SetHiddenNodes(int num_hidden_start, int num_hidden_end)
    {
        ignoredStartNodes = num_hidden_start;
        ignoredEndNodes = num_hidden_end;
    }

    public override void SetPositions(Displacement[] disp)
    {
        if (!Application.isPlaying) { // sometimes, object does not receive Awake
            InitRendering();
        }
        if (!initDone) {
            return;
        }
        points.Clear();
        theoricalIndex = 0;
        // spline subsampling works with this value
        theoricalMax = disp.Length;

        if (disp.Length < 2) {
            return;
        }
       
        // Mesh vertices live in local space, so each world displacement is premultiplied by the
        // inverse of this transform's world displacement.
        Displacement w2l = Displacement.FromTransformWorld(transform).inverse;

        // origin starts equal to the first node, so the first spline call spans zero distance and
        // ends by adding node 0 itself.
        Displacement origin = w2l * disp[0];
        for(int i=0; i<disp.Length; i++) {
            Displacement localDisplacement = w2l * disp[i];
            AddPositionSpline(localDisplacement, origin);
            origin = localDisplacement;
        }
        // size change?
        if (lastLength != points.Count) {
            sizeChanged = true;
            lastLength = points.Count;
        }

        UpdateMesh();
    }

    public override void SetPositions(xde_types.core.beam_positions pos)
    {
        if (!Application.isPlaying) {
            InitRendering();
        }
        if (!initDone) {
            return;
        }
        points.Clear();

        theoricalIndex = 0;
        theoricalMax = 0;
        // Negative hidden counts are treated as zero.
        ignored = ignoredStartNodes > 0 ? ignoredStartNodes : 0;
        ignored_last = ignoredEndNodes > 0 ? ignoredEndNodes : 0;

        bool subdivisionEnabled = subDivisions > 0;
        
        // spline subsampling works with this value
        if (pos.compressed) {
            // Example: three positions with skipped [3, 2] give theoricalMax 1 + 4 + 3 = 8, the
            // node count before compression.
            theoricalMax = 1; /* first position */
            // each entry adds its own position and the positions it skipped
            for (int i = 0; i < pos.skipped.Count; i++) {
                theoricalMax += 1 + pos.skipped[i];
            }
        } else theoricalMax = pos.positions.Count;

        int N = pos.positions.Count;
        nbDisplayedPoints = N; // for debugging

        if (N < 2) {
            return;
        }
       
        Displacement w2l = Displacement.FromTransformWorld(transform).inverse;

        // The spline path needs exactly one skip count per gap between positions; otherwise each
        // position is added as is and counts as one node.
        if (pos.compressed && pos.skipped.Count == N-1)
        {
            Displacement originPosition = w2l * pos.positions[0].displacement;
            AddPosition(originPosition.position, originPosition.rotation);
            for (int i=1; i< N; i++) {
                Displacement localPosition = w2l * pos.positions[i].displacement;
                int numberOfIgnoredSteps = pos.skipped[i-1];
                // countSteps true makes every reconstructed in-between node consume a theoretical
                // index, so hidden-node filtering follows the uncompressed numbering.
                AddPositionSpline(localPosition, originPosition, numberOfIgnoredSteps, true);
                originPosition = localPosition;
            }
        } else {
            foreach(NormalizedDisplacement dispN in pos.positions) {
                Displacement d = w2l * dispN.displacement;
                AddPosition(d.position, d.rotation);
            }
        }
        // Subdivision runs after filtering, on points already kept, and never consults the index
        // window.
        if (subdivisionEnabled) {
            SubDivise();
        }
        // size change?
        if (lastLength != points.Count) {
            sizeChanged = true;
            lastLength = points.Count;
        }
        UpdateMesh();
    }
    
    /// <summary>
    /// Replaces points with a list holding subDivisions spline points between each consecutive
    /// pair; every add passes countStep false, so nothing is filtered again. The capacity Count *
    /// (subDivisions + 1) covers the Count + (Count - 1) * subDivisions points produced.
    /// </summary>
    private void SubDivise()
    {
        // Hidden nodes can leave no point, although SetPositions returns early when N < 2.
        if (points.Count == 0) {
            return;
        }
        var previousPoints = points;
        points = new List<BeamPoint>(previousPoints.Count * (subDivisions+1));
        var origin = new Displacement(previousPoints[0].pos, previousPoints[0].q);
        AddPosition(origin.position, origin.rotation, false);
        for (int i = 1; i < previousPoints.Count; i++)
        {
            var destination = new Displacement(previousPoints[i].pos, previousPoints[i].q);
            AddPositionSpline(destination, origin, subDivisions, false);
            origin = destination;
        }
    }

    /// <summary>
    /// Inserts steps points at u = i / (steps + 1) between o and d, then adds d itself; for example
    /// steps 3 gives u = 0.25, 0.5 and 0.75. Rotations use Quaternion.Lerp and positions use
    /// Interpolate, with tangents along each frame's X axis (Vector3.left) scaled by the node
    /// distance times tangentFactor.
    /// </summary>
    private void AddPositionSpline(Displacement d, Displacement o, int steps, bool countSteps = false)
    {
        if (steps > 0 && theoricalMax > 0)
        {
            int nbIterations = steps + 1;
            var origin = o.position;
            var destination = d.position;
            var dist = (origin - destination).magnitude;
            Vector3 tangentC0 = dist * tangentFactor * -(o.rotation * X);
            Vector3 tangentC1 = dist * tangentFactor * (d.rotation * X);
            float step_size = 1f / nbIterations;
            for (int i = 1; i < nbIterations; i++)
            {
                float u = i * step_size;
                var p = Interpolate(origin, destination, tangentC0, tangentC1, u);
                var q = Quaternion.Lerp(o.rotation, d.rotation, u);
                AddPosition(p, q, countSteps);
            }
        }

        AddPosition(d.position, d.rotation, countSteps);
    }
    
    /// <summary>
    /// Used by the Displacement array path: only when subDivisions exceeds 1 it inserts
    /// subDivisions - 1 uncounted points at u = i / subDivisions, then adds d as a counted step.
    /// Example: subDivisions 4 inserts points at 0.25, 0.5 and 0.75.
    /// </summary>
    private void AddPositionSpline(Displacement d, Displacement o) {
        if (subDivisions > 1 && theoricalMax > 0) {
            Vector3 origin = o.position;
            Vector3 destination = d.position;
            float dist = (origin - destination).magnitude;
            Vector3 tangentC0 = dist * tangentFactor * -(o.rotation * X);
            Vector3 tangentC1 = dist * tangentFactor * (d.rotation * X);
            float step_size = 1f / subDivisions;
            // positions are added
            // also, first and last are added by inner code
            for (int i=1; i < subDivisions; i++) {
                float u = i * step_size;
                Vector3 pos = Interpolate(origin, destination, tangentC0, tangentC1, u);
                Quaternion q = Quaternion.Lerp(o.rotation, d.rotation, u);
                AddPosition(pos, q, false);
            }
        }

        AddPosition(d.position, d.rotation);
    }
    
    /// <summary>
    /// With countStep true the point is kept only while theoricalIndex lies in [ignored,
    /// theoricalMax - ignored_last), and the index advances either way; for example theoricalMax
    /// 10, ignored 2 and ignored_last 1 keep indices 2 to 8. With countStep false the point is
    /// always kept and the index stays put.
    /// </summary>
    private void AddPosition(Vector3 p, Quaternion q, bool countStep = true)
    {
        if (!countStep || (theoricalIndex >= ignored && theoricalIndex < theoricalMax - ignored_last))
        {
            var point = new BeamPoint {
                pos = p, 
                coY = q * Y, 
                coZ = q * Z, 
                q = q
            };
            points.Add(point);
        }

        if (countStep)
        {
            theoricalIndex++;
        }
    }

    /// <summary>
    /// Returns nPoints unit-circle samples starting at angle 0, plus a copy of the first one at the
    /// end. Example: nPoints 4 gives (1,0), (0,1), (-1,0), (0,-1), (1,0).
    /// </summary>
    private static Vector2[] GenerateCircle(int nPoints)
    {
        var points = new Vector2[nPoints+1];
        float scale = 1f/nPoints;
        for(var i=0; i<nPoints; i++)
        {
            float theta = 2f* Mathf.PI * i * scale;
            var p = new Vector2(Mathf.Cos(theta), Mathf.Sin(theta));
            points[i] = p;
        }
        points[nPoints] = points[0];
        return points;
    }
    
    private void BuildGeometry(Mesh mesh, bool computeIndices)
    {
        int N = points.Count;
        int M = nbEdges;
        int size = N * M;

        positions.Clear();
        normals.Clear();

        if (normals.Capacity < size)
            normals.Capacity = size;
            
        if (positions.Capacity < size)
            positions.Capacity = size;

        float radius = Radius;
        
        var coords = GenerateCircle(nbEdges);
        for(var i=0; i<points.Count; i++)
        {
            var p = points[i];
            Vector3 coX = p.coY;
            Vector3 coY = p.coZ;
            for (int j = 0; j < nbEdges; j++)
            {
                
                // The ring direction mixes the frame's rotated Y and Z axes with circle
                // coordinates; it serves as the vertex normal and, times the radius, as the offset
                // from the node.
                Vector3 n = coords[j].x * coX + coords[j].y * coY;
                var v = p.pos + radius * n;
                
                // Vertex j of ring i lands at index i * nbEdges + j, which the index loop below
                // relies on.
                positions.Add(v);
                normals.Add(n);
            }
        }

        mesh.SetVertices(positions);
        mesh.SetNormals(normals);
        mesh.normals = normals.ToArray();

        if (computeIndices)
        {
            // 6 (2 tris) per "quad"
            var indices = new int[Math.Max(N-1, 0) * 6 * M];

            int n = 0;
            // Each pair of consecutive rings is joined by nbEdges quads of two triangles each, six
            // indices per quad.
            for (int i = 0; i < N-1; i++)
            {
                int k1 = i * M;

                for (int j = 0; j < M-1; j++)
                {
                    indices[n++] = k1 + j;
                    indices[n++] = k1 + j + 1;
                    indices[n++] = k1 + j + M + 1;
                
                    indices[n++] = k1 + j;
                    indices[n++] = k1 + j + M + 1;
                    indices[n++] = k1 + j + M;
                    
                }
                
                // last quad
                indices[n++] = k1 + M - 1;
                // The closing quad wraps the ring's last edge back to its vertex 0. Example with
                // nbEdges 8 and ring 0: triangles (7, 0, 8) and (7, 8, 15).
                indices[n++] = k1;
                indices[n++] = k1 + M;

                indices[n++] = k1 + M - 1;
                indices[n++] = k1 + M;
                indices[n++] = k1 + M + M - 1;
            }
            
            mesh.SetIndices(indices, MeshTopology.Triangles, 0);
        }
    }
    
    private void UpdateMesh()
    {
        Mesh mesh = meshFilter.sharedMesh;
        if (mesh == null)
        {
            // A missing mesh is replaced and forces a full rebuild.
            mesh = new Mesh();
            meshFilter.sharedMesh = mesh;
            sizeChanged = true;
        }
        
        // Without a size change the old triangle indices are kept, which holds because the ring
        // vertex count is the same; otherwise the mesh is cleared and BuildGeometry writes fresh
        // indices.
        if (sizeChanged) mesh.Clear();

        BuildGeometry(mesh, sizeChanged);
        mesh.RecalculateBounds();
        sizeChanged = false;
    }
    
    /// <summary>
    /// Catmull-Rom segment from A to B whose outer control points are A - Ta and B - Tb; u = 0
    /// returns A, and at u = 1 the coefficients reduce to 0.5 * 2B, returning B.
    /// </summary>
    internal static Vector3 Interpolate(Vector3 A, Vector3 B, Vector3 Ta, Vector3 Tb, float u)
    {
        Vector3 a = -Ta + A;
        Vector3 b = A;
        Vector3 c = B;
        Vector3 d = -Tb + B;

        float u2 = u * u;
        float u3 = u2 * u;

        return ((0.5f) * ((-a + 3.0f * b - 3.0f * c + d) * (u3) + (2.0f * a - 5.0f * b + 4.0f * c - d) * (u2) + (-a + c) * u + 2.0f * b));
    }
};
}
