/*
 * Relays Unity's pointer enter, exit, press and click callbacks for this object as C# events
 * carrying the same PointerEventData, so other code can react by subscribing instead of
 * implementing the EventSystems handler interfaces.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>Tells the pointer entering, leaving, pressing and clicking the object it sits on.</summary>
    public class SelectableListener : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler
    {
        /// <summary>
        /// Each event is raised only when it has subscribers; with none, the matching callback does
        /// nothing.
        /// </summary>
        public event Action<PointerEventData> PointerEntered;
        public event Action<PointerEventData> PointerExited;
        public event Action<PointerEventData> Clicked;
        public event Action<PointerEventData> PointerDown;

        public void OnPointerEnter(PointerEventData p_eventData)
        {
            PointerEntered?.Invoke(p_eventData);
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            PointerExited?.Invoke(p_eventData);
        }

        public void OnPointerClick(PointerEventData p_eventData)
        {
            Clicked?.Invoke(p_eventData);
        }

        public void OnPointerDown(PointerEventData p_eventData)
        {
            PointerDown?.Invoke(p_eventData);
        }
    }
}
