/*
 * Binds a virtualized row of a TreeView to the TreeViewData held for its item, and shows depth by
 * instantiating spacer prefabs into the layout. Setting Item looks up that data, rebuilds the
 * indent and syncs the expander toggle. Parent, CanExpand and IsExpanded then read and write the
 * data, and expand or collapse requests go to the owning TreeView. Awake must run before any
 * indent is applied because it creates the spacer list. Start seeds selection from the tree view
 * and may auto-expand the row, and LateUpdate copies the data's selection flag onto the row.
 */
using System.Collections.Generic;
using Battlehub.UIControls;
using UnityEngine;
using System;

namespace GARTATRO.RuntimeEditor
{
public abstract class AbstractTreeViewItem : VirtualizingItemContainer, ITreeViewItem
{
    /// <summary>
    /// Spacer prefabs indexed by depth level; deeper levels reuse the last entry, so with two
    /// prefabs a depth of 3 uses prefabs 0, 1, 1.
    /// </summary>
    [SerializeField] protected GameObject [] m_spacer;
    [SerializeField] protected RectTransform m_content;
    [SerializeField] protected RectTransform m_layout;
    
    protected TreeViewExpander m_expander;
    protected List<GameObject> m_activeSpacers;
    protected TreeViewData m_treeViewItemData;

    public abstract IItemDelegate ItemDelegate { get; }

    private TreeView TreeView => ItemsControl as TreeView;

    /// <summary>
    /// Depth times the tree view's per-level indent: depth 3 with an Indent of 15 gives 45. It
    /// needs a bound row owned by a TreeView.
    /// </summary>
    public float Indent => m_treeViewItemData.Depth * TreeView.Indent;

    public override object Item
    {
        get => base.Item;
        set
        {
            base.Item = value;
            m_treeViewItemData = TreeView.GetItemContainerData(value) as TreeViewData;
            // When no data is found for the item, a fresh TreeViewData is kept so other members
            // never see null, and the GameObject is named "Null".
            if (m_treeViewItemData == null)
            {
                m_treeViewItemData = new TreeViewData();
                name = "Null";
            }
            else
            {
                // Listeners registered on this data are dropped before the indent is recomputed.
                m_treeViewItemData.ClearIndentUpdatedListners();
                UpdateIndent();
                if (m_expander != null)
                {
                    m_expander.CanExpand = m_treeViewItemData.CanExpand;
                    // The toggle shows as on only when the data is both expanded and expandable.
                    m_expander.IsOn = m_treeViewItemData.IsExpanded && m_treeViewItemData.CanExpand;
                }

                name = string.Format("{0} : {1}", Item, m_treeViewItemData);
            }
        }
    }

    public TreeViewData Parent
    {
        get => m_treeViewItemData?.Parent;
        set
        {
            if (m_treeViewItemData == null)
            {
                return;
            }

            // Assigning the current parent returns early, so the spacers are not rebuilt.
            if (m_treeViewItemData.Parent == value)
            {
                return;
            }

            m_treeViewItemData.Parent = value;
            UpdateIndent();
        }
    }

    public override bool IsSelected
    {
        get => base.IsSelected;
        set
        {
            // The base setter runs only on an actual change, so LateUpdate can assign the same
            // value without effect.
            if (base.IsSelected != value)
            {
                base.IsSelected = value;
            }
        }
    }

    public bool CanHaveChildren
    {
        get { return CanBeParent; }
        set { CanBeParent = value; }
    }

    public bool CanChangeHierarchy
    {
        get { return CanChangeParent; }
        set { CanChangeParent = value; }
    }

    public bool HasChildren
    {
        get
        {
            if (m_treeViewItemData == null)
            {
                return false;
            }

            return m_treeViewItemData.HasChildren(TreeView);
        }
    }

    public bool CanExpand
    {
        get { return m_treeViewItemData != null && m_treeViewItemData.CanExpand; }
        set
        {
            if (m_treeViewItemData == null)
            {
                return;
            }

            if (m_treeViewItemData.CanExpand != value)
            {
                m_treeViewItemData.CanExpand = value;
                if (m_expander != null)
                {
                    m_expander.CanExpand = m_treeViewItemData.CanExpand;
                }

                // Turning expansion off also collapses the row through IsExpanded.
                if (!m_treeViewItemData.CanExpand)
                {
                    IsExpanded = false;
                }
            }
        }
    }

    public bool IsExpanded
    {
        get
        {
            if (m_treeViewItemData == null)
            {
                return false;
            }

            return m_treeViewItemData.IsExpanded;
        }
        set
        {
            if (m_treeViewItemData == null)
            {
                return;
            }

            // This setter does not write the stored flag itself; it updates the toggle and hands
            // the bound item to the tree view's Internal_Expand or Internal_Collapse. A request to
            // expand a row that cannot expand is sent as a collapse.
            if (m_treeViewItemData.IsExpanded != value)
            {
                if (m_expander != null)
                {
                    m_expander.IsOn = value && CanExpand;
                }

                if (TreeView != null)
                {
                    if (value && CanExpand)
                    {
                        TreeView.Internal_Expand(m_treeViewItemData.Item);
                    }
                    else
                    {
                        TreeView.Internal_Collapse(m_treeViewItemData.Item);
                    }
                }
            }
        }
    }

