/*
 * Drives XdeClient component proxies against a server peer from XsmClientTests.Peers. Server
 * registers three server operations, waits for the connection, loads the "core" plug-in,
 * initialises the client and records operation start and end names. The tests build components,
 * send the scene out, fetch it back and check that the new objects carry the same values and
 * links. They also hand-encode published state, call an operation, write an input stream and load
 * plug-ins from assemblies. Every wait passes P.Pump, so peer messages keep moving while the test
 * waits on a task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using almedor.serialization.msgpack;
using xde.client;
using xde.client.core;
using xde.unity.math;
using xde_types;
using xsm2;
using Xunit;

namespace Tests.XsmSdk
{
    /// <summary>
    /// Component proxies driven by XdeClient against the server peer of XsmClientTests: the scene
    /// goes out with SEND_SCENE, comes back with GET_SERVER_SCENE, and published state arrives on
    /// xsm.server.update.
    /// </summary>
    public class ComponentTests
    {
        class Server
        {
            public XsmClientTests.Peers P = new XsmClientTests.Peers();
            public XdeClient Client;
            /// <summary>
            /// Holds the bytes that SEND_SCENE received. GET_SERVER_SCENE returns the same array,
            /// so fetching the scene gives back what the client sent, or null if nothing was sent.
            /// </summary>
            public byte[] Scene;
            /// <summary>
            /// Collects "start X" and "end X" for each client operation, in order.
            /// </summary>
            public List<string> Calls = new List<string>();

            public Server()
            {
                P.StartServer();
                var s = P.Server;
                // Answers true, which the test expects to see as ComponentsRegistered once init
                // has finished.
                Pump.Await(s.callee.Register<bool>("xsm.server.operation.COMPONENTS_REGISTERED", () => true), P.Pump);
                // Returns 1, the value the test expects from send_scene_to_server.
                Pump.Await(s.callee.Register<int, byte[]>("xsm.server.operation.SEND_SCENE", scene => { Scene = scene; return 1; }), P.Pump);
                Pump.Await(s.callee.Register<byte[]>("xsm.server.operation.GET_SERVER_SCENE", () => Scene), P.Pump);
                // The client is made only after the peer has connected to the server.
                Pump.Until(() => P.Xsm.ConnectedToServer, P.Pump);
                // Called on the class itself before loadPlugins, so "core" loads as a base
                // plug-in.
                XdeClient.AddBasePlugin("core");
                Client = new XdeClient(P.Xsm);
                Client.loadPlugins();
                Pump.Await(Client.init(), P.Pump);
                // Set after init, so only later operations are recorded; the setMass test expects
                // exactly one start and one end.
                Client.onOperationStarted = op => Calls.Add("start " + op);
                Client.onOperationEnded = op => Calls.Add("end " + op);
            }
        }

        [Fact]
        public void SceneGoesOutComesBackAndTakesPublishedState()
        {
            var t = new Server();
            var c = t.Client;
            Assert.True(c.ComponentsRegistered);
            var box = (RigidBody)c.CreateComponent("core/RigidBody");
            var ground = (RigidBody)c.CreateComponent("core/RigidBody");
            var hinge = (HingeJoint)c.CreateComponent("core/HingeJoint");
            box.p_mass = 2.5;
            // Position (1, 2, 3); a rotation of (0, 0, 0, 1), with w last, is the identity.
            box.p_absolute_position = new Displacementd(1, 2, 3, 0, 0, 0, 1);
            box.p_material = "steel";
            hinge.parent_body = ground;
            hinge.child_body = box;
            hinge.p_axis = new Vector3d(0, 0, 1);

            Assert.Equal(1, Pump.Await(c.send_scene_to_server(), t.P.Pump));
            // Replaces the client's components with objects rebuilt from the stored bytes, keyed
            // by the same ids.
            Pump.Await(c.get_server_scene(), t.P.Pump);

            var box2 = (RigidBody)c.getComponent(box.getId());
            Assert.NotSame(box, box2);
            Assert.Equal(new object[] { 2.5, "steel", box.p_absolute_position }, new object[] { box2.p_mass, box2.p_material, box2.p_absolute_position });
            var hinge2 = (HingeJoint)c.getComponent(hinge.getId());
            // Links between components resolve to the rebuilt objects, not to the originals.
            Assert.Same(box2, hinge2.child_body);
            Assert.Same(c.getComponent(ground.getId()), hinge2.parent_body);
            Assert.Equal(new Vector3d(0, 0, 1), hinge2.p_axis);

            // the server publishes a map from component id to that component's state array
            var pose = new Displacement(0.5f, 0.25f, 0, 0, 0, 0, 1);
            // A scratch buffer: each serialize call returns the bytes it wrote, n adds them up,
            // and the array is cut to n afterwards.
            var state = new byte[64];
            // One map entry: the key is box's id and the value is a one-element array holding the
            // pose.
            int n = xsm_headers.serializeMapHeader(state, 1, 0);
            n += xde_ref.serialize(state, box.getId(), n);
            n += xsm_headers.serializeArrayHeader(state, 1, n);
            n += xde_normalized_displacementf.serialize(state, new NormalizedDisplacement(pose), n);
            Array.Resize(ref state, n);
            var update = new integration_result { scene_state = state, compression_level = 0, stats = frame_stats_with(7) };
            t.P.Server.publisher.Publish("xsm.server.update", update);
            // update_components_state gives true once an update has been applied, so the loop
            // pumps until the published message has arrived.
            Pump.Until(() => c.update_components_state(), t.P.Pump);

            var read = new NormalizedDisplacement();
            // box2 is the rebuilt object under box's id, so the published pose has to land on it.
            box2.read_position(ref read);
            Assert.Equal(pose, read.displacement);
            var stats = new frame_stats();
            Assert.True(c.GetFrameStats(ref stats));
            Assert.Equal(7, stats.frame_size);
            // No further update has arrived, so a second call gives false.
            Assert.False(c.update_components_state());
        }

        static frame_stats frame_stats_with(int size)
        {
            // Starts from the default value so that all other fields are set, and changes only
            // frame_size.
            var s = xde_frame_stats.default_value();
            s.frame_size = size;
            return s;
        }

        [Fact]
        public void OperationsAndInputStreamsGoThroughTheServerConnection()
        {
            var t = new Server();
            var c = t.Client;
            var body = (RigidBody)c.CreateComponent("core/RigidBody");
            double mass = 0;
            // The procedure name is "xsm.core.RigidBody.", then the component id, then
            // ".operation.setMass"; the handler's true becomes the call's result.
            Pump.Await(t.P.Server.callee.Register<bool, double>("xsm.core.RigidBody." + body.getId() + ".operation.setMass", m => { mass = m; return true; }), t.P.Pump);
            Assert.True(Pump.Await(body.call_setMassAsync(4.5), t.P.Pump));
            Assert.Equal(4.5, mass);
            Assert.Equal(new[] { "start setMass", "end setMass" }, t.Calls);

            var push = (ExternalWrench)c.CreateComponent("core/ExternalWrench");
            var received = new List<Wrench>();
            // Each component has its own input topic, named like the operations but with
            // ".subscribe.wrench".
            Pump.Await(t.P.Server.subscriber.Subscribe<Wrench>("xsm.core.ExternalWrench." + push.getId() + ".subscribe.wrench", w => received.Add(w)), t.P.Pump);
            var w1 = new Wrench(0, 0, 1, 10, 0, 0);
            // Four writes are expected to give three events: w1 is sent, the same w1 again is not,
            // the same w1 with true is sent anyway, and a changed wrench is sent.
            push.write_wrench(w1);
            push.write_wrench(w1);
            push.write_wrench(w1, true);
            push.write_wrench(new Wrench(0, 0, 2, 10, 0, 0));
            Pump.Until(() => received.Count == 3, t.P.Pump);
            Assert.Equal(new[] { w1, w1, new Wrench(0, 0, 2, 10, 0, 0) }, received);
        }

        [Fact]
        public void PluginsLoadFromTheirAssembliesAndBuildTheirComponents()
        {
            XdeClient.AddBasePlugin("core");
            // The "offline" client is used only to load plug-ins and build components here.
            var c = new XdeClient(new XsmClient("offline"));
            // the plug-ins that an installer registered already load as base plug-ins; the folder gives the others
            var basePlugins = c.loadPlugins();
            List<string> errors;
            // Loads every plug-in assembly in the test assembly's folder; failures come back in
            // errors and do not throw.
            var loaded = c.LoadPluginsInFolder(Path.GetDirectoryName(typeof(ComponentTests).Assembly.Location), out errors);
            Assert.Empty(errors);
            // Base plug-ins are added to the folder's list, leaving out "core", so the sorted list
            // names each expected plug-in once.
            loaded.AddRange(basePlugins.FindAll(p => p != "core"));
            loaded.Sort();
            Assert.Equal(new[] { "control", "ergo", "hand", "haptic", "human", "opc", "robots" }, loaded);
            var robot = c.CreateComponent("robots/Robot");
            Assert.Equal("robots/Robot", robot.getType());
            Assert.Equal("CreateComponent : type 'nowhere/Thing' not known.", Record.Exception(() => c.CreateComponent("nowhere/Thing")).Message);
        }

        [Fact]
        public void PublishedStateForAnUnknownComponentIsRefused()
        {
            XdeClient.AddBasePlugin("core");
            var c = new XdeClient(new XsmClient("offline"));
            // One map entry for id 99 with an empty array; no component with that id exists.
            var state = new byte[16];
            int n = xsm_headers.serializeMapHeader(state, 1, 0);
            n += xde_ref.serialize(state, 99, n);
            n += xsm_headers.serializeArrayHeader(state, 0, n);
            // The update is only stored here; the unknown id is refused later, by
            // update_components_state.
            c.update_scene_state(new integration_result { scene_state = state, stats = xde_frame_stats.default_value() });
            Assert.Throws<KeyNotFoundException>(() => c.update_components_state());
        }
    }
}
