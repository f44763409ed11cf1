/*
 * Holds a flat sequence of items for a grid and notifies listeners through DataRefreshed each time
 * the whole sequence is replaced through Data. The hierarchy, removal and context-menu members of
 * IItemModel do no work here. GetParent returns default, GetChildren returns null, GetChildIndex
 * returns -1 and CanRemoveItem returns false, so every item is treated as having no parent or
 * children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Battlehub.RTEditor;
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor {
    public class BaseGridItemModel<T> : IItemModel<T> where T : class {

        /// <summary>
        /// This event is dispatched when the full list is refreshed.
        /// </summary>
        public event Action<IEnumerable<T>> DataRefreshed;
        public virtual event Action<T, T> DataSwitched;
        public event Action ModelUpdated;
        public event Action<T, IItemDelegate> DataBound;
        public event Action<string> NameChanged;
        public event Action<IEnumerable<T>> VisibilityChanged;

        /// <summary>
        /// RootData has no setter and is never assigned in this class, so it stays null.
        /// </summary>
        public object[] RootData { get; }
        public virtual IEnumerable<T> Data {
            get => m_data;
            set {
                // The reference is stored as given, including null, and the same reference is
                // passed to DataRefreshed.
                m_data = value;
                DataRefreshed?.Invoke(value);
            }
        }

        protected IEnumerable<T> m_data;

        public T GetParent(T p_item) {
            return default(T);
        }

        public void SetParent(T p_item, T p_parent) {
        
        }

        public void SetParentWithoutNotify(T p_item, T p_parent) {
        
        }

        public IEnumerable<object> GetChildren(T p_item) {
            return null;
        }

        public int GetChildIndex(T p_item, T p_parent) {
            return -1;
        }

        public void AddChild(T p_item, T p_parent)  {
        
        }

        public void AddChildWithoutNotify(T p_item, T p_parent)  {
        
        }

        public void InsertChild(T p_item, T p_parent, int p_index) {
        
        }

        public void InsertChildWithoutNotify(T p_item, T p_parent, int p_index) {
        
        }

        public bool CanRemoveItem(T p_item) {
            return false;
        }

        public void RemoveChild(T p_item, T p_parent) {
        
        }

        public void RemoveChildWithoutNotify(T p_item, T p_parent) {
        
        }

        public void GetContextMenu(object p_item, List<IMenuItem> p_menuItems) {
        
        }

        public void OnItemDataBinding(object p_sender, TreeViewBinding p_args) {
        
        }

        public void OnItemsRemoving(object p_sender, Battlehub.UIControls.ItemsCancelArgs p_args) {
        
        }

        public void Invalidate() {
        
        }
    }
} 
