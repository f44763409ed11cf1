/*
 * Turns the camera in place from a 2D input: x yaws around world up and y pitches around the
 * camera's own right axis, both pivoting on the camera position and scaled by the rotation
 * sensitivity. The target keeps its place relative to the camera, so it swings around with the
 * view.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
	internal class LocalRotateXYHandler : INavigationHandler
	{
		private Transform m_rootCamera;
		private Target m_target;

		private float m_sensitivityRotation;

		public void Initialize( Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity )
		{
			m_rootCamera = p_rootCamera;
			m_target = p_target;

			m_sensitivityRotation = p_sensitivity.rotation;
		}

		public void Navigate( InputAction.CallbackContext p_context )
		{
			Vector2 input = p_context.ReadValue<Vector2>();

			Vector3 pivot = m_rootCamera.position;
			// The target is stored in camera-local space before rotating and mapped back to world
			// afterwards, which keeps its offset from the camera.
			Vector3 trGoto = m_rootCamera.InverseTransformPoint( m_target.Position );

			Vector2 rotation = input * m_sensitivityRotation;
			m_rootCamera.RotateAround( pivot, Vector3.up, rotation.x );
			// Uses the right axis as it stands after the yaw.
			m_rootCamera.RotateAround( pivot, m_rootCamera.right, rotation.y );

			m_target.Position = m_rootCamera.TransformPoint( trGoto );
		}
	}
}
