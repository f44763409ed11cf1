/*
 * Turns each controller's analog trigger into hand closed and opened events. The trigger is
 * compared against a threshold, and a per-hand closed flag ensures each crossing is handled once.
 * Opening fires immediately when the trigger falls below the threshold. After a close, the closed
 * event repeats every frame for m_echoTime seconds, or fires once at the crossing when m_echoTime
 * is zero or less. Right and left run identical logic in one Update.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Interact.Immersion {
public class ControllerHandGrasping : MonoBehaviour
    {
        [FormerlySerializedAs("echoTime")]
        public float m_echoTime;
        
        /// <summary>
        /// A trigger value equal to the threshold already counts as closed.
        /// </summary>
        [FormerlySerializedAs("triggerThreshold")][Range(0.0f, 1.0f)]
        public float m_triggerThreshold = 0.8f;

        /// <summary>
        /// Start time of the current echo window. A value of 0 or less means no window is open.
        /// </summary>
        private float m_echoStartRight = -1;
        private float m_echoStartLeft = -1;
        private bool m_handTriggerRightClosed;
        private bool m_handTriggerLeftClosed;

        [SerializeField]
        private UnityEngine.InputSystem.InputActionReference m_leftTriggerAction;
        [SerializeField]
        private UnityEngine.InputSystem.InputActionReference m_rightTriggerAction;

        [FormerlySerializedAs("onRightHandClosed")]public EventTrigger.TriggerEvent m_onRightHandClosed;
        [FormerlySerializedAs("onRightHandOpened")]public EventTrigger.TriggerEvent m_onRightHandOpened;
        
        [FormerlySerializedAs("onLeftHandClosed")]public EventTrigger.TriggerEvent m_onLeftHandClosed;
        [FormerlySerializedAs("onLeftHandOpened")]public EventTrigger.TriggerEvent m_onLeftHandOpened;

        private void Update()
        {
            
            float triggerRight = m_rightTriggerAction.action.ReadValue<float>();

            if (triggerRight >= m_triggerThreshold && !m_handTriggerRightClosed)
            {
                m_echoStartRight = Time.time;
                // With no echo the window check below can never pass, since 0 < m_echoTime is
                // false. The event is therefore fired here instead.
                if (m_echoTime <= 0.0f)
                {
                    m_onRightHandClosed.Invoke(new(UnityEngine.EventSystems.EventSystem.current));
                }
                m_handTriggerRightClosed = true;
            }
            else if (triggerRight < m_triggerThreshold && m_handTriggerRightClosed)
            {
                UnityEngine.EventSystems.BaseEventData eventData = new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current);
                m_onRightHandOpened.Invoke(eventData);
                // Clearing the start time ends any running echo as soon as the hand opens.
                m_echoStartRight = 0.0f;
                m_handTriggerRightClosed = false;
            }
            // The window includes the closing frame itself. With m_echoTime 0.5, closed fires on
            // every frame from the crossing until 0.5 s later.
            if (m_echoStartRight > 0.0f && Time.time - m_echoStartRight < m_echoTime)
            {
                m_onRightHandClosed.Invoke(new(UnityEngine.EventSystems.EventSystem.current));
            } else
            {
                // Once the window has passed, the start time is cleared so later frames skip the
                // time test.
                m_echoStartRight = 0.0f;
            }
            
            // The left hand repeats the right-hand steps with its own flag and start time.
            float triggerLeft = m_leftTriggerAction.action.ReadValue<float>();

            if (triggerLeft >= m_triggerThreshold && !m_handTriggerLeftClosed)
            {
                m_echoStartLeft = Time.time;
                if (m_echoTime <= 0.0f)
                {
                    m_onLeftHandClosed.Invoke(new(UnityEngine.EventSystems.EventSystem.current));
                }
                m_handTriggerLeftClosed = true;
            }
            else if (triggerLeft < m_triggerThreshold && m_handTriggerLeftClosed)
            {
                UnityEngine.EventSystems.BaseEventData eventData = new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current);
                m_onLeftHandOpened.Invoke(eventData);
                m_echoStartLeft = 0.0f;
                m_handTriggerLeftClosed = false;
            }
            if (m_echoStartLeft > 0.0f && Time.time - m_echoStartLeft < m_echoTime)
            {
                m_onLeftHandClosed.Invoke(new(UnityEngine.EventSystems.EventSystem.current));
            }
            else
            {
                m_echoStartLeft = 0.0f;
            }
        }
    }
}
