/*
 * Stores, as a Unity asset, a designer-edited list of icon and warning sprites per ActionType, and
 * indexes that list by action type for lookup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin.Data
{
    [CreateAssetMenu(fileName = "Scenario Item", menuName = "XRTwin/ScenarioItem", order = 1)]
    public class ScenarioItem : ScriptableObject
    {
        [SerializeField] private List<ScenarioDataItem> m_items;

        private Dictionary<ActionType, ScenarioDataItem> m_filterSprites;

        public IEnumerable<ScenarioDataItem> Items => m_items;

        private void OnEnable()
        {
            // Rebuilt each time Unity enables the asset. ToDictionary throws if two items share an
            // action type.
            m_filterSprites = m_items.ToDictionary(p_sprite => p_sprite.actionType, p_sprite => p_sprite);
        }

        /// <summary>
        ///     Looks up the data item registered for the key
        /// </summary>
        /// <param name="p_key">Desired key</param>
        public ScenarioDataItem FetchImage(ActionType p_key)
        {
            // An action type with no item gives null rather than an exception.
            if (!m_filterSprites.ContainsKey(p_key))
            {
                return null;
            }

            return m_filterSprites[p_key];
        }
    }

    [System.Serializable]
    public class ScenarioDataItem
    {
        public ActionType actionType;
        public Sprite icon;
        public Sprite warning;
    }
}
