/*
 * Picks a snap point for a raycast hit on a mesh, using the shape detected nearest the hit
 * (circle, half or polygon) and the mesh vertex nearest the hit. GetSnapPoint first looks up that
 * shape and vertex, then branches on the shape type and the allowed SnapType flags. Nearness is
 * tested in screen space with the given camera against the shared static threshold. When a first
 * snap is given, edge snaps first try to place the point so that the measured segment meets the
 * edge at a right angle. If no branch produces a result, a VERTEX-typed snap holding the raw hit
 * point is returned.
 */
using UnityEngine;
using Interact.Geometry;
using Interact.Simulation;

namespace Interact.Immersion.Tools
{
    public static class Snap
    {
        /// <summary>
        /// Values combine as bit flags, and ALL sets every bit, so HasFlag is true for each member
        /// when ALL is passed.
        /// </summary>
        [System.Flags]
        public enum SnapType
        {
            /// <summary>
            /// EDGE uses the lowest bit, so HasFlag(SnapType.EDGE) is true only when edge snapping
            /// is enabled.
            /// </summary>
            EDGE      = 1 << 0,
            CIRCLE    = 1 << 1,
            VERTEX    = 1 << 2,
            ALL       = ~0
        }

        /// <summary>
        /// Which fields are set depends on the branch that built it. Circle snaps fill origin, axis
        /// and radius, while the fallback has a null shape and shape id 0.
        /// </summary>
        public class SnapPoint
        {
            public int m_shapeId;
            public Vector3 m_point;
            public Vector3 m_origin;
            public Vector3 m_axis;
            public float m_radius;
            public SnapType m_snapType;
            public Shape   m_shape;
        }

        /// <summary>
        /// Compared with the Vector3.Distance between WorldToScreenPoint results, whose x and y are
        /// pixels and whose z is depth from the camera.
        /// </summary>
        private static float s_threshold = 30f;

        /// <summary>
        /// Negative values are clamped to 0. At 0, only exact screen-space matches pass the
        /// threshold tests.
        /// </summary>
        public static float Threshold { get { return s_threshold; } set { s_threshold = Mathf.Max(0, value); } }

