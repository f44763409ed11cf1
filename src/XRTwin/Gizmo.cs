using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// A gizmo a GizmoController draws: a shape's outline (Lines), or a joint's axis through Center
    /// with its limits, in the frame of Parent (the world when none).
    /// </summary>
    public class Gizmo
    {
        public enum GizmoTypes
        {
            gizmoWithNormal,
            gizmoWithoutNormal,
            CIRCLE,
            GIZMO_TYPE_REVOLUTE,
            GIZMO_TYPE_PRISMATIC,
            GIZMO_TYPE_SPHERICAL,
            GIZMO_TYPE_SCREW
        }

        public GizmoTypes GizmoType { get; set; }
        public Transform Parent { get; set; }
        public Vector3 Center { get; set; }
        public Vector3 Axis { get; set; } = Vector3.up;
        public Vector3 TangentDirection { get; set; } = Vector3.right;
        public Vector3[] Lines { get; set; } = new Vector3[0];
        public bool useMinLimit;
        public bool useMaxLimit;
        public float MinLimit { get; set; }
        public float MaxLimit { get; set; }
        public float ReferenceOffset { get; set; }

        public Gizmo()
        {
        }

        public Gizmo(GizmoTypes p_type)
        {
            GizmoType = p_type;
        }

        public Vector3 ToWorld(Vector3 p_point) => Parent != null ? Parent.TransformPoint(p_point) : p_point;

        public Vector3 DirectionToWorld(Vector3 p_direction) => Parent != null ? Parent.TransformDirection(p_direction) : p_direction;
    }
}
