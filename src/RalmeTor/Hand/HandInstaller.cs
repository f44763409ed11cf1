/*
 * Registers the hand plugin with the XDE client and binds the hand services in the Zenject
 * container. It binds one shared LeapMotionManager for ticking and initialization, and transient
 * hand component types that behaviours receive by injection.
 */
using Zenject;

namespace RalmeTor.Hand
{
    using Device;
    using Component;
    using xde.client;

    [UnityEngine.AddComponentMenu("XDE/Hand/Xde Hand Installer")]
    public class HandInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            XdeClient.AddBasePlugin(xde.client.hand.PluginFactory.pluginName);

            Container.Bind<LeapMotionManager>().AsSingle();
            // AsSingle on the same concrete type shares one LeapMotionManager across these three
            // bindings, so Zenject initializes and ticks the instance that transforms register
            // with.
            Container.Bind<IInitializable>().To<LeapMotionManager>().AsSingle();
            Container.Bind<ITickable>().To<LeapMotionManager>().AsSingle();

            // Transient: each injecting behaviour receives its own component instance.
            Container.Bind<UCParametricHand>().AsTransient();
            Container.Bind<UCHandParameters>().AsTransient();
            Container.Bind<UCLeapSkeletonDevice>().AsTransient();
            Container.Bind<UCLeapSmartAttach>().AsTransient();
            Container.Bind<UCArtHandDevice>().AsTransient();
            Container.Bind<UCMittenHand>().AsTransient();
        }
    }
}
