/*
 * Scene object that survives scene loads and holds this client's description, which
 * FillDescription copies into other descriptions, as XdeNetworkCuller and XdeNetworkSpawner do.
 */
using UnityEngine;

namespace XdeNetwork
{

public class XdeLobby : MonoBehaviour {

  [HideInInspector]
  public ClientDescription desc;

  void Awake() {
    // Keeps the lobby alive across scene loads.
    GameObject.DontDestroyOnLoad(transform.gameObject);
  }

  public void Start() {
  }

  public void Update() {

  }

  public void FillDescription(ClientDescription cdesc) {
    cdesc.id = desc.id;
    cdesc.isPrimary = desc.isPrimary;
    cdesc.role = desc.role;
    // Connection values are copied one by one into cdesc.connection rather than replacing it.
    cdesc.connection.serverAddress = desc.connection.serverAddress;
    cdesc.connection.serverPort = desc.connection.serverPort;
    cdesc.connection.serverRealm = desc.connection.serverRealm;
    cdesc.connection.location = desc.connection.location;
  }

}

}
