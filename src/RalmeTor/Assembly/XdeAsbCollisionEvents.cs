using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Represents collision events for an XDE assembly.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Collision Events")]
    public class XdeAsbCollisionEvents : MonoBehaviour
    {
        /// <summary>
        /// Event that is triggered when the object enters a collision.
        /// </summary>
        public UnityEngine.Events.UnityEvent OnEnterCollision;

        /// <summary>
        /// Event that is triggered when the object exits a collision.
        /// </summary>
        public UnityEngine.Events.UnityEvent OnExitCollision;

        /// <summary>
        /// Event related to trigger enter event
        /// @cond
        /// </summary>
        public delegate void TriggerEnterHandler(Collider me, Collider other);
        /// <summary>
        /// Unlike the UnityEvents above, these pass both colliders, letting a listener know which
        /// object touched.
        /// </summary>
        public event TriggerEnterHandler OnTriggerEnterEvent;

        public delegate void TriggerExitHandler(Collider me, Collider other);
        /// <summary>
        /// Only fires for trigger colliders; OnTriggerEnter and OnTriggerExit are not called for
        /// solid collisions.
        /// </summary>
        public event TriggerExitHandler OnTriggerExitEvent;
        /// @endcond

        /// <summary>
        /// Called when the collider of this GameObject enters a trigger collider.
        /// </summary>
        /// <param name="other">The collider of the other GameObject that entered the trigger.</param>
        private void OnTriggerEnter(Collider other)
        {
            // Check if the OnEnterCollision event is not null
            if (OnEnterCollision != null)
            {
                // Invoke the OnEnterCollision event
                OnEnterCollision.Invoke();
            }

            // Check if the OnTriggerEnterEvent is not null
            if (OnTriggerEnterEvent != null)
            {
                // Invoke the OnTriggerEnterEvent with the collider of this GameObject and the collider of the other GameObject
                OnTriggerEnterEvent(gameObject.GetComponent<Collider>(), other);
            }
        }

        /// <summary>
        /// Called when the collider of this GameObject exits a trigger collider.
        /// </summary>
        /// <param name="other">The collider of the other GameObject that exited the trigger.</param>
        private void OnTriggerExit(Collider other)
        {
            // Check if the OnExitCollision event is not null
            if (OnExitCollision != null)
            {
                // Invoke the OnExitCollision event
                OnExitCollision.Invoke();
            }

            // Check if the OnTriggerExitEvent is not null
            if (OnTriggerExitEvent != null)
            {
                // Invoke the OnTriggerExitEvent with the collider of this GameObject and the collider of the other GameObject
                OnTriggerExitEvent(gameObject.GetComponent<Collider>(), other);
            }
        }
    }
}
