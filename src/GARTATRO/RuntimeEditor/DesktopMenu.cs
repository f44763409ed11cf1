/*
 * Stores an ordered list of menu descriptors as a Unity asset, so editors can create, remove and
 * reorder entries that persist with the asset.
 */
using System.Collections.Generic;
using UnityEngine;


namespace GARTATRO.RuntimeEditor
{
    [CreateAssetMenu(fileName = "DesktopMenu", menuName = "GARTATRO /Desktop Menu", order = 1)]
    public class DesktopMenu : ScriptableObject
    {
        public const string DEFAULT_MENU_ENTRY = "Menu";

        [SerializeField]
        private List<MenuDescriptor> m_descriptors = new List<MenuDescriptor>();

        public IEnumerable<MenuDescriptor> Menus => m_descriptors;       

        public MenuDescriptor CreateDescriptor(string p_name)
        {
            // A null or empty name falls back to the default entry; duplicate names are not
            // rejected.
            var entryName = string.IsNullOrEmpty(p_name) ? DEFAULT_MENU_ENTRY : p_name;
            MenuDescriptor descriptor = new MenuDescriptor(entryName);
            m_descriptors.Add(descriptor);
            return descriptor;
        }

        public bool DestroyDescriptor(MenuDescriptor p_desc)
        {
            return m_descriptors.Remove(p_desc);
        }

        public void ReorderDescriptor(int p_oldIndex, int p_newIndex)
        {
            var item = m_descriptors[p_oldIndex];
            m_descriptors.RemoveAt(p_oldIndex);
            // The new index applies after removal: moving 0 to 2 in [A,B,C] yields [B,C,A].
            m_descriptors.Insert(p_newIndex, item);
        }
    }
}