        public static SnapPoint GetSnapPoint(UniversalRaycastHit p_hit, SnapPoint p_firstSnap, Camera p_camera, SnapType p_snapType = SnapType.ALL)
        {
            // We want to snap to the closest shape to where the raycast hits
            Shape l_preferredSnapShape;
            int   l_preferredSnapShapeId;
            // Gives a null shape and id -1 when the hit object has no usable mesh or triangle
            // index, which leads to the fallback result.
            GetClosestShape(p_hit, out l_preferredSnapShape, out l_preferredSnapShapeId);

            // Fallback result, kept unless a branch below returns or replaces it. It is typed
            // VERTEX but carries the hit point, not a mesh vertex.
            var l_preferredSnap = new SnapPoint
            {
                m_snapType = SnapType.VERTEX,
                m_point = p_hit.m_point,
                m_origin = p_hit.m_origin,
            };

            // Closest Vertex Snapping
            Vector3 l_preferredSnapVertex = GetClosestVertex(p_hit);

            if (l_preferredSnapShape != null && l_preferredSnapShape.m_type == Shape.Type.Circle)
            {
                var l_center = p_hit.m_transform.TransformPoint(l_preferredSnapShape.m_center);
                var l_a      = p_hit.m_transform.TransformPoint(l_preferredSnapShape.m_lines[0]);
                // The radius is the world distance from the center to the first stored line point,
                // so it follows the transform's scale.
                var l_radius = Vector3.Distance(l_center, l_a);

                var l_distanceFromCenter = GetDistToShape(l_preferredSnapShape, p_hit);
                // This is the hit's distance from the center as a percentage of the radius.
                // Example: radius 0.05 with the hit 0.03 away gives 60, which picks the center;
                // 0.05 away gives 100, which falls between 90 and 110 and goes to the vertex
                // branch.
                float l_angle = l_distanceFromCenter * 100.0f / l_radius;

                var l_axis = p_hit.m_transform.TransformDirection(l_preferredSnapShape.m_axis);

                // 0–90 (inside) and 110–200 (just outside) snap to the center. The band around the
                // rim and anything past twice the radius go to the vertex branch.
                if ((l_angle >= 110f && l_angle <= 200f)
                  || (l_angle >= 0f && l_angle <= 90f))
                {
                    //Check for circle center snapping
                    if (p_snapType.HasFlag(SnapType.CIRCLE))
                    {
                        // Without the CIRCLE flag the fallback stays, not a vertex snap.
                        l_preferredSnap = new SnapPoint
                        {
                            m_snapType = SnapType.CIRCLE,
                            m_shapeId = l_preferredSnapShapeId,
                            m_point   = l_center,
                            m_origin = l_a,
                            m_axis = l_axis,
                            m_radius = l_radius,
                            m_shape  = l_preferredSnapShape,
                        };
                    }
                }
                // Check for edge snapping
                else
                {
                    // Without the VERTEX flag the fallback is kept.
                    if (p_snapType.HasFlag(SnapType.VERTEX))
                    {
                        l_preferredSnap = new SnapPoint
                        {
                            m_snapType   = SnapType.VERTEX,
                            m_shapeId    = l_preferredSnapShapeId,
                            m_point      = l_preferredSnapVertex,
                            m_shape      = l_preferredSnapShape,
                        };
                    }
                }
            }
            else
            {
                var l_hitPointScreenSpace = p_camera.WorldToScreenPoint(p_hit.m_point);

                if (l_preferredSnapShape != null)
                {
                    if (l_preferredSnapShape.m_type == Shape.Type.Half)
                    {
                        // A half shape is given by the two local-space endpoints m_lines[0] and
                        // m_lines[1].
                        if (p_snapType.HasFlag(SnapType.EDGE) || p_snapType.HasFlag(SnapType.VERTEX))
                        {
                            Vector3 l_a = p_hit.m_transform.TransformPoint(l_preferredSnapShape.m_lines[0]);
                            Vector3 l_b = p_hit.m_transform.TransformPoint(l_preferredSnapShape.m_lines[1]);

                            // A perpendicular snap that passes its angle test takes precedence
                            // over both endpoint and edge snapping.
                            if (p_firstSnap != null)
                            {
                                SnapPoint l_perpSnap = SnapPerpendicularly(p_hit, p_firstSnap, l_preferredSnapShapeId, l_preferredSnapShape);
                                if (l_perpSnap != null)
                                    return l_perpSnap;
                            }

                            Vector3 l_aScreenPos = p_camera.WorldToScreenPoint(l_a);
                            Vector3 l_bScreenPos = p_camera.WorldToScreenPoint(l_b);

                            Vector3 l_hoverScreenPos = p_camera.WorldToScreenPoint(p_hit.m_point);

                            var l_aDistance = Vector3.Distance(l_aScreenPos, l_hoverScreenPos);
                            var l_bDistance = Vector3.Distance(l_bScreenPos, l_hoverScreenPos);

                            Vector3 l_closestpoint;
                            // Endpoint a is tested first, so a wins when both endpoints are within
                            // the threshold.
                            if (l_aDistance <= s_threshold)
                            {
                                l_closestpoint = l_a;
                            }
                            else if (l_bDistance <= s_threshold)
                            {
                                l_closestpoint = l_b;
                            }
                            else
                            {
                                // Projects onto the infinite line through a and b, so the point
                                // can lie beyond either endpoint.
                                l_closestpoint = GetClosestPointOnLine(p_hit.m_point, l_a, l_b);
                            }

                            // EDGE takes precedence over VERTEX. The guard above ensures one of
                            // them is set, so this is not returned as null.
                            SnapPoint l_retVal = null;

                            // Check for edge snapping
                            if (p_snapType.HasFlag(SnapType.EDGE))
                            {
                                l_retVal = new SnapPoint
                                {
                                    m_snapType = SnapType.EDGE,
                                    m_shapeId = l_preferredSnapShapeId,
                                    m_point = l_closestpoint,
                                    m_shape = l_preferredSnapShape,
                                };
                            }
                            // Check for vertex snapping if there is not edge snapping
                            else if (p_snapType.HasFlag(SnapType.VERTEX))
                            {
                                l_retVal = new SnapPoint
                                {
                                    m_snapType   = SnapType.VERTEX,
                                    m_shapeId    = l_preferredSnapShapeId,
                                    m_point      = l_preferredSnapVertex,
                                    m_shape      = l_preferredSnapShape,
                                };
                            }

                            return l_retVal;
                        }
                    }
                    else if (l_preferredSnapShape.m_type == Shape.Type.Polygon)
                    {
                        // For polygons an allowed VERTEX flag wins outright and skips the edge
                        // search, so only EDGE without VERTEX reaches edge snapping.
                        if (p_snapType.HasFlag(SnapType.VERTEX))
                        {
                            return new SnapPoint
                            {
                                m_snapType = SnapType.VERTEX,
                                m_shapeId = l_preferredSnapShapeId,
                                m_point = l_preferredSnapVertex,
                                m_shape = l_preferredSnapShape
                            };
                        }
                        else
                        {
                            // Get lines from the hexagon mesh
                            Vector3   l_lineA;
                            Vector3[] l_linesB;
                            Vector3   l_axisC;
                            ShapeDetectionManager.GetShapePartsInWorld(p_hit.m_transform, l_preferredSnapShape, out l_axisC, out l_linesB, out l_lineA);

                            // Find the closest line of the shape
                            int[] l_outClosestLineIds = new int[2];
                            Vector3 l_outClosestPoint;
                            float l_outDistance;

                            // l_outClosestLineIds receives two indices that are used below to read
                            // the edge endpoints from m_lines.
                            l_outClosestPoint = Maths3D.GetClosestPointToLines(p_hit.m_point, l_linesB, out l_outDistance, l_outClosestLineIds);

                            // Check if the calculated line is near to the hit
                            if (Vector3.Distance(p_camera.WorldToScreenPoint(l_outClosestPoint), l_hitPointScreenSpace) <= s_threshold)
                            {
                                // Has it got to snap perpendicularly
                                if (p_firstSnap != null)
                                {
                                    // Local-space points are passed here; SnapPerpendicularly
                                    // converts them to world space.
                                    var l_edgeStart = l_preferredSnapShape.m_lines[l_outClosestLineIds[0]];
                                    var l_edgeEnd = l_preferredSnapShape.m_lines[l_outClosestLineIds[1]];

                                    SnapPoint l_perpSnap = SnapPerpendicularly(p_hit, p_firstSnap, l_preferredSnapShapeId, l_preferredSnapShape, l_edgeStart, l_edgeEnd);
                                    if (l_perpSnap != null)
                                        return l_perpSnap;
                                }

                                var l_pointToSnap = l_outClosestPoint;

                                // Edge snapping
                                if (p_snapType.HasFlag(SnapType.EDGE))
                                {
                                    return new SnapPoint
                                    {
                                        m_snapType = SnapType.EDGE,
                                        m_shapeId = l_preferredSnapShapeId,
                                        m_point = l_pointToSnap,
                                        m_shape = l_preferredSnapShape,
                                    };
                                }

                                // No Vertex Snapping for hexagon meshes
                            }
                        }
                    }
                }
            }

            // Reached when there is no shape or the type is not circle, half or polygon, and
            // wherever a branch above neither returns nor replaces the fallback (for example a
            // polygon edge beyond the threshold).
            return l_preferredSnap;
        }

