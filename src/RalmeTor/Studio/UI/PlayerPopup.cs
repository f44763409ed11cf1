/*
 * Maintains the setup panels for up to five player slots. Awake caches each slot's widgets
 * (Player1 to Player5) into parallel lists indexed by slot, and fills every type dropdown with
 * PlayerManager's template names. OnEnable subscribes RefreshPlayerPanels to PlayerChanged so the
 * panels follow the changes the manager reports. Handlers receive the slot index, call
 * PlayerManager (several of them asynchronously), and rely on that event or an explicit refresh to
 * update the widgets. The isUpdating flag is shared by the two user-update handlers so that only
 * one of them runs at a time.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using UnityEngine;
using UnityEngine.UI;

namespace RalmeTor.Studio.UI
{
	public class PlayerPopup : Popup
	{
		
		/// <summary>
		/// Parse settings for height and mass. With invariant culture a dot is the decimal
		/// separator whatever the system locale, matching how RefreshPlayerPanels formats these
		/// values.
		/// </summary>
		private NumberStyles numberStyle = NumberStyles.Number;
		private CultureInfo cultureInfo = CultureInfo.InvariantCulture;

		private List<GameObject> playerPanels = new List<GameObject>();
		private List<GameObject> playerNonePanels = new List<GameObject>();
		private List<GameObject> playerValidPanels = new List<GameObject>();
		private List<Dropdown> playerTypes = new List<Dropdown>();
		private List<GameObject> humanPanels = new List<GameObject>();
		private List<GameObject> humanBasicPanels = new List<GameObject>();
		private List<GameObject> humanXmlPanels = new List<GameObject>();
		private List<InputField> playerHeight = new List<InputField>();
		private List<InputField> playerMass = new List<InputField>();
		private List<InputField> playerXmlFile = new List<InputField>();
		private List<Dropdown> playerGeneratorMode = new List<Dropdown>();
		
		/// <summary>
		/// Number of slot panels. Every list and loop here uses it, so the prefab needs children
		/// Player1 to Player5.
		/// </summary>
		private int numPlayers = 5; 
		
		private PlayerManager playerManager;
		private ObjectManager objectManager;
		
		/// <summary>
		/// Set while an async user update is awaited. A second update request during that time
		/// returns at once.
		/// </summary>
		private bool isUpdating = false;
		
		private void Awake()
		{
			playerManager = FindObjectOfType<PlayerManager>();
			objectManager = FindObjectOfType<ObjectManager>();
			
			List<Dropdown.OptionData> playerOptions = new List<Dropdown.OptionData>();
			foreach (string name in playerManager.playerTemplatesNames)
				playerOptions.Add(new Dropdown.OptionData(name));
			
			for (int i = 0; i < numPlayers; i++)
			{
				playerPanels.Add(transform.Find("Player" + (i+1).ToString()).gameObject);
				playerNonePanels.Add(playerPanels[i].transform.Find("PlayerNone").gameObject);
				playerValidPanels.Add(playerPanels[i].transform.Find("PlayerValid").gameObject);
				Dropdown pt = playerValidPanels[i].transform.Find("PlayerType").GetComponent<Dropdown>();
				// Every type dropdown is given the same options list object.
				pt.options = playerOptions;
				playerTypes.Add(pt);
				humanPanels.Add(playerValidPanels[i].transform.Find("Human").gameObject);
				humanBasicPanels.Add(humanPanels[i].transform.Find("Basic").gameObject);
				humanXmlPanels.Add(humanPanels[i].transform.Find("Xml").gameObject);
				playerHeight.Add(humanBasicPanels[i].transform.Find("PlayerHeight").GetComponent<InputField>());
				playerMass.Add(humanBasicPanels[i].transform.Find("PlayerMass").GetComponent<InputField>());
				playerXmlFile.Add(humanXmlPanels[i].transform.Find("FileName").GetComponent<InputField>());
				playerGeneratorMode.Add(humanPanels[i].transform.Find("GeneratorMode").GetComponent<Dropdown>());
			}
		}
		
		private void OnEnable()
		{
			playerManager.PlayerChanged += RefreshPlayerPanels;
			RefreshPlayerPanels();
		}

		private void OnDisable()
		{
			playerManager.PlayerChanged -= RefreshPlayerPanels;
		}
		
		/// <summary>
		/// A slot is hidden unless PlayerIsValid. A valid slot shows its None panel until the
		/// player is created, then the Valid panel filled from the manager. Generator mode 0 shows
		/// the height and mass fields and 2 shows the XML file field; any other value hides both.
		/// </summary>
		private void RefreshPlayerPanels()
		{
		    for (int i = 0; i < numPlayers; i++)
		    {
			    bool isValid = playerManager.PlayerIsValid(i);
				playerPanels[i].SetActive(isValid);
				if (isValid)
				{
					bool isCreated = playerManager.PlayerIsCreated(i);
					playerNonePanels[i].SetActive(!isCreated);
					playerValidPanels[i].SetActive(isCreated);
					if (isCreated)
					{
						playerTypes[i].value = playerManager.PlayerType(i);
						humanPanels[i].SetActive(playerManager.PlayerIsHuman(i));
						int mode = playerManager.GetUserGeneratorMode(i);
						humanBasicPanels[i].SetActive(mode == 0);
						humanXmlPanels[i].SetActive(mode == 2);
						playerGeneratorMode[i].value = mode;
						playerHeight[i].text = playerManager.PlayerHeight(i).ToString(CultureInfo.InvariantCulture.NumberFormat);
						playerMass[i].text = playerManager.PlayerMass(i).ToString(CultureInfo.InvariantCulture.NumberFormat);
						playerXmlFile[i].text = playerManager.GetUserXmlFile(i);
					}
				}
		    }
		}
		
		/// <summary>
		/// Selection waits until creation has finished, since OnSelectPlayer acts only on a created
		/// player.
		/// </summary>
		public async void OnCreatePlayer(int playerId)
		{
			await playerManager.CreatePlayerAsync(playerId);
			OnSelectPlayer(playerId);
		}
		
		/// <summary>
		/// No explicit refresh here; the panels update through PlayerChanged when the manager
		/// raises it.
		/// </summary>
		public async void OnDeletePlayer(int playerId)
		{
			await playerManager.DeletePlayerAsync(playerId);
		}
		
		/// <summary>
		/// Refreshes right away so the basic or XML sub-panel switches with the new mode.
		/// </summary>
		public void OnSetUserGeneratorMode(int playerId)
		{
			playerManager.SetUserGeneratorMode(playerId, playerGeneratorMode[playerId].value);
			RefreshPlayerPanels();
		}
		
		/// <summary>
		/// Both fields must parse before anything is sent. For example, "1.75" and "70" go to
		/// UpdateUserAsync, while an empty height field sends nothing. The refresh then rewrites
		/// both fields from the manager. Any exception is swallowed so that isUpdating is cleared
		/// afterwards.
		/// </summary>
		public async void OnUpdateUserParams(int playerId)
		{
			if (isUpdating)
				return;
			
			try
			{
				isUpdating = true;
				
				float height, mass;
				bool heightOk = float.TryParse(playerHeight[playerId].text, numberStyle, cultureInfo, out height);
				bool massOk = float.TryParse(playerMass[playerId].text, numberStyle, cultureInfo, out mass);

				if (heightOk && massOk)
					await playerManager.UpdateUserAsync(playerId, height, mass);
				
				RefreshPlayerPanels();
			}
			catch
			{
			}
			
			isUpdating = false;
		}

		/// <summary>
		/// Uses the same guard as OnUpdateUserParams and passes the XML path exactly as typed in
		/// the field.
		/// </summary>
		public async void OnUpdateUserParamsXml(int playerId)
		{
			if (isUpdating)
				return;
			
			try
			{
				isUpdating = true;
				
				await playerManager.UpdateUserAsync(playerId, playerXmlFile[playerId].text);
			
				RefreshPlayerPanels();
			}
			catch
			{
			}
			
			isUpdating = false;
		}
		
		/// <summary>
		/// CheckFileExists is true, so only an existing file can be picked. The starting folder
		/// comes from the path already in the field, or from the Unity data path when the field is
		/// empty.
		/// </summary>
		public void OnBrowseXmlFile(int playerId)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			
			openFileDialog.AutoUpgradeEnabled = false;
			openFileDialog.RestoreDirectory = true;
			openFileDialog.CheckFileExists = true;
			if (playerXmlFile[playerId].text.Length == 0)
				openFileDialog.InitialDirectory = UnityEngine.Application.dataPath;
			else
				openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(playerXmlFile[playerId].text);
			openFileDialog.Filter = "XML files (*.xml) | *.xml";

			if (openFileDialog.ShowDialog() == DialogResult.OK)
				playerXmlFile[playerId].text = openFileDialog.FileName;            
		}

		/// <summary>
		/// A caption of HUMAN is refused: a warning is logged and the dropdown is set back to the
		/// player's current type. Otherwise the switch is awaited, and the player is selected only
		/// when it reports success.
		/// </summary>
		public async void OnSwitchPlayerType(int playerId)
		{
			if (playerTypes[playerId].captionText.text == "HUMAN")
			{
				Debug.LogWarning("Human type cannot be selected since the xde_human plugin is not properly installed.");
				playerTypes[playerId].value = playerManager.PlayerType(playerId);
			}
			else
			{
				bool success = await playerManager.SwitchPlayerTypeAsync(playerId, playerTypes[playerId].value);
				if (success)
					OnSelectPlayer(playerId);
			}
		}
		
		/// <summary>
		/// Selects the player's root transform as the ObjectManager target, but only for a created
		/// player.
		/// </summary>
		public void OnSelectPlayer(int playerId)
		{
			if (playerManager.PlayerIsCreated(playerId))
				objectManager.SelectTarget(playerManager.Player(playerId).transform);
		}
	}
}
