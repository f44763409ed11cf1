/*
 * On each input event, casts a ray from the mouse through the camera. On a hit, it slides the root
 * camera over 0.1 s to the position Focus.CalculatePanFocus derives from the hit and the camera's
 * right and up axes, then makes the hit point the new target. On a miss the camera stays put and
 * the target is unchanged. The target distance is refreshed on every tick of the slide.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;

namespace Interact.Immersion.DesktopNavigation
{
	internal class PanFocusHandler : ITickableHandler, INavigationHandler
	{
		/// <summary>
		/// Slide length in seconds; each tick adds deltaTime / 0.1, so at 60 fps the slide takes
		/// six ticks.
		/// </summary>
		private const float DURATION = 0.1f;

		private Transform m_rootCamera;
		private Camera m_camera;

		private Target m_target;

		private Vector3 m_initialPosition;
		private Vector3 m_posHit;
		private bool m_hasHit;
		private Vector3 m_finalPosition;
		private float m_timeFocus;

		public event Action<ITickableHandler> Completed;

		public void Initialize( Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity )
		{
			m_rootCamera = p_rootCamera;
			if ( m_rootCamera != null )
			{
				m_camera = m_rootCamera.GetComponentInChildren<Camera>();
			}

			m_target = p_target;
		}

		public void Navigate( InputAction.CallbackContext p_context )
		{
			StartFocus();
		}

		public void UpdateNavigation()
		{
			Focusing();
		}

		private void StartFocus()
		{
			// Reads the mouse through the legacy Input class, not from the callback context.
			Ray ray = m_camera.ScreenPointToRay( Input.mousePosition );
			m_initialPosition = m_rootCamera.position;

			// Only layers the camera renders are tested, and trigger colliders are ignored.
			if ( Physics.Raycast( ray, out RaycastHit hit, Mathf.Infinity, m_camera.cullingMask, QueryTriggerInteraction.Ignore ) )
			{
				m_posHit = hit.point;
				m_hasHit = true;

				var cameraRight = m_rootCamera.right;
				var cameraUp = m_rootCamera.up;

				m_finalPosition = Focus.CalculatePanFocus( m_initialPosition, cameraRight, cameraUp, m_posHit );

				m_timeFocus = 0;
			}
			else
			{
				m_finalPosition = m_rootCamera.position;
				m_hasHit = false;
				// Nothing was hit, so the move finishes on the next tick and the target is left
				// where it is.
				m_timeFocus = 1;
			}
		}

		private void Focusing()
		{
			m_timeFocus += Time.deltaTime / DURATION;

			// Vector3.Lerp clamps the factor to 1, so the last tick lands exactly on the final
			// position.
			Vector3 position = Vector3.Lerp( m_initialPosition, m_finalPosition, m_timeFocus );
			m_rootCamera.position = position;

			// Until EndFocus, the distance is measured to the old target.
			m_target.RefreshDistance( position );

			if ( m_timeFocus >= 1.0f )
			{
				EndFocus();
			}
		}

		private void EndFocus()
		{
			if ( m_hasHit )
			{
				m_target.Position = m_posHit;
			}

			Completed?.Invoke( this );
		}
	}
}
