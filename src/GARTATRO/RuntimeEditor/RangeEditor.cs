using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>A float editor whose values are kept between m_min and m_max.</summary>
    public class RangeEditor : FloatEditor
    {
        public float m_min = 0.0f;
        public float m_max = 1.0f;

        public override void SetValue(float p_value, int p_index = -1)
        {
            base.SetValue(Mathf.Clamp(p_value, m_min, m_max), p_index);
        }
    }
}
