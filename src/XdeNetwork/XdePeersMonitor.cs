/*
 * Mirrors the XSM client's peer lists into read-only inspector arrays, polling from Update at most
 * once per refreshDelay seconds. Init subscribes to the server connection event to set
 * isConnected, and RefreshPeersList replaces the arrays and raises OnPeersChanged only when the
 * peer data version changes.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using RalmeTor.Core;

namespace XdeNetwork
{

[AddComponentMenu("XDE/Network/Xde Peers Monitor")]
public class XdePeersMonitor : MonoBehaviour {

  [Inject] private XsmClient m_client;
  [Inject] private ClientConfig m_config;

  [Tooltip("Delay (in s) between list refresh")]
  public int refreshDelay = 1;

  [ReadOnly] public string[] peerList     = new string[] { };
  [ReadOnly] public string[] serverList   = new string[] { };
  [ReadOnly] public string[] deviceList   = new string[] { };
  [ReadOnly] public string[] inactivesList = new string[] { };
  [ReadOnly] public bool isConnected      = false;
  [ReadOnly] [FormerlySerializedAs("isMaster")] public bool isPrimary = false;

  private DateTime lastUpdate   = DateTime.Now;
  /// <summary>
  /// Starts at -1 so the first fetched version counts as a change unless it is itself -1.
  /// </summary>
  private int      peerDataVersion = -1;

  public delegate void PeersChanged();
  public event PeersChanged OnPeersChanged;

  [Inject]
  private void Init() {
    isPrimary = m_config.desc.isPrimary;
    isConnected = false;
    m_client.OnServerConnection += OnServerConnection;
  }

  private System.Threading.Tasks.Task OnServerConnection() {
    isConnected = true;
    return System.Threading.Tasks.Task.FromResult(0);
  }

  public void Update() {
    var now = DateTime.Now;
    // The comparison is strict: with refreshDelay 1, a refresh happens once more than 1 s has
    // passed, and since lastUpdate starts at construction the first refresh also waits one delay.
    if((now - lastUpdate).TotalSeconds > refreshDelay)
    {
      lastUpdate = now;
      RefreshPeersList();
    }
  }

  public void RefreshPeersList() {
    isPrimary = m_config.desc.isPrimary;
    if(m_client?.xsmClient == null)
      return;
    var info = m_client.xsmClient.getPeerData();
    if(info.version != peerDataVersion) {
      peerDataVersion = info.version;
      peerList   = info.clients.ToArray();
      deviceList = info.devices.ToArray();
      serverList = info.servers.ToArray();
      inactivesList = info.inactives.ToArray();
      OnPeersChanged?.Invoke();
    }
  }

}

}
