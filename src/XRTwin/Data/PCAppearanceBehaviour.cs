using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// PCAppearanceBehaviour stores how a point cloud is drawn (APPEARANCE feature of point clouds):
    /// splat shape and size, original or gradient colours, and the gradient's colour keys.
    /// </summary>
    [System.Serializable]
    public class PCAppearanceBehaviour : Behaviour
    {
        [BinaryField(0)] public PCAppearanceHandler.Appearance shape = PCAppearanceHandler.Appearance.POINT;
        [BinaryField(1)] public bool isAutomaticSize = true;
        [BinaryField(2)] public float splatSize = 0.01f;
        [BinaryField(3)] public PCAppearanceHandler.ColorType colors = PCAppearanceHandler.ColorType.ORIGINAL;
        /// <summary>
        /// Parallel arrays: key i has colour gradientColors[i] at time gradientTimes[i]; empty until
        /// a gradient is chosen.
        /// </summary>
        [BinaryField(4)] public Color[] gradientColors = new Color[0];
        [BinaryField(5)] public float[] gradientTimes = new float[0];

        public PCAppearanceBehaviour(Feature p_feature) : base(p_feature)
        {
        }

        public override void Copy(Behaviour p_behaviour)
        {
            if (p_behaviour is not PCAppearanceBehaviour l_behaviour)
                return;

            shape = l_behaviour.shape;
            isAutomaticSize = l_behaviour.isAutomaticSize;
            splatSize = l_behaviour.splatSize;
            colors = l_behaviour.colors;
            gradientColors = (Color[])l_behaviour.gradientColors.Clone();
            gradientTimes = (float[])l_behaviour.gradientTimes.Clone();
        }

        public override Behaviour Clone()
        {
            PCAppearanceBehaviour l_result = new PCAppearanceBehaviour(Feature);
            l_result.Copy(this);
            return l_result;
        }
    }
}
