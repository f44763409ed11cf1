using System;
using System.Collections.Generic;
using System.Globalization;

namespace XRTwin.Data
{
    /// <summary>
    /// Flat, filtered view over an entity tree. Every change to the search text or the option set
    /// rebuilds the list from the root and then raises ModelUpdated.
    /// </summary>
    public class XRFilterModel
    {
        /// <summary>
        /// Triggered when filter model has updated.
        /// </summary>
        public event Action ModelUpdated;

        /// <summary>
        /// Is the model not showing everything?
        /// </summary>
        public bool IsActive => !string.IsNullOrEmpty(m_searchText) || m_options.Count > 0;

        /// <summary>
        /// Root of the tree view.
        /// </summary>
        private readonly Entity m_root;

        /// <summary>
        /// The list containing the data.
        /// </summary>
        private readonly List<Entity> m_data;

        /// <summary>
        /// The searching text.
        /// </summary>
        private string m_searchText;

        /// <summary>
        /// The filter options. Either AND or OR. Decided in <see cref="FilterEntity"/>.
        /// </summary>
        private readonly HashSet<EntityFilter> m_options;

        /// <summary>
        /// Returns combined search results.
        /// </summary>
        public string SearchText
        {
            get => m_searchText;
            set
            {
                m_searchText = value;
                Refresh();
            }
        }

        /// <summary>
        /// Returns <see cref="Entity"/> corresponding to search data.
        /// </summary>
        public IEnumerable<Entity> Entities => m_data;

        /// <summary>
        /// Constructor for <see cref="XRFilterModel"/>.
        /// </summary>
        /// <param name="p_root">The root of the trees and leaves.</param>
        public XRFilterModel(Entity p_root)
        {
            m_root = p_root;
            m_data = new List<Entity>();
            m_searchText = string.Empty;
            m_options = new HashSet<EntityFilter>();
        }

        public void AddOption(EntityFilter p_filter)
        {
            m_options.Add(p_filter);
            Refresh();
        }

        public void RemoveOption(EntityFilter p_filter)
        {
            m_options.Remove(p_filter);
            Refresh();
        }

        public void Clear()
        {
            m_searchText = string.Empty;
            m_options.Clear();
            Refresh();
        }

        private void Refresh()
        {
            m_data.Clear();

            // "Search" takes precedence over actual tree view if active.
            if (string.IsNullOrEmpty(m_searchText))
            {
                // With no search text every descendant is listed in depth-first pre-order. The
                // root itself is never included.
                FetchEntity(m_root.Children);
            }
            else
            {
                // Search still recurses into children of non-matching entities, so a deep match
                // shows up even when its ancestors do not match.
                SearchEntity(m_root.Children);
            }

            // Filter at third. Filter is working with/inside "Search" if active.
            FilterEntity();

            // Raised on every refresh, including when the resulting list is unchanged.
            OnModelUpdated();
        }

        private void FetchEntity(IEnumerable<Entity> p_items)
        {
            foreach (Entity l_child in p_items)
            {
                m_data.Add(l_child);
                FetchEntity(l_child.Children);
            }
        }

        private void SearchEntity(IEnumerable<Entity> p_items)
        {
            foreach (Entity l_child in p_items)
            {
                // Case-insensitive substring match under the invariant culture, so results do not
                // vary with the user's locale.
                if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(l_child.Name, m_searchText, CompareOptions.IgnoreCase) >= 0)
                {
                    m_data.Add(l_child);
                }

                SearchEntity(l_child.Children);
            }
        }

        private void FilterEntity()
        {
            // With no options, the search or fetch result is kept as is.
            if (m_options.Count == 0)
            {
                return;
            }

            // Desired types of entity (where found the filter), according to the querying filter.
            List<EntityType> l_types = new List<EntityType>();

            foreach (EntityFilter l_filter in m_options)
            {
                switch (l_filter)
                {
                    // Options combine as OR: an entity stays if its type matches any selected
                    // option.
                    case EntityFilter.NODE:
                        l_types.Add(EntityType.NODE);
                        break;
                    case EntityFilter.MODEL:
                        l_types.Add(EntityType.MODEL);
                        break;
                    case EntityFilter.ROBOT:
                        l_types.Add(EntityType.ROBOT);
                        break;
                    case EntityFilter.POINTCLOUD:
                        l_types.Add(EntityType.POINTCLOUD);
                        break;
                    case EntityFilter.CAMERA:
                        l_types.Add(EntityType.VIRTUAL_CAMERA);
                        break;
                    // A single MEDIA option admits sound, video and image entities.
                    case EntityFilter.MEDIA:
                        l_types.Add(EntityType.SOUND);
                        l_types.Add(EntityType.VIDEO);
                        l_types.Add(EntityType.IMAGE);
                        break;
                    case EntityFilter.USER:
                        l_types.Add(EntityType.PLAYER);
                        break;
                    case EntityFilter.RIGIDBODY:
                        l_types.Add(EntityType.RIGIDBODY);
                        break;
                    // An EntityFilter value not handled here makes every refresh throw while that
                    // option is set.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Equality test on the whole EntityType value, so an entity whose type combines flags
            // matches none of these single types.
            m_data.RemoveAll(p_entity => !l_types.Contains(p_entity.EntityType));
        }

        private void OnModelUpdated()
        {
            ModelUpdated?.Invoke();
        }
    }
}
