/*
 * Keeps a point cloud's stored appearance and its renderer component in step. Every property
 * setter writes one behaviour field and then calls Apply, which maps the whole behaviour onto the
 * component. Apply also runs in the constructor, so a newly bound cloud shows what the behaviour
 * already holds. The gradient is stored as two parallel arrays and is rebuilt into a Unity
 * Gradient on each read.
 */
using System.Linq;
using cysario.unity;
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// Edits how a point cloud is drawn: each value goes into the APPEARANCE behaviour and onto
    /// the cloud's OctopclAppearance, whose material is then refreshed.
    /// </summary>
    public class PCAppearanceHandler
    {
        public enum Appearance
        {
            POINT = 0,
            SPLAT,
            CONE_SPLAT
        }

        public enum ColorType
        {
            ORIGINAL = 0,
            GRADIENT
        }

        private readonly OctopclAppearance m_appearance;
        private readonly PCAppearanceBehaviour m_behaviour;

        /// <summary>
        /// If either argument is null, Apply returns without doing anything. The getters and
        /// setters still dereference the behaviour, so they need a non-null one.
        /// </summary>
        public PCAppearanceHandler(OctopclAppearance p_appearance, PCAppearanceBehaviour p_behaviour)
        {
            m_appearance = p_appearance;
            m_behaviour = p_behaviour;
            Apply();
        }

        public Appearance Shape
        {
            get => m_behaviour.shape;
            set { m_behaviour.shape = value; Apply(); }
        }

        public bool IsAutomaticSize
        {
            get => m_behaviour.isAutomaticSize;
            set { m_behaviour.isAutomaticSize = value; Apply(); }
        }

        public float SplatSize
        {
            get => m_behaviour.splatSize;
            set { m_behaviour.splatSize = value; Apply(); }
        }

        public ColorType Colors
        {
            get => m_behaviour.colors;
            set { m_behaviour.colors = value; Apply(); }
        }

        /// <summary>
        /// A new Gradient (white) while no key is stored.
        /// </summary>
        public Gradient Gradient
        {
            get
            {
                Gradient l_gradient = new Gradient();
                // Each time is read at its colour's index, so the two arrays must have the same
                // length. The setter always writes them from the same keys.
                if (m_behaviour.gradientColors.Length > 0)
                {
                    l_gradient.colorKeys = m_behaviour.gradientColors
                        .Select((p_color, p_index) => new GradientColorKey(p_color, m_behaviour.gradientTimes[p_index])).ToArray();
                }
                return l_gradient;
            }
            set
            {
                // Only colour keys are stored. The given gradient's alpha keys are dropped, so a
                // later read has the default alpha of a new Gradient.
                GradientColorKey[] l_keys = value.colorKeys;
                m_behaviour.gradientColors = l_keys.Select(p_key => p_key.color).ToArray();
                m_behaviour.gradientTimes = l_keys.Select(p_key => p_key.time).ToArray();
                Apply();
            }
        }

        /// <summary>
        /// With a renderer, this returns the component's current texture, which Apply refreshes
        /// only in gradient mode. Without one, a texture is computed from the stored keys on each
        /// read.
        /// </summary>
        public Texture2D GradientTx => m_appearance != null ? m_appearance._gradientTx : GradientPicker.CalculateTexture(Gradient);

        public void CopyBehaviour(PCAppearanceBehaviour p_behaviour)
        {
            m_behaviour.Copy(p_behaviour);
            Apply();
        }

        /// <summary>
        /// The shape and the automatic size give the octopcl appearance: POINT stays points, SPLAT
        /// and CONE_SPLAT become their adaptive variants when the size is automatic.
        /// </summary>
        private void Apply()
        {
            if (m_appearance == null || m_behaviour == null)
                return;

            switch (m_behaviour.shape)
            {
                case Appearance.POINT:
                    m_appearance.appearance = cysario.unity.Appearance.Point;
                    break;
                case Appearance.SPLAT:
                    // For example, SPLAT with isAutomaticSize true gives AdaptativeSplat and with
                    // false gives Splat. POINT ignores the flag.
                    m_appearance.appearance = m_behaviour.isAutomaticSize ? cysario.unity.Appearance.AdaptativeSplat : cysario.unity.Appearance.Splat;
                    break;
                case Appearance.CONE_SPLAT:
                    m_appearance.appearance = m_behaviour.isAutomaticSize ? cysario.unity.Appearance.AdaptativeConeSplat : cysario.unity.Appearance.ConeSplat;
                    break;
            }
            // The splat size and the colour mode are written whatever the shape is.
            m_appearance._splat_size = m_behaviour.splatSize;
            m_appearance.colors = m_behaviour.colors == ColorType.GRADIENT ? cysario.unity.Colors.Gradient : cysario.unity.Colors.RGB;
            // In ORIGINAL mode the gradient texture is not recomputed, and the previous one stays
            // on the component.
            if (m_behaviour.colors == ColorType.GRADIENT)
                m_appearance._gradientTx = GradientPicker.CalculateTexture(Gradient);
            // The material is refreshed last, after every value above is set.
            m_appearance.UpdateMaterial();
        }
    }
}
