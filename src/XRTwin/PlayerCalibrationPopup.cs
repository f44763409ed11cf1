/*
 * Drives a popup that edits the calibration tool of the selected player. It finds an
 * XdeCalibrationTool under the player controller's scene part, copies the tool's mode, enabled
 * state, file, world nodes, model and calibration point id into the UI, and passes button presses
 * back to the tool. SubScribeEvent must be called first, because it stores the PlayerController
 * that every other method reads, hooks the CalibrationPoint events and does the first refresh.
 * Each edit handler writes to the tool and then calls RefreshCalibrationToolPanel, which sets
 * panel visibility from the tool's mode and from ApplicationManager.CurrentMode (preparation or
 * simulation).
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Core.Utils;
using RalmeTor.Studio;

namespace XRTwin
{
	// Popup class for player calibration menu
	public class PlayerCalibrationPopup : RalmeTor.Studio.UI.Popup
	{
		// References
		PlayerController m_playerController = null;
		/// <summary>
		/// Found once in Awake; supplies CurrentTarget for picking world nodes and the model, and
		/// receives the TiltTarget calls.
		/// </summary>
		ObjectManager m_objectManager = null;

		// Panels
		[SerializeField] GameObject m_nonePanel = null;
		/// <summary>
		/// m_nonePanel and m_validPanel are mutually exclusive: the first shows when no calibration
		/// tool is found, the second when one is.
		/// </summary>
		[SerializeField] GameObject m_validPanel = null;
		[SerializeField] GameObject m_modePanel = null;
		[SerializeField] GameObject m_calibPointsPanel = null;
		[SerializeField] GameObject m_calibPointsPrepaPanel = null;
		[SerializeField] GameObject m_calibPointsSimuPanel = null;
		[SerializeField] GameObject m_calibFramePanel = null;
		[SerializeField] GameObject m_calibFramePrepaPanel = null;
		[SerializeField] GameObject m_calibFrameSimuPanel = null;
		[SerializeField] GameObject m_modelSelectPanel = null;
		[SerializeField] GameObject m_modelShowHidePanel = null;

		// Texts
		[SerializeField] UnityEngine.UI.Text m_modelText = null;
		/// <summary>
		/// Needs at least three entries, one label per slot of worldNodes[0..2], because
		/// RefreshCalibrationToolPanel indexes them directly.
		/// </summary>
		[SerializeField] List<UnityEngine.UI.Text> m_worldNodeNames = new List<Text>();
		[SerializeField] UnityEngine.UI.Text m_worldNodeName = null;
		[SerializeField] UnityEngine.UI.Text m_calibPointId = null;

		// controls
		[SerializeField] UnityEngine.UI.Dropdown m_calibMode = null;

		// Buttons and input field
		[SerializeField] Transform m_calibEnableButton = null;
		[SerializeField] Transform m_calibDisableButton = null;
		[SerializeField] UnityEngine.UI.InputField m_calibFile = null;
		[SerializeField] UnityEngine.UI.Text m_playerIdTxt = null;

		// Attributes
		int	m_playerId = 0;

		//-----------------------------------------
		void Awake()
		{
			m_objectManager = FindObjectOfType<ObjectManager>();
		}

		//-----------------------------------------
		public void SubScribeEvent(PlayerController p_playerController)
		{
			// Handlers are detached before being attached on every call, so the same
			// handler is never added twice.
			if (m_playerController == null)
			{
				// Only the first controller passed is kept; later calls reuse it and only re-hook
				// the events.
				m_playerController = p_playerController;
			}
			// Walks every player index and attaches RefreshCalibrationPointId, so the point id
			// label follows the tool as points change.
			for(int i=0; i<m_playerController.PlayerCount; i++)
			{
				var calibTool = GetCalibrationTool(i);
				if(calibTool!=null)
				{
					calibTool.CalibrationPoint -= RefreshCalibrationPointId;
					calibTool.CalibrationPoint += RefreshCalibrationPointId;
				}
			}
			RefreshPanels();
		}

		//-----------------------------------------
		void OnDisable()
		{
			// Detaches the handlers added in SubScribeEvent, so a hidden popup no longer receives
			// CalibrationPoint updates.
			for(int i=0; i<m_playerController.PlayerCount; i++)
			{
				var calibTool = GetCalibrationTool(i);
				if(calibTool!=null)
					calibTool.CalibrationPoint -= RefreshCalibrationPointId;
			}
		}

		//-----------------------------------------
		void RefreshPanels()
		{
			RefreshPlayerPanel();
			RefreshCalibrationToolPanel();
		}


		//-----------------------------------------
		void RefreshPlayerPanel()
		{
			int nPlayer = m_playerController.PlayerCount;
			// m_playerId is zero-based and is clamped to the last player when the count shrinks,
			// while the label shows it one-based. For example, 3 players with m_playerId 5 give
			// m_playerId 2 and the label 3.
			m_playerId = Mathf.Min(m_playerId, nPlayer-1);
			m_playerIdTxt.text = (m_playerId+1).ToString();
		}

		//-----------------------------------------
		void RefreshCalibrationToolPanel()
		{
			var calibTool = GetCalibrationTool(m_playerId);
			// Exactly one of the none and valid panels is shown; with no tool the rest of the
			// refresh is skipped.
			m_nonePanel.SetActive(calibTool==null);
			m_validPanel.SetActive(calibTool!=null);
			if(calibTool==null)
				return;

			// The dropdown index is the CalibrationMode value cast to int, so the option order
			// must match the enum order; OnSetCalibToolMode casts back the same way.
			m_calibMode.value	= (int)calibTool.mode;
			// Only one of the enable and disable buttons is visible at a time, chosen by
			// IsEnabled; either may be left unassigned.
			if(m_calibEnableButton!=null)
				m_calibEnableButton.gameObject.SetActive(!calibTool.IsEnabled);
			if(m_calibDisableButton!=null)
				m_calibDisableButton.gameObject.SetActive(calibTool.IsEnabled);

			m_calibFile.text = calibTool.calibFile;

			// Visibility depends on two inputs: the tool mode picks the three-point panel or the
			// frame panel, and the application mode picks the preparation or simulation sub-panel
			// inside it.
			m_modePanel.SetActive(ApplicationManager.CurrentMode==ApplicationManager.ApplicationMode.PREPARATION);
			m_calibPointsPanel.SetActive(calibTool.mode==XdeCalibrationTool.CalibrationMode.THREE_POINTS);
			m_calibFramePanel.SetActive(calibTool.mode==XdeCalibrationTool.CalibrationMode.FRAME);
			m_calibPointsPrepaPanel.SetActive(ApplicationManager.CurrentMode==ApplicationManager.ApplicationMode.PREPARATION);
			m_calibPointsSimuPanel.SetActive(ApplicationManager.CurrentMode==ApplicationManager.ApplicationMode.SIMULATION);
			m_calibFramePrepaPanel.SetActive(ApplicationManager.CurrentMode==ApplicationManager.ApplicationMode.PREPARATION);
			m_calibFrameSimuPanel.SetActive(ApplicationManager.CurrentMode==ApplicationManager.ApplicationMode.SIMULATION);
			m_worldNodeName.text = calibTool.worldNode==null ? "NA" : calibTool.worldNode.name;
			// Shows NA for each empty slot among the first three world nodes; worldNodes needs at
			// least three entries.
			for (int i =0;i<3;i++)
			{
				if (calibTool.worldNodes[i] == null)
				{
					m_worldNodeNames[i].text = "NA";
				}
				else 
				{
					m_worldNodeNames[i].text = calibTool.worldNodes[i].name;
				}
			}

			// Seeds the point id label from the tool; after that, the CalibrationPoint event keeps
			// it current.
			RefreshCalibrationPointId(calibTool.CalibrationPointId);
		
			m_modelSelectPanel.SetActive(ApplicationManager.CurrentMode==ApplicationManager.ApplicationMode.PREPARATION);
			m_modelShowHidePanel.SetActive(ApplicationManager.CurrentMode==ApplicationManager.ApplicationMode.SIMULATION);
			m_modelText.text = calibTool?.model!=null ? calibTool.model.name : "";
		}

		void RefreshCalibrationPointId(int p_id)
		{
			// The invariant culture keeps the number format fixed whatever the system locale.
			m_calibPointId.text = p_id.ToString(CultureInfo.InvariantCulture.NumberFormat);
		}

		/// <summary>
		/// Search order is any XdeCalibrationTool on PlayerScenePart or its active children, then
		/// the component on Devices/HTCVive, then on Devices/SteamVR. Returns null when the scene
		/// part or all of these are missing.
		/// </summary>
		XdeCalibrationTool GetCalibrationTool(int p_id)
		{
			var playerScenePart = m_playerController.PlayerScenePart;
			if(playerScenePart==null)
				return null;
			var devicesRoot = playerScenePart.GetComponentInChildren<XdeCalibrationTool>();
			if(devicesRoot==null)
			{
				var devices = playerScenePart.transform.Find("Devices/HTCVive");
				if(devices==null)
					devices = playerScenePart.transform.Find("Devices/SteamVR");
				if(devices==null)
					return null;
				else
					return devices.GetComponent<XdeCalibrationTool>();
			}
			else
			{
				return devicesRoot;
			}
		}

		//-----------------------------------------
		public void OnScrollPlayerIdUp()
		{
			bool changed = false;
			// Moves up only while a higher player index exists, and refreshes the panels only on
			// an actual change.
			if(m_playerId+1<m_playerController.PlayerCount)
			{
				m_playerId++;
				m_playerIdTxt.text = (m_playerId+1).ToString();
				changed = true;
			}
			if(changed)
				RefreshPanels();
		}

		//-----------------------------------------
		public void OnScrollPlayerIdDown()
		{
			bool changed = false;
			// Stops at player 0.
			if(m_playerId>0)
			{
				m_playerId--;
				m_playerIdTxt.text = (m_playerId+1).ToString();
				changed = true;
			}
			if(changed)
				RefreshPanels();
		}

		//-----------------------------------------
		public void OnSetCalibToolMode()
		{
			var calibTool = GetCalibrationTool(m_playerId);
			if(calibTool==null)
				return ;

			// The dropdown index is cast straight to CalibrationMode; the refresh then swaps the
			// points and frame panels.
			calibTool.mode = (XdeCalibrationTool.CalibrationMode)m_calibMode.value;
			RefreshCalibrationToolPanel();
		}

		//-----------------------------------------
		public void OnSetWorldNodeToCurrentTarget()
		{
			var calibTool = GetCalibrationTool(m_playerId);
			if(calibTool==null)
				return ;

			// Takes whatever ObjectManager currently targets; a null target then shows as NA.
			calibTool.worldNode = m_objectManager.CurrentTarget;
			RefreshCalibrationToolPanel();
		}

		//-----------------------------------------
		public void OnTiltWorldNode()
		{
			var calibTool = GetCalibrationTool(m_playerId);
			if(calibTool==null)
				return ;

			// Hands the tool's world node to TiltTarget with the manager's SecondaryTargetColor;
			// there is no refresh because nothing on the tool changes.
			m_objectManager.TiltTarget(calibTool.worldNode, m_objectManager.SecondaryTargetColor);
		}

		public void OnSetWorldNodeToCurrentTarget(int p_worldNodeId)
		{
			var calibTool = GetCalibrationTool(m_playerId);
			if(calibTool==null)
				return ;

			// p_worldNodeId indexes worldNodes directly; the refresh shows only slots 0 to 2.
			calibTool.worldNodes[p_worldNodeId] = m_objectManager.CurrentTarget;
			RefreshCalibrationToolPanel();
		}

		//-----------------------------------------
		public void OnTiltWorldNode(int p_worldNodeId)
		{
			var calibTool = GetCalibrationTool(m_playerId);
			if(calibTool==null)
				return ;

			m_objectManager.TiltTarget(calibTool.worldNodes[p_worldNodeId], m_objectManager.SecondaryTargetColor);
		}

		//-----------------------------------------
		public void OnResetCalibrationTool()
		{
			var calibTool = GetCalibrationTool(m_playerId);
			if(calibTool==null)
				return ;

			// These tool actions call no refresh here, so the point id label changes only when the
			// tool raises CalibrationPoint.
			calibTool.ResetCalibrationPoints();
		}

		//-----------------------------------------
		public void OnNewCalibrationPoint()
		{
			var calibTool = GetCalibrationTool(m_playerId);
			if(calibTool==null)
				return ;

			calibTool.NewCalibrationPoint();
		}

		//-----------------------------------------
		public void OnCalibrate()
		{
			var calibTool = GetCalibrationTool(m_playerId);
			if(calibTool==null)
				return ;

			calibTool.Calibrate();
		}

		//-----------------------------------------
		public void OnFileBrowse()
		{
			var calibTool = GetCalibrationTool(m_playerId);
			if(calibTool==null)
				return ;

			calibTool.ImportCalibration();
		}

		//-----------------------------------------
		public void OnSaveCalibration()
		{
			var calibTool = GetCalibrationTool(m_playerId);
			if(calibTool==null)
				return ;

			calibTool.ExportCalibration();
		}

		//-----------------------------------------
		public void OnLoadCalibration()
		{
			var calibTool = GetCalibrationTool(m_playerId);
			if(calibTool==null)
				return ;

			calibTool.ImportCalibration();
		}

		//-----------------------------------------
		public void OnSelectModel()
		{
			var calibTool = GetCalibrationTool(m_playerId);
			// Sets the model to the current target and updates only the model label.
			calibTool.model = m_objectManager.CurrentTarget;
			m_modelText.text = calibTool?.model!=null ? calibTool.model.name : "";
		}

		//-----------------------------------------
		public void OnShowModel()
		{
			GetCalibrationTool(m_playerId)?.ShowModel(true);
		}

		//-----------------------------------------
		public void OnHideModel()
		{
			GetCalibrationTool(m_playerId)?.ShowModel(false);
		}

		//-----------------------------------------
		public void OnEnableCalibrationTool()
		{
			// With no tool the null-conditional call does nothing, and the refresh then shows the
			// none panel.
			GetCalibrationTool(m_playerId)?.EnableCalibration(true);
			RefreshCalibrationToolPanel();
		}

		//-----------------------------------------
		public void OnDisableCalibrationTool()
		{
			GetCalibrationTool(m_playerId)?.EnableCalibration(false);
			RefreshCalibrationToolPanel();
		}
	}
}
