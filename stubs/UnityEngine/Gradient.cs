// Stand-in for the Unity engine: Gradient with its colour and alpha keys, evaluated by linear blend.
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public enum GradientMode { Blend, Fixed }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public GradientMode mode { get; set; }
        /// <summary>
        /// Any number of keys is kept here, whereas Unity allows at most eight colour keys and
        /// eight alpha keys in a gradient.
        /// </summary>
        public GradientColorKey[] colorKeys { get { return (GradientColorKey[])m_colorKeys.Clone(); } set { m_colorKeys = value.OrderBy(k => k.time).ToArray(); } }
        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])m_alphaKeys.Clone(); } set { m_alphaKeys = value.OrderBy(k => k.time).ToArray(); } }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        /// <summary>Two gradients are equal when their mode and keys are.</summary>
        public override bool Equals(object o) { return o is Gradient g && g.mode == mode && g.m_colorKeys.SequenceEqual(m_colorKeys) && g.m_alphaKeys.SequenceEqual(m_alphaKeys); }
        public override int GetHashCode() { return mode.GetHashCode() ^ m_colorKeys.Length ^ (m_alphaKeys.Length << 8); }

        public Color Evaluate(float time)
        {
            Color c = Sample(m_colorKeys.Select(k => (k.time, k.color)).ToArray(), time, Color.white);
            float a = Sample(m_alphaKeys.Select(k => (k.time, new Color(k.alpha, 0, 0, 0))).ToArray(), time, Color.white).r;
            return new Color(c.r, c.g, c.b, a);
        }

        Color Sample((float time, Color value)[] keys, float time, Color none)
        {
            if (keys.Length == 0) return none;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > keys[i].time) continue;
                if (mode == GradientMode.Fixed) return keys[i].value;
                float t = (time - keys[i - 1].time) / Mathf.Max(keys[i].time - keys[i - 1].time, 1e-6f);
                return Color.Lerp(keys[i - 1].value, keys[i].value, t);
            }
            return keys[keys.Length - 1].value;
        }
    }
}
