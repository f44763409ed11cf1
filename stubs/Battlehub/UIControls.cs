// Stand-in for Battlehub's runtime editor, namespace Battlehub.UIControls: the event arguments of the items
// controls, the keyboard input and key-repeat helpers, size emitters and trackers, RectTransform helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Battlehub.UIControls
{
    public enum ItemDropAction { None, SetLastChild, SetPrevSibling, SetNextSibling }

    /// <summary>
    /// A scrolled list of ItemsCount rows shown from RoundedIndex on; nothing is laid out, so all rows fit
    /// (VisibleItemsCount) unless it is set.
    /// </summary>
    public class VirtualizingScrollRect : MonoBehaviour
    {
        private int m_index;
        private int? m_visibleItemsCount;
        public int ItemsCount { get; set; }
        public int VisibleItemsCount { get => m_visibleItemsCount ?? ItemsCount; set => m_visibleItemsCount = value; }
        public int RoundedIndex { get => m_index; set => m_index = Mathf.Clamp(value, 0, Mathf.Max(0, ItemsCount - VisibleItemsCount)); }
    }

    public class ItemArgs : EventArgs
    {
        public object[] Items { get; private set; }
        public PointerEventData PointerEventData { get; private set; }
        public ItemArgs(object[] items, PointerEventData pointerEventData = null) { Items = items; PointerEventData = pointerEventData; }
    }

    public class ItemDropArgs : EventArgs
    {
        public object[] DragItems { get; private set; }
        public object DropTarget { get; private set; }
        public ItemDropAction Action { get; private set; }
        public bool IsExternal { get; private set; }
        public PointerEventData PointerEventData { get; private set; }
        public ItemDropArgs(object[] dragItems, object dropTarget, ItemDropAction action, bool isExternal, PointerEventData pointerEventData)
        {
            DragItems = dragItems; DropTarget = dropTarget; Action = action; IsExternal = isExternal; PointerEventData = pointerEventData;
        }
    }

    public class ItemDropCancelArgs : ItemDropArgs
    {
        public bool Cancel { get; set; }
        public ItemDropCancelArgs(object[] dragItems, object dropTarget, ItemDropAction action, bool isExternal, PointerEventData pointerEventData)
            : base(dragItems, dropTarget, action, isExternal, pointerEventData) { }
    }

    /// <summary>Items about to be removed; a handler takes out of Items those that must stay.</summary>
    public class ItemsCancelArgs : EventArgs
    {
        public List<object> Items { get; set; }
        public ItemsCancelArgs(List<object> items) { Items = items; }
    }

    public class ItemsRemovedArgs : EventArgs
    {
        public object[] Items { get; private set; }
        public ItemsRemovedArgs(object[] items) { Items = items; }
    }

    public class SelectionChangedArgs : EventArgs
    {
        public object[] OldItems { get; private set; }
        public object[] NewItems { get; private set; }
        public bool IsUserAction { get; private set; }
        public object OldItem => OldItems != null && OldItems.Length > 0 ? OldItems[0] : null;
        public object NewItem => NewItems != null && NewItems.Length > 0 ? NewItems[0] : null;
        public SelectionChangedArgs(object[] oldItems, object[] newItems, bool isUserAction = true)
        {
            OldItems = oldItems ?? new object[0]; NewItems = newItems ?? new object[0]; IsUserAction = isUserAction;
        }
    }

    public class PointerEventArgs : EventArgs
    {
        public PointerEventData Data { get; private set; }
        public PointerEventArgs(PointerEventData data) { Data = data; }
    }

    /// <summary>Raised before an item is expanded: a handler fills Children.</summary>
    public class VirtualizingItemExpandingArgs : EventArgs
    {
        public object Item { get; private set; }
        public IEnumerable<object> Children { get; set; }
        public VirtualizingItemExpandingArgs(object item) { Item = item; }
    }

    public class VirtualizingItemCollapsedArgs : EventArgs
    {
        public object Item { get; private set; }
        public VirtualizingItemCollapsedArgs(object item) { Item = item; }
    }

    /// <summary>Raised when an item is bound to its row: a handler sets the row's flags.</summary>
    public class VirtualizingTreeViewItemDataBindingArgs : EventArgs
    {
        public object Item { get; set; }
        public GameObject ItemPresenter { get; set; }
        public GameObject EditorPresenter { get; set; }
        public bool HasChildren { get; set; }
        public bool CanEdit { get; set; } = true;
        public bool CanDrag { get; set; } = true;
        public bool CanSelect { get; set; } = true;
        public bool CanBeParent { get; set; } = true;
        public bool CanChangeParent { get; set; } = true;
    }

    /// <summary>The expand toggle of a tree row.</summary>
    public class TreeViewExpander : MonoBehaviour
    {
        bool m_isOn;
        public event Action<bool> ValueChanged;
        public bool CanExpand { get; set; }
        public bool IsOn
        {
            get => m_isOn;
            set { if (m_isOn == value) return; m_isOn = value; ValueChanged?.Invoke(value); }
        }
    }

    /// <summary>Keyboard navigation input of an items control.</summary>
    public class InputProvider : MonoBehaviour
    {
        public virtual float HorizontalAxis => Input.GetAxis("Horizontal");
        public virtual float VerticalAxis => Input.GetAxis("Vertical");
        public virtual bool IsHorizontalButtonDown => Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow);
        public virtual bool IsVerticalButtonDown => Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow);
    }

    /// <summary>The keys of an items control: multi-select, range-select and cancel.</summary>
    public class VirtualizingItemsControlInputProvider : InputProvider
    {
        public virtual bool IsFunctionalButtonPressed => Input.GetKey(KeyCode.LeftControl);
        public virtual bool IsFunctional2ButtonPressed => Input.GetKey(KeyCode.LeftShift);
        public virtual bool IsCancelButtonDown => Input.GetKeyDown(KeyCode.Escape);
    }

    /// <summary>Calls an action at once (after a delay), then again after the first interval, then every interval.</summary>
    public class Repeater
    {
        readonly Action m_action;
        readonly float m_delay, m_firstInterval, m_interval;
        float m_next;
        bool m_first = true, m_started;

        public Repeater(float time, float delay, float firstInterval, float interval, Action action)
        {
            m_delay = delay; m_firstInterval = firstInterval; m_interval = interval; m_action = action;
            m_next = time + delay;
        }

        public void Repeat(float time)
        {
            if (time < m_next) return;
            m_action();
            m_next = time + (m_started ? m_interval : m_firstInterval);
            m_first = false;
            m_started = true;
        }
    }

    /// <summary>Tells when the RectTransform it sits on changes size.</summary>
    public class RectTransformChangeListener : MonoBehaviour
    {
        public event Action RectTransformChanged;
        void OnRectTransformDimensionsChange() { RectTransformChanged?.Invoke(); }
    }

    /// <summary>Tells its size to a tracker.</summary>
    public class ContentSizeEmitter : MonoBehaviour
    {
        public event Action<ContentSizeEmitter> ContentSizeChanged;
        public event Action<RectTransform> DimensionsChanged;
        void OnRectTransformDimensionsChange() { ContentSizeChanged?.Invoke(this); DimensionsChanged?.Invoke(transform as RectTransform); }
    }

    /// <summary>Keeps its RectTransform at the size of the emitter's.</summary>
    public class ContentSizeTracker : MonoBehaviour
    {
        ContentSizeEmitter m_emitter;
        public ContentSizeEmitter SizeEmitter
        {
            get => m_emitter;
            set
            {
                if (m_emitter != null) m_emitter.ContentSizeChanged -= OnContentSizeChanged;
                m_emitter = value;
                if (m_emitter != null) { m_emitter.ContentSizeChanged += OnContentSizeChanged; OnContentSizeChanged(m_emitter); }
            }
        }
        void OnContentSizeChanged(ContentSizeEmitter emitter)
        {
            var from = emitter.transform as RectTransform;
            var to = transform as RectTransform;
            if (from == null || to == null) return;
            to.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, from.rect.width);
            to.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, from.rect.height);
        }
    }

    /// <summary>Uses up drag events so they go no further.</summary>
    public class EatDragEvent : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public void OnBeginDrag(PointerEventData eventData) { eventData.Use(); }
        public void OnDrag(PointerEventData eventData) { eventData.Use(); }
        public void OnEndDrag(PointerEventData eventData) { eventData.Use(); }
    }

    public static class UIUtils
    {
        /// <summary>Runs the layout of the content size fitters under the transform now.</summary>
        public static void RefreshContentFitter(RectTransform transform)
        {
            if (transform == null || !transform.gameObject.activeInHierarchy) return;
            foreach (RectTransform child in transform) RefreshContentFitter(child);
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform);
        }
    }

    public static class RectTransformExtensions
    {
        /// <summary>Fills the parent: anchors 0..1, no offsets.</summary>
        public static void Stretch(this RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }
    }
}
