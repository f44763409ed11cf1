using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Abstract class to derived for crete specific grid view
    /// </summary>
    /// <typeparam name="T">Type of item data used by this controller</typeparam>
    [RequireComponent(typeof(ToggleGroup))]
    public abstract class BaseGridViewController<T> : MonoBehaviour where T : class
    {
        /// <summary>
        /// Raised with null when the selection is cleared or the items are rebuilt.
        /// </summary>
        public event Action<T> SelectionChanged;

        [SerializeField]
        protected GameObject m_itemPrefab;

        [SerializeField]
        protected GameObject m_grid;

        [SerializeField]
        protected ToggleGroup m_toggleGroup;
        /// <summary>
        /// Keyed by item data, so two equal data items cannot both be shown; Add would throw on the
        /// second one.
        /// </summary>
        protected Dictionary<T, GridViewItem<T>> m_itemsView;
        protected T m_selectedItemData;
        public virtual BaseGridItemModel<T> Model { get; protected set; }
        public T SelectedItemData { get { return m_selectedItemData; } }

        /// <summary>
        /// Editor-time only: keeps the serialized toggle group pointing at the required component
        /// on this object.
        /// </summary>
        public void OnValidate()
        {
            m_toggleGroup = GetComponent<ToggleGroup>();
        }

        /// <summary>
        /// Select item by item data
        /// </summary>
        /// <param name="p_itemData">item data</param>
        public virtual void SelectItem(T p_itemData)
        {
            // Data that is null or not currently displayed is ignored, and the current selection
            // is left unchanged.
            if (p_itemData != null && m_itemsView.ContainsKey(p_itemData))
            {
                m_itemsView[p_itemData].Select();
                m_selectedItemData = p_itemData;
            }
        }

        /// <summary>
        /// Only the view is unselected here; m_selectedItemData is reset by the item's
        /// SelectionChanged callback, if the view raises it.
        /// </summary>
        public void ClearSelection()
        {
            if (m_selectedItemData != null) m_itemsView[m_selectedItemData].UnSelect();
        }

        /// <summary>
        /// Only hides and shows views, so the selection and the dictionary keep every item.
        /// </summary>
        public void Search(Predicate<T> p_predicate)
        {
            foreach (var l_item in m_itemsView)
                l_item.Value.gameObject.SetActive(p_predicate(l_item.Key));
        }

        protected virtual void Awake()
        {
            m_itemsView = new Dictionary<T, GridViewItem<T>>();
            m_selectedItemData = null;
        }

        /// <summary>
        /// Model must be assigned before OnEnable, which on a freshly added component runs right
        /// after Awake.
        /// </summary>
        protected virtual void OnEnable()
        {
            Model.DataRefreshed += OnDataRefreshed;
            // the data given while the grid was not listening (a parent's OnEnable comes before its child's): its views are built now
            if (Model.Data != null) OnDataRefreshed(Model.Data);
        }

        protected virtual void OnDisable()
        {
            Model.DataRefreshed -= OnDataRefreshed;
        }

        /// <summary>
        /// Destroys every view and reports an empty selection, so listeners see null before the
        /// rebuild.
        /// </summary>
        protected void ClearItems()
        {
            foreach (var l_item in m_itemsView.Values)
                GameObject.Destroy(l_item.gameObject);

            m_itemsView.Clear();
            m_selectedItemData = null;

            SelectionChanged?.Invoke(m_selectedItemData);
        }

        /// <summary>
        /// Callback when one of the item have changed his selection 
        /// </summary>
        /// <param name="p_itemData">Item data for with selction have changed</param>
        /// <param name="p_value">New value of the selection</param>
        protected virtual void OnItemSelectionChanged(T p_itemData, bool p_value)
        {
            // A switch-off only clears the selection when it concerns the selected item, because a
            // toggle group switches the old item off after or around the new one going on.
            if (p_value == false)
            {
                if (m_selectedItemData == p_itemData) //If u desactivate the curent item data allowed
                    m_selectedItemData = null;
            }

            else
            {
                // Security : force to keep one selected
                m_toggleGroup.allowSwitchOff = false;
                m_selectedItemData = p_itemData;
            }

            SelectionChanged?.Invoke(m_selectedItemData);
        }

        /// <summary>
        /// Callback when the item collection inside the model contener change
        /// </summary>
        /// <param name="p_allItemDatas">collection of all items</param>
        protected virtual void OnDataRefreshed(IEnumerable<T> p_allItemDatas)
        {
            ClearItems();

            // Allows the freshly built grid to start with nothing selected; the first selection
            // turns this off again.
            m_toggleGroup.allowSwitchOff = true;
            // Iterates Model.Data rather than the argument, so the two must hold the same items.
            foreach (var l_item in Model.Data)
            {
                var l_go = Instantiate(m_itemPrefab, m_grid.transform);
                var l_newGridViewItem = l_go.GetComponent<GridViewItem<T>>();

                l_newGridViewItem.SetToggleGroup(m_toggleGroup);
                m_itemsView.Add(l_item, l_newGridViewItem);
                l_newGridViewItem.Init(l_item);

                // The lambda captures this item's own loop variable, so each view reports its own
                // data.
                l_newGridViewItem.SelectionChanged += (bool p_value) =>
                {
                    OnItemSelectionChanged(l_item, p_value);
                };
            }

            Sort();
        }

        /// <summary>
        /// Sort item by priority
        /// </summary>
        protected void Sort()
        {
            // OrderByDescending needs GridViewItem<T> to be comparable. The highest priority ends
            // up first among siblings, at index 0.
            int LCounter = 0;
            foreach (var l_pair in m_itemsView.OrderByDescending(p_pair => p_pair.Value))
            {
                l_pair.Value.transform.SetSiblingIndex(LCounter++);
            }
        }
    }
}
