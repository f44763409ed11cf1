using System.Globalization;
using TMPro;

namespace XRTwin
{
    /// <summary>
    /// Attaches itself to a numeric input field: each '.' or ',' typed is turned into the current
    /// culture's decimal separator, so the culture-dependent parse of the field reads either.
    /// </summary>
    public class InputFieldConvertDecimalSeparator
    {
        private readonly TMP_InputField m_inputField;

        public InputFieldConvertDecimalSeparator(TMP_InputField p_inputField)
        {
            m_inputField = p_inputField;
            m_inputField.onValueChanged.AddListener(OnValueChanged);
        }

        private void OnValueChanged(string p_text)
        {
            string l_separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string l_converted = p_text.Replace(".", l_separator).Replace(",", l_separator);
            if (l_converted != p_text)
            {
                m_inputField.SetTextWithoutNotify(l_converted);
            }
        }
    }
}
