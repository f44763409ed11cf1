/*
 * Holds the root camera transform, its child camera, a shared Target and the active Navigation
 * style, and forwards frame ticks and scripted moves (Focus, Goto, SlerpGoto) to that style.
 * SetNavigation initializes a style against whatever root camera is set at that moment and limits
 * the input actions to the control scheme named after the style. SetCamera then places the target
 * and resets the style to the new camera. Switching projection converts between perspective
 * position and orthographic size through OrthographicMode, keeping the target's distance in step.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Linq;
using System;


namespace Interact.Immersion.DesktopNavigation
{
	public class DesktopNavigationController
	{
		private Transform m_rootCamera;
		private Camera m_camera;

		private Navigation m_navigation;
		private Target m_target;
		private Navigation.NavigationCursors m_cursors;

		/// <summary>
		/// Created and enabled in each constructor; readonly, so every style set later is
		/// initialized with the same controls.
		/// </summary>
		private readonly DesktopNavigationControls m_desktopNavigationControls;

		public bool Orthographic
		{
			get => m_camera.orthographic;
			set
			{
				if ( value )
				{
					SwitchToOrthographic();
				}
				else
				{
					SwitchToPerspective();
				}
			}
		}

		public Transform RootCamera => m_rootCamera;
		public Target Target => m_target;

		/// <summary>
		/// These forward to static events on Navigation, so subscribers are not tied to this
		/// controller's own style instance.
		/// </summary>
		public event Action<bool> OnPanChanged
		{
			add => Navigation.OnPanChanged += value;
			remove => Navigation.OnPanChanged -= value;
		}
		public event Action<bool> OnOrbitalChanged
		{
			add => Navigation.OnOrbitalChanged += value;
			remove => Navigation.OnOrbitalChanged -= value;
		}
		/// <summary>
		/// False when no style has been set yet.
		/// </summary>
		public bool IsNavigating => m_navigation?.IsNavigating ?? false;

		/// <summary>
		/// Leaves target and style null: SetCamera, UpdateNavigation, Focus and Goto throw until
		/// both are supplied another way.
		/// </summary>
		public DesktopNavigationController()
		{
			m_desktopNavigationControls = new DesktopNavigationControls();
			m_desktopNavigationControls.Enable();
			m_desktopNavigationControls.Navigation.Enable();
		}

		public DesktopNavigationController( Navigation p_navigation, Target p_target, Navigation.NavigationCursors p_cursors )
		{
			m_desktopNavigationControls = new DesktopNavigationControls();
			m_desktopNavigationControls.Enable();
			m_desktopNavigationControls.Navigation.Enable();

			m_target = p_target;
			m_cursors = p_cursors;

			// m_rootCamera is still null here, so the style is first initialized without a camera;
			// SetCamera later hands it one through Reset.
			SetNavigation( p_navigation );
		}

		public void SetNavigation( Navigation p_navigation )
		{
			// The previous style, if any, is removed before the new one is initialized against the
			// same shared controls.
			RemoveNavigation();

			m_navigation = p_navigation;
			m_navigation.Initialize( m_rootCamera, m_target, m_desktopNavigationControls, m_cursors );

			// First throws InvalidOperationException if no control scheme's name equals the
			// style's GetName(); masking by that scheme's binding group leaves only its bindings
			// active.
			var l_bindingGroup = m_desktopNavigationControls.asset.controlSchemes.First( p_x => p_x.name == m_navigation.GetName() ).bindingGroup;
			m_desktopNavigationControls.bindingMask = InputBinding.MaskByGroup(l_bindingGroup);
		}

		public void SetCamera( Transform p_camera, float p_focalLength )
		{
			m_rootCamera = p_camera.transform;
			// The Camera component may sit on the root or on a child of it.
			m_camera = m_rootCamera.GetComponentInChildren<Camera>();

			// Example: root at (0,0,0) facing +Z with focal length 10 puts the target at (0,0,10),
			// distance 10.
			m_target.Position = m_rootCamera.position + m_rootCamera.forward * p_focalLength;
			m_target.RefreshDistance( m_rootCamera.position );

			m_navigation?.Reset( m_rootCamera, m_target );
			// Orthographic size is recomputed from the new target even for a perspective camera,
			// so a later switch starts from current values.
			m_camera.orthographicSize = OrthographicMode.GetCameraOrthographicSize( m_camera, m_target );
		}

		public void SetCamera( Transform p_camera, Vector3 p_focalPoint )
		{
			m_rootCamera = p_camera.transform;
			m_camera = m_rootCamera.GetComponentInChildren<Camera>();

			// Turns the root toward the point so the target lies straight ahead, as in the other
			// overload.
			m_rootCamera.LookAt( p_focalPoint );

			m_target.Position = p_focalPoint;
			m_target.RefreshDistance( m_rootCamera.position );

			m_navigation?.Reset( m_rootCamera, m_target );
			m_camera.orthographicSize = OrthographicMode.GetCameraOrthographicSize( m_camera, m_target );
		}

		public void EnableNavigation()
		{
			if ( m_navigation != null )
			{
				m_navigation.Enable();
			}
		}

		public void DisableNavigation()
		{
			if ( m_navigation != null )
			{
				m_navigation.Disable();
			}
		}

		public void UpdateNavigation()
		{
			// No null check: throws if no style was ever set.
			m_navigation.UpdateTickedHandlers();
		}

		public void Focus( Bounds p_bounds, float p_time = 0.1f )
		{
			m_navigation.Focus( p_bounds, p_time );
		}

		public void Goto( Vector3 p_position, bool p_keepFocus = false, float p_time = 0.1f, Action p_onCompleted = null )
		{
			m_navigation.Goto( p_position, p_keepFocus, p_time, p_onCompleted );
		}

		public void SlerpGoto( Quaternion p_from, Quaternion p_to, float p_time = 0.1f, Action p_onCompleted = null )
		{
			m_navigation.SlerpGoto( p_from, p_to, p_time, p_onCompleted );
		}

		private void SwitchToOrthographic()
		{
			// Without target, root or camera there is nothing to convert, so the request is
			// silently ignored.
			if ( m_target == null || m_rootCamera == null || m_camera == null )
			{
				return;
			}

			if ( !m_camera.orthographic )
			{
				// The size is computed before the projection flag changes and applied after; a
				// camera already orthographic is left untouched.
				float orthographicSize = OrthographicMode.GetCameraOrthographicSize( m_camera, m_target );

				m_camera.orthographic = true;

				m_camera.orthographicSize = orthographicSize;
			}
		}

		private void SwitchToPerspective()
		{
			if ( m_target == null || m_rootCamera == null || m_camera == null )
			{
				return;
			}

			if ( m_camera.orthographic )
			{
				// The perspective position is computed while the camera is still orthographic; the
				// root is then moved there and the target distance refreshed to match.
				Vector3 pos = OrthographicMode.GetCameraPosition( m_camera, m_rootCamera, m_target );

				m_camera.orthographic = false;

				m_rootCamera.position = pos;
				m_target.RefreshDistance( pos );
			}
		}

		private void RemoveNavigation()
		{
			if ( m_navigation != null )
			{
				m_navigation.Remove();
			}
		}
	}
}
