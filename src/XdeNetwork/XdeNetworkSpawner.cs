/*
 * Instantiates prefab as a child of this object, at Awake or on a Spawn call, when this client's
 * role or id matches filter under the chosen rule.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using RalmeTor.Core;

namespace XdeNetwork
{

[AddComponentMenu("XDE/Network/Xde Network Spawner")]
public class XdeNetworkSpawner : MonoBehaviour {

  public enum Mode {
    ONLY_THIS_ID,
    ALL_BUT_THIS_ID,
    ONLY_THIS_ROLE,
    ALL_BUT_THIS_ROLE
  };

  [FormerlySerializedAs("mode")]
  public Mode rule = Mode.ONLY_THIS_ROLE;

  [FormerlySerializedAs("role")]
  public string filter = "";

  public bool spawnAtAwake = true;

  public GameObject prefab;

  public void Spawn() {
    // Always starts from a fresh ClientConfig and relies on an XdeLobby, when present, to supply
    // the real role and id.
    ClientConfig cfg = new ClientConfig();
    var lobby = FindObjectOfType<XdeLobby>();
    if(lobby != null)
      lobby.FillDescription(cfg.desc);
    // With an empty filter, ALL_BUT_* rules still spawn unless the role or id itself is empty.
    var isOwner = cfg.desc.role == filter;
    var isPeer  = cfg.desc.id == filter;
    // Inverse of the XdeNetworkCuller rule test: a match spawns the prefab as a child instead of
    // removing anything.
    if(rule == Mode.ONLY_THIS_ROLE && isOwner || rule == Mode.ALL_BUT_THIS_ROLE && !isOwner ||
       rule == Mode.ONLY_THIS_ID && isPeer ||   rule == Mode.ALL_BUT_THIS_ID && !isPeer) 
    {
      if(prefab != null) {
        var instance = Object.Instantiate(prefab);
        instance.transform.parent = transform;
      }
    }
  }

  void Awake() {
    if(spawnAtAwake)
      Spawn();
  }

}

}
