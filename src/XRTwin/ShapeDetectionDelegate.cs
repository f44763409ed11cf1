/*
 * Sends a Unity mesh's geometry to a native manager handle, and finds which detected shape on a
 * hit face is nearest a raycast hit. ExportMesh merges every triangle submesh into one index array
 * and every line submesh into another, pins both along with the vertices, and passes them with
 * their counts to JointAxis.set_mesh. GetClosestShape maps the hit into the node's local space,
 * looks up the face from the hit triangle, and ranks that face's shapes by squared distance to
 * their polylines. The ranking uses PointPolylineDist2, which relies on PointSegmentDist2.
 */
using GARTATRO.RuntimeEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using XdeGeometry;

namespace XRTwin {
    internal static class ShapeDetectionDelegate {
        public static void ExportMesh(Mesh p_mesh, IntPtr p_manager) {
            // A zero handle means there is no manager to receive the mesh, so nothing is exported.
            if (p_manager == IntPtr.Zero) {
                return;
            }
            var vertices = p_mesh.vertices;
            var indices = new List<int>();
            var sequence = new List<int>();
            foreach (var subMeshIndexToExport in Enumerable.Range(0, p_mesh.subMeshCount)) {
                var topology = p_mesh.GetTopology(subMeshIndexToExport);
                switch (topology) {
                    case MeshTopology.Triangles:
                        indices.AddRange(p_mesh.GetTriangles(subMeshIndexToExport));
                        break;
                    case MeshTopology.Lines:
                        sequence.AddRange(p_mesh.GetIndices(subMeshIndexToExport));
                        break;
                    // Any submesh that is neither triangles nor lines stops the whole export, so a
                    // partly supported mesh sends nothing.
                    default:
                        return;
                }
            }
            var triangles = indices.ToArray();
            var lines = sequence.ToArray();
            // Pinning keeps the garbage collector from moving the arrays while native code reads
            // their addresses, and the handles are freed only after the call returns.
            var verticesPtr = GCHandle.Alloc(vertices, GCHandleType.Pinned);
            var trianglesPtr = GCHandle.Alloc(triangles, GCHandleType.Pinned);
            var sequencePtr = GCHandle.Alloc(lines, GCHandleType.Pinned);
            // Counts are derived from index lengths, for example 12 triangle indices give 4
            // triangles and 6 line indices give 3 segments.
            JointAxis.set_mesh(p_manager, p_mesh.GetInstanceID(), p_mesh.name, vertices.Length,
                verticesPtr.AddrOfPinnedObject(), triangles.Length / 3, trianglesPtr.AddrOfPinnedObject(), lines.Length / 2, sequencePtr.AddrOfPinnedObject());
            verticesPtr.Free();
            trianglesPtr.Free();
            sequencePtr.Free();
        }

        public static Shape GetShape(List<Face> p_faces, int p_faceId, int p_shapeId) {
            return p_faces[p_faceId].shapes[p_shapeId];
        }

        /// <summary>
        /// Gets the closest shape
        /// </summary>
        public static void GetClosestShape(UniversalRaycastHit p_hit, List<Face> p_faces, int[] p_triangleFaceIds, Matrix4x4 p_nodeMatrix, ref int p_faceID, ref int p_shapeID) {
            // Both outputs start at -1, so every early return reports "not found" for whatever was
            // not resolved.
            p_faceID = -1;
            p_shapeID = -1;
            // Combining the hit object's world-to-local matrix with the node matrix puts the hit
            // point in the same space as the shapes' lines.
            var nodeTransform = p_hit.transform.worldToLocalMatrix * p_nodeMatrix;
            var hitLocal = nodeTransform.MultiplyPoint(p_hit.point);

            if (p_triangleFaceIds == null || p_hit.triangleIndex < 0 || p_hit.triangleIndex >= p_triangleFaceIds.Length) {
                return;
            }
            // The face is chosen by the triangle that was hit, not by distance.
            p_faceID = p_triangleFaceIds[p_hit.triangleIndex];
            if (p_faces[p_faceID].shapes == null || p_faces[p_faceID].shapes.Length == 0) {
                return;
            }
            var minDist2 = float.PositiveInfinity;
            foreach (var shape in p_faces[p_faceID].shapes) {
                if (shape.type == Shape.Type.AXIS) {
                    continue;
                }
                var dist2 = PointPolylineDist2(hitLocal, shape.lines);
                if (dist2 < minDist2)
                {
                    // The shape's id is stored, and the later lookup indexes the shapes array by
                    // that id.
                    p_shapeID = shape.id;
                    minDist2 = dist2;
                }
            }
            // When the nearest shape is a plane, an axis may take its place if it is no farther
            // than the plane (within epsilon) and lies inside the proximity threshold. Both sides
            // of that test are compared as squared distances.
            if (p_shapeID >= 0 && p_faces[p_faceID].shapes[p_shapeID].type == Shape.Type.PLANE) {
                // Search for Axis
                foreach (var shape in p_faces[p_faceID].shapes) {
                    if (shape.type != Shape.Type.AXIS) {
                        continue;
                    }
                    var dist2 = PointPolylineDist2(hitLocal, shape.lines);
                    if (dist2 <= minDist2 + Mathf.Epsilon && dist2 < ShapeDetectionController.ProximityThreshold * ShapeDetectionController.ProximityThreshold) {
                        p_shapeID = shape.id;
                        minDist2 = dist2;
                    }
                }
            }
        }

        /// <summary>
        /// Polyline's and our point are already within the same space
        /// </summary>
        public static float PointPolylineDist2(Vector3 p_hitLocal, Vector3[] p_lines) {
            var dist2 = float.PositiveInfinity;
            // Each consecutive pair of points forms one segment. A polyline with fewer than two
            // points yields positive infinity.
            for (int i = 0; i < p_lines.Length - 1; i++) {
                dist2 = Mathf.Min(dist2, PointSegmentDist2(p_hitLocal, p_lines[i], p_lines[i + 1]));
            }
            return dist2;
        }

        /// <summary>
        /// returns the square of the distance from P to the segment AB
        /// </summary>
        public static float PointSegmentDist2(Vector3 p_p, Vector3 p_a, Vector3 p_b) {
            var v = p_b - p_a;
            var w = p_p - p_a;
            // c1 / c2 is the projection parameter of P along AB. For A=(0,0,0), B=(2,0,0),
            // P=(1,1,0), c1=2 and c2=4, so the foot of the perpendicular is (1,0,0) and the result
            // is 1.
            var c1 = Vector3.Dot(v, w);
            // A non-positive projection means P lies before A, so A is the nearest point.
            if (c1 <= 0.0) {
                return w.sqrMagnitude;
            }
            var c2 = Vector3.Dot(v, v);
            // A projection at or past the segment's length means B is the nearest point.
            if (c2 <= c1) {
                return (p_b - p_p).sqrMagnitude;
            }
            var c3 = c1 / c2;
            var Pb = v * c3 + p_a;
            return (Pb - p_p).sqrMagnitude;
        }
    }
}
