/*
 * Colors a row of images as a fill level: images before p_index take the given color, and the rest
 * go back to the default color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GARTATRO.RuntimeEditor;

namespace XRTwin
{
    public class Indicator : MonoBehaviour
    {
        [SerializeField] private Image[] m_images;

        [SerializeField] private Color m_defaultColor;

        /// <summary>
        /// Set color from given index ( - 1 )
        /// </summary>
        //------------------------------------------------------------------------------------------
        public void SetColor(Color p_color, int p_index)
        {
            // With five images and p_index 2, images 0 and 1 get p_color and images 2 to 4 get the
            // default; p_index 0 resets all of them.
            for (int i = 0; i < p_index; i++)
            {
                m_images[i].color = p_color;
            }

            if (p_index < m_images.Length)
            {
                for (int i = p_index; i < m_images.Length; i++)
                {
                    m_images[i].color = m_defaultColor;
                }
            }
        }
    }
}
