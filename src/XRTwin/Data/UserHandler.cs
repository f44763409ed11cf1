using Interact.Ergonomics;

namespace XRTwin.Data
{
    /// <summary>
    /// Inspector-facing accessors of a player: its name, morphology and avatar, kept in its
    /// <see cref="UserBehaviour"/>.
    /// </summary>
    public class UserHandler
    {
        private readonly PlayerEntity m_entity;
        private readonly UserBehaviour m_behaviour;

        public UserHandler(PlayerEntity p_entity, UserBehaviour p_behaviour)
        {
            m_entity = p_entity;
            m_behaviour = p_behaviour;
        }

        public string Name
        {
            get => m_entity.Name;
            set => m_entity.Name = value;
        }

        /// <summary>
        /// Height in metres.
        /// </summary>
        public float Height
        {
            get => m_behaviour.height;
            set => m_behaviour.height = value;
        }

        /// <summary>
        /// Mass in kilograms.
        /// </summary>
        public float Weight
        {
            get => m_behaviour.weight;
            set => m_behaviour.weight = value;
        }

        /// <summary>
        /// The avatar shown for a human player; the scene part's manikin follows it at once.
        /// </summary>
        public ManikinManager.AvatarModes AvatarMode
        {
            get => m_behaviour.avatarMode;
            set
            {
                m_behaviour.avatarMode = value;
                if (m_entity.ScenePart != null && m_entity.ScenePart.TryGetComponent(out ManikinManager l_manikin))
                    l_manikin.DefaultAvatar = value;
            }
        }
    }
}
