/*
 * Spawns copies of an XRButton prefab under a layout transform, each set to show a left icon with
 * the given label.
 */
using UnityEngine;

namespace GARTATRO.XRSuite.UI
{
    public class ActionView : MonoBehaviour
    {
        [Header("Actions")]
        [SerializeField]
        Transform m_layout = default;
        [SerializeField]
        XRButton m_prefab;

        public XRButton AddButton(string p_name, Sprite p_icon)
        {
            // Parenting to m_layout puts the new button inside that layout.
            XRButton actionButton = Instantiate(m_prefab, m_layout);
            actionButton.Icon = XRButton.Style.LEFT_ICON;
            actionButton.Text = p_name;
            actionButton.SetLeftIcon = p_icon;
            return actionButton;
        }
    }
}
