using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.Navigation
{
    /// <summary>
    /// The class <c>RotationController</c> is an class allowing to rotate
    /// the player.
    /// </summary>

    public class RotationController : MonoBehaviour
    {

        [Header("User")]
        /// <value>Class property <c>m_head</c> represents transform of the head
        /// of the user.This is important for defining gaze direction.</value>
        [SerializeField]
        private Transform m_head;

        /// <value>Class property <c>m_player</c> represents transform of the
        /// root of the user (its body).</value>
        [SerializeField]
        private PlayerInfo m_player;

        /// <value>Class property <c>m_rotationStep</c> is the defined angle
        /// value in degrees to rotate the user.</value>
        [Header("Settings")]
        [SerializeField]
        private float m_rotationStep;

        /// <value>Class property <c>m_turnLeftInput</c> represents action
        /// from an input device to trigger the rotation to the left.</value>
        [Header("Inputs")]
        [SerializeField]
        private InputActionReference m_turnLeftInput;

        /// <value>Class property <c>m_turnRightInput</c> represents action
        /// from an input device to trigger the rotation to the right.</value>
        [SerializeField]
        private InputActionReference m_turnRightInput;

        /// <summary>
        /// The function <c>OnEnable</c> is called when the object becomes
        /// enabled and active.
        ///</summary>
        private void OnEnable()
        {
            m_turnRightInput.action.performed += RotateRight;
            m_turnLeftInput.action.performed += RotateLeft;
        }

        /// <summary>
        /// The function <c>OnDisable</c> is called when the object becomes
        /// disabled or inactive.
        ///</summary>
        private void OnDisable()
        {
            m_turnRightInput.action.performed -= RotateRight;
            m_turnLeftInput.action.performed -= RotateLeft;
        }

        /// <summary>
        /// The function <c>RotateRight</c> is called when the key to rotate
        /// to the right is activated.
        ///</summary>
        private void RotateRight(InputAction.CallbackContext p_callbackContext)
        {
            // A positive step turns clockwise about world up when seen from above, which is to the
            // right. Each key press turns once by the full step.
            Rotate(m_rotationStep);
        }

        /// <summary>
        /// The function <c>RotateLeft</c> is called when the key to rotate
        /// to the left is activated.
        ///</summary>
        private void RotateLeft(InputAction.CallbackContext p_callbackContext)
        {
            Rotate(-m_rotationStep);
        }

        /// <summary>
        /// The function <c>Rotate</c> rotates the user around the vertical axis
        /// passing through its head.
        ///</summary>
        /// <param name="p_angleDeg">direction and value of the rotation in
        /// degrees.</param>
        private void Rotate(float p_angleDeg)
        {
            // Rotating about the head position instead of the player origin keeps the viewpoint in
            // place while the body turns around it.
            m_player.transform.RotateAround(m_head.position, Vector3.up, p_angleDeg);
        }
    }
}
