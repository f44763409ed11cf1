/*
 * Routes pointer click, release, drag and hover events to the matching action in
 * CurrentInteractions, and raycasts from the mouse when the action needs hits. Nothing runs until
 * IsActivated is true. Hit callbacks also need Camera, and CurrentInteractions must be set before
 * any event arrives.
 */
using GARTATRO.RuntimeEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Ray = UnityEngine.Ray;

namespace XRTwin
{
	public class CursorActionManager
	{
		private readonly RaycastController m_raycastController;
		private readonly RaycastConfigurator m_raycastConfigurator;
		private Camera m_camera;
		private bool m_isActivated = false;
		private MouseInteractions m_currentInteractions;

		public MouseInteractions CurrentInteractions { get => m_currentInteractions; set => m_currentInteractions = value; }
		public bool IsActivated { set { if (value != m_isActivated) { m_isActivated = value; } } }
		public Camera Camera { set => m_camera = value; }


		public CursorActionManager(RaycastController p_raycastController, RaycastConfigurator p_raycastConfigurator)
		{
			m_raycastController = p_raycastController;
			m_raycastConfigurator = p_raycastConfigurator;
		}

		public void OnPointerClick(PointerEventData p_eventData) => ExecuteInteraction(CurrentInteractions.Click);

		public void OnPointerRelease(PointerEventData p_eventData) => ExecuteInteraction(CurrentInteractions.Release);

		public void OnPointerDrag(PointerEventData p_eventData) => ExecuteInteraction(CurrentInteractions.Drag);

		public void OnPointerHover(PointerEventData p_eventData) => ExecuteInteraction(CurrentInteractions.Hover);

		/// <summary>
		/// Calls OnAction first, then the closest-hit and all-hits callbacks where each is allowed.
		/// Only the closest-hit branch configures the raycaster, setting the point-cloud engine
		/// from DetectPcl and the layer mask. The all-hits cast uses whatever configuration is
		/// current.
		/// </summary>
		private void ExecuteInteraction(InteractionAction p_interactionAction)
		{
			if (!m_isActivated)
				return;

			RaycastConfigurator rcc = m_raycastConfigurator;

			if (p_interactionAction.CanDoAnyAction())
			{
				p_interactionAction.OnAction();

				if (p_interactionAction.CanDoActionOnClosestHit() && m_camera != null)
				{
					if (p_interactionAction.RaycastOptions.DetectPcl)
						rcc.EnableEngine(RaycastConfigurator.RaycasterType.OCTOPCL_RAYCASTER);
					else
						rcc.DisableEngine(RaycastConfigurator.RaycasterType.OCTOPCL_RAYCASTER);

					rcc.SetUnityRaycastEngine(p_interactionAction.RaycastOptions.LayerMask);
					Ray ray = m_camera.ScreenPointToRay(Input.mousePosition);

					m_raycastController.Raycast(ray, out UniversalRaycastHit hit);
					p_interactionAction.OnActionOnClosestHit(hit);
				}

				if (p_interactionAction.CanDoActionOnAllHits() && m_camera != null)
				{
					Ray ray = m_camera.ScreenPointToRay(Input.mousePosition);

					UniversalRaycastHit[] hits = m_raycastController.RaycastAll(ray);
					p_interactionAction.OnActionOnAllHits(hits);
				}
			}

			// Runs even when no action ran, so the point-cloud engine is off after every
			// interaction that requested it.
			if (p_interactionAction.RaycastOptions.DetectPcl)
				rcc.DisableEngine(RaycastConfigurator.RaycasterType.OCTOPCL_RAYCASTER);
		}
	}
}
