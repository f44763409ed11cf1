using System;
using UnityEngine;
using UnityEngine.Events;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Arguments of a menu validation: the command and whether the item is enabled.
    /// </summary>
    public class MenuItemValidationArgs
    {
        public string Command { get; private set; }
        public bool IsValid { get; set; }
        public bool IsVisible { get; set; } = true;
        /// <summary>The item being validated.</summary>
        public object Context { get; set; }

        public MenuItemValidationArgs(string p_command, bool p_isValid = true)
        {
            Command = p_command;
            IsValid = p_isValid;
        }
    }

    /// <summary>Raised with the item when a menu item is chosen.</summary>
    [Serializable]
    public class MenuItemEvent : UnityEvent<IMenuItem> { }

    /// <summary>Raised before a menu item is shown, to enable or disable it.</summary>
    [Serializable]
    public class MenuItemValidationEvent : UnityEvent<MenuItemValidationArgs> { }

    /// <summary>
    /// What a menu item shows and does: its path in the menu, label, command, state and events.
    /// </summary>
    [Serializable]
    public class MenuItemInfo
    {
        public string m_path;
        public string m_text;
        public Sprite m_icon;
        public string m_command;
        public string m_tooltip;
        public bool m_isOn;
        public bool m_isVisible = true;
        public MenuItemEvent m_action = new MenuItemEvent();
        public MenuItemValidationEvent m_validate = new MenuItemValidationEvent();
    }

    public interface IMenuItem
    {
        MenuItemInfo Info { get; set; }
    }

    [Serializable]
    public class MenuItem : IMenuItem
    {
        [SerializeField] private MenuItemInfo m_info = new MenuItemInfo();
        public MenuItemInfo Info { get => m_info; set => m_info = value; }
    }
}