        /// <summary>
        /// Returns an EDGE snap on the target edge's line that makes the segment from p_firstSnap
        /// perpendicular to the edge, or null if the hit is not near perpendicular. For shapes
        /// other than half shapes, both edge points must be passed, since .Value throws on null.
        /// </summary>
        private static SnapPoint SnapPerpendicularly(UniversalRaycastHit p_hit, SnapPoint p_firstSnap, int p_shapeId, Shape p_targetShape, Vector3? p_edgeStart = null, Vector3? p_edgeEnd = null)
        {
            // Set the edges if the shape is a plane
            if (p_targetShape.m_type == Shape.Type.Half)
            {
                p_edgeStart = p_targetShape.m_lines[0];
                p_edgeEnd = p_targetShape.m_lines[1];
            }

            var l_a = p_hit.m_transform.TransformPoint(p_edgeStart.Value);
            var l_b = p_hit.m_transform.TransformPoint(p_edgeEnd.Value);

            // Calculate vectors along directions of edge and plane normal
            var l_edgeDir   = (l_b - l_a).normalized;
            // In-surface direction at right angles to the edge: the hit normal crossed with the
            // edge direction.
            var l_snapPlane = Vector3.Cross(p_hit.m_normal, l_edgeDir).normalized;

            // Check if these vectors are perpendicular to each other
            float l_angle = Vector3.Angle(p_firstSnap.m_point - p_hit.m_point, l_edgeDir);
            // Vector3.Angle gives 0–180°. Only a first-snap-to-hit direction within 5° of
            // perpendicular to the edge passes, e.g. 88° passes and 80° returns null.
            if (Mathf.Abs(l_angle) < 85f
                || Mathf.Abs(l_angle) > 95f)
                return null;

            float l_distance     = Vector3.Distance(p_firstSnap.m_point, p_hit.m_point);
            // l_snapPlane is perpendicular to the edge, so this offset leaves the projection below
            // unchanged. The result is the foot of the perpendicular from the first snap point
            // onto the edge line.
            Vector3 l_pointToSnap = p_firstSnap.m_point + -l_snapPlane * l_distance;
            Vector3 l_pointOnLine = GetClosestPointOnLine(l_pointToSnap, l_a, l_b);

            return new SnapPoint
            {
                m_snapType = SnapType.EDGE,
                m_shapeId = p_shapeId,
                m_point = l_pointOnLine,
                m_origin = l_pointOnLine,
                m_shape = p_targetShape,
            };
        }

