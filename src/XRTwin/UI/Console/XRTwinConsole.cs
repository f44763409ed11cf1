/*
 * Ties a Quantum Console to the application's debug mode: each time it is enabled it matches the
 * current mode and then follows DebugModeEnabled events, activating or deactivating itself, and it
 * uses a serialized log storage asset.
 */
using QFSW.QC;
using UnityEngine;

namespace XRTwin.UI.Console
{
    public class XRTwinConsole : QuantumConsole
    {
        [SerializeField]
        private XRApplication m_application;
        [SerializeField]
        private XRTwinLogStorage m_logStorage;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Applied once here because the event only reports later changes.
            DebugModeChanged(m_application.IsDebugModeEnabled);
            m_application.DebugModeEnabled += DebugModeChanged;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_application.DebugModeEnabled -= DebugModeChanged;
        }

        private void DebugModeChanged(bool p_value)
        {
            if (p_value) Activate();
            else Deactivate();
        }

        protected override ILogStorage CreateLogStorage()
        {
            return m_logStorage;
        }
    }
}
