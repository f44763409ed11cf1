using System.Collections.Generic;
using System.Linq;

namespace XRTwin.Data
{
    /// <summary>
    /// UserBehaviour stores the values of a player (USER feature): the rule it is built from, its
    /// morphology, the avatar shown and the manipulation devices attached to it (one per DEVICE
    /// feature, in the order of the inspector indices).
    /// </summary>
    [System.Serializable]
    public class UserBehaviour : Behaviour
    {
        /// <summary>
        /// How the player's scene part is built.
        /// </summary>
        public class PlayerInfo
        {
            [BinaryField(0)] public PlayerRule playerRule;
            [BinaryField(1)] public int playerID;

            public PlayerInfo()
            {
                playerRule = new PlayerRule();
            }

            public PlayerInfo(PlayerInfo p_info)
            {
                playerRule = p_info.playerRule == null ? null : new PlayerRule(p_info.playerRule.DisplayDevice, p_info.playerRule.ManipulationDevice, p_info.playerRule.BodyTracker);
                playerID = p_info.playerID;
            }
        }

        /// <summary>
        /// A manipulation device of the player and the settings it is restored with.
        /// </summary>
        public class Device
        {
            [BinaryField(0)] public DeviceController.ManipulatorType m_type;
            [BinaryField(1)] public ManipulatorComplement.CameraFrame CameraFrame = ManipulatorComplement.CameraFrame.EYE_FRAME;
            [BinaryField(2)] public bool m_syncToScenarioTarget;
            [BinaryField(3)] public float m_closeAngle = 1.0f;
            [BinaryField(4)] public float m_openAngle;
            [BinaryField(5)] public int m_positiveRotationButton = -1;
            [BinaryField(6)] public int m_negativeRotationButton = -1;
            [BinaryField(7)] public int m_triggerSource;
            [BinaryField(8)] public int m_triggerIndex;
            [BinaryField(9)] public string m_fileName = string.Empty;

            public Device Clone() => (Device)MemberwiseClone();
        }

        [BinaryField(0)] public PlayerInfo playerInfo;
        [BinaryField(1)] public float height;
        [BinaryField(2)] public float weight;
        [BinaryField(3)] public Interact.Ergonomics.ManikinManager.AvatarModes avatarMode;
        [BinaryField(4)] public List<Device> devices;

        public UserBehaviour(Feature p_feature) : base(p_feature)
        {
            playerInfo = new PlayerInfo();
            height = 1.75f;
            weight = 75f;
            avatarMode = Interact.Ergonomics.ManikinManager.AvatarModes.HUMAN;
            devices = new List<Device>();
        }

        public override void Copy(Behaviour p_behaviour)
        {
            if (p_behaviour is not UserBehaviour l_user)
                return;

            playerInfo = l_user.playerInfo == null ? new PlayerInfo() : new PlayerInfo(l_user.playerInfo);
            height = l_user.height;
            weight = l_user.weight;
            avatarMode = l_user.avatarMode;
            devices = l_user.devices == null ? new List<Device>() : l_user.devices.Select(p_device => p_device.Clone()).ToList();
        }

        public override Behaviour Clone()
        {
            UserBehaviour l_result = new UserBehaviour(Feature);
            l_result.Copy(this);
            return l_result;
        }
    }
}
