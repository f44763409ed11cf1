/*
 * Adds the ergo plugin to the XDE client and binds the Moticon manager and the posture components
 * in the Zenject container.
 */
using UnityEngine;
using xde.client;
using xde.client.ergo;
using RalmeTor.Ergo.Component;
using RalmeTor.Ergo.Device;
using Zenject;

namespace RalmeTor.Ergo
{
    [AddComponentMenu("XDE/Ergo/Xde Ergo Installer")]
    public class ErgoInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            XdeClient.AddBasePlugin(PluginFactory.pluginName);

            // With AsSingle, all three bindings resolve to one shared MoticonManager, so
            // Initialize and Tick run on the same instance that soles register with.
            Container.Bind<MoticonManager>().AsSingle();
            Container.Bind<IInitializable>().To<MoticonManager>().AsSingle();
            Container.Bind<ITickable>().To<MoticonManager>().AsSingle();

            //We add new Sxsm Components
            Container.Bind<UCPosture>().AsTransient();
            Container.Bind<UCPostureExporter>().AsTransient();
        }
    }
}
