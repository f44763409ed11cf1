/*
 * Runs simulation scenes against the physics server process that the "physics server" collection
 * fixture shares. The constructor points the client settings at that server's port before any
 * scene boots. Most tests build the box and arm scene, sometimes with extra components added
 * before Boot, wait for the connection and then start, lock or stop the simulation. An active
 * simulation is stopped in SimulationScene's Dispose. Two tests make no connection: one configures
 * a coupling from client components created in place, and one checks that an unusable server
 * address fails the connection.
 */
using System;
using UnityEngine;
using Xunit;
using RalmeTor.Core;
using xde.unity.math;

namespace Tests.RalmeTorCore
{
    [Collection("physics server")]
    public class SimulationTests : SimulationScene
    {
        /// <summary>
        /// xUnit passes in the single PhysicsServer of the collection, and the base constructor
        /// writes its port into the client settings.
        /// </summary>
        public SimulationTests(PhysicsServer server) : base(server) { }

        [Fact]
        public void Boot_binds_the_services_installs_the_zmq_module_by_name_and_connects_to_the_physics_server()
        {
            BuildScene();

            var container = context.Container;
            // The scene's Manager is the instance the container binds, which shows that the scene
            // was injected from this container.
            Assert.Same(container.Resolve<XsmSceneManager>(), scene.Manager);
            Assert.NotNull(container.Resolve<XdeNetwork.XdeZMQContext>());
            Assert.True(Frames(() => connected));
            Assert.True(scene.Manager.ServerOK);
            Assert.Equal(SIMULATION_STATE.STOPPED, scene.SimulationState);
            // the scene, its state saver, the two bodies, the collider and the two joints
            Assert.Equal(7, scene.Manager.NumComponents);

            // an identity injected once connected binds its RPCs
            var pinged = Add<Pinged>("Pinged");
            // The identity is added after Boot, so InjectGameObject is called to inject it. The
            // RPC name is "XDERPC." followed by its networkID and ".Ping", and the RPC is sent
            // again each frame until Ping has run at least once.
            var identity = pinged.gameObject.AddComponent<XdeNetwork.XdeIdentity>();
            container.InjectGameObject(pinged.gameObject);
            var xsm = container.Resolve<XdeNetwork.XsmClient>().xsmClient;
            Assert.True(Frames(() => { xsm.send_rpc("XDERPC." + identity.networkID + ".Ping", true); return pinged.count > 0; }));
        }

        /// <summary>
        /// Counts calls to its XdeRPC-marked Ping, so a count above 0 means the RPC was delivered.
        /// </summary>
        public class Pinged : MonoBehaviour { public int count; [XdeNetwork.XdeRPC] public void Ping() { count++; } }

        [Fact]
        public void StartPhysic_registers_the_scene_then_ticks_read_the_published_poses_until_StopPhysic()
        {
            // These extras are added inside the scene build before Boot, so they are injected and
            // counted with the rest of the scene.
            BuildScene(() =>
            {
                // two contact rules sharing a material, and a coupling with no reference frame, which counts as the identity
                var material = ScriptableObject.CreateInstance<RalmeTor.Core.Collision.XdeContactMaterial>();
                var contacts = Add<RalmeTor.Core.Collision.XdeContactRuleSet>("Contacts");
                for (int i = 0; i < 2; i++) contacts.rules.Add(ScriptableObject.CreateInstance<RalmeTor.Core.Collision.XdeContactRule>());
                contacts.rules.ForEach(r => r.materials.Add(material));
                Add<XdeCartesianPDcoupling>("Coupling").H_jc_0_t0 = arm.transform;
            });
            Assert.True(Started());
            var manager = scene.Manager;
            Assert.True(manager.Client.ComponentsRegistered);
            // Once the scene is registered, every counted component has an entry in ComponentMap.
            Assert.Equal(manager.NumComponents, manager.ComponentMap.Count);

            // The box is moved from y 1 to y 2, and frames run until the transform reads above
            // 1.99, which allows for float rounding.
            Assert.True(Run(box.SetPositionAsync(new Displacement(new Vector3(0, 2, 0)))));
            Assert.True(Frames(() => box.transform.position.y > 1.99f));

            // Pause and resume each report 0, and one StepSimulation is issued with a single frame
            // run between them.
            var pause = manager.PauseSimulation();
            Assert.True(Run(pause));
            Assert.Equal(0, pause.Result);
            manager.StepSimulation();
            PlayerLoop.Step();
            var resume = manager.ResumeSimulation();
            Assert.True(Run(resume));
            Assert.Equal(0, resume.Result);

            Assert.True(Run(scene.StopPhysicAsync()));
            Assert.Equal(SIMULATION_STATE.STOPPED, scene.SimulationState);
            Assert.False(manager.Client.ComponentsRegistered);
            // With precision 3 the height is compared rounded to three decimals, so the pose read
            // before the stop is kept after it.
            Assert.Equal(2f, box.transform.position.y, 3);

            // a stopped scene starts again
            Assert.True(Run(scene.StartPhysicAsync()));
            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
        }

