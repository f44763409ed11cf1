/*
 * A token holder whose Description is copied into a tooltip each time it is set. ToolTip writes
 * the tooltip text directly and leaves the description unchanged.
 */
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin.license
{
    public class XRTokenHolder : LicenseManager.View.TokenHolder
    {

        public string ToolTip { set { m_tooltip.Text = value; } }
        [SerializeField]
        private Tooltip m_tooltip = default;

        public override string Description
        {
            get => m_description;
            set
            {
                this.m_description = value;
                m_tooltip.Text = m_description;
            }
        }
    }
}
