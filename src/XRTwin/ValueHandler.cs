/*
 * Steps the numbers in three input fields up or down by a set increment, one method per field.
 * Each parses the text with the invariant culture, rounds it to the set number of decimals, adds
 * the sign times the increment and writes the result back, or leaves the field as it is when the
 * text does not parse.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

namespace XRTwin
{
    public class ValueHandler : MonoBehaviour
    {
        #region ATTRIBUTES

        [SerializeField]
        private int m_decimals;

        [SerializeField]
        private float m_incrementFactor;

        [SerializeField]
        private TMP_InputField m_xInput;

        [SerializeField]
        private TMP_InputField m_yInput;

        [SerializeField]
        private TMP_InputField m_zInput;

        /// <summary>
        /// Size of one step; p_sign scales it, so a sign of 2 moves two steps.
        /// </summary>
        public float IncrementFactor { get => m_incrementFactor; set => m_incrementFactor = value; }
        #endregion

        #region METHODS

        public void ChangeXValue(int p_sign)
        {
            // The invariant culture means '.' is the decimal separator no matter what the system
            // locale is.
            if (float.TryParse(
                m_xInput.text,
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out float valueX))
            {
                // Example: text "2", zero decimals, increment 1 and sign -1 give Round(2, 0) + -1
                // = 1, written as "1".
                m_xInput.text = (System.Math.Round(valueX, m_decimals) + (p_sign * m_incrementFactor)).ToString(CultureInfo.InvariantCulture);
            }
        }

        public void ChangeYValue(int p_sign)
        {
            if (float.TryParse(
                m_yInput.text,
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out float valueY))
            {
                m_yInput.text = (System.Math.Round(valueY, m_decimals) + (p_sign * m_incrementFactor)).ToString(CultureInfo.InvariantCulture);
            }
        }

        public void ChangeZValue(int p_sign)
        {
            if (float.TryParse(
                m_zInput.text,
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out float valueZ))
            {
                m_zInput.text = (System.Math.Round(valueZ, m_decimals) + (p_sign * m_incrementFactor)).ToString(CultureInfo.InvariantCulture);
            }
        }
        #endregion
    }
}
