/*
 * Pans the camera continuously while a 2D input is held: Navigate stores the latest value and
 * raises Completed when it returns to zero, and each tick moves camera and target together by the
 * stored input.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;

namespace Interact.Immersion.DesktopNavigation
{
	internal class PanArrowsHandler : ITickableHandler, INavigationHandler
	{
		private Transform m_rootCamera;
		private Target m_target;

		private float m_sensitivityPan;

		private Vector2 m_input;

		public event Action<ITickableHandler> Completed;

		public void Initialize( Transform p_rootCamera, Target p_target, Navigation.NavigationSensitivity p_sensitivity )
		{
			m_rootCamera = p_rootCamera;
			m_target = p_target;

			m_sensitivityPan = p_sensitivity.deltaTimeTranslate;
		}

		public void Navigate( InputAction.CallbackContext p_context )
		{
			m_input = p_context.ReadValue<Vector2>();

			if ( m_input == Vector2.zero )
			{
				Completed?.Invoke( this );
			}
		}

		public void UpdateNavigation()
		{
			//  Calc translation vector
			var translation = new Vector3( m_input.x, 0, m_input.y );
			var sensitivity = m_sensitivityPan * Navigation.Sensitivity;
			// Scaled by the target distance, so the same input pans faster when the target is
			// farther away.
			Vector3 localTranslate = translation * ( m_target.Distance * sensitivity );
			Vector3 worldTranslate = m_rootCamera.TransformDirection( localTranslate );

			// Multiplied by deltaTime so the rate is per second; the target moves by the same
			// amount, so its distance stays the same.
			m_rootCamera.position += worldTranslate * Time.deltaTime;
			m_target.Position += worldTranslate * Time.deltaTime;
		}
	}
}
