/*
 * Makes the activate button's UIControl state follow the base key-format check: a passing format
 * enables it and a failing one disables it. Awake caches the control from m_activateButton.
 */
using LicenseManager.View;
using GARTATRO.RuntimeEditor;

namespace XRTwin.license
{
    public class XRTWINLicenseActivator : LicenseActivator
    {
        private UIControl m_buttonUIControl;

        protected void Awake()
        {
            m_buttonUIControl = m_activateButton.GetComponent<UIControl>();
        }
        protected override void OnKeyFormatChecked(bool p_value)
        {
            base.OnKeyFormatChecked(p_value);
            m_buttonUIControl.SetState(p_value);
        }
    }
}
