/*
 * Frames a given bounds: DoFocus asks Focus.CalculateFocus for a close-up camera position and a
 * target point, then either jumps there at once or, for a positive time, moves the root camera
 * there over later ticks and raises Completed at the end. Input events do nothing; an animated
 * move advances only through UpdateNavigation.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;

namespace Interact.Immersion.DesktopNavigation
{
	internal class FocusHandler : ITickableHandler, INavigationHandler
	{
		private Transform m_rootCamera;
		private Camera m_camera;

		private Target m_target;

		private Vector3 m_initialPosition;

		private FocusPoint m_targetPoint;
		private float m_duration;
		private float m_elapsed; // between 0 (not started) and 1 (completed)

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

		public void DoFocus( Bounds p_bounds, float p_time )
		{
			// Needs m_camera, which Initialize finds only when it received a non-null root.
			m_targetPoint = Focus.CalculateFocus( m_camera, p_bounds );

			if ( p_time > 0 )
			{
				m_initialPosition = m_rootCamera.position;

				m_elapsed = 0f;
				m_duration = p_time;
			}
			else
			{
				m_rootCamera.position = m_targetPoint.closeUpPosition;
				m_target.Position = m_targetPoint.targetPosition;
				m_target.RefreshDistance( m_rootCamera.position );
			}
		}

		public void Navigate( InputAction.CallbackContext p_context )
		{
		}

		public void UpdateNavigation()
		{
			// Example: a 0.5 s focus at 60 fps adds about 0.033 per tick and ends after 30 ticks;
			// m_elapsed can pass 1 on the last tick.
			m_elapsed += Time.deltaTime / m_duration;

			Vector3 pos = Vector3.Lerp( m_initialPosition, m_targetPoint.closeUpPosition, Focus.EaseOutCubic( m_elapsed ) );
			m_rootCamera.position = pos;

			if ( m_elapsed >= 1f )
			{
				EndFocus();
			}
		}

		private void EndFocus()
		{
			// The target moves only here, so during the animation it keeps its old position.
			m_target.Position = m_targetPoint.targetPosition;
			m_target.RefreshDistance( m_rootCamera.position );

			Completed?.Invoke( this );
		}
	}
}
