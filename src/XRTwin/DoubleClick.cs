/*
 * Fires the serialized UnityEvent when a pointer click reports a click count of exactly two.
 * Triple and later clicks do not fire it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace XRTwin
{
    public class DoubleClick : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private UnityEvent m_onDoubleClick;

        public void OnPointerClick(PointerEventData p_eventData)
        {
            if(p_eventData.clickCount == 2) {
                m_onDoubleClick.Invoke();
            }
        }
    }
}
