/*
 * Base for panels that show one item of type T for every EntityFilter value. Setting Library
 * rebuilds the items: it drops the old ones, instantiates the template under this transform for
 * each value, lets the subclass initialize it and records it as disabled. EnableFilter and
 * DisableFilter update that flag and pass the item to the subclass. The events are raised only
 * through OnFilterEnabled and OnFilterDisabled. Library must be set before any filter call, since
 * m_items is created there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using XRTwin.Data;

namespace XRTwin.UI.Hierarchy
{
    public abstract class FilterPanel<T> : UIBehaviour
    {
        [SerializeField] protected GameObject m_template;

        /// <summary>
        /// Once Library is set, this has one entry per EntityFilter value. The flag records which
        /// filters were switched on through EnableFilter and DisableFilter.
        /// </summary>
        protected Dictionary<EntityFilter, VisualFilter> m_items;
        protected IconLibrary m_library;

        public IconLibrary Library { get => m_library; set { m_library = value; RefreshItems(); } }

        public event Action<EntityFilter> FilterEnabled;
        public event Action<EntityFilter> FilterDisabled;

        public void EnableFilter(EntityFilter p_filter)
        {
            // Throws if Library has not been set yet, because m_items is still null.
            var item = m_items[p_filter];
            item.enabled = true;

            EnableItem(item.visual);
        }

        public void DisableFilter(EntityFilter p_filter)
        {
            var item = m_items[p_filter];
            item.enabled = false;

            DisableItem(item.visual);
        }

        public void ResetFilters()
        {
            // Only the visuals are turned off. The enabled flags stay as they were.
            foreach (var item in m_items.Values) DisableItem(item.visual);
        }

        protected void RemoveItems()
        {
            foreach (Transform child in transform) Destroy(child);
            m_items?.Clear();
        }

        protected abstract void EnableItem(T p_item);
        protected abstract void DisableItem(T p_item);
        protected abstract void InitializeItem(T p_item, EntityFilter p_filter, EntityFilterSprite p_sprite);

        private void RefreshItems()
        {
            RemoveItems();
            m_items = new Dictionary<EntityFilter, VisualFilter>();

            foreach (EntityFilter filter in Enum.GetValues(typeof(EntityFilter)))
            {
                EntityFilterSprite sprite = m_library.FetchFilter(filter);
                GameObject visualFilter = Instantiate(m_template, transform);
                // The template must carry a T component, or null is passed to InitializeItem.
                var item = visualFilter.GetComponent<T>();

                InitializeItem(item, filter, sprite);
                m_items.Add(filter, new VisualFilter() { visual = item, enabled = false });
            }
        }

        protected virtual void OnFilterEnabled(EntityFilter p_filter)
        {
            FilterEnabled?.Invoke(p_filter);
        }

        protected virtual void OnFilterDisabled(EntityFilter p_filter)
        {
            FilterDisabled?.Invoke(p_filter);
        }

        protected class VisualFilter
        {
            public T visual;
            public bool enabled;
        }
    }
}
