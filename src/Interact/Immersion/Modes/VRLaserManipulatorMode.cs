/*
 * VR mode that grabs rigid bodies hit by a laser pointer and drives them through a position-based
 * manipulator whose device follows the active controller. OnResume hooks grab start and cancel for
 * both hands and OnPause unhooks them and releases; each handler acts only when its hand is the
 * active controller. While grabbing, Update moves the device and laser end along the laser by pull
 * or push input, and in lever mode draws a line from the attach point to the laser end. A toggle
 * switches between lever and windshield modes, turning the manipulator's lever arm on or off.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using RalmeTor.Core;
using xde.unity.math;
using Interact.Immersion.Tools;


namespace Interact.Immersion.Modes
{
	public class VRLaserManipulatorMode : Mode
	{
		private enum ManipMode
		{
			LEVER,
			WINDSHIELD
		}

		public override string InputMapName { get; protected set; } = "VRLaserManipulator";

		[SerializeField] private XdePositionBasedManipulator m_manipulator;
		[SerializeField] private VRMenu.MenuController m_menuController;

		[FormerlySerializedAs( "LaserPointer" )] [Header( "Laser" )]
		public LaserPointer m_laserPointer;
		[SerializeField] private LineRenderer m_dragLine;
		/// <summary>
		/// Temporary object parented to the grabbed body at the laser hit; created in StartGrab,
		/// destroyed in StopGrab.
		/// </summary>
		private Transform m_attachPoint;

		[Tooltip( "Response time in seconds" )] 
		[SerializeField] private float m_responseTime = 0.1f;
		[SerializeField] private float m_pullSpeed = 2f;

		/// <summary>
		/// Setting it also pushes the value into the manipulator's tau and calls UpdateTau, which
		/// is how inspector edits apply through OnValidate.
		/// </summary>
		public float ResponseTime
		{
			get => m_responseTime;
			set
			{
				m_responseTime = value;
				if ( m_manipulator != null )
				{
					m_manipulator.tau = value;
					m_manipulator.UpdateTau();
				}
			}
		}

		[Header( "Inputs" )]
		[SerializeField] private ActiveControllerTracker m_activeController;
		[SerializeField] private InputActionReference m_grabLeftInput;
		[SerializeField] private InputActionReference m_grabRightInput;
		[SerializeField] private InputActionReference m_pullLeftInput;
		[SerializeField] private InputActionReference m_pullRightInput;
		[SerializeField] private InputActionReference m_pushLeftInput;
		[SerializeField] private InputActionReference m_pushRightInput;

		private bool m_isGrabbing;
		/// <summary>
		/// Device offset along the laser from the controller (0 at grab start) and visible laser
		/// length (the hit distance at grab start).
		/// </summary>
		private float m_manipulatorGrabLength = 0f;
		private float m_laserGrabLength = 0f;

		[SerializeField] private bool m_canSwitchManipMode;
		private ManipMode manipMode = ManipMode.LEVER;
		private bool m_manipModeTogglePressed;

		[SerializeField] private InputActionReference m_rightManipModeToggle;
		[SerializeField] private InputActionReference m_leftManipModeToggle;

		private void Awake()
		{
			// Falls back to a device under the player's hierarchy; if none is found, the next line
			// throws.
			if ( !m_manipulator )
			{
				m_manipulator = GetComponentInParent<PlayerInfo>()?.transform.Find( "Devices/LaserManipulator" )?.GetComponent<XdePositionBasedManipulator>();
			}

			m_manipulator.tau = m_responseTime;
			m_manipulator.rotationTau = 50000;
		}

		private void Update()
		{
			if ( m_canSwitchManipMode )
			{
				if ( WasTogglePressed( m_rightManipModeToggle ) || WasTogglePressed( m_leftManipModeToggle ) )
				{
					SwitchMode();
				}
			}

			if ( m_isGrabbing )
			{
				float l_input = 0f;

				// Pull is checked before push, so pressing both pulls; only the active hand's
				// buttons count.
				if ( m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT && m_pullLeftInput.action.ReadValue<float>() > 0 )
				{
					l_input = -1f;
				}
				else if ( m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT && m_pullRightInput.action.ReadValue<float>() > 0 )
				{
					l_input = -1f;
				}
				else if ( m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT && m_pushLeftInput.action.ReadValue<float>() > 0 )
				{
					l_input = 1f;
				}
				else if ( m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT && m_pushRightInput.action.ReadValue<float>() > 0 )
				{
					l_input = 1f;
				}

				// Both lengths change by the same amount; example: pull held 0.5 s at speed 2
				// shortens each by 1 unit. Neither length is limited.
				m_manipulatorGrabLength += l_input * m_pullSpeed * Time.deltaTime;
				m_laserGrabLength += l_input * m_pullSpeed * Time.deltaTime;

				m_laserPointer.MaxLength = m_laserGrabLength;
				// The device sits that far along the laser from the controller and copies the
				// controller's rotation.
				m_manipulator.device.transform.position = m_activeController.transform.position + m_laserPointer.transform.forward * m_manipulatorGrabLength;
				m_manipulator.device.transform.rotation = m_activeController.transform.rotation;

				if ( manipMode == ManipMode.LEVER )
				{
					UpdateDragLine();
				}
			}
			else if ( m_activeController )
			{
				// With no grab, the device follows the active controller exactly.
				m_manipulator.device.transform.position = m_activeController.transform.position;
				m_manipulator.device.transform.rotation = m_activeController.transform.rotation;
			}
		}

		private void UpdateDragLine()
		{
			// The line is shown only during a grab; StopGrab relies on this to hide it.
			m_dragLine.enabled = m_isGrabbing;
			if ( m_isGrabbing && m_attachPoint != null )
			{
				m_dragLine.SetPosition( 0, m_attachPoint.position );
				m_dragLine.SetPosition( 1, m_activeController.transform.position + m_laserPointer.transform.forward * m_laserGrabLength );
			}
		}

		void OnValidate()
		{
			ResponseTime = m_responseTime;
		}

		protected override void OnResume()
		{
			m_grabLeftInput.action.started += StartGrabLeft;
			m_grabRightInput.action.started += StartGrabRight;
			m_grabLeftInput.action.canceled += StopGrabLeft;
			m_grabRightInput.action.canceled += StopGrabRight;

			// The laser starts at 10 units, the same length StopGrab restores.
			m_laserPointer.MaxLength = 10f;
			m_laserPointer.SetActive ( true );

			m_activeController.ActiveControllerType = m_activeHand;
		}

		protected override void OnPause()
		{
			m_grabLeftInput.action.started -= StartGrabLeft;
			m_grabRightInput.action.started -= StartGrabRight;
			m_grabLeftInput.action.canceled -= StopGrabLeft;
			m_grabRightInput.action.canceled -= StopGrabRight;

			// Releases any held body so pausing never leaves it attached.
			StopGrab();

			m_laserPointer.SetActive ( false );
		}

		/// <summary>
		/// async void because input callbacks return void; the handler returns at the first await
		/// while the grab setup continues.
		/// </summary>
		private async void StartGrabLeft( InputAction.CallbackContext p_callbackContext )
		{
			if ( m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT )
			{
				await StartGrab();
			}
		}
		private async void StartGrabRight( InputAction.CallbackContext p_callbackContext )
		{
			if ( m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT )
			{
				await StartGrab();
			}
		}

		private async Task StartGrab()
		{
			// A grab starts only when none is active, the laser hits something, and
			// Utils.GetGrabbable finds a rigid body for the hit transform.
			if ( !m_isGrabbing && m_laserPointer.HasHit && Utils.GetGrabbable( m_laserPointer.CurrentHit.m_transform, out XdeRigidBody l_rb ) )
			{
				// Placed in world space before parenting, so it keeps the hit point's world
				// position and identity world rotation, then moves with the body.
				m_attachPoint = new GameObject( "OffsetOnRigidBody" ).transform;
				m_attachPoint.position = m_laserPointer.CurrentHit.m_point;
				m_attachPoint.localRotation = Quaternion.identity;
				m_attachPoint.localScale = Vector3.one;
				m_attachPoint.parent = l_rb.transform;

				// Rotation gains are computed automatically only when Utils reports a free or
				// weldable joint on the body.
				m_manipulator.autoComputeRotationGains = Utils.IsLinkedToFreeOrWeldableJoint( l_rb );

				await m_manipulator.UpdateTauAsync();

				m_manipulator.offset = new Displacement();
				// The attach point expressed in the body's frame: inverse of the body's world
				// displacement times the attach point's.
				Displacement l_offset = Displacement.FromTransformWorld( l_rb.transform ).inverse * Displacement.FromTransformWorld( m_attachPoint );
				await m_manipulator.AttachRigidBodyAsync( l_rb, l_offset );
				// The flag is set only after the awaited attach finishes, so a release during the
				// await finds m_isGrabbing false and does nothing; the trigger is checked again
				// once the grab is set up.
				m_isGrabbing = true;

				m_menuController.ForcePointerInactive = true;
				m_activeController.LockActiveController = true;

				// The laser is set to end at the grabbed point, and the device starts back at the
				// controller.
				m_laserGrabLength = m_laserPointer.CurrentHit.m_distance;
				m_laserPointer.MaxLength = m_laserGrabLength;
				m_manipulatorGrabLength = 0f;

				// Lever mode shows the laser and drag line; windshield mode hides both.
				if ( manipMode == ManipMode.LEVER )
				{
					m_laserPointer.GetComponent<Renderer>().enabled = true;
					UpdateDragLine();
				}
				else
				{
					m_dragLine.enabled = false;
					m_laserPointer.GetComponent<Renderer>().enabled = false;
				}

				// Checks the grab action of whichever hand is active; if it is released, the new
				// grab is undone at once.
				if ( !( m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT ? m_grabLeftInput : m_grabRightInput ).action.IsPressed() )
				{
					StopGrab();
				}
			}
		}

		private void StopGrabLeft( InputAction.CallbackContext p_callbackContext )
		{	
			if ( m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT )
			{
				StopGrab();
			}
		}
		private void StopGrabRight( InputAction.CallbackContext p_callbackContext )
		{
			if ( m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT )
			{
				StopGrab();
			}
		}

		/// <summary>
		/// m_isGrabbing is cleared before the await, so a second call during the detach does
		/// nothing; the attach point is destroyed before detaching.
		/// </summary>
		private async void StopGrab()
		{
			if ( m_isGrabbing )
			{
				m_isGrabbing = false;
				m_menuController.ForcePointerInactive = false;

				m_activeController.LockActiveController = false;

				GameObject.DestroyImmediate( m_attachPoint.gameObject );
				await m_manipulator.DetachAsync();

				m_manipulatorGrabLength = 0f;
				m_laserGrabLength = 10f;
				m_laserPointer.MaxLength = m_laserGrabLength;

				m_laserPointer.GetComponent<Renderer>().enabled = true;
				// With m_isGrabbing now false, this hides the drag line.
				UpdateDragLine();
			}
		}

		private bool WasTogglePressed( InputActionReference p_actionReference )
		{
			// A missing reference or unbound action counts as not pressed.
			return p_actionReference?.action != null && p_actionReference.action.WasPressedThisFrame();
		}

		/// <summary>
		/// Changes the manipulation mode from lever to windshield wiper (and the
		/// other way around)
		/// </summary>
		public void SwitchMode()
		{
			// Each call flips the mode; the lever arm is enabled exactly in lever mode, and the
			// device offset is updated after the flag changes.
			manipMode = ( manipMode == ManipMode.WINDSHIELD ) ? ManipMode.LEVER : ManipMode.WINDSHIELD;
			if ( manipMode == ManipMode.LEVER )
			{
				m_manipulator.enableLeverArm = true;
			}
			else
			{
				m_manipulator.enableLeverArm = false;
			}
			m_manipulator.UpdateDeviceOffset();
		}
	}
}