    public bool CanBeEdited
    {
        get { return CanEdit; }
        set { CanEdit = value; }
    }

    public bool CanBeDragged
    {
        get { return CanDrag; }
        set { CanDrag = value; }
    }

    public bool CanBeSelected
    {
        get { return CanSelect; }
        set { CanSelect = value; }
    }


    public void UpdateIndent()
    {
        ApplyIndent();
        // Stores the content's width offset after ApplyIndent. When spacers were built, this is
        // the negated spacer total, for example -40 for two 20-wide spacers.
        m_treeViewItemData.Indent = m_content.sizeDelta.x;
    }

    private void ApplyIndent()
    {
        if (m_spacer == null)
        {
            return;
        }

        int depth = m_treeViewItemData.Depth;
        float indent = 0;

        RectTransform layout = (m_layout.transform as RectTransform);
        ClearSpacers();
        for (int i = 0; i < depth; ++i)
        {
            GameObject spacer = Instantiate(m_spacer[Math.Min(i, m_spacer.Length - 1)], layout);
            RectTransform spacerTransform = (spacer.transform) as RectTransform;
            if (spacerTransform == null)
            {
                continue;
            }

            Vector2 spacerAnchoredPosition = spacerTransform.anchoredPosition;
            // Each spacer is placed at the running total of the widths before it: two 20-wide
            // spacers sit at x 0 and 20, and indent ends at 40.
            spacerAnchoredPosition.x = indent;
            spacerTransform.anchoredPosition = spacerAnchoredPosition;
            indent += spacerTransform.sizeDelta.x;

            // Each new spacer moves before the layout's existing children, so the last one created
            // comes first.
            spacerTransform.SetSiblingIndex(0);

            m_activeSpacers.Add(spacer);
        }

        Vector2 contentAnchoredPosition = m_content.anchoredPosition;
        // Shifting the centre right by half the indent while shrinking the width by the full
        // indent moves only the left edge of horizontally stretched content. With an indent of 40,
        // the offset is 20 and the size delta is -40.
        contentAnchoredPosition.x = indent * 0.5f;

        m_content.anchoredPosition = contentAnchoredPosition;
        Vector2 contentSize = m_content.sizeDelta;
        contentSize.x = -indent;

        m_content.sizeDelta = contentSize;
        // The delegate's UIControl target is cleared before the spacers are rebuilt and reset once
        // the new layout is in place.
        ItemDelegate.Control.ResetTarget();
    }

    private void ClearSpacers()
    {
        foreach (GameObject spacer in m_activeSpacers)
        {
            // Destroy takes effect later in the frame, so each spacer is detached first to leave
            // the layout's children at once.
            spacer.transform.SetParent(null);
            Destroy(spacer);
        }

        ItemDelegate.Control.ClearTarget();
        m_activeSpacers.Clear();
    }

    public TreeViewData FirstChild()
    {
        // Child queries pass the owning TreeView to the bound data, so Item must have been set.
        return m_treeViewItemData.FirstChild(TreeView);
    }

    public TreeViewData NextChild(TreeViewData p_currentChild)
    {
        return m_treeViewItemData.NextChild(TreeView, p_currentChild);
    }

    public TreeViewData LastChild()
    {
        return m_treeViewItemData.LastChild(TreeView);
    }

    public TreeViewData LastDescendant()
    {
        return m_treeViewItemData.LastDescendant(TreeView);
    }

    

    protected override void AwakeOverride()
    {
        m_expander = GetComponentInChildren<TreeViewExpander>();
        if (m_expander != null)
        {
            m_expander.CanExpand = CanExpand;
        }

        m_activeSpacers = new List<GameObject>();
    }

    protected override void StartOverride()
    {
        TreeView treeView = TreeView;
        if (treeView != null)
        {
            // The protected field is written directly, bypassing the IsSelected setter.
            m_isSelected = treeView.IsItemSelected(Item);
        }

        ApplyIndent();

        // With AutoExpand on, an expandable row opens itself through IsExpanded when it starts.
        if (CanExpand && treeView.AutoExpand)
        {
            IsExpanded = true;
        }
    }
    
    private void LateUpdate()
    {
        if (m_treeViewItemData != null)
        {
            // The data's selection flag is copied onto the row whenever the two differ.
            if (IsSelected != m_treeViewItemData.IsSelected)
            {
                IsSelected = m_treeViewItemData.IsSelected;
            }
        }
    }
}

}
