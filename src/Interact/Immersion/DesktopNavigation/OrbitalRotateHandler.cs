/*
 * Orbits the root camera around the target from a 2D input: x yaws around world up and y pitches
 * around the camera's right axis, both scaled by the rotation sensitivity. The target never moves,
 * and RotateAround turns the camera as well as moving it, so it keeps facing the same way relative
 * to the pivot.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interact.Immersion.DesktopNavigation
{
	internal class OrbitalRotateHandler : INavigationHandler
	{
		private Transform m_rootCamera;
		private Camera m_camera;

		private Target m_target;

		private float m_sensitivityRotation;

		public void Initialize( Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity )
		{
			m_rootCamera = p_rootCamera;
			if ( m_rootCamera != null )
			{
				m_camera = m_rootCamera.GetComponentInChildren<Camera>();
			}

			m_target = p_target;

			m_sensitivityRotation = p_sensitivity.rotation;
		}

		public void Navigate( InputAction.CallbackContext p_context )
		{
			Vector2 input = p_context.ReadValue<Vector2>();

			Vector3 pivot = m_target.Position;
			// Example: input (2, 0) with rotation sensitivity 0.5 yaws 1 degree around the target.
			Vector2 rotation = input * m_sensitivityRotation;
			m_rootCamera.RotateAround( pivot, Vector3.up, rotation.x );
			m_rootCamera.RotateAround( pivot, m_rootCamera.right, rotation.y );
		}
	}
}
