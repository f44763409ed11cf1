/*
 * Runs end-to-end tests against a separate xsm-server process. StandIn starts that process on a
 * free local port with realm xsm and a ticket, and waits until the port accepts connections.
 * SessionTests shares one StandIn across its tests through IClassFixture. The Client wrapper joins
 * in order: plug-ins, transport, then through Connected the session, server discovery by heartbeat
 * and XdeClient.init. The tests cover scene registration and simulation, body operations, a second
 * client, aborting, disposal during sends, a refused ticket, out-of-order commands and trimeshes.
 * Most commands return 0 on success and -1 on failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Tests.XsmSdk;
using xde.client;
using xde.client.core;
using xde.unity.math;
using xde_types;
using xsm2;
using Xunit;

namespace Tests.XsmServer
{
    /// <summary>
    /// The physics server stand-in, run as its own process on a free port with a ticket, for the tests of
    /// this class; ended by its process id.
    /// </summary>
    public class StandIn : IDisposable
    {
        public const string Ticket = "s3cret";
        public readonly string Url;
        readonly Process server;

        public StandIn()
        {
            // Listening on port 0 lets the system pick an unused port. The listener is stopped
            // right away so the server process can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Url = "ws://127.0.0.1:" + port + "/ws";
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xsm-server.exe");
            // The exe path is quoted so it survives spaces. The ticket passed as the secret is the
            // one Connected sends by default.
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port " + port + " --realm xsm --secret " + Ticket)
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading stdout asynchronously keeps the redirected pipe drained, so the child never
            // blocks on a full output buffer.
            server.BeginOutputReadLine();
            // Polls with no pump action until a TCP connect succeeds, which shows the server is
            // listening. Each probe connection is closed at once.
            Pump.Until(() =>
            {
                try { using (new TcpClient("127.0.0.1", port)) return true; }
                catch (SocketException) { return false; }
            });
        }

        public void Dispose()
        {
            // The server is killed and then waited for, so its port and process are gone when the
            // fixture is disposed.
            server.Kill();
            server.WaitForExit();
        }
    }

    /// <summary>
    /// A client as the program joins the server (XdeNetwork.XsmClient): XsmClient and XdeClient, the core
    /// plug-in, transport, session, the server found by its heartbeat, then XdeClient.init.
    /// </summary>
    class Client : IDisposable
    {
        public readonly XsmClient Xsm;
        public readonly XdeClient Xde;
        public readonly ListLogger Log = new ListLogger();

        public Client(string url, string id)
        {
            Xsm = new XsmClient(id);
            Xsm.Logger = Log;
            Xde = new XdeClient(Xsm);
            // The core plug-in is added through a static call before loadPlugins, so loadPlugins
            // can load it with the other plug-ins.
            XdeClient.AddBasePlugin(xde.client.core.PluginFactory.pluginName);
            Xde.loadPlugins();
            // The transport is connected during construction, so a Client that is never Connected
            // still holds an open transport.
            Await(Xsm.TransportConnect(url, null, false, false));
        }

        public Client Connected(string password = StandIn.Ticket)
        {
            // The session must be open before the server can be found. XdeClient.init runs only
            // once ConnectedToServer is true.
            Await(Xsm.OpenSession("xsm", Xsm.Name, "", Xsm.Name, password));
            Pump.Until(() => Xsm.ConnectedToServer, Update);
            Await(Xde.init());
            return this;
        }

        /// <summary>
        /// Only the XsmClient is updated. Waits that involve two clients pass both clients' Update
        /// methods.
        /// </summary>
        public void Update() { Xsm.Update(); }
        public T Await<T>(Task<T> task) { return Pump.Await(task, Update); }
        public void Await(Task task) { Pump.Await(task, Update); }
        public void Until(Func<bool> done) { Pump.Until(done, Update); }

        public void Dispose()
        {
            Xsm.Dispose();
        }
    }

    public class SessionTests : IClassFixture<StandIn>
    {
        readonly StandIn standIn;

        public SessionTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Creates a rigid body on the client side only. It reaches the server only through the
        /// Register sequence.
        /// </summary>
        static RigidBody Body(XdeClient xde, double x, double y, double z, double mass)
        {
            var body = (RigidBody)xde.CreateComponent(RigidBody.Type);
            body.p_absolute_position = new Displacementd(x, y, z, 0, 0, 0, 1);
            body.p_mass = mass;
            return body;
        }

        /// <summary>
        /// Reads the body's current pose, as last updated by update_components_state, and keeps
        /// only its position.
        /// </summary>
        static Vector3d Pose(RigidBody body)
        {
            var pose = new NormalizedDisplacement();
            body.read_position(ref pose);
            return pose.displacement.position;
        }

        /// <summary>
        /// The client's components sent as the scene, created, configured and registered; the registration
        /// is published.
        /// </summary>
        static void Register(Client c)
        {
            Assert.Equal(0, c.Await(c.Xde.CLEAR_SCENEAsync()));
            Assert.Equal(0, c.Await(c.Xde.send_scene_to_server()));
            Assert.Equal(0, c.Await(c.Xde.CREATE_COMPONENTSAsync()));
            Assert.Equal(0, c.Await(c.Xde.CONFIGURE_COMPONENTSAsync()));
            Assert.Equal(0, c.Await(c.Xde.REGISTER_COMPONENTS()));
            // The command's reply comes before its registration is published, so the test waits
            // for the client to see it.
            c.Until(() => c.Xde.ComponentsRegistered);
        }

        [Fact]
        public void SimulationPublishesTheSceneStateAndSteps()
        {
            using (var c = new Client(standIn.Url, "primary").Connected())
            {
                // The server process advertises itself under the peer id xsm-server.
                Assert.Equal(new[] { "xsm-server" }, c.Xsm.getPeerData().servers);
                var b1 = Body(c.Xde, 1, 2, 3, 2.5);
                var b2 = Body(c.Xde, -1, 0, 4, 1);
                var collider = (Collider)c.Xde.CreateComponent(Collider.Type);
                collider.rigid_body = b1;
                Register(c);

                Assert.Equal(0, c.Await(c.Xde.START_SIMULATIONAsync()));
                // Waits until a state frame has updated the components, so the poses and
                // publication flags below come from the server.
                c.Until(() => c.Xde.update_components_state());
                Assert.True(((IClientComponent)b1).Published && ((IClientComponent)collider).Published);
                Assert.Equal(new Vector3d(1, 2, 3), Pose(b1));
                Assert.Equal(new Vector3d(-1, 0, 4), Pose(b2));
                Assert.Equal(new UnityEngine.Vector3(-1, 0, 3), c.Xde.BoundingBoxMin(b1.getId()));

                Assert.Equal(0, c.Await(c.Xde.PAUSE_SIMULATIONAsync()));
                // A paused scene is still published, each frame with the steps since the last one: no frame
                // comes between the steps here, and the first step's frame also holds the steps before the pause.
                Assert.Equal(0, c.Await(c.Xde.SET_PUBLISH_PERIOD_MSAsync(60000)));
                // Each sync_step is awaited, so both steps complete while the 60-second publish
                // period is in force.
                c.Await(c.Xde.sync_step());
                c.Await(c.Xde.sync_step());
                var stats = new frame_stats();
                Assert.True(c.Xde.GetFrameStats(ref stats));
                Assert.Equal(1, stats.num_integration_steps);
                // The period is set back to 20 ms before stopping, so later tests on the shared
                // server see frames again.
                Assert.Equal(0, c.Await(c.Xde.SET_PUBLISH_PERIOD_MSAsync(20)));
                Assert.Equal(0, c.Await(c.Xde.STOP_SIMULATIONAsync()));
                Assert.Equal(0, c.Await(c.Xde.UNREGISTER_COMPONENTS()));
                // Unregistering is also published, so the test waits for the flag to clear.
                c.Until(() => !c.Xde.ComponentsRegistered);
            }
        }

        [Fact]
        public void BodyOperationsAnswerFromTheKeptScene()
        {
            using (var c = new Client(standIn.Url, "primary").Connected())
            {
                var body = Body(c.Xde, 1, 2, 3, 2.5);
                Register(c);
                Assert.Equal(0, c.Await(c.Xde.START_SIMULATIONAsync()));

                Assert.Equal(2.5, c.Await(body.call_getMassAsync()));
                Assert.Equal(0, c.Await(body.call_setPositionAsync(new Displacementd(5, 6, 7, 0, 0, 0, 1))));
                // Frames published before the move still hold x = 1, so the wait also requires the
                // new position.
                c.Until(() => c.Xde.update_components_state() && Pose(body).x == 5);
                Assert.Equal(new Vector3d(5, 6, 7), Pose(body));
                // no answer: the reply type's default
                Assert.Equal(new Vector3d(0, 0, 0), c.Await(body.call_getCOGAsync()));
                // An operation on a component id the server does not hold throws, unlike the
                // unanswered getCOG above.
                Assert.Throws<Exception>(() => c.Await(c.Xsm.call_operation<double>("xsm.core.RigidBody.999.operation.getMass")));
                Assert.Equal(0, c.Await(c.Xde.STOP_SIMULATIONAsync()));
            }
        }

        [Fact]
        public void SecondClientSeesTheFirstAndItsScene()
        {
            using (var first = new Client(standIn.Url, "primary").Connected())
            {
                var body = Body(first.Xde, 1, 2, 3, 2.5);
                Register(first);
                Assert.Equal(0, first.Await(first.Xde.START_SIMULATIONAsync()));
                using (var second = new Client(standIn.Url, "replica").Connected())
                {
                    // Each client must list the other, so both are pumped during the wait.
                    Pump.Until(() => second.Xsm.getPeerData().clients.Contains("primary") && first.Xsm.getPeerData().clients.Contains("replica"),
                        first.Update, second.Update);
                    // The first client's registration is already visible to the second without its
                    // own Register call.
                    Assert.True(second.Xde.ComponentsRegistered);

                    second.Await(second.Xde.get_server_scene());
                    // The server scene keeps the first client's ids, so the copy is found under
                    // the same id with the same mass.
                    var copy = (RigidBody)second.Xde.getComponent(body.getId());
                    Assert.Equal(2.5, copy.p_mass);
                    second.Until(() => second.Xde.update_components_state());
                    Assert.Equal(new Vector3d(1, 2, 3), Pose(copy));
                }
                // Once the replica is disposed, the first client waits to see it leave before
                // stopping the simulation.
                Pump.Until(() => !first.Xsm.getPeerData().clients.Contains("replica"), first.Update);
                Assert.Equal(0, first.Await(first.Xde.STOP_SIMULATIONAsync()));
            }
        }

        [Fact]
        public void AComponentCreatedAfterTheServerSceneTakesANewId()
        {
            using (var first = new Client(standIn.Url, "primary").Connected())
            {
                var body = Body(first.Xde, 1, 2, 3, 2.5);
                Register(first);
                using (var second = new Client(standIn.Url, "replica").Connected())
                {
                    second.Await(second.Xde.get_server_scene());
                    var added = Body(second.Xde, 4, 5, 6, 1);
                    // A body created after the server scene is loaded gets an id distinct from the
                    // ids it brought in.
                    Assert.NotEqual(body.getId(), added.getId());
                    Assert.Equal(2.5, ((RigidBody)second.Xde.getComponent(body.getId())).p_mass);
                }
            }
        }

        [Fact]
        public void AbortInLanModeLeavesTheRealm()
        {
            using (var first = new Client(standIn.Url, "primary").Connected())
            using (var second = new Client(standIn.Url, "replica").Connected())
            {
                Pump.Until(() => second.Xsm.getPeerData().clients.Contains("primary"), first.Update, second.Update);
                // The aborted client is not pumped again. The second client notices on its own
                // that primary has left.
                first.Xsm.Abort("wamp.close.normal");
                second.Until(() => !second.Xsm.getPeerData().clients.Contains("primary"));
            }
        }

        /// <summary>The server's process ends mid-session: the transport reports it and the client goes on.</summary>
        [Fact]
        public void ServerKilledMidSessionIsNoticed()
        {
            // Uses its own StandIn rather than the shared one, because killing the shared process
            // would break the other tests in the class.
            var server = new StandIn();
            using (var c = new Client(server.Url, "primary").Connected())
            {
                bool lost = false;
                c.Xsm.onServerDisconnection = () => lost = true;
                server.Dispose();
                c.Until(() => lost);
                Assert.False(c.Xsm.ConnectedToTransport);
            }
        }

        /// <summary>A client disposed with its sends under way: the transport's threads end, the process lives.</summary>
        [Fact]
        public void ClientDisposedWhileSendingEndsQuietly()
        {
            var c = new Client(standIn.Url, "primary").Connected();
            // Four sends of 1 << 20 = 1,048,576 bytes each are started and not awaited, so they
            // are still under way at Dispose.
            for (int i = 0; i < 4; i++) c.Xde.SEND_SCENEAsync(new byte[1 << 20]);
            c.Dispose();
            Pump.Until(() => !c.Xsm.ConnectedToTransport);
            // Gives the transport's threads time to end while the test is still running.
            System.Threading.Thread.Sleep(200);
        }

        [Fact]
        public void WrongTicketIsRefused()
        {
            using (var c = new Client(standIn.Url, "intruder"))
            {
                // Connected throws when the session is refused, and the router's error text is in
                // the exception message.
                var ex = Assert.ThrowsAny<Exception>(() => c.Connected("wrong"));
                Assert.Contains("wamp.error.not_authorized", ex.Message);
            }
        }

        [Fact]
        public void CommandsOutOfOrderFailWithTheirErrors()
        {
            using (var c = new Client(standIn.Url, "primary").Connected())
            {
                Assert.Equal(0, c.Await(c.Xde.CLEAR_SCENEAsync()));
                // The result is dropped. The four errors read at the end come from the failures
                // after this call.
                c.Await(c.Xde.GET_LAST_ERRORSAsync(true));
                // After a clear with no scene sent, creating components fails.
                Assert.Equal(-1, c.Await(c.Xde.CREATE_COMPONENTSAsync()));
                Assert.Equal(-1, c.Await(c.Xde.START_SIMULATIONAsync()));
                Body(c.Xde, 0, 0, 0, 1);
                Assert.Equal(0, c.Await(c.Xde.send_scene_to_server()));
                // Registering before creating and configuring fails.
                Assert.Equal(-1, c.Await(c.Xde.REGISTER_COMPONENTS()));
                // Reports false but is not one of the four errors counted below.
                Assert.False(c.Await(c.Xde.COMPONENTS_REGISTEREDAsync()));
                Assert.Equal(-1, c.Await(c.Xde.SET_PUBLISH_COMPRESSION_LEVELAsync(7)));
                var errors = c.Await(c.Xde.GET_LAST_ERRORSAsync(true)).data.ToArray();
                // The four failures are CREATE_COMPONENTS, START_SIMULATION, REGISTER_COMPONENTS
                // and SET_PUBLISH_COMPRESSION_LEVEL, in that order, so REGISTER_COMPONENTS is at
                // index 2.
                Assert.Equal(4, errors.Length);
                Assert.StartsWith("REGISTER_COMPONENTS", errors[2]);
            }
        }

        [Fact]
        public void TrimeshesAreKeptAndGivenBack()
        {
            using (var c = new Client(standIn.Url, "primary").Connected())
            {
                Assert.Equal(0, c.Await(c.Xde.CLEAR_TRIMESHESAsync()));
                long id = c.Await(c.Xde.CREATE_TRIMESHAsync("tri", 3, 1, 0));
                var batch = new mesh_batch { vertices = new XSMList<Vector3d>(), triangles = new XSMList<fixed_vector3i>(), edges = new XSMList<fixed_vector2i>() };
                batch.vertices.Add(new Vector3d(0, 0, 0));
                batch.vertices.Add(new Vector3d(1, 0, 0));
                batch.vertices.Add(new Vector3d(0, 1, 0));
                batch.triangles.Add(new fixed_vector3i { i = 0, j = 1, k = 2 });
                Assert.Equal(0, c.Await(c.Xde.UPDATE_TRIMESHAsync(id, 0, 0, batch)));
                // The same batch sent again with the second argument 1 instead of 0 is refused.
                Assert.Equal(-1, c.Await(c.Xde.UPDATE_TRIMESHAsync(id, 1, 0, batch)));

                var info = c.Await(c.Xde.GET_TRIMESH_INFOAsync(id));
                Assert.Equal("tri", info.name);
                Assert.Equal(3, info.vertices_count);
                var mesh = c.Await(c.Xde.GET_TRIMESHAsync(id));
                Assert.Equal(new Vector3d(0, 1, 0), mesh.vertices[2]);
                // Triangle indices come back as unsigned values, so k is compared with 2u.
                Assert.Equal(2u, mesh.triangles[0].k);
            }
        }
    }
}
