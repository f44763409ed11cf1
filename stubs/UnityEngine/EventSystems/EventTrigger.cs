// Stand-in for Unity's UI package: EventTrigger, and its TriggerEvent (a UnityEvent of the event data).
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class EventTrigger : MonoBehaviour
    {
        [System.Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }
    }
}
