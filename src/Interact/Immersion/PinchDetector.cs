/*
 * Fires m_triggered each time the index and thumb tips stay closer than m_activationDistance for
 * longer than m_triggerTime seconds.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Interact.Immersion
{
    public class PinchDetector : MonoBehaviour
    {
        private float m_timer;

        [Tooltip("The distance at which to enter the pinching state.")]
        public float m_activationDistance = .02f;
        //	For desktop navigation
        [HideInInspector]
        public UnityEvent m_triggered;
        public UnityEvent m_released;
        private Transform m_index;
        private Transform m_thumb;

        [Tooltip("The time needed to trigger an action.")]
        public float m_triggerTime=2;

        void Start()
        {
            // transform.Find only searches direct children by name, so both tip objects must be
            // immediate children of this object.
            m_index = transform.Find("index_3");
            m_thumb=transform.Find("thumb_3");
        }

        void Update () {
            if (Vector3.Distance(m_index.position, m_thumb.position) < m_activationDistance) {
                m_timer += Time.deltaTime;
                if (m_timer > m_triggerTime) {
                    m_triggered.Invoke();
                    // Resetting after firing makes a held pinch fire again every m_triggerTime,
                    // e.g. just after 2, 4 and 6 seconds with the default 2.
                    m_timer = 0;
                }
            }
            else {
                m_timer = 0;
            }
        }
    }
}
