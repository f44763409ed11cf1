/*
 * Checks the beam and geometry helpers against small shapes whose answers can be worked out by
 * hand. A three-point straight line drives the beam meshes, frames and resampling. A unit box and
 * an open 16-sided tube, built here as flat vertex and index arrays, go to the native joint-axis
 * manager through JointAxes, which creates the manager, loads the mesh and computes before any
 * query is made. Each of those tests deletes the manager at its end. The tube also feeds the
 * medial-axis and remeshing routines.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;
using XdeGeometry;

namespace Tests.Pcl
{
    public class GeometryTests : PclScene
    {
        /// <summary>
        /// Three points one unit apart along x, so every segment points along Vector3.right and the
        /// whole line is 2 long.
        /// </summary>
        static readonly Vector3[] Line = { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0) };

        [Fact]
        public void Beam_meshes_follow_the_centre_line()
        {
            // radii and radiiIndices pair up: radius 0.25 at position 0 and 1 at position 2, with
            // no ring at position 1, while the single radius 0.5 is what the tube uses.
            var beam = new BeamDescription { positions = Line, radius = 0.5f, radii = new[] { 0.25f, 1f }, radiiIndices = new[] { 0, 2 } };
            Transform frame = new GameObject("beam").transform;

            Mesh line = BeamRendering.GenerateString("line", beam);
            Mesh rings = BeamRendering.GenerateRadiusMesh("rings", beam, frame, 4);
            Mesh tube = BeamRendering.GenerateTubeMesh("tube", beam, frame, 4);

            Assert.Equal(Line, line.vertices);
            Assert.Equal(MeshTopology.LineStrip, line.GetTopology(0));
            // With 4 sides a ring has 4 vertices, so two rings give 8, each at distance radii[k]
            // from the x axis; rounding to 4 places absorbs the sine and cosine error.
            Assert.Equal(new[] { 0.25f, 0.25f, 0.25f, 0.25f, 1, 1, 1, 1 }, rings.vertices.Select(v => (float)Math.Round(new Vector2(v.y, v.z).magnitude, 4)));
            // The rings sit only at x = 0 and x = 2, the two positions named in radiiIndices.
            Assert.Equal(new[] { 0f, 0, 0, 0, 2, 2, 2, 2 }, rings.vertices.Select(v => v.x));
            Assert.Equal(16, rings.GetIndices(0).Length);
            // One ring of 4 vertices per position gives 3 × 4 = 12, all at the radius 0.5.
            Assert.Equal(12, tube.vertexCount);
            Assert.All(tube.vertices, v => Assert.Equal(0.5f, new Vector2(v.y, v.z).magnitude, 4));
            // Two segments × 4 sides × 2 triangles × 3 indices = 48.
            Assert.Equal(48, tube.triangles.Length);
            // A single position has no segment, so no tube mesh is returned.
            Assert.Null(BeamRendering.GenerateTubeMesh("one", new BeamDescription { positions = new[] { Vector3.zero } }, frame));
        }

        [Fact]
        public void Beam_frames_and_resampling()
        {
            Frame[] frames = BeamUtils.GenerateOrientations(Line);
            Disp[] disps = BeamUtils.GenerateDisplacements(Line);
            Disp[] even = BeamUtils.GetModifiedDisplacements(new[] { new Disp(Vector3.zero, Quaternion.identity), new Disp(new Vector3(3, 0, 0), Quaternion.identity), new Disp(new Vector3(3, 1, 0), Quaternion.identity) }, 1);

            // On a straight line along x, each frame's X follows the line, Y is up and Z is the
            // cross product of the two.
            Assert.Equal(Vector3.right, frames[2].X);
            Assert.Equal(Vector3.up, frames[0].Y);
            Assert.Equal(Vector3.Cross(Vector3.right, Vector3.up), frames[1].Z);
            // Displacement positions are the input points, and the first rotation is expected to
            // be the identity within 0.01 degrees.
            Assert.Equal(Line[2], disps[2].pos);
            Assert.True(Quaternion.Angle(Quaternion.identity, disps[0].rot) < 0.01f);
            // Resampling keeps the point count: the path is 3 + 1 = 4 long, so 3 points fall every
            // 4 / 2 = 2 along it, at 0, at x = 2 on the first leg, and at 4, the far end (3, 1,
            // 0).
            Assert.Equal(new[] { 0f, 2, 3 }, even.Select(d => d.pos.x));
            Assert.Equal(new Vector3(3, 1, 0), even[2].pos);
            // A straight line at tolerance 0.5 is expected to simplify to no displacements at all.
            Assert.Empty(BeamUtils.GetSimplifiedDisplacements(disps, 0.5f));
        }

        [Fact]
        public void Beam_resampling_turns_by_the_fraction_of_the_segment_and_keeps_the_points_with_divider_1()
        {
            // an 8-long segment turning 90 degrees, then 3 more: 5 points every 2.75, the first 2.75 into the segment
            Quaternion turned = Quaternion.AngleAxis(90, Vector3.right);
            // Points at x = 0, 8, 9, 10, 11 where only the first has the identity rotation, so the
            // whole turn happens over the 8-long first segment.
            Disp[] path = new[] { 0f, 8, 9, 10, 11 }.Select((x, i) => new Disp(new Vector3(x, 0, 0), i == 0 ? Quaternion.identity : turned)).ToArray();
            // The second sample lies 2.75 into that segment, so its rotation is 2.75 / 8 of 90
            // degrees, about 30.9.
            Assert.InRange(Quaternion.Angle(Quaternion.identity, BeamUtils.GetModifiedDisplacements(path, 1)[1].rot), 30f, 31f);

            Disp[] line = Enumerable.Range(0, 5).Select(z => new Disp(new Vector3(0, 0, z), Quaternion.identity)).ToArray();
            // With divider 1 the five collinear points all come back in order, unlike the empty
            // result at 0.5 above.
            Assert.Equal(new[] { 0f, 1, 2, 3, 4 }, BeamUtils.GetSimplifiedDisplacements(line, 1).Select(d => d.pos.z));
        }

        /// <summary>
        /// Builds an axis-aligned unit cube centred on the origin, returning the triangle indices
        /// and writing flat x, y, z floats to vertices.
        /// </summary>
        static int[] Box(out float[] vertices)
        {
            // 24 vertices, four per side as a renderer mesh has them
            var v = new System.Collections.Generic.List<float>();
            var t = new System.Collections.Generic.List<int>();
            Vector3[] n = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (Vector3 normal in n)
            {
                // Rotating the components of an axis-aligned normal gives a perpendicular axis a,
                // and b = normal × a completes the side's square; for right, a is forward and b is
                // down.
                Vector3 a = new Vector3(normal.y, normal.z, normal.x), b = Vector3.Cross(normal, a);
                // Index of this side's first vertex, since each vertex takes three floats.
                int s = v.Count / 3;
                foreach (var c in new[] { -a - b, a - b, a + b, -a + b })
                {
                    // Corners are ±a ±b; adding the normal and halving puts every coordinate at
                    // ±0.5.
                    Vector3 p = (normal + c) * 0.5f;
                    v.AddRange(new[] { p.x, p.y, p.z });
                }
                // Two triangles fanning from the side's first corner, so triangles 2k and 2k + 1
                // belong to side k.
                t.AddRange(new[] { s, s + 1, s + 2, s, s + 2, s + 3 });
            }
            vertices = v.ToArray();
            return t.ToArray();
        }

        /// <summary>
        /// Creates a joint-axis manager for one mesh, sets minCircle, loads the vertices and
        /// triangles with an empty line list and computes; the caller must delete the returned
        /// manager.
        /// </summary>
        static IntPtr JointAxes(float[] vertices, int[] triangles, int minCircle)
        {
            IntPtr m = JointAxis.create_manager();
            JointAxis.set_params(m, minCircle);
            // The arrays are pinned so their addresses stay fixed while set_mesh is handed raw
            // pointers to them; the handles are freed right after that call.
            GCHandle hv = GCHandle.Alloc(vertices, GCHandleType.Pinned), ht = GCHandle.Alloc(triangles, GCHandleType.Pinned), hl = GCHandle.Alloc(new int[0], GCHandleType.Pinned);
            // Counts are in vertices and triangles, hence the divisions by 3, and the 0 goes with
            // the empty int array.
            JointAxis.set_mesh(m, 1, "part", vertices.Length / 3, hv.AddrOfPinnedObject(), triangles.Length / 3, ht.AddrOfPinnedObject(), 0, hl.AddrOfPinnedObject());
            hv.Free(); ht.Free(); hl.Free();
            JointAxis.compute_FAG(m);
            return m;
        }

        [Fact]
        public void Joint_axes_find_the_flat_faces_of_a_box()
        {
            IntPtr m = JointAxes(BoxVertices(out int[] triangles), triangles, 8);

            Assert.Equal(6, JointAxis.get_FAG_face_count(m));
            int[] ids = new int[12];
            GCHandle h = GCHandle.Alloc(ids, GCHandleType.Pinned);
            JointAxis.get_FAG_triangle_face_ids(m, h.AddrOfPinnedObject());
            h.Free();
            // Box emits the sides in the order right, left, up, down, forward, back, two triangles
            // each, so the triangles pair up into faces 0 to 5.
            Assert.Equal(new[] { 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5 }, ids);
            int type = 0; float radius = -1;
            var centre = new JointAxis.Vector3(); var axis = new JointAxis.Vector3();
            // Face 2 is the top side, expected to carry one shape of type 1 centred at (0, 0.5, 0)
            // with its axis up and a four-point boundary line.
            Assert.Equal(1, JointAxis.get_FAG_face_shape_count(m, 2));
            JointAxis.get_FAG_face_shape_params(m, 2, 0, ref type, ref centre, ref axis, ref radius);
            Assert.Equal(1, type);
            Assert.Equal(new[] { 0f, 0.5f, 0f }, new[] { centre.x, centre.y, centre.z });
            Assert.Equal(new[] { 0f, 1f, 0f }, new[] { axis.x, axis.y, axis.z });
            Assert.Equal(4, JointAxis.get_FAG_face_boundary_line_length(m, 2, 0));
            int face = -1, shape = -1;
            // A query near the top of the box is expected to land on face 2.
            JointAxis.get_FAG_face_closest_shape(m, -1, 0.2f, 0.55f, 0.1f, 0.1f, ref face, ref shape);
            Assert.Equal(2, face);
            JointAxis.delete_manager(m);
        }

        static float[] BoxVertices(out int[] triangles) { triangles = Box(out float[] v); return v; }

        /// <summary>An open tube of radius 2 along y, 16 sides, from y = 0 to 3.</summary>
        static float[] Tube(out int[] triangles)
        {
            var v = new System.Collections.Generic.List<float>();
            var t = new System.Collections.Generic.List<int>();
            // Two rings of 16 vertices, at y = 0 for indices 0–15 and at y = 3 for 16–31, each at
            // radius 2 in the x-z plane.
            for (int r = 0; r < 2; r++)
                for (int i = 0; i < 16; i++)
                    v.AddRange(new[] { 2 * (float)Math.Cos(i * Math.PI / 8), 3f * r, 2 * (float)Math.Sin(i * Math.PI / 8) });
            for (int i = 0; i < 16; i++)
            {
                // b wraps to 0 after 15, so the last quad closes the tube.
                int a = i, b = (i + 1) % 16;
                // Each side is the quad a, b on the lower ring and a + 16, b + 16 on the upper
                // ring, split into two triangles.
                t.AddRange(new[] { a, a + 16, b, b, a + 16, b + 16 });
            }
            triangles = t.ToArray();
            return v.ToArray();
        }

        [Fact]
        public void Joint_axes_find_the_circles_and_axis_of_a_tube()
        {
            IntPtr m = JointAxes(Tube(out int[] triangles), triangles, 8);

            // The whole tube surface is one face carrying three shapes.
            Assert.Equal(1, JointAxis.get_FAG_face_count(m));
            Assert.Equal(3, JointAxis.get_FAG_face_shape_count(m, 0));
            int type = 0; float radius = 0;
            var centre = new JointAxis.Vector3(); var axis = new JointAxis.Vector3();
            // Shape 0 is expected to be of type 2, with radius 2 and its axis along y.
            JointAxis.get_FAG_face_shape_params(m, 0, 0, ref type, ref centre, ref axis, ref radius);
            Assert.Equal(2, type);
            Assert.Equal(2f, radius, 4);
            Assert.Equal(1f, Math.Abs(axis.y), 4);
            // Shape 2 is expected to be of type 3, centred halfway up the 3-high tube, with a
            // two-point line along y.
            JointAxis.get_FAG_face_shape_params(m, 0, 2, ref type, ref centre, ref axis, ref radius);
            Assert.Equal(3, type);
            Assert.Equal(1.5f, centre.y, 4);
            Assert.Equal(1f, Math.Abs(axis.y), 4);
            Assert.Equal(2, JointAxis.get_FAG_face_shape_line_length(m, 0, 2));
            JointAxis.delete_manager(m);
        }

        [Fact]
        public void Medial_axes_give_one_cable_per_tube()
        {
            float[] flat = Tube(out int[] triangles);
            // Regroups the flat floats into Vector3 values, three floats per vertex.
            Vector3[] vertices = Enumerable.Range(0, flat.Length / 3).Select(i => new Vector3(flat[3 * i], flat[3 * i + 1], flat[3 * i + 2])).ToArray();

            BeamDescription[] cables = MedialAxes.ComputeThreadSafe(vertices, triangles, false);

            // The tube gives one cable of radius 2 running along the y axis from y = 0 to y = 3.
            BeamDescription cable = Assert.Single(cables);
            Assert.Equal(2f, cable.radius, 4);
            Assert.Equal(new[] { 0f, 3f }, cable.positions.Select(p => (float)Math.Round(p.y, 4)));
            Assert.All(cable.positions, p => Assert.Equal(0f, new Vector2(p.x, p.z).magnitude, 4));
            // a flat square is no cable when meshes are skipped
            Assert.Null(MedialAxes.ComputeThreadSafe(new[] { Vector3.zero, Vector3.right, Vector3.forward, new Vector3(1, 0, 1) }, new[] { 0, 2, 1, 1, 2, 3 }, true));
            // The tube is listed twice, with the second copy's indices offset by its 32 vertices;
            // welding merges the coincident vertices back to 32, so both copies' indices point at
            // the same vertices.
            MeshDescripion welded = MedialAxes.RemeshThreadSafe(vertices.Concat(vertices).ToArray(), triangles.Concat(triangles.Select(i => i + 32)).ToArray());
            Assert.Equal(32, welded.vertices.Length);
            Assert.Equal(triangles.Concat(triangles), welded.indices);
        }
    }
}
