// Stand-in for the Unity engine: AnimationCurve, keys evaluated by linear interpolation, clamped at the ends.
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public WeightedMode weightedMode;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; weightedMode = WeightedMode.None; }
    }

    public enum WeightedMode { None, In, Out, Both }

    [System.Serializable]
    public class AnimationCurve
    {
        private readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys) { m_Keys.AddRange(keys); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); }

        public Keyframe[] keys { get { return m_Keys.ToArray(); } set { m_Keys.Clear(); m_Keys.AddRange(value); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); } }
        public int length => m_Keys.Count;

        public int AddKey(Keyframe key)
        {
            // A key at a time that already has a key is inserted after it; Unity refuses such a
            // key and returns -1.
            int i = m_Keys.FindIndex(k => k.time > key.time);
            if (i < 0) i = m_Keys.Count;
            m_Keys.Insert(i, key);
            return i;
        }

        public float Evaluate(float time)
        {
            if (m_Keys.Count == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            for (int i = 1; i < m_Keys.Count; i++)
            {
                if (time > m_Keys[i].time) continue;
                Keyframe a = m_Keys[i - 1], b = m_Keys[i];
                // Keys are joined by straight lines and their tangents are ignored; Unity draws
                // Hermite curves from the tangents.
                return b.time == a.time ? b.value : a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
            }
            return m_Keys[m_Keys.Count - 1].value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) { return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd)); }
    }
}
