/*
 * A behaviour describing one OPC node id, given as a namespace uri or index plus a string or
 * numeric id, together with the client and variable it ties together. Zenject injects a UCOPCId,
 * and Register passes this behaviour to it for configuration.
 */
using UnityEngine;
using UnityEngine.Serialization;
using RalmeTor.Core;
using Zenject;
using RalmeTor.Core.Component;
using RalmeTor.Opc.Component;
using static RalmeTor.Core.XdeBehaviour;
using xde_types.opc;

namespace RalmeTor.Opc {
[AddComponentMenu("XDE/Network/Xde OPC Id")]
public class XdeOPCId : XdeBehaviour {

  [Inject]
  UCOPCId m_component;
  public UCOPCId Component {
    get { return m_component; }
  }

  public override IUnityComponent UnityComponent {
    get { return m_component; }
  }

  [TooltipAttribute("OPC namespace uri")]
  public string nsUri = "";

  [TooltipAttribute("OPC namespace idx, used if namespace uri is empty")]
  [FormerlySerializedAs("ns")]
  public int nsIdx = 1;

  [TooltipAttribute("OPC string id")]
  public string stringId = "";

  [TooltipAttribute("OPC client")]
  public XdeOPCClient opcClient;

  public XdeVariable variable;

  [TooltipAttribute("Id type")]
  public opc_id_type type;

  [TooltipAttribute("OPC numeric id")]
  public int numericId;

  [InjectAttribute]
  void Register() {
    if(XdeBehaviour.EnabledInHierarchy(this))
      m_component.RegisterBehaviour(this);
  }

  /// <summary>
  /// Unity calls Reset when the component is added or reset in the editor. It fills opcClient from
  /// this object or its parents, and variable from this object only, overwriting any earlier
  /// assignment.
  /// </summary>
  public void Reset() {
    opcClient      = GetComponentInParent<XdeOPCClient>();
    variable       = GetComponent<XdeVariable>();
  }
}

} // namespace RalmeTor.Opc
