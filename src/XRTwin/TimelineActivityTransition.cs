/*
 * Timeline drawable marking the boundary after an activity bar; RecordToTimeline gives it the
 * ending bar's material. ProcessDrawable keeps the origin, rotation and incoming depth but forces
 * width 0.05 and height 0.1, builds the TRS matrix and returns the same instance.
 */
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin
{
    public class TimelineActivityTransition : ITimelineDrawable
    {
        public float OriginTime { get; set; }
        public float Duration { get; set; }
        public Mesh Graphics { get; set; }
        public Material Material { get; set; }

        public TimelineActivityTransition(float p_originTime, float p_duration, Mesh p_graphics, Material p_material)
        {
            this.OriginTime = p_originTime;
            this.Duration = p_duration;
            this.Graphics = p_graphics;
            this.Material = p_material;
        }

        public ITimelineDrawable ProcessDrawable(Vector3 p_origin, Quaternion p_orientation, Vector3 p_scale, out Matrix4x4 p_matrix4X4)
        {
            p_scale.x = .05f;
            p_scale.y = .1f;
            p_matrix4X4 = Matrix4x4.TRS(p_origin, p_orientation, p_scale); 
            return this;
        }
    }
}
