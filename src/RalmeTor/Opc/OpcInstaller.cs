/*
 * A Zenject installer that adds the OPC plugin to XdeClient's base plugins and binds both OPC
 * unity components.
 */
using UnityEngine;
using RalmeTor.Core;
using Zenject;
using static RalmeTor.Core.XdeBehaviour;
using RalmeTor.Opc.Component;

namespace RalmeTor.Opc {
[AddComponentMenu("XDE/Opc/Xde Opc Installer")]
public class OpcInstaller : MonoInstaller {

  public override void InstallBindings() {
    xde.client.XdeClient.AddBasePlugin(xde.client.opc.PluginFactory.pluginName);

    // AsTransient gives each injecting behaviour its own component instance.
    Container.Bind<UCOPCClient>().AsTransient();
    Container.Bind<UCOPCId>().AsTransient();
  }
}

} // namespace RalmeTor.Opc
