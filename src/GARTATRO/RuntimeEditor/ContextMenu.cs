using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// The editor's context menu (registered in IOC by ApplicationDeps): opened with a list of items,
    /// it validates them like a menu drop-down (each validation gets its item as context), and
    /// choosing an enabled item closes it and runs the item's action.
    /// </summary>
    public class ContextMenu : MonoBehaviour, IContextMenu
    {
        [SerializeField] private MenuController m_menu;

        public bool IsOpened => m_menu != null && m_menu.IsOpened;
        public MenuController Menu => m_menu;

        private void Awake()
        {
            if (m_menu == null)
            {
                GameObject go = new GameObject("ContextMenu");
                go.transform.SetParent(transform, false);
                m_menu = go.AddComponent<MenuController>();
                go.SetActive(false);
            }
        }

        public void Open(IMenuItem[] p_items)
        {
            m_menu.Items = p_items;
            m_menu.Open();
        }

        public void Close()
        {
            m_menu.Close();
        }

        /// <summary>Chooses the item at this path; false when it is missing or disabled.</summary>
        public bool Select(string p_path)
        {
            return m_menu.Select(p_path);
        }
    }
}
