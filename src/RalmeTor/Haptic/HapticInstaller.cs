/*
 * Zenject installer that adds the haptic base plugin to the client and binds the four haptic Unity
 * components as transient, so every injection receives a new instance.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.Haptic
{
    [AddComponentMenu("XDE/Haptic/Xde Haptic Installer")]
    public class HapticInstaller : MonoInstaller
    {
        override public void InstallBindings()
        {
            xde.client.XdeClient.AddBasePlugin(xde.client.haptic.PluginFactory.pluginName);

            Container.Bind<RalmeTor.Haptic.Component.UCHapticManipulator>().AsTransient();
            Container.Bind<RalmeTor.Haptic.Component.UCVirtuose>().AsTransient();
            Container.Bind<RalmeTor.Haptic.Component.UCVirtuoseGripperController>().AsTransient();
            Container.Bind<RalmeTor.Haptic.Component.UCVirtuoseUnitJointController>().AsTransient();
        }
    }
}
