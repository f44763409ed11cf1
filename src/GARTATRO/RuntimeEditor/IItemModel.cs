/*
 * Declares a generic data model for a tree of items of type T: parent and child queries, adding,
 * inserting and removing children, and events for model updates, binding, refreshes, switches,
 * renames and visibility. Root items come as an object array and children as an enumerable of
 * object.
 */
using Battlehub.UIControls;
using System;
using System.Collections.Generic;

namespace GARTATRO.RuntimeEditor
{
    public interface IItemModel<T>
    {
        event Action ModelUpdated;
        event Action<T, IItemDelegate> DataBound;
        event Action<IEnumerable<T>> DataRefreshed;
        event Action<T, T> DataSwitched;
        event Action<string> NameChanged;
        event Action<IEnumerable<T>> VisibilityChanged;

        object[] RootData { get; }

        T GetParent(T p_item);
        void SetParent(T p_item, T p_parent);
        /// <summary>
        /// Each parent and child mutator here has a WithoutNotify twin next to its notifying form.
        /// </summary>
        void SetParentWithoutNotify(T p_item, T p_parent);
        IEnumerable<object> GetChildren(T p_item);
        int GetChildIndex(T p_item, T p_parent);
        void AddChild(T p_item, T p_parent);
        void AddChildWithoutNotify(T p_item, T p_parent);
        void InsertChild(T p_item, T p_parent, int p_index);
        void InsertChildWithoutNotify(T p_item, T p_parent, int p_index);
        bool CanRemoveItem(T p_item);
        void RemoveChild(T p_item, T p_parent);
        void RemoveChildWithoutNotify(T p_item, T p_parent);

        void GetContextMenu(object p_item, List<IMenuItem> p_menuItems);
        void OnItemDataBinding(object p_sender, TreeViewBinding p_args);
        void OnItemsRemoving(object p_sender, ItemsCancelArgs p_args);

        void Invalidate();
    }
}
