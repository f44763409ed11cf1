/*
 * Drives xsm2's XsmClient through the in-process router, with a second WAMP session acting as the
 * physics server. The Peers fixture opens the XsmClient's session at construction. StartServer
 * then joins the server, registers its peer info under its own session id and an operation, and
 * publishes one heartbeat. The tests follow the server's life as the client sees it: found and
 * connected, then inactive after heartbeats stop, then back after a heartbeat, then gone when its
 * link closes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using almedor.wamp;
using xsm2;
using Xunit;

namespace Tests.XsmSdk
{
    /// <summary>
    /// xsm2.XsmClient on the in-process router, with a second session playing the physics server
    /// peer: it answers xsm.peerinfo.&lt;session&gt; and publishes its heartbeat on xsm.ping.
    /// </summary>
    public class XsmClientTests
    {
        internal class Peers
        {
            public InProcessRouter Router = new InProcessRouter { Ticket = "pw" };
            public XsmClient Xsm = new XsmClient("unity");
            public ListLogger Log = new ListLogger();
            public InProcessTransport ServerLink;
            public Client Server;
            public long ServerId;
            public Action Pump;

            public Peers()
            {
                Xsm.Logger = Log;
                // TransportConnect would open a WebSocket; the client's link is set to the router instead
                typeof(XsmClient).GetField("client_cnx", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Xsm, Router.Connect());
                // Server stays null until StartServer runs, so until then the pump updates only
                // the XsmClient.
                Pump = () => { Xsm.Update(); if (Server != null) Server.Update(); };
                Tests.XsmSdk.Pump.Await(Xsm.OpenSession("xsm", "unity", "lab", "user", "pw"), Pump);
            }

            public void StartServer()
            {
                ServerLink = Router.Connect();
                Server = new Client("physics", ServerLink) { Ticket = "pw" };
                // The server's session id is used twice: as the suffix of its peer-info procedure,
                // and as the payload of each heartbeat.
                ServerId = (long)Tests.XsmSdk.Pump.Await(Server.Hello("xsm", "server", new List<string> { "wampcra" }), Pump).Value;
                Tests.XsmSdk.Pump.Await(Server.callee.Register<PeerInfo>("xsm.peerinfo." + ServerId, () => new PeerInfo
                    { type = (int)XsmPeerType.XSM_SERVER, id = "physics", role = "", location = "", endpoint = "", physics_realm = "", LAN_mode = true }), Pump);
                Tests.XsmSdk.Pump.Await(Server.callee.Register<int, int>("xsm.server.operation.SET_PUBLISH_COMPRESSION_LEVEL", level => level + 100), Pump);
                Heartbeat();
            }

            public void Heartbeat() { Server.publisher.Publish<long>("xsm.ping", ServerId); }
        }

        [Fact]
        public void FindsTheServerPeerByHeartbeatAndPeerInfoThenCallsIt()
        {
            var p = new Peers();
            PeerInfo connected = null;
            // Records the PeerInfo that the client passes on connection, so its id can be checked
            // after the wait.
            p.Xsm.onServerConnection = info => connected = info;
            p.StartServer();
            Tests.XsmSdk.Pump.Until(() => p.Xsm.ConnectedToServer, p.Pump);

            Assert.Equal("physics", connected.id);
            var peers = p.Xsm.getPeerData();
            Assert.Equal(new[] { "physics" }, peers.servers);
            Assert.Empty(peers.clients);
            Assert.Equal(103, Tests.XsmSdk.Pump.Await(p.Xsm.call_operation<int, int>("xsm.server.operation.SET_PUBLISH_COMPRESSION_LEVEL", 3), p.Pump));
        }

        [Fact]
        public void ServerWithoutHeartbeatGoesInactiveThenComesBackAndLeaves()
        {
            var p = new Peers();
            p.StartServer();
            Tests.XsmSdk.Pump.Until(() => p.Xsm.ConnectedToServer, p.Pump);
            bool lost = false, back = false;
            p.Xsm.onServerDisconnection = () => lost = true;
            p.Xsm.onServerReconnection = () => back = true;

            var silent = DateTime.Now;
            Tests.XsmSdk.Pump.Until(() => lost, p.Pump);
            // Only one heartbeat was sent, so the client must wait more than two seconds of
            // silence before it reports the loss.
            Assert.True((DateTime.Now - silent).TotalMilliseconds > 2000);
            Assert.False(p.Xsm.ConnectedToServer);
            Assert.Equal(new[] { "physics" }, p.Xsm.getPeerData().inactives);

            p.Heartbeat();
            // The heartbeat is repeated on every pump pass until the client reports the
            // reconnection.
            Tests.XsmSdk.Pump.Until(() => back, () => { p.Pump(); p.Heartbeat(); });
            Assert.True(p.Xsm.ConnectedToServer);

            // The peer data's version is read before the link closes, and the test waits for it to
            // grow, which shows the departure was processed.
            int version = p.Xsm.getPeerData().version;
            p.ServerLink.Close();
            Tests.XsmSdk.Pump.Until(() => p.Xsm.getPeerData().version > version, p.Pump);
            Assert.Empty(p.Xsm.getPeerData().servers);
            // The departure is logged as a warning line naming the server's session id.
            Assert.Contains(p.Log.Lines, l => l == "W peer " + p.ServerId + " left simulation");
        }
    }
}
