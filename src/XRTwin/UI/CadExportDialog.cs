/*
 * Dialog content for the CAD export options, bound to an exporter's ModelExchangeSettings.
 * InitDialog shows OK and Cancel, and Init must run before either setter because they write
 * through the stored exporter. Init copies the current left-handed flag and scale into the
 * controls, and the setters write user edits straight back into the same settings object.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.UI
{
    public class CadExportDialog : GARTATRO.RuntimeEditor.DialogContent
    {
        private CadExporterCadEx m_cadExporterEngine;
        [SerializeField] private TextMeshProUGUI m_fileName;
        [SerializeField] private TMP_InputField m_scaleFactorInput;
        [SerializeField] private Toggle m_leftHandedToggle;

        protected override void InitDialog()
        {
            m_parent.IsOkVisible = true;
            m_parent.OkText = "Export model";
            m_parent.IsCancelVisible = true;
        }

        public void Init(CadExporterCadEx p_cadExporterEngine)
        {
            m_cadExporterEngine = p_cadExporterEngine;

            m_leftHandedToggle.isOn = m_cadExporterEngine.ModelExchangeSettings.IsLeftHanded;
            // Formatted with the invariant culture so the text parses back the same way in
            // SetScaleFactor.
            m_scaleFactorInput.text = m_cadExporterEngine.ModelExchangeSettings.ScaleFactor.ToString(CultureInfo.InvariantCulture);
        }

        public void SetScaleFactor(string p_value)
        {
            // Any text that fails to parse, such as an empty field, resets the scale to 1 rather
            // than keeping the previous value.
            try
            {
                m_cadExporterEngine.ModelExchangeSettings.ScaleFactor = float.Parse(p_value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                m_cadExporterEngine.ModelExchangeSettings.ScaleFactor = 1;
            }        
        }

        public void SetLeftHanded(bool p_value)
        {
            m_cadExporterEngine.ModelExchangeSettings.IsLeftHanded = p_value;

        }
    }
}
