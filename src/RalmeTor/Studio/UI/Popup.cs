using System;
using UnityEngine;
using UnityEngine.UI;

namespace RalmeTor.Studio.UI
{
    /// <summary>
    /// A Studio popup window: a panel shown and hidden by activating its object. PopupOpened tells
    /// the panels that follow it when it is shown (true) or hidden (false).
    /// </summary>
    public class Popup : MonoBehaviour
    {
        public event Action<bool> PopupOpened;
        void OnEnable() => PopupOpened?.Invoke(true);

        void OnDisable() => PopupOpened?.Invoke(false);

        /// <summary>
        /// While a recording or a replay runs, the menu around the popup (the other controls under its
        /// parent) can't be used; the popup's own controls stay usable.
        /// </summary>
        protected void FreezeMenu(bool freeze)
        {
            if (transform.parent == null) return;
            foreach (var selectable in transform.parent.GetComponentsInChildren<Selectable>(true))
            {
                if (!selectable.transform.IsChildOf(transform)) selectable.interactable = !freeze;
            }
        }
    }
}
