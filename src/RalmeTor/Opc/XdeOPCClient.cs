/*
 * A behaviour holding the OPC client settings that UCOPCClient.Configure reads. Zenject injects a
 * UCOPCClient, the Register injection method hands this behaviour to it, and ConnectAsync
 * delegates to that component.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using Zenject;
using RalmeTor.Core.Component;
using RalmeTor.Opc.Component;
using static RalmeTor.Core.XdeBehaviour;

namespace RalmeTor.Opc {

[AddComponentMenu("XDE/Network/Xde OPC Client")]
public class XdeOPCClient :  XdeBehaviour {
  [TooltipAttribute("server address")]
  public string endpoint = "opc.tcp://localhost:4840";
  [TooltipAttribute("refresh period (ms)")]
  public int period = 100;

  [Inject]
  UCOPCClient m_component;
  public UCOPCClient Component {
    get { return m_component;  }
  }

  public override IUnityComponent UnityComponent {
    get { return m_component;  }
  }

  public bool verbose = false;

  /// <summary>
  /// This runs after field injection, so m_component is already set. A behaviour that is disabled
  /// in the hierarchy is never registered.
  /// </summary>
  [InjectAttribute]
  void Register() {
    if(XdeBehaviour.EnabledInHierarchy(this))
      m_component.RegisterBehaviour(this);
  }

  [Header("Optional DEBUG server")]
  public bool enableServer = false;
  public int serverPort = 4840;

  public async Task<bool> ConnectAsync(String endpoint) {
    // Returns false instead of throwing when nothing has been injected.
    return m_component != null && await m_component.ConnectAsync(endpoint);
  }

}

} // namespace RalmeTor.Opc
