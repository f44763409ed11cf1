/*
 * ScriptableObject asset that holds icon sprites for entity filters, the hierarchy, dialogs and
 * the inspector, each edited as a serialized list. OnEnable turns each list into a dictionary,
 * keyed by filter for entity filters and by name for the others. The Fetch methods look up those
 * dictionaries and return null for an unknown key instead of throwing. The dictionaries exist only
 * after OnEnable, so the lists are read once per enable and edits made to them later do not show
 * up until the asset is enabled again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin.UI
{
    [CreateAssetMenu(fileName = "IconLibrary", menuName = "XRTwin/Library/Icons", order = 2)]
    public class IconLibrary : ScriptableObject
    {
        [SerializeField] List<EntityFilterSprite> m_filter;
        [SerializeField] List<HierarchySprite> m_hierarchy;
        [SerializeField] List<DialogSprite> m_dialog;
        [SerializeField] List<InspectorSprite> m_inspector;

        Dictionary<EntityFilter, EntityFilterSprite> m_filterSprites;
        Dictionary<string, HierarchySprite> m_hSprites;
        Dictionary<string, DialogSprite> m_dialogSprite;
        Dictionary<string, InspectorSprite> m_inspectorSprite;

        /// <summary>
        /// ToDictionary throws on a duplicate key, and on a null key for the name-keyed lists, so
        /// each list needs distinct, non-null keys.
        /// </summary>
        void OnEnable()
        {
            m_filterSprites = m_filter.ToDictionary((p_sprite) => p_sprite.filter);
            m_hSprites = m_hierarchy.ToDictionary((p_sprite) => p_sprite.name);
            m_dialogSprite = m_dialog.ToDictionary((p_sprite) => p_sprite.name);
            m_inspectorSprite = m_inspector.ToDictionary((p_sprite) => p_sprite.name);
        }

        /// <summary>
        /// Fetch the icons for EntityFilter type
        /// </summary>
        public EntityFilterSprite FetchFilter(EntityFilter p_key)
        {
            if (!m_filterSprites.ContainsKey(p_key)) // check the key exists
            {
                return null;
            }
            return m_filterSprites[p_key];
        }

        /// <summary>
        /// Fetch the icons for hierarchy 
        /// </summary>
        public HierarchySprite FetchHierarchy(string p_key)
        {
            if (!m_hSprites.ContainsKey(p_key)) // check the key exists
            {
                return null;
            }
            return m_hSprites[p_key];
        }

        /// <summary>
        /// Fetch the icons for dialog 
        /// </summary>
        public DialogSprite FetchDialog(string p_key)
        {
            if (!m_dialogSprite.ContainsKey(p_key)) // check the key exists
            {
                return null;
            }
            return m_dialogSprite[p_key];
        }

        /// <summary>
        /// Fetch the icons for inspector
        /// </summary>
        public InspectorSprite FetchInspector(string p_key)
        {
            if (!m_inspectorSprite.ContainsKey(p_key)) // check the key exists
            {
                return null;
            }
            return m_inspectorSprite[p_key];
        }
    }

    [System.Serializable]
    public class HierarchySprite
    {
        public string name;
        public Sprite enabled;
        public Sprite disabled;
    }

    [System.Serializable]
    public class EntityFilterSprite
    {
        public EntityFilter filter;
        public string label;
        public Sprite icon;
    }

    [System.Serializable]
    public class DialogSprite
    {
        public string name;
        public Sprite icon;
    }

    [System.Serializable]
    public class InspectorSprite
    {
        public string name;
        public Sprite enabled;
        public Sprite disabled;
    }
}