        [Fact]
        public void An_auto_param_mode_joint_is_configured_with_the_live_bodies_when_the_simulation_starts()
        {
            XdeRigidBody tool = null;
            XdeAutoParamMode joint = null;
            BuildScene(() =>
            {
                tool = Add<XdeRigidBody>("Tool", arm.transform);
                joint = tool.gameObject.AddComponent<XdeAutoParamMode>();
                joint.parentBody = arm;
            });
            Assert.True(Started());
            // Each behaviour's Component is its client component, so the joint's child and parent
            // must be the components of tool and arm.
            Assert.Same(tool.Component, joint.Component.Joint.child_body);
            Assert.Same(arm.Component, joint.Component.Joint.parent_body);
        }

        [Fact]
        public void A_mapped_joint_position_is_the_servers_the_offset_being_applied_there()
        {
            XdeMappedJoint mapped = null;
            BuildScene(() =>
            {
                var hinge = arm.GetComponent<XdeHingeJoint>();
                hinge.reductionMode = ReductionMode.REDUCED;
                mapped = Add<XdeRigidBody>("Wheel", arm.transform).gameObject.AddComponent<XdeMappedJoint>();
                mapped.parentBody = arm;
                mapped.controllingJoint = hinge;
                mapped.offset = 30;
            });
            Assert.True(Started());
            // the stand-in reports the mapped joint at 0
            var position = mapped.Component.GetPosition();
            Assert.True(Run(position));
            Assert.Equal(0, position.Result);
        }

        [Fact]
        public void A_generated_internal_pd_coupling_takes_its_bodies_offset_and_gains_from_its_client_coupling()
        {
            // No scene is loaded and Boot is not called, so only the mapping from a client
            // coupling to the behaviour is exercised.
            var body1 = Add<XdeRigidBody>("Body1");
            var body2 = Add<XdeRigidBody>("Body2");
            var coupling = Add<XdeInternalPDcoupling>("Coupling");
            // loadPlugins is called before any CreateComponent call on this client.
            var client = new xde.client.XdeClient(new xsm2.XsmClient("generated"));
            client.loadPlugins();
            var c = (xde.client.core.InternalPDCoupling)client.CreateComponent(xde.client.core.InternalPDCoupling.Type);
            c.target_body1 = (xde.client.core.RigidBody)client.CreateComponent(xde.client.core.RigidBody.Type);
            c.target_body2 = (xde.client.core.RigidBody)client.CreateComponent(xde.client.core.RigidBody.Type);
            // The first three values are the position that is later asserted as H_2c_2.position,
            // (0,1,0).
            c.p_H_jc_j = new Displacementd(0, 1, 0, 0, 0, 0, 1);
            c.p_kt = 100;
            // ConfigureBehaviour looks up the coupling's target bodies in this map to find body1
            // and body2.
            var map = new System.Collections.Generic.Dictionary<xde.client.IClientComponent, XdeSuperBehaviour.SubReference>
            {
                { c.target_body1, new XdeSuperBehaviour.SubReference { behaviour = body1 } },
                { c.target_body2, new XdeSuperBehaviour.SubReference { behaviour = body2 } },
            };

            new RalmeTor.Core.Component.UCInternalPDCoupling().ConfigureBehaviour(coupling, c, map);

            Assert.Same(body1, coupling.targetRigidBody1);
            Assert.Same(body2, coupling.targetRigidBody2);
            Assert.Equal(new Vector3(0, 1, 0), coupling.H_2c_2.position);
            Assert.Equal(100, coupling.kt);
        }

