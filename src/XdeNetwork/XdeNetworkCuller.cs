/*
 * Destroys this GameObject, or one chosen component, at Awake or on a Cull call, depending on
 * whether this client's role or id matches filter under the chosen rule. The description comes
 * from the injected ClientConfig, or a fresh one, and an XdeLobby overwrites it when one exists.
 * Objects carrying XdeBehaviour are refused with a warning.
 */
using UnityEngine.Serialization;
using UnityEngine;
using Zenject;
using RalmeTor.Core;

namespace XdeNetwork
{
[AddComponentMenu("XDE/Network/Xde Network Culler")]
public class XdeNetworkCuller : MonoBehaviour {

  [Inject] private ClientConfig m_config;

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

  public bool cullAtAwake = true;

  public Component targetComponent;

  void Awake() {
    if(cullAtAwake)
      Cull();
  }

  public void Cull() {
    // A blank filter disables culling for every rule.
    if(string.IsNullOrWhiteSpace(filter))
      return;
    ClientConfig cfg = m_config==null? new ClientConfig() : m_config;
    var lobby = FindObjectOfType<XdeLobby>();
    if(lobby != null)
      lobby.FillDescription(cfg.desc);
    var isOwner = cfg.desc.role == filter;
    var isPeer  = cfg.desc.id == filter;
    // Culls when the match fails for ONLY_* rules or succeeds for ALL_BUT_* rules; e.g.
    // ONLY_THIS_ROLE, filter "viewer", role "operator" gives isOwner false, so the object is
    // culled.
    if(rule == Mode.ONLY_THIS_ROLE && !isOwner || rule == Mode.ALL_BUT_THIS_ROLE && isOwner ||
       rule == Mode.ONLY_THIS_ID && !isPeer ||   rule == Mode.ALL_BUT_THIS_ID && isPeer) 
    {
      if(targetComponent == null) { // cull the actual GameObject
        // GetComponentsInChildren includes this object itself, so any XdeBehaviour here or below
        // blocks the destroy.
        var behaviours = gameObject.GetComponentsInChildren<XdeBehaviour>();
        if(behaviours.Length > 0) {
          Debug.LogWarning("Culling a GameObject with XdeBehaviours is not authorized. "+
                           "(found "+behaviours.Length+" XdeBehaviours under Object "+gameObject.name+")");
          return;
        }
        Destroy(gameObject);
      }
      else { // cull the targeted component
        if(targetComponent as XdeBehaviour != null) {
          Debug.LogWarning("Culling a XdeBehaviour is not authorized. "+
                           "("+targetComponent.GetType()+" component"+" on Object "+targetComponent.name+")");
          return;
        }
        Destroy(targetComponent);
      }
    }
  }

}

}
