/*
 * Picks one of six navigation styles through a serialized enum and hands it to a
 * DesktopNavigationController, which it builds in Awake and then drives. OnEnable and OnDisable
 * switch navigation on and off, and Update ticks it every frame. Setting Projection during play
 * goes through the controller, so Awake must have run first. In the editor, OnValidate pushes
 * inspector changes (camera root, style, sensitivity) into an existing controller and finds the
 * child camera again.
 */
using UnityEngine;


namespace Interact.Immersion.DesktopNavigation
{
	internal class DesktopNavigation : MonoBehaviour
	{
		private enum NavigationSoftware
		{
			UNITY,
			CATIA,
			INVENTOR,
			REVIT,
			SOLIDWORKS,
			SKETCHUP
		}

		public enum ProjectionMode
		{
			Perspective,
			Orthographic
		}

		[Range(0.5f, 3f)]
		[SerializeField] private float m_sensitivity = 1f;

		/// <summary>
		/// Outside play mode no controller exists, so the projection is read from and written to
		/// the child camera directly.
		/// </summary>
		public ProjectionMode Projection
		{
			get
			{
				if ( Application.isPlaying )
				{
					return m_navigationController.Orthographic ? ProjectionMode.Orthographic : ProjectionMode.Perspective;
				}
				else
				{
					return m_relatedCamera.orthographic ? ProjectionMode.Orthographic : ProjectionMode.Perspective;
				}
			}
			set
			{
				if ( Application.isPlaying )
				{
					m_navigationController.Orthographic = ( value == ProjectionMode.Orthographic );
				}
				else
				{
					m_relatedCamera.orthographic = ( value == ProjectionMode.Orthographic );
				}
			}
		}

		private Camera m_relatedCamera;

		[SerializeField] private Transform m_rootCamera;
		[SerializeField] private NavigationSoftware m_navigation;
		[SerializeField] private Navigation.NavigationCursors m_cursors;

		private DesktopNavigationController m_navigationController;

		private System.Collections.Generic.Dictionary<NavigationSoftware, Navigation> m_interactNavigations;

		private void Awake()
		{
			// Each enum value maps to one instance, and the serialized m_navigation indexes this
			// table; a value with no entry would throw KeyNotFoundException here and in
			// OnValidate.
			m_interactNavigations = new System.Collections.Generic.Dictionary<NavigationSoftware, Navigation>()
			{
				{ NavigationSoftware.UNITY, new UnityNavigation() },
				{ NavigationSoftware.CATIA, new CatiaNavigation() },
				{ NavigationSoftware.INVENTOR, new InventorNavigation() },
				{ NavigationSoftware.REVIT, new RevitNavigation() },
				{ NavigationSoftware.SOLIDWORKS, new SolidworksNavigation() },
				{ NavigationSoftware.SKETCHUP, new SketchupNavigation() }
			};

			var target = new Target();
			// The target is created before SetCamera because SetCamera writes its position into
			// this same object.
			m_navigationController = new DesktopNavigationController( m_interactNavigations[m_navigation], target, m_cursors );

			if ( m_relatedCamera == null )
			{
				m_relatedCamera = m_rootCamera.GetComponentInChildren<Camera>();
			}

			// A perspective camera starts with its target 10 units straight ahead; an orthographic
			// one takes that distance from OrthographicMode instead.
			float focalLength = m_relatedCamera.orthographic ? OrthographicMode.GetTargetDistance( m_relatedCamera, m_rootCamera ) : 10f;
			m_navigationController.SetCamera( m_rootCamera, focalLength );

			// Sensitivity is a static on Navigation, so it is shared by every Navigation instance.
			Navigation.UserSensitivity = m_sensitivity;
		}

		private void OnEnable()
		{
			m_navigationController.EnableNavigation();
		}

		private void OnDisable()
		{
			m_navigationController.DisableNavigation();
		}

		private void OnValidate()
		{
			if ( m_navigationController != null )
			{
				// The camera is reset only when the root changed, since SetCamera moves the target
				// back to 10 units in front of it.
				if ( m_rootCamera != m_navigationController.RootCamera )
				{
					m_navigationController.SetCamera( m_rootCamera, 10f );
				}

				// The chosen style is reapplied on every validation, even when it did not change.
				m_navigationController.SetNavigation( m_interactNavigations[m_navigation] );

				Navigation.UserSensitivity = m_sensitivity;
			}

			// This runs before Awake as well, so the camera is already found for edit-mode
			// Projection access and Awake skips its own lookup.
			m_relatedCamera = m_rootCamera.GetComponentInChildren<Camera>();
		}

		private void Update()
		{
			m_navigationController.UpdateNavigation();
		}
	}
}
