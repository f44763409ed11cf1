/*
 * Registers the control plugin with the client, then binds each control unity component in
 * Zenject.
 */
using UnityEngine;
using xde.client.control;
using Zenject;
using RalmeTor.Control.Component;

namespace RalmeTor.Control
{
    [AddComponentMenu("XDE/Control/Xde Control Installer")]
    public class ControlInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            // Register plugin
            xde.client.XdeClient.AddBasePlugin(PluginFactory.pluginName);


            // Control.Component
            Container.Bind<UCControlModel>().AsTransient();

            // AsTransient gives every injecting behaviour its own component instance, so each
            // behaviour registers against a separate client component rather than a shared one.
            Container.Bind<UCControlEfforts>().AsTransient();
            Container.Bind<UCControlEffortsViewer>().AsTransient();
            Container.Bind<UCControlEffortsExporter>().AsTransient();
            Container.Bind<UCControlRobotMonitor>().AsTransient();
            Container.Bind<UCControlRobotMonitorExporter>().AsTransient();
            Container.Bind<UCControlUrdfExporter>().AsTransient();
        }
    }
}
