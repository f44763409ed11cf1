using System;
using GARTATRO.RuntimeEditor;

namespace XRTwin
{
    /// <summary>
    /// The advanced manipulation settings dialog of a Virtuose slot: Config is the slot's
    /// configuration when Index is set, edited by the dialog's fields; OK hands it to Apply, with
    /// whether it differs from what the slot had.
    /// </summary>
    public class DeviceSettings : DialogContent
    {
        private int m_index;
        private VirtuoseController.VirtuoseConfig m_initialConfig;

        public VirtuoseController.VirtuoseConfig Config;

        public DeviceController DeviceController { get; set; }

        public int Index
        {
            get => m_index;
            set
            {
                m_index = value;
                m_initialConfig = DeviceController != null ? DeviceController.GetVirtuoseConfig(value) : default;
                Config = m_initialConfig;
            }
        }

        public event Action<VirtuoseController.VirtuoseConfig, bool> Apply;

        protected override void Start()
        {
            base.Start();
            Accepted += OnAccepted;
        }

        private void OnAccepted(DialogContent p_content)
        {
            Apply?.Invoke(Config, !Config.Equals(m_initialConfig));
            m_initialConfig = Config;
        }
    }
}