        /// <summary>
        /// Projection onto the infinite line. Example: start (0,0,0), end (2,0,0) and point (5,1,0)
        /// give (5,0,0), past the end.
        /// </summary>
        private static Vector3 GetClosestPointOnLine(Vector3 p_point, Vector3 p_start, Vector3 p_end)
        {
            return p_start + Vector3.Project(p_point - p_start, p_end - p_start);
        }

        private static float GetDistToShape(Shape p_shape, UniversalRaycastHit p_raycastHit)
        {
            Vector3 l_center = p_raycastHit.m_transform.gameObject.transform.TransformPoint(p_shape.m_center);
            return Vector3.Distance(p_raycastHit.m_point, l_center);
        }

        private static void GetClosestShape(UniversalRaycastHit p_hit, out Shape p_shape, out int p_shapeId)
        {
            // Both early exits report a null shape and id -1.
            var l_meshFilter = p_hit.m_transform.gameObject.GetComponent<MeshFilter>();
            if (l_meshFilter == null)
            {
                p_shape = null;
                p_shapeId = -1;
                return;
            }

            var l_mesh = l_meshFilter.sharedMesh;
            // Only a non-null unreadable mesh exits here; a null shared mesh goes on to detection.
            if (l_mesh != null && l_mesh.isReadable == false)
            {
                p_shape = null;
                p_shapeId = -1;
                return;
            }

            Shape l_preferredSnapShape = null;

            int l_detectionStrategyId = -1;
            int l_preferredSnapShapeId = -1;

            // Find Closest Shape
            if (p_hit.m_triangleIndex != -1)
            {
                // Detection needs a triangle index; without one the result stays null with id -1.
                InteractPhysicsManager.TryGetInstance(out var l_physicsManager);
                var l_shapeDetectionManager = l_physicsManager.ShapeDetectionManager;

                l_shapeDetectionManager.ComputeForMesh(l_mesh, 5, 0.001f);

                // Both ids start at -1 and are filled by reference by the manager.
                l_shapeDetectionManager.GetClosestShape(p_hit.m_transform,
                                                      p_hit.m_point,
                                                      p_hit.m_triangleIndex,
                                                      ref l_detectionStrategyId,
                                                      ref l_preferredSnapShapeId);

                // p_shapeId below is set even if only the strategy id is negative, so a caller can
                // get a non-negative id with a null shape.
                if (l_detectionStrategyId >= 0 && l_preferredSnapShapeId >= 0)
                {
                    l_preferredSnapShape = l_shapeDetectionManager.GetShape(l_detectionStrategyId, l_preferredSnapShapeId, l_mesh);
                }
            }

            p_shape = l_preferredSnapShape;
            p_shapeId = l_preferredSnapShapeId;
        }

        private static Vector3 GetClosestVertex(UniversalRaycastHit p_hit)
        {
            var l_meshFilter = p_hit.m_transform.gameObject.GetComponent<MeshFilter>();

            if (l_meshFilter == null)
                return Vector3.positiveInfinity;

            var l_mesh = l_meshFilter.sharedMesh;
            if (l_mesh == null || l_mesh.isReadable == false)
                return Vector3.positiveInfinity;

            if (p_hit.m_triangleIndex != -1 && p_hit.m_barycentricCoordinate != null)
            {
                int l_vertIndex = GetClosestVertexIdx(p_hit.m_triangleIndex, p_hit.m_barycentricCoordinate.Value, l_mesh.triangles);
                return p_hit.m_transform.TransformPoint(l_mesh.vertices[l_vertIndex]);
            }

            return Vector3.positiveInfinity;
        }

        /// <summary>
        /// Returns the vertex index of the corner with the largest barycentric weight; triangle t
        /// holds p_triangles[3t] to [3t+2]. Example: (0.2, 0.5, 0.3) fails x &gt; y, passes y &gt;
        /// z and gives the second corner. Ties go to the later corner: (0.4, 0.4, 0.2) gives the
        /// second.
        /// </summary>
        private static int GetClosestVertexIdx(int p_triangleIndex, Vector3 p_barycentricCoordinate, int[] p_triangles)
        {
            var l_baryCoord = p_barycentricCoordinate;
            int l_triangleVert = p_triangleIndex * 3;
            if (l_baryCoord.x > l_baryCoord.y)
            {
                if (l_baryCoord.x > l_baryCoord.z)
                {
                    return p_triangles[l_triangleVert];
                }

                return p_triangles[l_triangleVert + 2];
            }
            else
            {
                if (l_baryCoord.y > l_baryCoord.z)
                {
                    return p_triangles[l_triangleVert + 1];
                }

                return p_triangles[l_triangleVert + 2];
            }
        }
    }
}
