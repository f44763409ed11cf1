using System;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Shows one item's details and toggles between read-only and edit mode. Child objects are
    /// shown only while an item is set.
    /// </summary>
    public class ItemInfoController<T> : MonoBehaviour where T : class
    {
        public event Action<bool> IsEditableChanged;

        protected T m_itemData;
        protected bool m_isEditable;

        /// <summary>
        /// Current item data display
        /// </summary>
        public T ItemData => m_itemData;

        public bool IsEditable => m_isEditable;

        /// <summary>
        /// WARNING : Override this when you create derived controller
        /// </summary>
        protected virtual void Start()
        {
            // Has no effect unless a subclass made the panel editable earlier, because SetEditable
            // only acts on a change of value.
            SetEditable(false);
            if (m_itemData == null)
                for (int i = 0; i < transform.childCount; i++)
                    transform.GetChild(i).gameObject.SetActive(false);
        }

        /// <summary>
        /// Set the item data to display without be editable
        /// </summary>
        /// <param name="p_itemData">Item data to display</param>
        public virtual void SetItemData(T p_itemData)
        {
            SetItemData(p_itemData,false);
        }

        /// <summary>
        /// Set the item data to display 
        /// </summary>
        /// <param name="p_itemData">Item data to display</param>
        public virtual void SetItemData(T p_itemData, bool p_setEditable)
        {
            // Passing null hides every child object.
            m_itemData = p_itemData;
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.SetActive(m_itemData != null);

            SetEditable(p_setEditable);
        }

        public void SwitchEditable()
        {
            SetEditable(!m_isEditable);
        }

        /// <summary>
        /// Set if the displayer can be edited or not
        /// </summary>
        /// <param name="p_editable">state</param>
        public virtual void SetEditable(bool p_editable)
        {
            // The event only fires on a real change, so repeated calls do not notify listeners
            // twice.
            if (m_isEditable == p_editable)
                return;

            m_isEditable = p_editable;

            IsEditableChanged?.Invoke(IsEditable);
        }

        /// <summary>
        /// Call only for manualy update display
        /// (begin and end draging data for example)
        /// </summary>
        public virtual void RefreshView()
        {
        }
    }
}
