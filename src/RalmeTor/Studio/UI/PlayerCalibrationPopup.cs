/*
 * Drives a popup that shows and edits the calibration tool of one selected player at a time. Awake
 * resolves every panel and widget by child path once. OnEnable subscribes to each existing tool's
 * CalibrationPoint event, then RefreshPanels clamps the selected index and toggles panels from the
 * tool's mode and the application mode. Each button handler looks the tool up again through
 * GetCalibrationTool and changes it or calls into it. Handlers that change what the panel shows
 * re-run the refresh so the widgets mirror the tool's fields. The selected index playerId is the
 * state shared between the handlers.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalmeTor.Studio.UI
{
	using RalmeTor.Core.Utils;
	
	public class PlayerCalibrationPopup : Popup
	{
		/// <summary>
		/// Labels for the three-point mode, filled in Awake in the order WorldNodeName1 to
		/// WorldNodeName3, so index i matches calib.worldNodes[i].
		/// </summary>
		private List<Text> worldNodeNames = new List<Text>();

		private PlayerManager playerManager;
		private ObjectManager objectManager;
		
		private GameObject titlePanel;
		private GameObject nonePanel;
		private GameObject validPanel;
		private GameObject modePanel;
		private GameObject calibPointsPanel;
		private GameObject calibPointsPrepaPanel;
		private GameObject calibPointsSimuPanel;
		private GameObject calibFramePanel;
		private GameObject calibFramePrepaPanel;
		private GameObject calibFrameSimuPanel;
		private GameObject modelSelectPanel;
		private GameObject modelShowHidePanel;

		private Text modelText;
		private Text worldNodeName;
		private Text calibPointId;
		private Dropdown calibMode;
		private Transform calibEnableButton;
		private Transform calibDisableButton;
		private InputField calibFile;
		private Text playerIdTxt;

		/// <summary>
		/// Zero-based index of the player being edited. The title shows it plus one, and
		/// RefreshPlayerPanel pulls it down to PlayerCount - 1 when players are removed.
		/// </summary>
		private int playerId = 0;
			
		/// <summary>
		/// Looks up widgets by fixed child names. A missing child makes transform.Find return null,
		/// and the following .gameObject or GetComponent call then throws, so the prefab hierarchy
		/// must match these paths. The enable and disable buttons are kept as Transform without
		/// being dereferenced here, and the refresh checks them for null.
		/// </summary>
		private void Awake()
		{
			playerManager = FindObjectOfType<PlayerManager>();
			objectManager = FindObjectOfType<ObjectManager>();

			titlePanel = transform.Find("PlayerTitle").gameObject;
			nonePanel = transform.Find("None").gameObject;
			validPanel = transform.Find("Valid").gameObject;
			modePanel = validPanel.transform.Find("ModePanel").gameObject;
			calibPointsPanel = validPanel.transform.Find("Points").gameObject;
			calibPointsPrepaPanel = calibPointsPanel.transform.Find("Prepa").gameObject;
			calibPointsSimuPanel = calibPointsPanel.transform.Find("Simu").gameObject;
			calibFramePanel = validPanel.transform.Find("Frame").gameObject;
			calibFramePrepaPanel = calibFramePanel.transform.Find("Prepa").gameObject;
			calibFrameSimuPanel = calibFramePanel.transform.Find("Simu").gameObject;
			calibMode = modePanel.transform.Find("Mode").GetComponent<Dropdown>();

			calibEnableButton = validPanel.transform.Find("EnableButton");
			calibDisableButton = validPanel.transform.Find("DisableButton");
			
			worldNodeName = calibFramePrepaPanel.transform.Find("WorldNodeName").gameObject.GetComponentInChildren<Text>();
			for (int i = 0; i < 3; i++)
			{
				worldNodeNames.Add(calibPointsPrepaPanel.transform.Find("WorldNodeName" + (i+1).ToString()).gameObject.GetComponentInChildren<Text>());
			}

			calibPointId = calibPointsSimuPanel.transform.Find("CalibPointId").gameObject.GetComponentInChildren<Text>();
			calibFile = validPanel.transform.Find("FileName").GetComponent<InputField>();
			// Starts empty until a refresh copies calib.calibFile in.
			calibFile.text = "";

			modelSelectPanel = validPanel.transform.Find("Model").Find("Select").gameObject;
			modelShowHidePanel = validPanel.transform.Find("Model").Find("ShowHide").gameObject;
			modelText = modelSelectPanel.transform.Find("TargetName").GetComponentInChildren<Text>();
			
			playerIdTxt = titlePanel.transform.Find("PlayerId").GetComponent<Text>();
		}
		
		/// <summary>
		/// Subscribes only to the tools that exist at this moment. Players created while the popup
		/// is open are picked up on the next enable.
		/// </summary>
		private void OnEnable()
		{
			for (int i = 0; i < playerManager.PlayerCount; i++)
			{
				XdeCalibrationTool calib = GetCalibrationTool(i);
				if (calib != null)
				{
					calib.CalibrationPoint += RefreshCalibrationPointId;
				}
			}
			
			RefreshPanels();
		}

		private void OnDisable()
		{
			// Walks the same index range as OnEnable so the handler does not stay attached to the
			// tools after the popup closes.
			for (int i = 0; i < playerManager.PlayerCount; i++)
			{
				XdeCalibrationTool calib = GetCalibrationTool(i);
				if (calib != null)
				{
					calib.CalibrationPoint -= RefreshCalibrationPointId;
				}
			}
		}
		
		/// <summary>
		/// The player part runs first because RefreshPlayerPanel may clamp playerId, and the tool
		/// part reads it.
		/// </summary>
		private void RefreshPanels()
		{
			RefreshPlayerPanel();
			RefreshCalibrationToolPanel();
		}

		private void RefreshPlayerPanel()
		{
			int playerCount = playerManager.PlayerCount;
			// Example: with playerId 3 and only two players left, playerId becomes 1 and the title
			// shows 2.
			playerId = Mathf.Min(playerId, playerCount-1);
			playerIdTxt.text = (playerId+1).ToString();
		}

		/// <summary>
		/// Shows the None panel when the selected player has no tool; otherwise it fills the Valid
		/// panel from the tool's fields. calib.mode picks the Points or Frame sub-panel, and the
		/// application mode picks the Prepa or Simu part inside each.
		/// </summary>
		private void RefreshCalibrationToolPanel()
		{
			XdeCalibrationTool calib = GetCalibrationTool(playerId);

			nonePanel.SetActive(calib == null);
			validPanel.SetActive(calib != null);

			if (calib == null)
				return;
			
			// Casts the enum to a dropdown index, so the dropdown's option order must follow the
			// order of CalibrationMode. OnSetCalibToolMode casts back the same way.
			calibMode.value = (int)calib.mode;

			if (calibEnableButton != null)
				calibEnableButton.gameObject.SetActive(!calib.IsEnabled);
			if (calibDisableButton != null)
				calibDisableButton.gameObject.SetActive(calib.IsEnabled);

			calibFile.text = calib.calibFile;
			
			// The mode dropdown is shown only in preparation mode and is hidden in every other
			// application mode.
			modePanel.SetActive(ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.PREPARATION);
			calibPointsPanel.SetActive(calib.mode == XdeCalibrationTool.CalibrationMode.THREE_POINTS);
			calibFramePanel.SetActive(calib.mode == XdeCalibrationTool.CalibrationMode.FRAME);
			calibPointsPrepaPanel.SetActive(ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.PREPARATION);
			calibPointsSimuPanel.SetActive(ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.SIMULATION);
			calibFramePrepaPanel.SetActive(ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.PREPARATION);
			calibFrameSimuPanel.SetActive(ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.SIMULATION);

			// NA marks a world node that is not set.
			worldNodeName.text = calib.worldNode == null ? "NA" : calib.worldNode.name;
			// Reads indices 0 to 2 of calib.worldNodes, so that collection needs at least three
			// entries.
			for (int i = 0; i < 3; i++)
			{
				if (calib.worldNodes[i] == null)
					worldNodeNames[i].text = "NA";
				else
					worldNodeNames[i].text = calib.worldNodes[i].name;
			}
			// Sets the point id text directly, since the event updates it only when the tool
			// raises CalibrationPoint.
			RefreshCalibrationPointId(calib.CalibrationPointId);

			modelSelectPanel.SetActive(ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.PREPARATION);
			modelShowHidePanel.SetActive(ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.SIMULATION);
			// Shows an empty label when no model is assigned.
			modelText.text = calib?.model != null ? calib.model.name : "";
		}

		/// <summary>
		/// Also serves as the CalibrationPoint handler, so it receives the id the tool raises.
		/// Invariant formatting keeps the text the same under any system locale.
		/// </summary>
		private void RefreshCalibrationPointId(int id)
		{
			calibPointId.text = id.ToString(CultureInfo.InvariantCulture.NumberFormat);
		}

		/// <summary>
		/// Returns null when the player slot is not created. GetComponentInChildren searches the
		/// player and its active children only, so a tool on an inactive node is found only through
		/// the fallback paths. These are tried in the order shown, and the first path that exists
		/// is used even if it carries no tool.
		/// </summary>
		private XdeCalibrationTool GetCalibrationTool(int id)
		{
			if (!playerManager.PlayerIsCreated(id))
				return null;

			XdeCalibrationTool calib = playerManager.Player(id).GetComponentInChildren<XdeCalibrationTool>();
			if (calib == null)
			{
				Transform devices = playerManager.Player(id).transform.Find("Devices/HTCVive");
				if (devices == null)
					devices = playerManager.Player(id).transform.Find("Devices/SteamVR");
				if (devices == null)
					devices = playerManager.Player(id).transform.Find("Devices/OpenVR");
				
				return devices?.GetComponent<XdeCalibrationTool>();
			}
			return calib;
		}

		/// <summary>
		/// Moves to the next index and stops at PlayerCount - 1. Example: with 3 players and
		/// playerId 2, nothing happens.
		/// </summary>
		public void OnScrollPlayerIdUp()
		{
			if (playerId+1 < playerManager.PlayerCount)
			{
				playerId++;
				playerIdTxt.text = (playerId+1).ToString();
				RefreshPanels();
			}
		}

		/// <summary>
		/// Moves to the previous index and stops at 0.
		/// </summary>
		public void OnScrollPlayerIdDown()
		{
			if (playerId > 0)
			{
				playerId--;
				playerIdTxt.text = (playerId+1).ToString();
				RefreshPanels();
			}
		}
		
		/// <summary>
		/// Reads the dropdown index back into the enum, then refreshes so the Points or Frame panel
		/// matches the new mode.
		/// </summary>
		public void OnSetCalibToolMode()
		{
			XdeCalibrationTool calib = GetCalibrationTool(playerId);
			if (calib == null)
				return;
			calib.mode = (XdeCalibrationTool.CalibrationMode)calibMode.value;
			RefreshCalibrationToolPanel();
		}

		/// <summary>
		/// Frame-mode node: the current ObjectManager target becomes calib.worldNode, and its name
		/// then appears in the Prepa label.
		/// </summary>
		public void OnSetWorldNodeToCurrentTarget()
		{
			XdeCalibrationTool calib = GetCalibrationTool(playerId);
			if (calib == null)
				return;
			calib.worldNode = objectManager.CurrentTarget;
			RefreshCalibrationToolPanel();
		}

		/// <summary>
		/// Passes the stored node to ObjectManager.TiltTarget with the secondary colour. No refresh
		/// is needed because no field changes.
		/// </summary>
		public void OnTiltWorldNode()
		{
			XdeCalibrationTool calib = GetCalibrationTool(playerId);
			if (calib == null)
				return;
			objectManager.TiltTarget(calib.worldNode, objectManager.SecondaryTargetColor);
		}
		
		/// <summary>
		/// Three-point overload. worldNodeId indexes calib.worldNodes and must be 0 to 2 to match
		/// the labels.
		/// </summary>
		public void OnSetWorldNodeToCurrentTarget(int worldNodeId)
		{
			XdeCalibrationTool calib = GetCalibrationTool(playerId);
			if (calib == null)
				return;
			calib.worldNodes[worldNodeId] = objectManager.CurrentTarget;
			RefreshCalibrationToolPanel();
		}

		public void OnTiltWorldNode(int worldNodeId)
		{
			XdeCalibrationTool calib = GetCalibrationTool(playerId);
			if (calib == null)
				return;
			objectManager.TiltTarget(calib.worldNodes[worldNodeId], objectManager.SecondaryTargetColor);
		}
		
		public void OnResetCalibrationTool()
		{
			XdeCalibrationTool calib = GetCalibrationTool(playerId);
			if (calib == null)
				return;
			calib.ResetCalibrationPoints();
		}

		public void OnNewCalibrationPoint()
		{
			XdeCalibrationTool calib = GetCalibrationTool(playerId);
			if (calib == null)
				return;
			
			calib.NewCalibrationPoint();
		}
		
		public void OnCalibrate()
		{
			XdeCalibrationTool calib = GetCalibrationTool(playerId);
			if (calib == null)
				return;
			
			calib.Calibrate();
		}
		
		/// <summary>
		/// BrowseCalibFile writes the chosen path into calib.calibFile, and the text field is then
		/// copied from it, so a cancelled dialog leaves the old path shown.
		/// </summary>
		public void OnFileBrowse()
		{
			XdeCalibrationTool calib = GetCalibrationTool(playerId);
			if (calib == null)
				return;
			
			BrowseCalibFile(false);
			calibFile.text = calib.calibFile;
		}
		
		public void OnSaveCalibration()
		{
		    XdeCalibrationTool calib = GetCalibrationTool(playerId);
			if (calib == null)
				return;

			calib.ExportCalibration();
		}

		public void OnLoadCalibration()
		{
			XdeCalibrationTool calib = GetCalibrationTool(playerId);
			if (calib == null)
				return;
			
			calib.ImportCalibration();
		}

		/// <summary>
		/// Stores the current target as the tool's model and updates only the name label, without a
		/// full refresh.
		/// </summary>
		public void OnSelectModel()
		{
			XdeCalibrationTool calib = GetCalibrationTool(playerId);
			calib.model = objectManager.CurrentTarget;
			modelText.text = calib?.model != null ? calib.model.name : "";
		}
		
		public void OnShowModel()
		{
			GetCalibrationTool(playerId)?.ShowModel(true);
		}

		public void OnHideModel()
		{
			GetCalibrationTool(playerId)?.ShowModel(false);
		}
		
		/// <summary>
		/// The refresh swaps the enable and disable buttons to match IsEnabled.
		/// </summary>
		public void OnEnableCalibrationTool()
		{
			GetCalibrationTool(playerId)?.EnableCalibration(true);
			RefreshCalibrationToolPanel();
		}
		
		public void OnDisableCalibrationTool()
		{
			GetCalibrationTool(playerId)?.EnableCalibration(false);
			RefreshCalibrationToolPanel();
		}
		
		/// <summary>
		/// Opens a modal Windows Forms dialog that blocks until it closes. It starts in the folder
		/// of the current calibFile, or in the Unity data path when none is set. With
		/// checkFileExists false, a name that does not exist yet is accepted, which is how
		/// OnFileBrowse calls it.
		/// </summary>
		public void BrowseCalibFile(bool checkFileExists)
		{
		    XdeCalibrationTool calib = GetCalibrationTool(playerId);

			OpenFileDialog openFileDialog = new OpenFileDialog();
			
			openFileDialog.AutoUpgradeEnabled = false;
			openFileDialog.RestoreDirectory = true;
			openFileDialog.CheckFileExists = checkFileExists;
			
			if (string.IsNullOrEmpty(calib.calibFile))
				openFileDialog.InitialDirectory = UnityEngine.Application.dataPath;
			else
				openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(calib.calibFile);
			// Filter string in description|pattern form, limiting the list to .xml files.
			openFileDialog.Filter = "Calibration files (*.xml)|*.xml";

			if (openFileDialog.ShowDialog() == DialogResult.OK)
				calib.calibFile = openFileDialog.FileName;
		}
	}
}
