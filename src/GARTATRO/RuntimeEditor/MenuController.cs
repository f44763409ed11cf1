using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// The drop-down of one menu: opening it validates its items, choosing an enabled item raises the
    /// item's action.
    /// </summary>
    public class MenuController : MonoBehaviour
    {
        private IMenuItem[] m_items = new IMenuItem[0];
        private readonly Dictionary<IMenuItem, bool> m_enabled = new Dictionary<IMenuItem, bool>();

        public IMenuItem[] Items
        {
            get => m_items;
            set => m_items = value ?? new IMenuItem[0];
        }

        public bool IsOpened { get; private set; }

        public void Open()
        {
            m_enabled.Clear();
            foreach (IMenuItem item in m_items.Where(p_item => p_item.Info.m_isVisible))
            {
                MenuItemValidationArgs args = new MenuItemValidationArgs(item.Info.m_command) { Context = item };
                item.Info.m_validate?.Invoke(args);
                m_enabled[item] = args.IsValid;
            }
            IsOpened = true;
            gameObject.SetActive(true);
        }

        public void Close()
        {
            IsOpened = false;
            gameObject.SetActive(false);
        }

        public bool IsEnabled(IMenuItem p_item)
        {
            return m_enabled.TryGetValue(p_item, out bool enabled) && enabled;
        }

        /// <summary>Chooses the item of the open menu at this path; a disabled item does nothing.</summary>
        public bool Select(string p_path)
        {
            IMenuItem item = m_items.FirstOrDefault(p_item => p_item.Info.m_path == p_path);
            if (item == null || !IsOpened || !IsEnabled(item))
            {
                return false;
            }
            Close();
            item.Info.m_action?.Invoke(item);
            return true;
        }
    }
}
