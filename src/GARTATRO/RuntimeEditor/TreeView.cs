using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Battlehub.UIControls;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// A tree of items: the visible items in order (a parent, then its expanded children), their
    /// expansion and selection, one row per visible item when a row prefab is set. Handlers give the
    /// children of an expanded item (ItemExpanding) and bind each row (ItemDataBinding). A click on a
    /// row selects its item (the input beside the tree tells the multi-select and range-select keys);
    /// a click on the empty space unselects all.
    /// </summary>
    public class TreeView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private AbstractTreeViewItem m_itemPrefab;
        [SerializeField] private Transform m_itemsRoot;
        [SerializeField] private float m_indent = 20;
        [SerializeField] private bool m_autoExpand;

        private readonly List<TreeViewData> m_data = new List<TreeViewData>();
        private readonly Dictionary<object, AbstractTreeViewItem> m_rows = new Dictionary<object, AbstractTreeViewItem>();
        private List<object> m_selectedItems = new List<object>();

        public event EventHandler<TreeViewBinding> ItemDataBinding;
        public event EventHandler<VirtualizingItemExpandingArgs> ItemExpanding;
        public event EventHandler<VirtualizingItemExpandingArgs> ItemExpanded;
        public event EventHandler<VirtualizingItemCollapsedArgs> ItemCollapsing;
        public event EventHandler<VirtualizingItemCollapsedArgs> ItemCollapsed;
        public event EventHandler<ItemsCancelArgs> ItemsRemoving;
        public event EventHandler<ItemsRemovedArgs> ItemsRemoved;
        public event EventHandler<ItemDropCancelArgs> ItemDragEnter;
        public event EventHandler<ItemArgs> ItemBeginDrag;
        public event EventHandler<ItemArgs> ItemDrag;
        public event EventHandler<ItemArgs> ItemEndDrag;
        public event EventHandler<ItemDropCancelArgs> ItemBeginDrop;
        public event EventHandler<ItemDropArgs> ItemDrop;
        public event EventHandler<SelectionChangedArgs> SelectionChanged;
        public event EventHandler<ItemArgs> ItemDoubleClick;
        public event EventHandler<ItemArgs> ItemClick;
        public event EventHandler<ItemArgs> ItemEnter;
        public event EventHandler<ItemArgs> ItemExit;
        public event EventHandler<PointerEventArgs> PointerEnter;
        public event EventHandler<PointerEventArgs> PointerExit;
        public event EventHandler<TreeViewBinding> ItemBeginEdit;
        public event EventHandler<TreeViewBinding> ItemEndEdit;

        public float Indent => m_indent;
        public bool AutoExpand => m_autoExpand;
        public bool IsFocused { get; private set; }
        public IEnumerable<TreeViewData> Data => m_data;
        public bool interactable { get; set; } = true;
        /// <summary>Whether rows may be dragged (off while the hierarchy is locked).</summary>
        public bool CanDrag { get; set; } = true;
        /// <summary>The item under the pointer during a drag, and where the dragged items would go.</summary>
        public object DropTarget { get; set; }
        public ItemDropAction DropAction { get; set; }

        /// <summary>Scrolls the tree's VirtualizingScrollRect, when it has one, to the item's row.</summary>
        public void ScrollIntoView(object p_item)
        {
            VirtualizingScrollRect scroll = GetComponent<VirtualizingScrollRect>();
            if (scroll != null && Visible(p_item) >= 0)
            {
                scroll.ItemsCount = m_data.Count;
                scroll.RoundedIndex = Visible(p_item);
            }
        }

        /// <summary>The root items; setting them collapses the whole tree (the items selected stay so).</summary>
        public IEnumerable Items
        {
            get => m_data.Where(p_data => p_data.Parent == null).Select(p_data => p_data.Item);
            set
            {
                foreach (object item in m_rows.Keys.ToArray())
                {
                    RemoveRow(item);
                }
                m_data.Clear();
                if (value != null)
                {
                    foreach (object item in value)
                    {
                        Insert(m_data.Count, item, null);
                    }
                }
            }
        }

        public object SelectedItem
        {
            get => m_selectedItems.FirstOrDefault();
            set => SelectedItems = value == null ? null : new[] { value };
        }

        /// <summary>The items selected, shown or not (a child of a collapsed item stays selected); a change (other
        /// items, or another order) tells the items no longer selected and all the items selected.</summary>
        public IEnumerable SelectedItems
        {
            get => m_selectedItems;
            set
            {
                object[] old = m_selectedItems.ToArray();
                m_selectedItems = value == null ? new List<object>() : value.Cast<object>().ToList();
                foreach (TreeViewData data in m_data)
                {
                    data.IsSelected = m_selectedItems.Contains(data.Item);
                }
                if (!old.SequenceEqual(m_selectedItems))
                {
                    SelectionChanged?.Invoke(this, new SelectionChangedArgs(old.Except(m_selectedItems).ToArray(), m_selectedItems.ToArray()));
                }
            }
        }

        public TreeViewData GetTreeViewData(object p_item)
        {
            return m_data.FirstOrDefault(p_data => Equals(p_data.Item, p_item));
        }

        public object GetItemContainerData(object p_item)
        {
            return GetTreeViewData(p_item);
        }

        public ITreeViewItem GetTreeViewItem(object p_item)
        {
            return p_item != null && m_rows.TryGetValue(p_item, out AbstractTreeViewItem row) ? row : null;
        }

        public bool IsItemSelected(object p_item)
        {
            return m_selectedItems.Contains(p_item);
        }

        public bool IsExpanded(object p_item)
        {
            TreeViewData data = GetTreeViewData(p_item);
            return data != null && data.IsExpanded;
        }

        public void Expand(object p_item)
        {
            Internal_Expand(p_item);
        }

        public void Collapse(object p_item)
        {
            Internal_Collapse(p_item);
        }

        /// <summary>Asks the handlers for the children of the item and shows them below it.</summary>
        public void Internal_Expand(object p_item)
        {
            TreeViewData data = GetTreeViewData(p_item);
            if (data == null || data.IsExpanded)
            {
                return;
            }
            VirtualizingItemExpandingArgs args = new VirtualizingItemExpandingArgs(p_item);
            ItemExpanding?.Invoke(this, args);
            data.IsExpanded = true;
            int index = m_data.IndexOf(data) + 1;
            foreach (object child in args.Children ?? Enumerable.Empty<object>())
            {
                Insert(index++, child, data);
            }
            ItemExpanded?.Invoke(this, args);
        }

        /// <summary>Hides the descendants of the item.</summary>
        public void Internal_Collapse(object p_item)
        {
            TreeViewData data = GetTreeViewData(p_item);
            if (data == null || !data.IsExpanded)
            {
                return;
            }
            VirtualizingItemCollapsedArgs args = new VirtualizingItemCollapsedArgs(p_item);
            ItemCollapsing?.Invoke(this, args);
            foreach (TreeViewData descendant in Descendants(data).ToArray())
            {
                m_data.Remove(descendant);
                m_selectedItems.Remove(descendant.Item);
                RemoveRow(descendant.Item);
            }
            data.IsExpanded = false;
            ItemCollapsed?.Invoke(this, args);
        }

        /// <summary>Removes the items the removing handlers let go, with their descendants.</summary>
        public void RemoveSelectedItems()
        {
            ItemsCancelArgs args = new ItemsCancelArgs(m_selectedItems.ToList());
            ItemsRemoving?.Invoke(this, args);
            object[] removed = args.Items.ToArray();
            foreach (object item in removed)
            {
                TreeViewData data = GetTreeViewData(item);
                if (data == null)
                {
                    continue;
                }
                foreach (TreeViewData descendant in Descendants(data).ToArray())
                {
                    m_data.Remove(descendant);
                    RemoveRow(descendant.Item);
                }
                m_data.Remove(data);
                RemoveRow(item);
            }
            SelectedItems = m_selectedItems.Except(removed).ToArray();
            ItemsRemoved?.Invoke(this, new ItemsRemovedArgs(removed));
        }

        public void SelectNext()
        {
            Select(Visible(SelectedItem) + 1);
        }

        public void SelectPrevious()
        {
            Select(Visible(SelectedItem) - 1);
        }

        public void SelectFirstChild()
        {
            TreeViewData data = GetTreeViewData(SelectedItem);
            TreeViewData child = data?.FirstChild(this);
            if (child != null)
            {
                SelectedItem = child.Item;
            }
        }

        public void SelectParentInHierarchy()
        {
            TreeViewData parent = GetTreeViewData(SelectedItem)?.Parent;
            if (parent != null)
            {
                SelectedItem = parent.Item;
            }
        }

        /// <summary>Left goes to the parent, right to the first child.</summary>
        public void SelectHorizontally(float p_axis)
        {
            if (p_axis < 0)
                SelectParentInHierarchy();
            else if (p_axis > 0)
                SelectFirstChild();
        }

        /// <summary>
        /// A click on a row: its item selected (with the multi-select key, added to or taken from the
        /// selection; with the range-select key, the shown items from the one selected to it; a right click
        /// keeps a selection that holds it), then the click told, and a second click as a double click.
        /// </summary>
        public void OnItemClick(VirtualizingItemContainer p_row, PointerEventData p_eventData)
        {
            if (!interactable)
            {
                return;
            }
            VirtualizingItemsControlInputProvider input = GetComponent<VirtualizingItemsControlInputProvider>();
            bool left = p_eventData.button == PointerEventData.InputButton.Left;
            if (p_row.CanSelect && left && input != null && input.IsFunctionalButtonPressed)
            {
                SelectedItems = IsItemSelected(p_row.Item) ? m_selectedItems.Where(p_item => p_item != p_row.Item).ToArray() : m_selectedItems.Append(p_row.Item).ToArray();
            }
            else if (p_row.CanSelect && left && input != null && input.IsFunctional2ButtonPressed && Visible(SelectedItem) >= 0)
            {
                int from = Visible(SelectedItem), to = Visible(p_row.Item);
                SelectedItems = m_data.Skip(Math.Min(from, to)).Take(Math.Abs(to - from) + 1).Select(p_data => p_data.Item).ToArray();
            }
            else if (p_row.CanSelect && (left || !IsItemSelected(p_row.Item)))
            {
                SelectedItem = p_row.Item;
            }
            ItemClick?.Invoke(this, new ItemArgs(new[] { p_row.Item }, p_eventData));
            if (left && p_eventData.clickCount == 2)
            {
                ItemDoubleClick?.Invoke(this, new ItemArgs(new[] { p_row.Item }, p_eventData));
            }
        }

        /// <summary>A click on the tree's empty space (below its rows) unselects all.</summary>
        public void OnPointerClick(PointerEventData p_eventData)
        {
            if (interactable && p_eventData.button == PointerEventData.InputButton.Left)
            {
                SelectedItems = null;
            }
        }

        public void OnPointerEnter(PointerEventData p_eventData)
        {
            IsFocused = true;
            PointerEnter?.Invoke(this, new PointerEventArgs(p_eventData));
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            IsFocused = false;
            PointerExit?.Invoke(this, new PointerEventArgs(p_eventData));
        }

        private int Visible(object p_item)
        {
            return m_data.FindIndex(p_data => Equals(p_data.Item, p_item));
        }

        private void Select(int p_index)
        {
            if (p_index >= 0 && p_index < m_data.Count)
            {
                SelectedItem = m_data[p_index].Item;
            }
        }

        private IEnumerable<TreeViewData> Descendants(TreeViewData p_data)
        {
            foreach (TreeViewData child in m_data.Where(p_child => p_child.Parent == p_data).ToArray())
            {
                yield return child;
                foreach (TreeViewData descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>Adds the item's data and row, bound by the handlers that say whether it has children.</summary>
        private void Insert(int p_index, object p_item, TreeViewData p_parent)
        {
            TreeViewData data = new TreeViewData { Item = p_item, Parent = p_parent, IsSelected = m_selectedItems.Contains(p_item) };
            m_data.Insert(p_index, data);

            AbstractTreeViewItem row = null;
            if (m_itemPrefab != null)
            {
                row = Instantiate(m_itemPrefab, m_itemsRoot != null ? m_itemsRoot : transform);
                row.ItemsControl = this;
                m_rows[p_item] = row;
            }

            TreeViewBinding binding = new TreeViewBinding { Item = p_item, ItemPresenter = row != null ? row.gameObject : null, ItemDelegate = row != null ? row.ItemDelegate : null };
            ItemDataBinding?.Invoke(this, binding);
            data.CanExpand = binding.HasChildren;
            if (row != null)
            {
                row.CanDrag = binding.CanDrag;
                row.CanEdit = binding.CanEdit;
                row.CanSelect = binding.CanSelect;
                row.CanBeParent = binding.CanBeParent;
                row.CanChangeParent = binding.CanChangeParent;
                row.Item = p_item;
                row.transform.SetSiblingIndex(p_index);
            }
        }

        private void RemoveRow(object p_item)
        {
            if (m_rows.TryGetValue(p_item, out AbstractTreeViewItem row))
            {
                m_rows.Remove(p_item);
                if (row != null)
                {
                    Destroy(row.gameObject);
                }
            }
        }
    }
}
