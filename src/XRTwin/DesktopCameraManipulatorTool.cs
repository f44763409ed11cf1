/*
 * Keeps the desktop camera manipulator enabled only while the manipulation tool is selected. It
 * mirrors that state on the toggle without notifying, and forwards the manipulator's rigidbody
 * drag event to the cursor skin controller.
 */
using Interact.Immersion;
using GARTATRO.XRSuite.UI;
using UnityEngine;

namespace XRTwin
{
	public class DesktopCameraManipulatorTool : MonoBehaviour
	{
		[SerializeField] private XRToggle m_toggle;
		[SerializeField] private XRApplication m_application;
		[SerializeField] private ToolsController m_toolsController;

		private DesktopCameraManipulator m_manipulator;
		public DesktopCameraManipulator Manipulator
		{
			get => m_manipulator;
			// Syncs the new manipulator with the current tool immediately, so it matches a tool
			// that was chosen before it was set.
			set
			{
				m_manipulator = value;
				UpdateDesktopManipulator(m_toolsController.CurrentTool);
				if (m_manipulator)
				{
					m_manipulator.OnDragRigidbody += m_application.CursorSkinController.OnGrabRigidBodyChange;
				}
			}
		}

		private void Awake()
		{
			m_manipulator = null;
		}

		public void OnEnable()
		{
			m_toolsController.ToolChanged += UpdateDesktopManipulator;
			if (m_manipulator)
			{
				m_manipulator.OnDragRigidbody += m_application.CursorSkinController.OnGrabRigidBodyChange;
			}
		}

		public void OnDisable()
		{
			m_toolsController.ToolChanged -= UpdateDesktopManipulator;
			if (m_manipulator)
			{
				m_manipulator.OnDragRigidbody -= m_application.CursorSkinController.OnGrabRigidBodyChange;
			}
		}

		private void UpdateDesktopManipulator(InteractiveTool p_interactiveTool)
		{
			bool isActive = p_interactiveTool == InteractiveTool.MANIPULATION;
			if (m_manipulator != null)
			{
				m_manipulator.enabled = isActive;
			}
			m_toggle.SetOnWithoutNotify(isActive);
		}
	}
}
