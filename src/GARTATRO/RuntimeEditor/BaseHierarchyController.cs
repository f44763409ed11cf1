/*
 * Keeps an item model's parent-child structure in step with a TreeView. Drop actions rearrange the
 * model, removals and expansions are routed between the tree and the model, and expand and
 * collapse are raised again as typed events. Moves use the model's WithoutNotify calls for each
 * item and a single Invalidate at the end, so a multi-item drop causes one refresh. Reset replaces
 * the tree's items with the model's root data.
 */
using Battlehub.UIControls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARTATRO.RuntimeEditor
{
    public class BaseHierarchyController<T> : IHierarchyController<T> where T : class
    {
        public event Action<T> ItemCollapsed;
        public event Action<T> ItemExpanded;
        public IItemModel<T> Model { get; protected set; }
        public TreeView TreeView { get; protected set; }

        public BaseHierarchyController(IItemModel<T> p_model, TreeView p_treeView)
        {
            Model = p_model;
            TreeView = p_treeView;
        }

        /// <summary>
        /// SetLastChild and SetPrevSibling handle p_items first to last, while SetNextSibling
        /// handles them last to first. This keeps the items in their original relative order beside
        /// the destination: A and B dropped after D end up as D, A, B.
        /// </summary>
        public virtual void MoveItems(T p_destination, T[] p_items, ItemDropAction p_action)
        {
            switch (p_action)
            {
                case ItemDropAction.None:
                    break;

                case ItemDropAction.SetLastChild:
                    //Place item as last children of the Destination
                    foreach (T l_item in p_items)
                    {
                        Model.RemoveChildWithoutNotify(l_item, Model.GetParent(l_item));
                        Model.SetParentWithoutNotify(l_item, p_destination);
                        // The parent is read back from the model, and after the previous call that
                        // parent is p_destination.
                        Model.AddChildWithoutNotify(l_item, Model.GetParent(l_item));
                    }
                    Model.Invalidate();
                    break;

                // If an item is not already beside the destination, it is first moved into the
                // destination's parent at index 0. It is then reinserted before the destination.
                case ItemDropAction.SetPrevSibling:
                    foreach (T l_item in p_items)
                    {
                        if (Model.GetParent(l_item) != Model.GetParent(p_destination))
                        {
                            Model.RemoveChildWithoutNotify(l_item, Model.GetParent(l_item));
                            Model.SetParentWithoutNotify(l_item, Model.GetParent(p_destination));
                            Model.InsertChildWithoutNotify(l_item, Model.GetParent(l_item), 0);
                        }

                        //get index of the destination child
                        int l_destinationIndex = Model.GetChildIndex(p_destination, Model.GetParent(p_destination));
                        //get index of the go child
                        int l_goIndex = Model.GetChildIndex(l_item, Model.GetParent(l_item));

                        // When the item sits ahead of the destination, its own slot counts toward
                        // l_destinationIndex, so one is taken off: an item at 1 with the
                        // destination at 4 gives 3. An item just inserted at 0 always takes this
                        // branch.
                        if (l_destinationIndex > l_goIndex)
                        {
                            Model.InsertChildWithoutNotify(l_item, Model.GetParent(l_item), l_destinationIndex - 1);
                        }

                        else
                        {
                            Model.InsertChildWithoutNotify(l_item, Model.GetParent(l_item), l_destinationIndex);
                        }
                    }
                    Model.Invalidate();
                    break;

                case ItemDropAction.SetNextSibling:
                    for (int i = p_items.Length - 1; i >= 0; --i)
                    {
                        T l_item = p_items[i];

                        // Read again for each item because earlier inserts can shift the
                        // destination.
                        int l_destinationIndex = Model.GetChildIndex(p_destination, Model.GetParent(p_destination));

                        // An item from another parent is re-parented and inserted straight after
                        // the destination.
                        if (Model.GetParent(l_item) != Model.GetParent(p_destination))
                        {
                            Model.RemoveChildWithoutNotify(l_item, Model.GetParent(l_item));
                            Model.SetParentWithoutNotify(l_item, Model.GetParent(p_destination));
                            Model.InsertChildWithoutNotify(l_item, Model.GetParent(l_item), l_destinationIndex + 1);
                        }

                        else
                        {
                            int l_goIndex = Model.GetChildIndex(l_item, Model.GetParent(l_item));
                            // An item already after the destination goes to l_destinationIndex +
                            // 1. An item before it uses l_destinationIndex, since its own slot
                            // ahead of the destination shifts positions by one: an item at 1 with
                            // the destination at 4 gives 4.
                            if (l_destinationIndex < l_goIndex)
                            {
                                Model.InsertChildWithoutNotify(l_item, Model.GetParent(l_item), l_destinationIndex + 1);
                            }

                            else
                            {
                                Model.InsertChildWithoutNotify(l_item, Model.GetParent(l_item), l_destinationIndex);
                            }
                        }
                    }
                    Model.Invalidate();
                    break;

                default:
                    // Any action value other than None and the three handled moves is rejected.
                    throw new ArgumentOutOfRangeException("p_action", p_action, null);
            }
        }

        /// <summary>
        /// Reset the tree view
        /// </summary>
        public virtual void Reset()
        {
            // Assigning the root data to Items rebuilds the tree's top level from the model.
            TreeView.Items = Model.RootData;
        }

        /// <summary>
        /// The predicate keeps items for which CanRemoveItem is false, so those are the ones taken
        /// out of the list that goes on to removal.
        /// </summary>
        public virtual void OnItemsRemoving(object p_sender, ItemsCancelArgs p_args)
        {
            // A null item list leaves nothing to filter.
            if (p_args.Items == null)
            {
                return;
            }

            // ToList collects the matches first, because removing from p_args.Items while the
            // Where query is still enumerating it would change the list during iteration. Objects
            // that are not of type T reach CanRemoveItem as null.
            var childrenToRemove = p_args.Items.Where(p_object => { return !Model.CanRemoveItem(p_object as T); }).ToList();

            foreach (var child in childrenToRemove)
            {
                p_args.Items.Remove(child);
            }
        }

        /// <summary>
        /// Runs after the tree has taken the items out. Each item of type T is then removed from
        /// its parent in the model, and OfType skips all other objects.
        /// </summary>
        public virtual void OnItemsRemoved(object p_sender, ItemsRemovedArgs p_args)
        {
            foreach (T child in p_args.Items.OfType<T>())
            {
                Model.RemoveChild(child, Model.GetParent(child));
            }
        }

        public virtual void OnItemExpanding(object p_sender, VirtualizingItemExpandingArgs p_args)
        {
            // Supplies the children of the node being opened. An item that is not of type T is
            // passed to GetChildren as null.
            p_args.Children = Model.GetChildren(p_args.Item as T);
        }

        public virtual void OnItemExpanded(object p_sender, VirtualizingItemExpandingArgs p_args)
        {
            ItemExpanded?.Invoke(p_args.Item as T);
        }

        /// <summary>
        /// No work is done before a collapse; derived controllers can override this.
        /// </summary>
        public virtual void OnItemCollapsing(object p_sender, VirtualizingItemCollapsedArgs p_args)
        {
        }

        /// <summary>
        /// Unlike the other handlers this one is not virtual, so derived classes react to collapses
        /// by subscribing to ItemCollapsed.
        /// </summary>
        public void OnItemCollapsed(object p_sender, VirtualizingItemCollapsedArgs p_args)
        {
            ItemCollapsed?.Invoke(p_args.Item as T);
        }
    }
}
