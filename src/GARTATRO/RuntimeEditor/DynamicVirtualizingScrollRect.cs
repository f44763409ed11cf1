using System;
using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// The size of one item of a DynamicVirtualizingScrollRect.
    /// </summary>
    public struct ItemSize
    {
        public float width;
        public float height;
    }

    /// <summary>
    /// A scrolled list whose items differ in size: ComputeItemsSize measures them, each item is bound
    /// to a row made from the template (ItemDataBinding), and the rows are stacked top down in the
    /// content.
    /// </summary>
    public class DynamicVirtualizingScrollRect : MonoBehaviour
    {
        [SerializeField] private RectTransform m_itemTemplate;
        [SerializeField] private RectTransform m_content;

        private readonly List<object> m_items = new List<object>();
        private readonly List<RectTransform> m_rows = new List<RectTransform>();
        private List<ItemSize> m_itemsSize = new List<ItemSize>();

        public event Action<RectTransform, object> ItemDataBinding;

        /// <summary>
        /// Measures the items; without it every item keeps the template's size.
        /// </summary>
        public Func<IReadOnlyList<object>, List<ItemSize>> ComputeItemsSize { get; set; }

        public IReadOnlyList<object> Items => m_items;
        public IReadOnlyList<ItemSize> ItemsSize => m_itemsSize;

        public void InsertItem(int p_index, object p_item)
        {
            m_items.Insert(p_index, p_item);
            Refresh();
        }

        /// <summary>
        /// Measures every item, binds one row per item and places it under the previous ones; the
        /// content is as high as all rows together.
        /// </summary>
        public void Refresh()
        {
            m_itemsSize = ComputeItemsSize != null ? ComputeItemsSize(m_items) : null;
            RectTransform content = m_content != null ? m_content : transform as RectTransform;
            float top = 0;
            for (int i = 0; i < m_items.Count; i++)
            {
                if (i == m_rows.Count)
                {
                    m_rows.Add(Instantiate(m_itemTemplate, content));
                }
                RectTransform row = m_rows[i];
                Vector2 size = m_itemsSize != null && i < m_itemsSize.Count ? new Vector2(m_itemsSize[i].width, m_itemsSize[i].height) : m_itemTemplate.sizeDelta;
                row.sizeDelta = size;
                row.anchoredPosition = new Vector2(0, -top);
                top += size.y;
                ItemDataBinding?.Invoke(row, m_items[i]);
            }
            content.sizeDelta = new Vector2(content.sizeDelta.x, top);
        }
    }
}
