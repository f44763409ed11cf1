/*
 * Lets a primary client manage replica machines through RemoteCommand: launching, copying files
 * to, replacing files on, and killing the replica application. The replica list, daemon port and
 * folders come from NetworkSettings, which the injected Init loads, so injection must run before
 * these methods. Each public action returns at once on a replica and skips inactive entries, and
 * the Slaves methods are obsolete aliases.
 */
using System;
using UnityEngine;
using Zenject;

namespace XdeNetwork
{

[AddComponentMenu("XDE/Network/Xde Network")]
public class XdeNetwork : MonoBehaviour {

  [Inject] private ClientConfig m_config;
  private NetworkSettings m_settings = null;

  [Inject]
  private void Init() {
    m_settings = NetworkSettings.getNetworkSettings();
  }

  private ConnectionSettings GetReplicaConnection() {
    // The settings connection wins when present; otherwise the injected client description's
    // connection is used.
    if(m_settings.connection != null)
      return m_settings.connection;
    return m_config.desc.connection;
  }

  [Obsolete("use StartReplicas")]
  public void StartSlaves(bool windowed) { StartReplicas(windowed); }
  public void StartReplicas(bool windowed) {
    if(m_config.isReplica) // Only a primary can start replicas
      return;
    for(int i = 0; i < m_settings.replicas.Count; ++i) {
      var replica = m_settings.replicas[i];
      // An empty appname falls back to the client's own app name.
      var appName = replica.appname.Length>0? replica.appname : m_config.desc.appName;
      var connection = GetReplicaConnection();
      // The connection is resolved on every pass but only used for active replicas, and the
      // windowed flag is passed on inverted.
      if(replica.active)
        RemoteCommand.RemoteLaunch(replica, m_settings.daemon_port, appName, m_settings.app_folder, connection.serverAddress, connection.serverPort, !windowed);
    }
  }

  // Utils

  [Obsolete("use CopyReplicas")]
  public void CopySlaves() { CopyReplicas(); }
  public void CopyReplicas() {
    if(m_config.isReplica) // Only a primary can call CopyReplicas
      return;
    for(int i = 0; i < m_settings.replicas.Count; ++i) {
      var replica = m_settings.replicas[i];
      // CopyReplicas and ReplaceReplicas differ only in the last RemoteCopy argument, false here
      // and true in ReplaceReplicas.
      if(replica.active)
        RemoteCommand.RemoteCopy(replica.address, m_settings.daemon_port, m_settings.app_folder, m_settings.shared_folder_path, false);
    }
  }

  [Obsolete("use ReplaceReplicas")]
  public void ReplaceSlaves() { ReplaceReplicas(); }
  public void ReplaceReplicas() {
    if(m_config.isReplica) // Only a primary can call ReplaceReplicas
      return;
    for(int i = 0; i < m_settings.replicas.Count; ++i) {
      var replica = m_settings.replicas[i];
      if(replica.active)
        RemoteCommand.RemoteCopy(replica.address, m_settings.daemon_port, m_settings.app_folder, m_settings.shared_folder_path, true);
    }
  }

  [Obsolete("use KillReplicas")]
  public void KillSlaves() { KillReplicas(); }
  public void KillReplicas() {
    if(m_config.isReplica) // Only a primary can kill replicas
      return;
    for(int i = 0; i < m_settings.replicas.Count; ++i) {
      var replica = m_settings.replicas[i];
      var appName = replica.appname.Length>0? replica.appname : m_config.desc.appName;
      if(replica.active)
        RemoteCommand.RemoteKill(replica.address, m_settings.daemon_port, appName);
    }
  }

}

}
