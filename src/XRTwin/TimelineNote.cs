/*
 * Timeline drawable for a note marker whose Duration is fixed at 1. ProcessDrawable ignores the
 * incoming scale, using 0.2 by 0.2 with depth 1. It sets the origin's height to 0.5 minus half
 * that height, giving 0.4, keeps x and z, and builds the TRS matrix.
 */
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin
{
    public class TimelineNote : ITimelineDrawable
    {
        public float OriginTime { get; set; }
        public float Duration { get; set; }
        public Mesh Graphics { get; set; }
        public Material Material { get; set; }

        public TimelineNote(float p_originTime, Mesh p_graphics, Material p_material)
        {
            this.OriginTime = p_originTime;
            this.Duration = 1;
            this.Graphics = p_graphics;
            this.Material = p_material;
        }

        public ITimelineDrawable ProcessDrawable(Vector3 p_origin, Quaternion p_orientation, Vector3 p_scale, out Matrix4x4 p_matrix4X4)
        {
            p_scale = (Vector3.up + Vector3.right) * .2f + Vector3.forward;
            p_origin.y = 0.5f - p_scale.y / 2;
            p_matrix4X4 = Matrix4x4.TRS(p_origin, p_orientation, p_scale);

            return this;
        }
    }
}
