/*
 * Handles selection, clicks and hover for a TreeView. It shows or hides selection and highlight
 * marks on the row delegates and raises the input again as plain events. A right click builds an
 * empty menu list, lets ItemContextRequested subscribers fill it, and then opens the context menu
 * resolved through IOC. The protected On methods raise the events and can be overridden to change
 * what a click or a selection does.
 */
using Battlehub.RTCommon;
using Battlehub.UIControls;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor
{
    public class BaseItemSelectionController : IItemSelectionController
    {
        /// <summary>
        /// Re-entrancy guard, set while OnSelectionChanged runs so that a selection change made by
        /// a subscriber is ignored instead of being handled recursively.
        /// </summary>
        protected bool lockSelection;
        protected readonly TreeView treeView;

        public event Action<IEnumerable, bool> SelectionChanged;

        public event Action<object> ItemDoubleClicked;

        public event Action<object> ItemClicked;

        public event Action<object, List<IMenuItem>> ItemContextRequested;

        public BaseItemSelectionController(TreeView p_treeView)
        {
            lockSelection = false;
            treeView = p_treeView;
        }

        public virtual void OnSelectionChanged(object p_sender, SelectionChangedArgs p_args)
        {
            if (lockSelection)
            {
                return;
            }

            lockSelection = true;

            if (p_args.NewItems != null)
            {
                foreach (var l_item in p_args.NewItems)
                {
                    // Items that have no TreeViewItem are skipped.
                    var treeViewItem = treeView.GetTreeViewItem(l_item);
                    if (treeViewItem == null)
                    {
                        continue;
                    }

                    treeViewItem.ItemDelegate.ShowSelection();
                }
            }

            foreach (var l_item in p_args.OldItems)
            {
                var treeViewItem = treeView.GetTreeViewItem(l_item);
                if (treeViewItem == null)
                {
                    continue;
                }

                treeViewItem.ItemDelegate.HideSelection();
            }

            // Subscribers receive the newly selected items with true first, then the deselected
            // ones with false.
            OnSelectionChanged(p_args.NewItems, true);
            OnSelectionChanged(p_args.OldItems, false);

            lockSelection = false;
        }

        public virtual void OnItemDoubleClick(object p_sender, ItemArgs p_args)
        {
            OnItemDoubleClicked(p_args.Items[0]);
        }

        /// <summary>
        /// Only the right and left buttons are acted on, and the first item in p_args stands for
        /// the click.
        /// </summary>
        public virtual void OnItemClick(object p_sender, ItemArgs p_args)
        {
            if (p_args.PointerEventData.button == PointerEventData.InputButton.Right)
            {
                // Filled by ItemContextRequested subscribers. If none of them adds an entry, an
                // empty menu is opened.
                var l_contextMenuItems = new List<IMenuItem>();
                OnItemContextRequested(p_args.Items[0], l_contextMenuItems);
                DisplayContextMenu(l_contextMenuItems.ToArray());
            }

            else if (p_args.PointerEventData.button == PointerEventData.InputButton.Left)
            {
                OnItemClicked(p_args.Items[0]);
            }
        }

        public virtual void OnItemEnter(object p_sender, ItemArgs p_args)
        {
            // Hovering marks the first item's row with a highlight, and OnItemExit removes it.
            ITreeViewItem treeViewItem = treeView.GetTreeViewItem(p_args.Items[0]);
            treeViewItem.ItemDelegate.ShowHighlight();
        }

        public virtual void OnItemExit(object p_sender, ItemArgs p_args)
        {
            ITreeViewItem treeViewItem = treeView.GetTreeViewItem(p_args.Items[0]);
            treeViewItem.ItemDelegate.HideHighlight();
        }

        public virtual void OnPointerEnter(object p_sender, PointerEventArgs p_args)
        {
        }

        public virtual void OnPointerExit(object p_sender, PointerEventArgs p_args)
        {
        }

        protected virtual void DisplayContextMenu(IMenuItem[] p_menuItems)
        {
            var l_contextMenu = IOC.Resolve<IContextMenu>();
            l_contextMenu.Open(p_menuItems);
        }

        protected virtual void OnSelectionChanged(IEnumerable p_items, bool p_value)
        {
            SelectionChanged?.Invoke(p_items, p_value);
        }

        protected virtual void OnItemDoubleClicked(object p_item)
        {
            ItemDoubleClicked?.Invoke(p_item);
        }

        protected virtual void OnItemClicked(object p_item)
        {
            ItemClicked?.Invoke(p_item);
        }

        protected virtual void OnItemContextRequested(object p_item, List<IMenuItem> p_menuItems)
        {
            ItemContextRequested?.Invoke(p_item, p_menuItems);
        }
    }
}
