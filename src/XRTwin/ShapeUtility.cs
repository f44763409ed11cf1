/*
 * Helpers that turn detected shapes into transformed copies, editor gizmos, world-space point
 * lists, and filled plane meshes. The functions are independent: each reads a Shape's lines,
 * center, and axis and builds a new value without changing the input shape.
 */
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using UnityEngine;

namespace XRTwin {
    public static class ShapeUtility {

        /// <summary>
        /// Returns a copy of the shape transformed by the given matrix
        /// </summary>
        public static Shape TransformShape(Shape p_shape, Matrix4x4 p_transform) {
            var lines = new Vector3[p_shape.lines.Length];
            for (int i = 0; i < p_shape.lines.Length; i++) {
                // Points go through MultiplyPoint so translation applies. The axis below uses
                // MultiplyVector, so it is rotated and scaled but not moved. The radius is copied
                // unchanged even if the matrix scales.
                lines[i] = p_transform.MultiplyPoint(p_shape.lines[i]);
            }
            return new Shape {
                axis = p_transform.MultiplyVector(p_shape.axis),
                center = p_transform.MultiplyPoint(p_shape.center),
                id = p_shape.id,
                lines = lines,
                radius = p_shape.radius,
                type = p_shape.type
            };
        }

        /// <summary>
        /// Create a Gizmo based on a shape
        /// </summary>
        public static Gizmo GetGizmoFromShape(Shape p_shape, Transform p_parent, bool p_withNormal = true, bool p_invert = false) {
            Gizmo gizmo = null;
            // Circles, planes, and axes build identical gizmos. Any other shape type returns null.
            var type = p_withNormal ? Gizmo.GizmoTypes.gizmoWithNormal : Gizmo.GizmoTypes.gizmoWithoutNormal;
            switch (p_shape.type) {
                case Shape.Type.CIRCLE:
                    gizmo = new Gizmo(type) {
                        Parent = p_parent,
                        Center = p_shape.center,
                        Axis = p_invert ? -p_shape.axis : p_shape.axis,
                        Lines = p_shape.lines
                    };
                    break;
                case Shape.Type.PLANE:
                    gizmo = new Gizmo(type) {
                        Parent = p_parent,
                        Center = p_shape.center,
                        Axis = p_invert ? -p_shape.axis : p_shape.axis,
                        Lines = p_shape.lines
                    };
                    break;
                case Shape.Type.AXIS:
                    gizmo = new Gizmo(type) {
                        Parent = p_parent,
                        Center = p_shape.center,
                        Axis = p_invert ? -p_shape.axis : p_shape.axis,
                        Lines = p_shape.lines
                    };
                    break;
            }
            return gizmo;
        }

        /// <summary>
        /// Extracts the Lines representing the Shape into World Space coordinates
        /// </summary>
        public static Vector3[] RetrieveShapePoints(Shape p_shape, GameObject p_gameObject) {
            // Only a null shape is handled. A null game object or null lines would still be
            // dereferenced.
            if (p_shape == null) {
                return null;
            }
            var points = new Vector3[p_shape.lines.Length];
            for (int i = 0; i < p_shape.lines.Length; i++) {
                points[i] = p_gameObject.transform.localToWorldMatrix.MultiplyPoint(p_shape.lines[i]);
            }
            return points;
        }

        public static Mesh GetPlaneMesh(Vector3[] p_points, Vector3 p_planeNormal, Vector3 p_shapeCenter) {
            // The first two points set the in-plane up direction, so at least two distinct points
            // are needed. Using the negated normal for LookRotation makes local z point against
            // the plane normal.
            var upVector = (p_points[1] - p_points[0]).normalized;
            var planeRotation = Quaternion.LookRotation(-p_planeNormal, upVector);
            var planeTRS = Matrix4x4.TRS(p_shapeCenter, planeRotation, Vector3.one);

            var points2D = new List<Vector2>();
            // The last point is not projected. Dropping z after the inverse transform flattens
            // each point into the plane's 2D frame.
            for (int i = 0; i < p_points.Length - 1; i++) {
                points2D.Add((Vector2)planeTRS.inverse.MultiplyPoint3x4(p_points[i]));
            }

            IList<Vector2> triangulatedPoints = new List<Vector2>();
            // A failed triangulation returns null instead of an empty mesh.
            if (!Triangulate.Process(points2D, ref triangulatedPoints)) {
                return null;
            }

            var mesh = new Mesh();
            var vertices = new List<Vector3>();
            var indices = new List<int>();
            // The triangulated list holds triangle corners in order, so index i maps to vertex i
            // and each group of three forms one triangle. Vertices are mapped back from the plane
            // frame into the input space.
            for (int i = 0; i < triangulatedPoints.Count; i++) {
                vertices.Add(planeTRS.MultiplyPoint(triangulatedPoints[i]));
                indices.Add(i);
            }
            mesh.SetVertices(vertices);
            mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            return mesh;
        }
    }
}