        [Fact]
        public void A_web_service_state_0_colours_the_part_once_the_simulation_starts()
        {
            MeshRenderer renderer = null;
            BuildScene(() =>
            {
                renderer = arm.gameObject.AddComponent<MeshRenderer>();
                renderer.material = new Material(Shader.Find("Standard"));
                var setColor = arm.gameObject.AddComponent<XdeWSToSetColor>();
                setColor.webserviceGetter = Add<XdeWebServiceGet>("Getter");
                setColor.partColors.Add(Color.red);
            });
            // One frame before the start leaves the colour unchanged, and red, the only entry in
            // partColors, is expected only after the start.
            PlayerLoop.Step();
            Assert.NotEqual(Color.red, renderer.material.color);
            Assert.True(Started());
            Assert.True(Frames(() => renderer.material.color == Color.red));
        }

        [Fact]
        public void A_start_waits_for_the_connection_and_a_failed_one_can_be_started_again()
        {
            XdeRigidBody late = null;
            BuildScene();
            // A start issued before the connection still completes without error but leaves the
            // state STOPPED.
            Assert.True(Run(scene.StartPhysicAsync()));
            Assert.Equal(SIMULATION_STATE.STOPPED, scene.SimulationState);
            Assert.True(Frames(() => connected));

            // a body added after the scene was injected has no component
            late = Add<XdeRigidBody>("Late");
            // The late body makes the start fault and sets the state to FAILED. Destroying the
            // body lets Manager.StartPhysic then succeed.
            var failed = scene.StartPhysicAsync();
            Frames(() => failed.IsCompleted);
            Assert.True(failed.IsFaulted);
            Assert.Equal(SIMULATION_STATE.FAILED, scene.SimulationState);

            UnityEngine.Object.DestroyImmediate(late.gameObject);
            Assert.True(Run(scene.Manager.StartPhysic()));
            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
        }

        [Fact]
        public void Physics_locks_nest_and_a_top_level_lock_is_refused_while_one_is_held()
        {
            BuildScene();
            Assert.True(Started());
            var manager = scene.Manager;
            // A top-level lock is refused while one is held, and a nested lock is granted. Each
            // unlock returns the count still held: 1 after the first and 0 after the second.
            var top = manager.LockPhysic(true);
            Assert.True(Run(top) && top.Result);
            var refused = manager.LockPhysic(true);
            Assert.True(Run(refused) && !refused.Result);
            var nested = manager.LockPhysic();
            Assert.True(Run(nested) && nested.Result);
            var unlock = manager.UnlockPhysic();
            Assert.True(Run(unlock) && unlock.Result == 1);
            unlock = manager.UnlockPhysic();
            Assert.True(Run(unlock) && unlock.Result == 0);
        }

        [Fact]
        public void A_locked_action_that_throws_releases_the_physics_lock()
        {
            BuildScene();
            Assert.True(Started());
            // The throwing action faults the task. The top-level lock being granted afterwards
            // shows the lock was released, and it is released again before the test ends.
            var failed = scene.RunWithLockAsync(() => throw new InvalidOperationException());
            Frames(() => failed.IsCompleted);
            Assert.True(failed.IsFaulted);
            var top = scene.AcquireTopLevelLock();
            Assert.True(Run(top) && top.Result);
            Assert.True(Run(scene.ReleaseLock()));
        }

        [Fact]
        public void A_server_address_that_makes_no_endpoint_fails_the_connection_instead_of_waiting()
        {
            // The client is built by hand with no scene, and its private m_config field is set
            // through reflection before Initialize.
            var config = new XdeNetwork.ClientConfig();
            config.desc.connection = ScriptableObject.CreateInstance<XdeNetwork.ConnectionSettings>();
            config.desc.connection.serverAddress = "127.0.0.1:5555";   // the host typed with its port
            var client = new XdeNetwork.XsmClient();
            typeof(XdeNetwork.XsmClient).GetField("m_config", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(client, config);
            client.Initialize();
            string failure = null;
            // The failure handler is attached before the connection attempt, which must finish
            // within 5 seconds of frames with false and a failure reason.
            client.OnServerFail += why => failure = why;

            var connect = client.TryServerConnection();
            Assert.True(Frames(() => connect.IsCompleted, 5));
            Assert.False(connect.Result);
            Assert.NotNull(failure);
            // The client belongs to no container, so the test disposes of it itself.
            client.Dispose();
        }
    }
}
