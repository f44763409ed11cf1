using System;
using UnityEngine;

namespace RalmeTor.Studio.UI
{
    /// <summary>
    /// A Studio popup window: a panel shown and hidden by activating its object. PopupOpened tells
    /// the panels that follow it when it is shown (true) or hidden (false).
    /// </summary>
    public class Popup : MonoBehaviour
    {
        public event Action<bool> PopupOpened;
        /// <summary>Tells the menu that opens the popups to stay as it is (true) while a record or replay runs.</summary>
        public event Action<bool> MenuFrozen;

        protected void FreezeMenu(bool p_freeze) => MenuFrozen?.Invoke(p_freeze);

        void OnEnable() => PopupOpened?.Invoke(true);

        void OnDisable() => PopupOpened?.Invoke(false);
    }
}
