using RalmeTor.Core;
using UnityEngine;
using RalmeTor.Core.Collision.Monitoring;

namespace Interact.Immersion
{
    /// <summary>
    /// Holds one body at a time. A new contact overwrites it, and any contact end clears it even if
    /// another body is still touching.
    /// </summary>
    [RequireComponent(typeof(XdeContactsMonitor))]
    public class TouchDevice : MonoBehaviour
    {
        /// <summary>
        /// A reference to the contact monitors.
        /// </summary>
        [SerializeField]
        private XdeContactsMonitor m_contactMonitor = null;

        /// <summary>
        /// Reference to the first collider touched by the finger.
        /// </summary>
        [SerializeField]
        private GameObject m_touchedObject = null;

        /// <summary>
        /// Reference to the first collider touched by the finger.
        /// </summary>
        public GameObject TouchedObject => m_touchedObject;

        /// <summary>
        /// Called when added to the object
        /// </summary>
        private void Reset()
        {
            // Reset runs only in the editor when the component is added or reset. Otherwise the
            // monitor must be assigned in the inspector.
            m_contactMonitor = GetComponent<XdeContactsMonitor>();
        }

        /// <summary>
        /// Occurs on the first frame
        /// </summary>
        private void Start()
        {
            // These handlers are added once in Start and never removed.
            m_contactMonitor.OnBodyCollisionStart += (XdeBody p_body) =>
            {
                m_touchedObject = p_body.gameObject;
            };
            m_contactMonitor.OnBodyCollisionEnd += (XdeBody p_body) =>
            {
                m_touchedObject = null;
            };
        }
    }
}
