using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// A span of a record's samples, drawn on the timeline in its palette colour. Activities follow
    /// one another: cutting one at a sample leaves the rest for the next.
    /// </summary>
    [System.Serializable]
    public class RecordActivity : IRecordTimed
    {
        public int startSample { get; private set; }
        public int sampleDuration { get; set; }
        public int activityColorIndex { get; private set; }
        public string label { get; private set; }
        /// <summary>1 when the activity is drawn active, 0 when inactive.</summary>
        public int isActive { get; set; } = 1;

        public RecordActivity(int p_startSample, int p_sampleDuration, int p_activityColorIndex, string p_label)
        {
            startSample = p_startSample;
            sampleDuration = p_sampleDuration;
            activityColorIndex = p_activityColorIndex;
            label = p_label;
        }

        /// <summary>Ends the activity at p_sample.</summary>
        public void Cut(int p_sample)
        {
            sampleDuration = p_sample - startSample;
        }

        public TimelineActivity GetTimelineActivity(float p_recordFrameRate, float p_scaleDuration, int p_thickSize, Mesh p_mesh, Material[] p_materials)
        {
            return new TimelineActivity(ToTimeline(startSample, p_recordFrameRate, p_scaleDuration, p_thickSize),
                                        ToTimeline(sampleDuration, p_recordFrameRate, p_scaleDuration, p_thickSize),
                                        p_mesh, p_materials[activityColorIndex % p_materials.Length], label);
        }

        static float ToTimeline(int p_samples, float p_frameRate, float p_timelineDuration, int p_thick)
        {
            return ((p_samples / p_frameRate) / p_timelineDuration) * p_thick;
        }

        public override string ToString()
        {
            return $"{startSample} {sampleDuration} {activityColorIndex} {isActive} {label}";
        }
    }
}
