/*
 * Tree view row for an Entity: assigning an item or flipping the delegate's indentation flag
 * recomputes the row depth as the entity's Depth, or 0 when indentation is off. OnEnable and
 * OnDisable pair the UseIndentChanged subscription, and AwakeOverride turns indentation on.
 */
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin.UI
{
    public class EntityItem : AbstractTreeViewItem
    {
        [SerializeField]
        protected EntityItemDelegate m_itemDelegate;

        public override IItemDelegate ItemDelegate => m_itemDelegate;

        public override object Item
        {
            get => base.Item;
            set
            {
                base.Item = value;
                Entity t_entity = value as Entity;
                // Values that are not an Entity leave the depth and CanBeSelected as they were.
                if (t_entity != null)
                {
                    m_treeViewItemData.Depth = (m_itemDelegate.UseIndentation ? t_entity.Depth : 0);
                    CanBeSelected = t_entity.HierarchyConfiguration.canSelect;
                }
            }
        }

        private void OnEnable()
        {
            m_itemDelegate.UseIndentChanged += OnUseIndentationChanged;
        }

        private void OnDisable()
        {
            m_itemDelegate.UseIndentChanged -= OnUseIndentationChanged;
        }

        protected override void AwakeOverride()
        {
            base.AwakeOverride();
            m_itemDelegate.UseIndentation = true;
        }

        /// <summary>
        /// Handles use indentation update.
        /// </summary>
        /// <param name="p_value">The new indentation boolean.</param>
        private void OnUseIndentationChanged(bool p_value)
        {
            Entity t_entity = Item as Entity;
            if (t_entity != null)
            {
                m_treeViewItemData.Depth = (m_itemDelegate.UseIndentation ? t_entity.Depth : 0);
            }
            // Runs even when the item is not an Entity, using whatever depth was last set.
            UpdateIndent();
        }
    }
}
