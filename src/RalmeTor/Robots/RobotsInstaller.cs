/*
 * Zenject installer that registers the robots plugin with the XDE client and binds each robot
 * Unity component type. Every behaviour that injects one of these types gets its own new instance.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using xde.client.core;
using UnityEngine.Events;
using xde.client.robots;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Robots.Component;

namespace RalmeTor.Robots
{
    [AddComponentMenu("XDE/Robots/Xde Robots Installer")]
    public class RobotsInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            // Registers the plugin by name with the client before the component types are bound.
            xde.client.XdeClient.AddBasePlugin(xde.client.robots.PluginFactory.pluginName);
            // AsTransient creates a fresh component for each injection, so two behaviours never
            // share a component instance.
            Container.Bind<UCRobot>().AsTransient();
            Container.Bind<UCRobotPositionMonitor>().AsTransient();
            Container.Bind<UCRobotVelocityMonitor>().AsTransient();
            Container.Bind<UCRobotPDController>().AsTransient();
            Container.Bind<UCManualGripperController>().AsTransient();
            Container.Bind<UCRobotSimpleController>().AsTransient();
            Container.Bind<UCRobotArticularTrajectoryPlayer>().AsTransient();
            Container.Bind<UCRobotArticularTrajectoryRecorder>().AsTransient();
            Container.Bind<UCRobotMove>().AsTransient();
            Container.Bind<UCCortexBridge>().AsTransient();
        }
    }
}
