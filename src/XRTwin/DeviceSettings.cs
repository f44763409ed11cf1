using System;
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// The advanced manipulation settings dialog of a Virtuose slot: Config is the slot's
    /// configuration when Index is set, edited by the dialog's fields (the address, the translation
    /// and force factors, the claw's closed and open angles); OK hands it to Apply, with whether it
    /// differs from what the slot had.
    /// </summary>
    public class DeviceSettings : DialogContent
    {
        [SerializeField] private StringEditor m_address;
        [SerializeField] private FloatEditor m_translationFactor;
        [SerializeField] private FloatEditor m_virtuoseForceFactor;
        [SerializeField] private FloatEditor m_clawMin;
        [SerializeField] private FloatEditor m_clawMax;

        private int m_index;
        private VirtuoseController.VirtuoseConfig m_initialConfig;
        // the config the fields edit, boxed so that they write its members
        private object m_editedConfig;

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
            m_editedConfig = Config;
            Type l_type = typeof(VirtuoseController.VirtuoseConfig);
            m_address.Init(m_editedConfig, l_type.GetField("address"), "Address");
            m_translationFactor.Init(m_editedConfig, l_type.GetField("translationFactor"), "Translation factor");
            m_virtuoseForceFactor.Init(m_editedConfig, l_type.GetField("virtuoseForceFactor"), "Force factor");
            m_clawMin.Init(m_editedConfig, l_type.GetField("clawMin"), "Claw closed angle");
            m_clawMax.Init(m_editedConfig, l_type.GetField("clawMax"), "Claw open angle");
        }

        private void OnAccepted(DialogContent p_content)
        {
            Config = (VirtuoseController.VirtuoseConfig)m_editedConfig;
            Apply?.Invoke(Config, !Config.Equals(m_initialConfig));
            m_initialConfig = Config;
        }
    }
}
