/*
 * Computes, once per mesh, the snapping shapes of a Unity mesh through the native JointAxis
 * library, and answers lookups on them. ComputeForMesh pins the mesh arrays and has a native
 * manager group the triangles into faces. It keeps the circle shapes, then turns the other
 * boundary loops into a polygon or into halves using the corners GetCorners finds. Add files each
 * shape under its type and records the pair on its face. The tables stay in a dictionary keyed by
 * the mesh, so ComputeForMesh must run for a mesh before GetClosestShape or GetShape can find
 * anything there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using XdeGeometry;

namespace Interact.Geometry
{
    /// <summary>
    /// Finds the shapes of meshes for snapping, once per mesh, through the joint axis library: it groups the triangles
    /// into faces and fits circles on their boundary loops. A loop that is no circle is cut at its corners (points
    /// further than the threshold from the line through their neighbours): with fewer corners than the minimum of
    /// circle primitives each side is a half, else the loop is one polygon. A shape is named by its type (the detection
    /// strategy id) and its index among the mesh's shapes of that type.
    /// </summary>
    public class ShapeDetectionManager
    {
        /// <summary>
        /// Shape tables of one mesh, filled by ComputeForMesh and only read afterwards.
        /// </summary>
        private class MeshShapes
        {
            /// <summary>
            /// Indexed by the int value of Shape.Type; that index is the strategy id the lookups
            /// take and return.
            /// </summary>
            public readonly List<Shape>[] m_shapes = { new List<Shape>(), new List<Shape>(), new List<Shape>() };
            /// <summary>
            /// Face id of each triangle, indexed by triangle number (index offset / 3), as written
            /// by the native library.
            /// </summary>
            public int[] m_triangleFaceIds;
            /// <summary>
            /// Indexed by face id: the (type, index within m_shapes[type]) pairs of that face's
            /// shapes.
            /// </summary>
            public readonly List<List<KeyValuePair<int, int>>> m_faceShapes = new List<List<KeyValuePair<int, int>>>();
        }

        /// <summary>
        /// Keyed by the Mesh reference; entries are never removed here.
        /// </summary>
        private readonly Dictionary<Mesh, MeshShapes> m_meshes = new Dictionary<Mesh, MeshShapes>();

        public void ComputeForMesh(Mesh p_mesh, int p_minCirclePrimitives, float p_threshold)
        {
            // A mesh already computed keeps its first result, even if later calls pass other
            // parameters.
            if (p_mesh == null || m_meshes.ContainsKey(p_mesh))
            {
                return;
            }

            var l_result = new MeshShapes();
            Vector3[] l_vertices = p_mesh.vertices;
            int[] l_triangles = p_mesh.triangles;
            // The arrays are pinned so the native side can read them by address; the finally block
            // frees them and deletes the manager even when a native call throws.
            IntPtr l_manager = JointAxis.create_manager();
            GCHandle l_vertexHandle = GCHandle.Alloc(l_vertices, GCHandleType.Pinned);
            GCHandle l_triangleHandle = GCHandle.Alloc(l_triangles, GCHandleType.Pinned);
            try
            {
                JointAxis.set_mesh(l_manager, p_mesh.GetInstanceID(), p_mesh.name, l_vertices.Length, l_vertexHandle.AddrOfPinnedObject(),
                    l_triangles.Length / 3, l_triangleHandle.AddrOfPinnedObject(), 0, IntPtr.Zero);
                JointAxis.set_params(l_manager, p_minCirclePrimitives);
                JointAxis.compute_FAG(l_manager);

                // One slot per triangle, e.g. 36 indices give 12 face ids.
                l_result.m_triangleFaceIds = new int[l_triangles.Length / 3];
                GCHandle l_faceIdHandle = GCHandle.Alloc(l_result.m_triangleFaceIds, GCHandleType.Pinned);
                JointAxis.get_FAG_triangle_face_ids(l_manager, l_faceIdHandle.AddrOfPinnedObject());
                l_faceIdHandle.Free();

                int l_faceCount = JointAxis.get_FAG_face_count(l_manager);
                for (int l_face = 0; l_face < l_faceCount; l_face++)
                {
                    var l_faceShapes = new List<KeyValuePair<int, int>>();
                    l_result.m_faceShapes.Add(l_faceShapes);
                    // The plane normal becomes the axis of this face's polygons; it stays zero
                    // when the face has no plane shape, and the last plane wins if there are
                    // several.
                    Vector3 l_normal = Vector3.zero;
                    // Circle rims are kept so that an identical boundary loop is not added a
                    // second time as a polygon or halves.
                    var l_circleRims = new List<Vector3[]>();

                    for (int l_shape = 0; l_shape < JointAxis.get_FAG_face_shape_count(l_manager, l_face); l_shape++)
                    {
                        var l_line = new Vector3[JointAxis.get_FAG_face_shape_line_length(l_manager, l_face, l_shape)];
                        GCHandle l_lineHandle = GCHandle.Alloc(l_line, GCHandleType.Pinned);
                        JointAxis.get_FAG_face_shape_line(l_manager, l_face, l_shape, l_lineHandle.AddrOfPinnedObject());
                        l_lineHandle.Free();
                        int l_type = 0;
                        float l_radius = 0f;
                        var l_center = new JointAxis.Vector3();
                        var l_axis = new JointAxis.Vector3();
                        JointAxis.get_FAG_face_shape_params(l_manager, l_face, l_shape, ref l_type, ref l_center, ref l_axis, ref l_radius);

                        // 1 plane, 2 circle, 3 axis (an axis is no outline to snap to)
                        if (l_type == 1)
                        {
                            l_normal = new Vector3(l_axis.x, l_axis.y, l_axis.z);
                        }
                        else if (l_type == 2 && l_line.Length > 0)
                        {
                            l_circleRims.Add(l_line);
                            // The first point is repeated to close the outline, e.g. p0,p1,p2,p3
                            // becomes p0,p1,p2,p3,p0.
                            Add(l_result, l_faceShapes, new Shape
                            {
                                m_type = Shape.Type.Circle,
                                m_center = new Vector3(l_center.x, l_center.y, l_center.z),
                                m_axis = new Vector3(l_axis.x, l_axis.y, l_axis.z),
                                m_lines = l_line.Concat(new[] { l_line[0] }).ToArray(),
                            });
                        }
                    }

                    for (int l_loop = 0; l_loop < JointAxis.get_FAG_face_boundary_count(l_manager, l_face); l_loop++)
                    {
                        var l_line = new Vector3[JointAxis.get_FAG_face_boundary_line_length(l_manager, l_face, l_loop)];
                        GCHandle l_lineHandle = GCHandle.Alloc(l_line, GCHandleType.Pinned);
                        JointAxis.get_FAG_face_boundary_line(l_manager, l_face, l_loop, l_lineHandle.AddrOfPinnedObject());
                        l_lineHandle.Free();
                        // Fewer than two points make no segment; the rim comparison uses exact
                        // element-wise equality.
                        if (l_line.Length < 2 || l_circleRims.Any(p_rim => p_rim.SequenceEqual(l_line)))
                        {
                            continue;
                        }

                        List<Vector3> l_corners = GetCorners(l_line, p_threshold);
                        // E.g. with a minimum of 6, a hexagon loop with 6 corners gives one
                        // polygon, while a rectangle with 4 corners gives 4 halves.
                        if (l_corners.Count >= p_minCirclePrimitives)
                        {
                            Add(l_result, l_faceShapes, new Shape
                            {
                                m_type = Shape.Type.Polygon,
                                m_center = l_corners.Aggregate(Vector3.zero, (p_sum, p_corner) => p_sum + p_corner) / l_corners.Count,
                                m_axis = l_normal,
                                m_lines = l_corners.Concat(new[] { l_corners[0] }).ToArray(),
                            });
                            continue;
                        }
                        // Pairs each corner with the next, wrapping from the last to the first.
                        for (int i = 0; i < l_corners.Count; i++)
                        {
                            Vector3 l_a = l_corners[i];
                            Vector3 l_b = l_corners[(i + 1) % l_corners.Count];
                            // Equal consecutive corners give no direction; this also skips a loop
                            // with a single corner, where i and (i + 1) % 1 name the same point.
                            if (l_a == l_b)
                            {
                                continue;
                            }
                            Add(l_result, l_faceShapes, new Shape
                            {
                                m_type = Shape.Type.Half,
                                m_center = (l_a + l_b) / 2f,
                                m_axis = (l_b - l_a).normalized,
                                m_lines = new[] { l_a, l_b },
                            });
                        }
                    }
                }
            }
            finally
            {
                l_vertexHandle.Free();
                l_triangleHandle.Free();
                JointAxis.delete_manager(l_manager);
            }
            // Stored only after every native call succeeded; an exception leaves the mesh
            // unrecorded, so a later call computes it again.
            m_meshes[p_mesh] = l_result;
        }

        private static void Add(MeshShapes p_meshShapes, List<KeyValuePair<int, int>> p_faceShapes, Shape p_shape)
        {
            List<Shape> l_shapes = p_meshShapes.m_shapes[(int)p_shape.m_type];
            // The count is read before adding, so it is the new shape's index in its type list.
            p_faceShapes.Add(new KeyValuePair<int, int>((int)p_shape.m_type, l_shapes.Count));
            l_shapes.Add(p_shape);
        }

        /// <summary> The points of a closed loop that stand further than p_threshold from the line through their neighbours. </summary>
        private static List<Vector3> GetCorners(Vector3[] p_loop, float p_threshold)
        {
            var l_corners = new List<Vector3>();
            for (int i = 0; i < p_loop.Length; i++)
            {
                // Neighbours wrap around the loop: point 0 takes the last point as its previous
                // one.
                Vector3 l_previous = p_loop[(i + p_loop.Length - 1) % p_loop.Length];
                Vector3 l_next = p_loop[(i + 1) % p_loop.Length];
                // Foot of the perpendicular from the point onto the line through its neighbours.
                // E.g. previous (0,0,0), next (2,0,0) and point (1,1,0) project to (1,0,0), a
                // distance of 1. When both neighbours coincide, the projection onto the zero
                // vector yields the previous point itself.
                Vector3 l_onLine = l_previous + Vector3.Project(p_loop[i] - l_previous, l_next - l_previous);
                if (Vector3.Distance(p_loop[i], l_onLine) > p_threshold)
                {
                    l_corners.Add(p_loop[i]);
                }
            }
            return l_corners;
        }

        /// <summary>
        /// The shape of the hit triangle's face whose outline passes nearest to the hit point (circles, then halves, then
        /// polygons on a tie), for the mesh of p_transform's MeshFilter, computed before. Both ids stay as they are when
        /// there is none.
        /// </summary>
        public void GetClosestShape(Transform p_transform, Vector3 p_point, int p_triangleIndex, ref int p_strategyId, ref int p_shapeId)
        {
            // The sharedMesh must be the same Mesh object that was passed to ComputeForMesh, since
            // the dictionary is keyed by reference.
            MeshFilter l_meshFilter = p_transform.GetComponent<MeshFilter>();
            if (!l_meshFilter || l_meshFilter.sharedMesh == null || !m_meshes.TryGetValue(l_meshFilter.sharedMesh, out MeshShapes l_meshShapes)
                || p_triangleIndex < 0 || p_triangleIndex >= l_meshShapes.m_triangleFaceIds.Length)
            {
                return;
            }

            int l_face = l_meshShapes.m_triangleFaceIds[p_triangleIndex];
            if (l_face < 0 || l_face >= l_meshShapes.m_faceShapes.Count)
            {
                return;
            }

            // Outlines are stored in mesh-local space, so the hit point is brought into that space
            // before distances are measured.
            Vector3 l_local = p_transform.InverseTransformPoint(p_point);
            float l_best = float.PositiveInfinity;
            var l_ids = new int[2];
            // Ordering by type, together with the strict comparison below, lets the lower type
            // value keep a tie.
            foreach (var l_candidate in l_meshShapes.m_faceShapes[l_face].OrderBy(p_id => p_id.Key))
            {
                // Only the distance is used; the ids written into l_ids are ignored here.
                Maths3D.GetClosestPointToLines(l_local, l_meshShapes.m_shapes[l_candidate.Key][l_candidate.Value].m_lines, out float l_distance, l_ids);
                if (l_distance < l_best)
                {
                    l_best = l_distance;
                    p_strategyId = l_candidate.Key;
                    p_shapeId = l_candidate.Value;
                }
            }
        }

        public Shape GetShape(int p_strategyId, int p_shapeId, Mesh p_mesh)
        {
            // An unknown mesh or any out-of-range id returns null instead of throwing.
            if (p_mesh == null || !m_meshes.TryGetValue(p_mesh, out MeshShapes l_meshShapes)
                || p_strategyId < 0 || p_strategyId >= l_meshShapes.m_shapes.Length
                || p_shapeId < 0 || p_shapeId >= l_meshShapes.m_shapes[p_strategyId].Count)
            {
                return null;
            }
            return l_meshShapes.m_shapes[p_strategyId][p_shapeId];
        }

        /// <summary> The shape's axis, outline and centre in the world space of p_transform. </summary>
        public static void GetShapePartsInWorld(Transform p_transform, Shape p_shape, out Vector3 p_axis, out Vector3[] p_lines, out Vector3 p_center)
        {
            // TransformDirection applies only rotation, so the axis keeps its length, while points
            // and centre also take the transform's position and scale.
            p_axis = p_transform.TransformDirection(p_shape.m_axis);
            p_lines = p_shape.m_lines.Select(p_transform.TransformPoint).ToArray();
            p_center = p_transform.TransformPoint(p_shape.m_center);
        }
    }
}
