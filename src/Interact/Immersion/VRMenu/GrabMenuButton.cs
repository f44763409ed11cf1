/*
 * Grab handle for the VR menu. Pointer enter and exit scale it to 1.1 and back to 1 as hover
 * feedback, and pointer down and up raise OnBeginGrab and OnEndGrab, which MenuController uses to
 * drag the menu. With no subscribers the events do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

using UnityEngine.XR.OpenXR.Input;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XR;

namespace Interact.Immersion.VRMenu
{
    public class GrabMenuButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        public event Action OnBeginGrab;
        public event Action OnEndGrab;

        public void OnPointerEnter(PointerEventData p_event)
        {
            transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);

        }

        public void OnPointerExit(PointerEventData p_event)
        {
            transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }

        public void OnPointerDown(PointerEventData p_event)
        {
            OnBeginGrab?.Invoke();
        }

        public void OnPointerUp(PointerEventData p_event)
        {
            OnEndGrab?.Invoke();
        }
    }
}
