using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor {
    /// <summary>
    /// Base class to bind an object to a GridView item
    /// </summary>
    public class GridViewItem<T> : MonoBehaviour, IComparable, IPointerEnterHandler, IPointerExitHandler where T : class
    {
        /// <summary>
        /// This event is dispatched when the grid item is clicked
        /// </summary>
        public event Action Clicked;
        /// <summary>
        /// This event is dispatched when the selection changed
        /// </summary>
        public event Action<bool> SelectionChanged;
        /// <summary>
        /// This event is dispatched when the grid item is double clicked
        /// </summary>
        public event Action DoubleClicked;

        /// <summary>
        /// Greatest gap in seconds between two clicks that still counts as a double click.
        /// </summary>
        private const float CLICKDELAY = 0.3f; //To avoid double click bugs

        protected T m_item;
        private float m_prevClickTime;
        private int m_clickCounter;
        private bool m_isHovered;

        [SerializeField]
        private UnityEvent m_onDoubleClick;

        public virtual void SetToggleGroup(ToggleGroup p_group) { }

        /// <summary>
        /// Class initialization
        /// </summary>
        /// <param name="p_itemData"></param>
        public virtual void SetItemData(T p_itemData)
        {
            m_item = p_itemData;
        }

        public virtual void Init(T p_itemData)
        {
            SetItemData(p_itemData);
        }

        public void Update()
        {
            // The count resets when the pointer is off the tile or the last click is older than
            // CLICKDELAY, so two clicks only pair up while hovered and close together.
            if (!m_isHovered || Time.time - m_prevClickTime > CLICKDELAY) m_clickCounter = 0;
            // This reads the global mouse state, so a click anywhere counts while the tile is
            // hovered; the third click of a quick run does not fire again.
            if (Input.GetMouseButtonDown(0)){
                m_clickCounter += 1;
                m_prevClickTime = Time.time;
                if (m_clickCounter == 2) DoubleClicked?.Invoke();
            }
        }

        /// <summary>
        /// Select the grid item
        /// </summary>
        public virtual void Select() { }

        /// <summary>
        /// Unselect the grid item
        /// </summary>
        public virtual void UnSelect() { }

        /// <summary>
        /// Refresh the grid item view
        /// </summary>
        public virtual void RefreshView() { }

        /// <summary>
        /// Compares this object with another one
        /// </summary>
        /// <param name="p_obj">the object to compare</param>
        /// <returns>int</returns>
        public virtual int CompareTo(object p_obj) { return 0; }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            m_isHovered = true;
            // The serialized m_onDoubleClick only gets called while the pointer is over the tile,
            // through this subscription, which exit takes away.
            DoubleClicked += OnDoubleClick;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            m_isHovered = false;
            DoubleClicked -= OnDoubleClick;
        }

        /// <summary>
        /// Raise the SelectionChange event
        /// </summary>
        /// <param name="p_value">new state of the grid item</param>
        protected virtual void OnSelectionChanged(bool p_value)
        {
            SelectionChanged?.Invoke(p_value);
        }

        private void OnDoubleClick()
        {
            m_onDoubleClick?.Invoke();
        }
    }
}
