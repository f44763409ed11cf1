/*
 * Declares a generic contract for hierarchy changes on items of type T: collapse and expand
 * events, a move operation, a reset, and handlers taking a sender and an args object for removal,
 * expansion and collapse.
 */
using Battlehub.UIControls;
using System;

namespace GARTATRO.RuntimeEditor
{
    public interface IHierarchyController<T>
    {
        event Action<T> ItemCollapsed;
        event Action<T> ItemExpanded;

        /// <summary>
        /// Moves p_items relative to p_destination in the way named by p_action.
        /// </summary>
        void MoveItems(T p_destination, T[] p_items, ItemDropAction p_action);
        void Reset();
        void OnItemsRemoving(object p_sender, ItemsCancelArgs p_args);
        void OnItemsRemoved(object p_sender, ItemsRemovedArgs p_args);

        void OnItemExpanding(object p_sender, VirtualizingItemExpandingArgs p_args);
        void OnItemExpanded(object p_sender, VirtualizingItemExpandingArgs p_args);
        void OnItemCollapsing(object p_sender, VirtualizingItemCollapsedArgs p_args);
        void OnItemCollapsed(object p_sender, VirtualizingItemCollapsedArgs p_args);
    }
}
