/*
 * Moves the root camera to a position, instantly or eased over a duration, and calls an optional
 * callback on arrival. With keepFocus the camera turns to keep looking at the unmoved target;
 * without it, the target is carried along straight ahead at its current distance. Animated moves
 * advance in UpdateNavigation and end by raising Completed before the callback.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;

namespace Interact.Immersion.DesktopNavigation
{
	internal class GotoHandler : ITickableHandler, INavigationHandler
	{
		private Action m_onCompleted;

		private Transform m_rootCamera;
		private Target m_target;

		private Vector3 m_initialPosition;
		private Vector3 m_targetPosition;
		private bool m_keepFocus;

		private float m_duration;
		private float m_elapsed; // between 0 (not started) and 1 (completed)

		public event Action<ITickableHandler> Completed;

		public void Initialize( Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity )
		{
			m_rootCamera = p_rootCamera;
			m_target = p_target;
		}

		public void DoGoto( Vector3 p_targetPos, bool p_keepFocus, float p_time, Action p_onCompleted )
		{
			m_onCompleted = p_onCompleted;

			if ( p_time > 0 )
			{
				m_initialPosition = m_rootCamera.position;

				// m_keepFocus is stored for both animated and instant moves.
				m_keepFocus = p_keepFocus;
				m_targetPosition = p_targetPos;

				m_elapsed = 0f;
				m_duration = p_time;
			}
			else
			{
				m_keepFocus = p_keepFocus;
				ApplyPosition( p_targetPos );
				// Instant moves run only the callback and never raise Completed.
				m_onCompleted?.Invoke();
			}
		}

		public void Navigate( InputAction.CallbackContext p_context )
		{
		}

		public void UpdateNavigation()
		{
			// m_duration is set only by an animated DoGoto. Example: 0.2 s at 50 fps adds 0.1 per
			// tick, so ten ticks finish the move.
			m_elapsed += Time.deltaTime / m_duration;

			Vector3 pos = Vector3.Lerp( m_initialPosition, m_targetPosition, Focus.EaseOutCubic( m_elapsed ) );
			ApplyPosition( pos );

			if ( m_elapsed >= 1f )
			{
				EndGoto();
			}
		}

		private void ApplyPosition( Vector3 p_position )
		{
			m_rootCamera.position = p_position;
			if ( m_keepFocus )
			{
				// The camera is aimed from its new position at the fixed target, and the distance
				// refreshed because it changed.
				m_rootCamera.forward = Vector3.Normalize( m_target.Position - p_position );
				m_target.RefreshDistance( m_rootCamera.position );
			}
			else
			{
				// Keeps the target the same distance straight ahead, so it travels with the
				// camera.
				m_target.Position = m_rootCamera.position + m_rootCamera.forward * m_target.Distance;
			}
		}

		private void EndGoto()
		{
			// Sets the exact goal position; facing and target keep the values from the last
			// ApplyPosition.
			m_rootCamera.position = m_targetPosition;

			Action onCompleted = m_onCompleted;
			// Cleared before the call so a stale callback cannot run on a later goto; Completed
			// comes first, so a goto chained in the callback is ticked again.
			m_onCompleted = null;
			Completed?.Invoke( this );
			onCompleted?.Invoke();
		}
	}
}
