/*
 * Connects a TreeView's events to a set of pluggable handler objects for data binding, hierarchy
 * changes, dragging, dropping, selection and in-place editing. Start subscribes the handlers of
 * each non-null controller property, and OnDestroy unsubscribes the same handlers. A derived class
 * has to assign the properties before base Start runs. A property that is still null at that point
 * is never wired, and a later assignment is not subscribed.
 */
using Battlehub.RTCommon;
using Battlehub.UIControls;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Generic over the item data type so the model and the hierarchy controller are typed to the
    /// same items.
    /// </summary>
    public abstract class AbstractTreeViewController<T> : MonoBehaviour where T : class
    {
        /// <summary>
        /// Assigned in the Inspector. Start and OnDestroy dereference it without a check whenever
        /// any controller property is non-null.
        /// </summary>
        [SerializeField]
        protected TreeView m_treeView;
        /// <summary>
        /// Handles binding each row's data and the removal request. BaseTreeViewController passes
        /// it to its hierarchy controller, so it has to be set before that Start runs.
        /// </summary>
        public virtual IItemModel<T> Model { get; protected set; }
        public virtual IHierarchyController<T> Hierarchy { get; protected set; }
        public virtual IItemDragController DragController { get; protected set; }
        public virtual IItemDropController DropController { get; protected set; }
        public virtual IItemSelectionController SelectionController { get; protected set; }
        public virtual IItemEditionController EditionController { get; protected set; }

        /// <summary>
        /// Each group is optional: a null property leaves its events unhandled, so a view can, for
        /// example, leave DragController null to have no drag handling.
        /// </summary>
        protected virtual void Start()
        {
            if (Model != null)
            {
                m_treeView.ItemDataBinding += Model.OnItemDataBinding;
                m_treeView.ItemsRemoving += Model.OnItemsRemoving;
            }

            if (Hierarchy != null)
            {
                m_treeView.ItemsRemoved += Hierarchy.OnItemsRemoved;
                m_treeView.ItemExpanding += Hierarchy.OnItemExpanding;
                m_treeView.ItemExpanded += Hierarchy.OnItemExpanded;
                m_treeView.ItemCollapsing += Hierarchy.OnItemCollapsing;
                m_treeView.ItemCollapsed += Hierarchy.OnItemCollapsed;
            }

            if (DragController != null)
            {
                m_treeView.ItemDragEnter += DragController.OnItemDragEnter;
                m_treeView.ItemBeginDrag += DragController.OnItemBeginDrag;
                m_treeView.ItemDrag += DragController.OnItemDrag;
                m_treeView.ItemEndDrag += DragController.OnItemEndDrag;
            }

            if (DropController != null)
            {
                m_treeView.ItemBeginDrop += DropController.OnItemBeginDrop;
                m_treeView.ItemDrop += DropController.OnItemDrop;
            }

            // Besides clicks, hover and selection changes, this group also receives pointer enter
            // and exit on the whole view.
            if (SelectionController != null)
            {
                m_treeView.SelectionChanged += SelectionController.OnSelectionChanged;
                m_treeView.ItemDoubleClick += SelectionController.OnItemDoubleClick;
                m_treeView.ItemClick += SelectionController.OnItemClick;
                m_treeView.ItemEnter += SelectionController.OnItemEnter;
                m_treeView.ItemExit += SelectionController.OnItemExit;
                m_treeView.PointerEnter += SelectionController.OnPointerEnter;
                m_treeView.PointerExit += SelectionController.OnPointerExit;
            }

            if (EditionController != null)
            {
                m_treeView.ItemBeginEdit += EditionController.OnItemBeginEdit;
                m_treeView.ItemEndEdit += EditionController.OnItemEndEdit;
            }
        }

        /// <summary>
        /// Mirrors Start group by group. Removal reads the current property values, so the
        /// properties should still hold the objects they held at Start. Removing a handler that was
        /// never added leaves a C# event unchanged.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (Model != null)
            {
                m_treeView.ItemDataBinding -= Model.OnItemDataBinding;
                m_treeView.ItemsRemoving -= Model.OnItemsRemoving;
            }

            if (Hierarchy != null)
            {
                m_treeView.ItemsRemoved -= Hierarchy.OnItemsRemoved;
                m_treeView.ItemExpanding -= Hierarchy.OnItemExpanding;
                m_treeView.ItemExpanded -= Hierarchy.OnItemExpanded;
                m_treeView.ItemCollapsing -= Hierarchy.OnItemCollapsing;
                m_treeView.ItemCollapsed -= Hierarchy.OnItemCollapsed;
            }

            if (DragController != null)
            {
                m_treeView.ItemDragEnter -= DragController.OnItemDragEnter;
                m_treeView.ItemBeginDrag -= DragController.OnItemBeginDrag;
                m_treeView.ItemDrag -= DragController.OnItemDrag;
                m_treeView.ItemEndDrag -= DragController.OnItemEndDrag;
            }

            if (DropController != null)
            {
                m_treeView.ItemBeginDrop -= DropController.OnItemBeginDrop;
                m_treeView.ItemDrop -= DropController.OnItemDrop;
            }

            if (SelectionController != null)
            {
                m_treeView.SelectionChanged -= SelectionController.OnSelectionChanged;
                m_treeView.ItemDoubleClick -= SelectionController.OnItemDoubleClick;
                m_treeView.ItemClick -= SelectionController.OnItemClick;
                m_treeView.ItemEnter -= SelectionController.OnItemEnter;
                m_treeView.ItemExit -= SelectionController.OnItemExit;
                m_treeView.PointerEnter -= SelectionController.OnPointerEnter;
                m_treeView.PointerExit -= SelectionController.OnPointerExit;
            }

            if (EditionController != null)
            {
                m_treeView.ItemBeginEdit -= EditionController.OnItemBeginEdit;
                m_treeView.ItemEndEdit -= EditionController.OnItemEndEdit;
            }
        }
    }
}
