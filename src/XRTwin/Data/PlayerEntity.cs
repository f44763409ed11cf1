using System.Collections.Generic;

namespace XRTwin.Data
{
    /// <summary>
    /// Entity of the user: its scene part is the player rig built from <see cref="PlayerInfo"/>;
    /// it holds the user's morphology and one <see cref="DeviceHandler"/> per manipulation device.
    /// </summary>
    public class PlayerEntity : SceneEntity
    {
        private UserHandler m_userHandler;
        private readonly List<DeviceHandler> m_deviceHandlers = new List<DeviceHandler>();

        public override EntityType EntityType => EntityType.PLAYER;

        public UserHandler UserHandler => m_userHandler;

        /// <summary>
        /// Handlers of the devices, in the order of the DEVICE features.
        /// </summary>
        public List<DeviceHandler> DeviceHandler => m_deviceHandlers;

        public UserBehaviour.PlayerInfo PlayerInfo
        {
            get
            {
                TryGetBehaviour(Feature.USER, out UserBehaviour l_user);
                return l_user.playerInfo;
            }
            set
            {
                TryGetBehaviour(Feature.USER, out UserBehaviour l_user);
                l_user.playerInfo = value;
            }
        }

        public PlayerEntity(IEntityManager p_manager) : base(p_manager)
        {
        }

        public PlayerEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id)
        {
        }

        public DeviceHandler GetDeviceHandler(int p_index)
        {
            return p_index >= 0 && p_index < m_deviceHandlers.Count ? m_deviceHandlers[p_index] : null;
        }

        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            if (!HasFeature(Feature.USER))
                AddFeature(Feature.USER);
        }

        protected override void ConfigureHandlers()
        {
            base.ConfigureHandlers();
            TryGetBehaviour(Feature.USER, out UserBehaviour l_user);
            m_userHandler = new UserHandler(this, l_user);
        }
    }
}
