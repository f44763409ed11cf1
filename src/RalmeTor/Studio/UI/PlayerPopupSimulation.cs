/*
 * Shows runtime controls for up to five players: skin visibility and attach or detach. Widgets are
 * cached per slot in Awake. RefreshPlayerPanels runs on enable and on every PlayerChanged event,
 * showing slots below PlayerCount and hiding the rest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RalmeTor.Studio.UI
{
	using RalmeTor.Core;

	public class PlayerPopupSimulation : Popup
	{
		private List<GameObject> playerPanels = new List<GameObject>();
		private List<GameObject> humanPanels = new List<GameObject>();
		private List<Toggle> showSkin = new List<Toggle>();
		private List<GameObject> attachButtons = new List<GameObject>();
		private List<GameObject> detachButtons = new List<GameObject>();
		
		private int numPlayers = 5; 
		
		private PlayerManager playerManager;

		private void Awake()
		{
			playerManager = FindObjectOfType<PlayerManager>();
			
			for (int i = 0; i < numPlayers; i++)
			{
				playerPanels.Add(transform.Find("Player" + (i+1).ToString()).gameObject);
				humanPanels.Add(playerPanels[i].transform.Find("Human").gameObject);
				showSkin.Add(humanPanels[i].transform.Find("PlayerSkin").GetComponent<Toggle>());
				attachButtons.Add(humanPanels[i].transform.Find("AttachButton").gameObject);
				detachButtons.Add(humanPanels[i].transform.Find("DetachButton").gameObject);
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
		/// The loop awaits PlayerIsAttached for each shown slot in turn, so later slots update only
		/// after earlier queries finish, and a new refresh can start while an earlier one is still
		/// waiting.
		/// </summary>
		private async void RefreshPlayerPanels()
		{
		    for (int i = 0; i < numPlayers; i++)
		    {
				if (i < playerManager.PlayerCount)
				{
					playerPanels[i].SetActive(true);
					humanPanels[i].SetActive(playerManager.PlayerIsHuman(i));
					showSkin[i].isOn = playerManager.PlayerShowSkin(i);
					
					bool isAttached = await playerManager.PlayerIsAttached(i);
					attachButtons[i].SetActive(!isAttached);
					detachButtons[i].SetActive(isAttached);
				}
				else
				{
					playerPanels[i].SetActive(false);
				}
		    }
		}

		public void OnShowPlayerSkin(int playerId)
		{
			playerManager.ShowPlayerSkin(playerId, showSkin[playerId].isOn);
		}
		
		/// <summary>
		/// Calibrates before attaching when the player has no PlayerAttach component, or when that
		/// component sets calibrateBeforeAttach.
		/// </summary>
		public void OnAttachPlayer(int playerId)
		{
			PlayerAttach pa = playerManager.Player(playerId).GetComponentInChildren<PlayerAttach>();
			if (pa == null || pa.calibrateBeforeAttach)
				playerManager.CalibrateUser(playerId);
			playerManager.AttachUser(playerId);
		}
		
		public void OnDetachPlayer(int playerId)
		{
			playerManager.DetachUser(playerId);
		}
	}
}
