/*
 * Fills the Zenject container for the core of the simulation scene: network server and client,
 * scene management, timing, tracking-device managers and a long list of component types. Services
 * bound with AsSingle share one instance across their concrete and interface bindings. Their
 * IInitializable, ITickable and IDisposable bindings hand that instance to Zenject, which then
 * calls Initialize at start, Tick every frame and Dispose at teardown. Optional module installers
 * are then looked up by name and run into the same container when their assembly is present. Last,
 * execution orders fix the sequence in which the core services are initialized and ticked.
 */
using System;
using Network.Component;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Device;
using RalmeTor.Core.Component;
using RalmeTor.Core.Utils;
using XdeNetwork;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Installer")]
    public class Installer : MonoInstaller
    {
        public override void InstallBindings()
        {
            // Registers the core plugin name with the client through a static call, before any
            // binding is made or any module installer runs.
            xde.client.XdeClient.AddBasePlugin(xde.client.core.PluginFactory.pluginName);

            // External configuration
            Container.Bind<CommandLine>().AsSingle();
            // AsSingle is keyed by the concrete type, so this IInitializable binding resolves to
            // the same CommandLine object as the line above rather than to a second one; the same
            // holds for every interface binding below.
            Container.Bind<IInitializable>().To<CommandLine>().AsSingle();

            // Xde time
            Container.Bind<ClientConfig>().AsSingle();
            // XdeTime gets one instance and, through the ITickable binding below, a Tick each
            // frame; ClientConfig gets no lifetime calls at all.
            Container.Bind<XdeTime>().AsSingle();
            // No execution order is set for XdeTime, so it ticks at the default order 0, ahead of
            // XsmClient at 30 and XsmSceneManager at 80.
            Container.Bind<ITickable>().To<XdeTime>().AsSingle();

            // Xsm server
            Container.Bind<XsmServer>().AsSingle();
            // The server is initialized at start-up and disposed at teardown, but it has no
            // ITickable binding, so it gets no per-frame Tick.
            Container.Bind<IInitializable>().To<XsmServer>().AsSingle();
            Container.Bind<IDisposable>().To<XsmServer>().AsSingle();

            // Xsm client
            Container.Bind<XsmClient>().AsSingle();
            Container.Bind<IInitializable>().To<XsmClient>().AsSingle();
            Container.Bind<IDisposable>().To<XsmClient>().AsSingle();
            // Ticked so that the property requests it queues are asked again until answered.
            Container.Bind<ITickable>().To<XsmClient>().AsSingle();

            // Scene management
            Container.Bind<XsmSceneManager>().AsSingle();
            Container.Bind<IInitializable>().To<XsmSceneManager>().AsSingle();
            Container.Bind<IDisposable>().To<XsmSceneManager>().AsSingle();
            // Like the client, the scene manager is bound to all three lifetime interfaces.
            Container.Bind<ITickable>().To<XsmSceneManager>().AsSingle();

            // Bound only as its concrete type, XdeInterpolation gets no Initialize, Tick or
            // Dispose from Zenject and is built the first time something injects it.
            Container.Bind<XdeInterpolation>().AsSingle();

            // Device managers
            Container.Bind<ArtManager>().AsSingle();
            // Each of the three managers ArtManager, OptitrackManager and KinectManager gets
            // Initialize once and Tick every frame; InitPriorities runs them in that order, after
            // the scene manager.
            Container.Bind<IInitializable>().To<ArtManager>().AsSingle();
            Container.Bind<ITickable>().To<ArtManager>().AsSingle();

            Container.Bind<OptitrackManager>().AsSingle();
            Container.Bind<IInitializable>().To<OptitrackManager>().AsSingle();
            Container.Bind<ITickable>().To<OptitrackManager>().AsSingle();

            Container.Bind<KinectManager>().AsSingle();
            Container.Bind<IInitializable>().To<KinectManager>().AsSingle();
            Container.Bind<ITickable>().To<KinectManager>().AsSingle();

            // Telvinix and OpenVR have only ITickable bindings, so they get no Initialize call and no
            // execution priority.
            Container.Bind<TelvinixManager>().AsSingle();
            Container.Bind<ITickable>().To<TelvinixManager>().AsSingle();

            Container.Bind<OpenVRManager>().AsSingle();
            Container.Bind<ITickable>().To<OpenVRManager>().AsSingle();

            // Ticks at the default order 0, like XdeTime, TelvinixManager and OpenVRManager.
            Container.Bind<XdeStopWatchManager>().AsSingle();
            Container.Bind<ITickable>().To<XdeStopWatchManager>().AsSingle();

            // Monobehaviours
            Container.Bind<ContactMaterialSet>().AsSingle();
            // These three are AsSingle with no lifetime interface, so every injection site shares
            // one instance and Zenject calls no Initialize or Tick on them.
            Container.Bind<UCRCPApi>().AsSingle();
            Container.Bind<XdeAutoReduction>().AsSingle();

            // From here on, each type is AsTransient: every resolve creates a new instance, so two
            // requests for the same type never share state.
            Container.Bind<UCScene>().AsTransient();
            Container.Bind<UCStateSaver>().AsTransient();
            Container.Bind<UCLayerMatrix>().AsTransient();

            Container.Bind<UCPerformancesTimerMonitor>().AsTransient();
            Container.Bind<UCPerformanceStress>().AsTransient();
            Container.Bind<UCDetailedPerformancesMonitor>().AsTransient();

            Container.Bind<UCPhysicalTimeMonitor>().AsTransient();

            Container.Bind<UCPhysicsLogsManager>().AsTransient();

            Container.Bind<UCInputReplay>().AsTransient();
            Container.Bind<UCRemoteInputReplay>().AsTransient();

            Container.Bind<UCRigidBody>().AsTransient();
            Container.Bind<UCRigidBodyAmbientDamping>().AsTransient();
            Container.Bind<UCRigidBodyVelocityMonitor>().AsTransient();
            Container.Bind<UCRigidBodySleepMonitor>().AsTransient();
            Container.Bind<UCRigidBodySlidingVelocity>().AsTransient();

            Container.Bind<UCCutJoint>().AsTransient();
            Container.Bind<UCFreeJoint>().AsTransient();
            Container.Bind<UCAutoParamMode>().AsTransient();
            Container.Bind<UCFixedJoint>().AsTransient();
            Container.Bind<UCHelicalJoint>().AsTransient();
            Container.Bind<UCHingeJoint>().AsTransient();
            Container.Bind<UCSerialHinge2>().AsTransient();
            Container.Bind<UCSerialHinge3>().AsTransient();
            Container.Bind<UCSerialHingeMonitor>().AsTransient();
            Container.Bind<UCSerialHingePDController>().AsTransient();
            Container.Bind<UCWeldableJoint>().AsTransient();

            Container.Bind<UCBallJoint>().AsTransient();
            Container.Bind<UCCylindricalJoint>().AsTransient();
            Container.Bind<UCPlanarJoint>().AsTransient();

            Container.Bind<UCCardanJoint>().AsTransient();
            Container.Bind<UCRectangularJoint>().AsTransient();
            Container.Bind<UCCubicJoint>().AsTransient();
            Container.Bind<UCPointOnLineJoint>().AsTransient();
            Container.Bind<UCLineOnPlaneJoint>().AsTransient();
            Container.Bind<UCPointOnPlaneJoint>().AsTransient();

            Container.Bind<UCUnitJointMonitor>().AsTransient();
            Container.Bind<UCUnitJointPositionMonitor>().AsTransient();
            Container.Bind<UCUnitJointPDController>().AsTransient();
            Container.Bind<UCUnitJointPIDController>().AsTransient();

            Container.Bind<UCJointDryFrictionControl>().AsTransient();
            Container.Bind<UCDryFrictionMonitor>().AsTransient();
            Container.Bind<UCJointEffort>().AsTransient();

            Container.Bind<UCMappedJoint>().AsTransient();
            Container.Bind<UCMappedJointMonitor>().AsTransient();
            Container.Bind<UCPrismaticJoint>().AsTransient();

            Container.Bind<UCMeshCollider>().AsTransient();
            Container.Bind<UCMeshColliderUpdater>().AsTransient();

            Container.Bind<UCLMDOverride>().AsTransient();
            Container.Bind<UCDistanceMonitor>().AsTransient();
            Container.Bind<UCLayerQueryType>().AsTransient();
            Container.Bind<UCGroupQueryType>().AsTransient();
            Container.Bind<UCCollisionRuleSet>().AsTransient();
            Container.Bind<UCNeoCollisionMonitor>().AsTransient();

            Container.Bind<UCContactRuleSet>().AsTransient();

            Container.Bind<UCCircularBeam>().AsTransient();
            Container.Bind<UCFiniteElementWire>().AsTransient();
            Container.Bind<UCCircularBeamAttach>().AsTransient();

            Container.Bind<UCBeamVelocityMonitor>().AsTransient();
            Container.Bind<UCBeamCurvatureMonitor>().AsTransient();
            Container.Bind<UCBeamStretcher>().AsTransient();

            Container.Bind<UCVelocityProvider>().AsTransient();
            Container.Bind<UCSpaceMouse>().AsTransient();
            Container.Bind<UCVelocityBasedManipulator>().AsTransient();

            Container.Bind<UCPositionBasedManipulator>().AsTransient();
            Container.Bind<UCPositionBasedManipulatorMonitor>().AsTransient();

            Container.Bind<UCGraspManipulator>().AsTransient();
            Container.Bind<UCGraspManipulatorMonitor>().AsTransient();

            Container.Bind<UCCartesianPDCoupling>().AsTransient();
            Container.Bind<UCCartesianPDCouplingMonitor>().AsTransient();
            Container.Bind<UCInternalPDCoupling>().AsTransient();
            Container.Bind<UCInternalPDCouplingMonitor>().AsTransient();

            Container.Bind<UCExtWrench>().AsTransient();
            Container.Bind<UCForceSensor>().AsTransient();
            Container.Bind<UCForceSensorMonitor>().AsTransient();
            Container.Bind<UCSerialForceSensor>().AsTransient();

            Container.Bind<UCTransformDevice>().AsTransient();
            Container.Bind<UCARTDevice>().AsTransient();
            Container.Bind<UCOptitrackDevice>().AsTransient();
            Container.Bind<UCOpenVRDevice>().AsTransient();

            Container.Bind<UCSkeletonTracker>().AsTransient();
            Container.Bind<UCTransformSkeletonDevice>().AsTransient();
            Container.Bind<UCFusionSkeletonDevice>().AsTransient();

            Container.Bind<UCRaycastCollider>().AsTransient();
            Container.Bind<UCRaycastScene>().AsTransient();

            Container.Bind<UCWebServiceGet>().AsTransient();
            Container.Bind<UCWSToUnitJointController>().AsTransient();
            Container.Bind<UCWSToRigidBodySlidingVelocity>().AsTransient();
            Container.Bind<UCWSToWeldableJoint>().AsTransient();
            Container.Bind<UCWSToGraspManipulator>().AsTransient();
            Container.Bind<UCWSToSetPosition>().AsTransient();

            Container.Bind<UCWSToBool>().AsTransient();
            Container.Bind<UCWSToInt>().AsTransient();
            Container.Bind<UCWSCuller>().AsTransient();
            Container.Bind<UCWSExtract>().AsTransient();

            Container.Bind<UCVariableBool>().AsTransient();
            Container.Bind<UCVariableFloat>().AsTransient();
            Container.Bind<UCVariableDouble>().AsTransient();
            Container.Bind<UCVariableString>().AsTransient();

            Container.Bind<UCVariableInt8>().AsTransient();
            Container.Bind<UCVariableInt16>().AsTransient();
            Container.Bind<UCVariableInt32>().AsTransient();

            Container.Bind<UCVariableUInt8>().AsTransient();
            Container.Bind<UCVariableUInt16>().AsTransient();
            Container.Bind<UCVariableDoubleUInt16>().AsTransient();
            Container.Bind<UCVariableUInt32>().AsTransient();

            Container.Bind<UCServerSideConnect>().AsTransient();

            Container.Bind<UCSweptVolume>().AsTransient();

            // Additional installers
            InstallAdditionalBindings("RalmeTor.Human.HumanInstaller", "xsm_human_unity");
            // Each call pairs an installer type with the assembly it is looked for in, for example
            // "RalmeTor.Zmq.ZMQInstaller" in "xsm_zmq_unity". A module whose assembly is not
            // loaded is skipped without error, and the modules that are found run in the order
            // listed.
            InstallAdditionalBindings("RalmeTor.EFlexible.EFlexibleInstaller", "xsm_eflexible_unity");
            InstallAdditionalBindings("RalmeTor.Hand.HandInstaller", "xsm_hand_unity");
            InstallAdditionalBindings("RalmeTor.Sandbox.SandboxInstaller", "xsm_sandbox_unity");
            InstallAdditionalBindings("RalmeTor.Marine.MarineInstaller", "xsm_marine_unity");
            InstallAdditionalBindings("RalmeTor.Gemini.GeminiInstaller", "xsm_gemini_unity");
            InstallAdditionalBindings("RalmeTor.Ergo.ErgoInstaller", "xsm_ergo_unity");
            InstallAdditionalBindings("RalmeTor.Control.ControlInstaller", "xsm_control_unity");
            InstallAdditionalBindings("RalmeTor.Haptic.HapticInstaller", "xsm_haptic_unity");
            InstallAdditionalBindings("RalmeTor.Robots.RobotsInstaller", "xsm_robots_unity");
            InstallAdditionalBindings("RalmeTor.Hydraulics.HydraulicsInstaller", "xsm_hydraulics_unity");
            InstallAdditionalBindings("RalmeTor.Zmq.ZMQInstaller", "xsm_zmq_unity");
            // Runs after every module installer has been processed, so the execution orders are
            // set last in this method.
            InitPriorities();
        }

        /// <summary>
        /// Builds an assembly-qualified name such as "RalmeTor.Hand.HandInstaller, xsm_hand_unity"
        /// and resolves it. When the type is not found, this does nothing.
        /// </summary>
        private void InstallAdditionalBindings(string typeName, string assemblyName)
        {
            // With the "TypeName, AssemblyName" form, the lookup searches only the named assembly,
            // and this overload returns null when the type cannot be found.
            var type = System.Type.GetType(typeName + ", " + assemblyName);
            if (type != null)
            {
                // Looks for an installer of that type already on this GameObject; the cast yields
                // null if the found component is not a MonoInstaller.
                var component = gameObject.GetComponent(type) as MonoInstaller;
                // An enabled installer already present is left alone and not called here. If it is
                // absent or disabled, a new component is added to this GameObject and injected,
                // and its InstallBindings adds bindings into this same Container. A disabled one
                // is not reused, so a second component of the same type ends up on the GameObject.
                if (component == null || !component.IsEnabled)
                    (Container.InstantiateComponent(type, gameObject) as MonoInstaller).InstallBindings();
            }
        }

        private void InitPriorities()
        {
            // Lower values run first for Initialize and Tick, and bound types given no order use
            // 0. Start-up therefore runs XsmServer, CommandLine, XsmClient, XsmSceneManager,
            // ArtManager, OptitrackManager and KinectManager in that order. XsmServer's 0 equals
            // the default, so its place among unordered services such as XdeTime is not fixed by
            // these calls.
            Container.BindExecutionOrder<XsmServer>(0);
            Container.BindExecutionOrder<CommandLine>(20);
            Container.BindExecutionOrder<XsmClient>(30);
            Container.BindExecutionOrder<XsmSceneManager>(80);
            Container.BindExecutionOrder<ArtManager>(90);
            Container.BindExecutionOrder<OptitrackManager>(100);
            Container.BindExecutionOrder<KinectManager>(110);
        }
    }
}
