/*
 * Registers the human plugin with the XDE client and binds the human Unity components in the
 * Zenject container. This lets [Inject] fields of those types in the Xde behaviours be filled.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Human.Component;
using Zenject;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/Human/Xde Human Installer")]
    public class HumanInstaller : MonoInstaller
    {
        /**************** PUBLIC METHODS ***************/
        public override void InstallBindings()
        {
            // The plugin is registered before any binding is made, on every run of
            // InstallBindings.
            global::xde.client.XdeClient.AddBasePlugin(global::xde.client.human.PluginFactory.pluginName);

            // AsTransient gives every injection point its own new instance, so two behaviours of
            // the same kind get separate components.
            Container.Bind<UCArtSkeletonDevice>().AsTransient();
            Container.Bind<UCOptitrackSkeletonDevice>().AsTransient();
            Container.Bind<UCOpenVRSkeletonDevice>().AsTransient();

            Container.Bind<UCKinectSkeletonDevice>().AsTransient();
            Container.Bind<UCMultiKinectSkeletonDevice>().AsTransient();
            Container.Bind<UCMultiKinectSkeletonDeviceMonitor>().AsTransient();
            Container.Bind<UCMultiKinectDeviceBody>().AsTransient();

            Container.Bind<UCKinectSmartAttach>().AsTransient();
            Container.Bind<UCArtSkeletonSmartAttach>().AsTransient();

            Container.Bind<UCMorphologicalParameters>().AsTransient();
            Container.Bind<UCFullBody>().AsTransient();
            Container.Bind<UCUpperBody>().AsTransient();
            Container.Bind<UCLowerBody>().AsTransient();
            Container.Bind<UCArtHumanSkeleton>().AsTransient();
            Container.Bind<UCArtHumanUpperSkeleton>().AsTransient();

            Container.Bind<UCSkeletonController>().AsTransient();

            InitPriorities();
        }

        void InitPriorities()
        {
        }
    }
}
