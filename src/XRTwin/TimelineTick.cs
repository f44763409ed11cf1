/*
 * Timeline drawable for the evenly spaced tick marks RecordToTimeline generates. ProcessDrawable
 * stretches the incoming height to 0.8 and raises the origin by a third of the added height. Scale
 * y 0.5 gives an increase of 0.3, so the origin rises 0.1. A height above 0.8 shrinks and moves
 * down instead.
 */
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin
{
    public class TimelineTick : ITimelineDrawable
    {
        public float OriginTime { get; set; }
        public float Duration { get; set; }
        public Mesh Graphics { get; set; }
        public Material Material { get; set; }

        public ITimelineDrawable ProcessDrawable(Vector3 p_origin, Quaternion p_orientation, Vector3 p_scale, out Matrix4x4 p_matrix4X4)
        {
            float l_incrementY = 0.8f - p_scale.y;
            p_origin += Vector3.up * l_incrementY / 3;
            p_scale += Vector3.up * l_incrementY;
            p_matrix4X4 = Matrix4x4.TRS(p_origin, p_orientation, p_scale);
            return this;
        }

        public TimelineTick(float p_originTime, float p_duration, Mesh p_graphics, Material p_material)
        {
            this.OriginTime = p_originTime;
            this.Duration = p_duration;
            this.Graphics = p_graphics;
            this.Material = p_material;
        }
    }


}
