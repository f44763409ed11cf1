/*
 * Selection controller that tints the hover highlight of entity rows by their visibility.
 */
using GARTATRO.RuntimeEditor;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin.UI
{
    public class EntitySelectionController : BaseItemSelectionController
    {
        private readonly UITheme m_theme;

        public EntitySelectionController(TreeView p_treeView, UITheme p_theme) : base(p_treeView)
        {
            m_theme = p_theme;
        }

        public override void OnItemEnter(object p_sender, Battlehub.UIControls.ItemArgs p_args)
        {
            // Only the first hovered item is looked at; if it is not an Entity, neither the tint
            // nor the base handler runs.
            if (!(p_args.Items[0] is Entity entity))
            {
                return;
            }
            // Visible entities use the custom_hover Normal colour, hidden ones its Pressed colour.
            treeView.GetTreeViewItem(entity).ItemDelegate.SetHighlightColor(m_theme.GetControlColor("custom_hover").GetColor(entity.IsVisible ? State.Normal : State.Pressed));
            base.OnItemEnter(p_sender, p_args);
        }
    }
}
