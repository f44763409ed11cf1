/*
 * Tests the OPC module, which the core installer does not load, so OpcInstaller is passed to Boot
 * and Start. The scene test asks the server to connect an OPC client to a local TCP listener, both
 * while it listens and after it stops. A second client then reads how the server holds an
 * XdeOPCId's links to the OPC client and variable and its node identifier.
 */
using RalmeTor.Core;
using RalmeTor.Opc;
using RalmeTor.Opc.Component;
using xde_types.opc;
using Xunit;

namespace Tests.Modules
{
    public class OpcTests : ModuleScene
    {
        [Fact]
        public void The_opc_installer_of_the_scene_registers_its_plugin_and_binds_its_components()
        {
            var container = Boot(typeof(OpcInstaller)).Container;

            // UCOPCClient resolves to a new instance each time.
            Assert.NotSame(container.Resolve<UCOPCClient>(), container.Resolve<UCOPCClient>());
            Assert.NotNull(container.Resolve<UCOPCId>());
            var client = new xde.client.XdeClient(new xsm2.XsmClient("plugins"));
            Assert.Contains(xde.client.opc.PluginFactory.pluginName, client.loadPlugins());
        }

        [Fact]
        public void A_connection_to_the_opc_endpoint_is_asked_of_the_server_which_holds_the_variable_ids()
        {
            Serve();
            Add<XdeScene>("World");
            var opc = Add<XdeOPCClient>("Opc");
            var speed = Add<XdeVariableDouble>("Speed", opc.transform);
            var id = speed.gameObject.AddComponent<XdeOPCId>();
            id.opcClient = opc;
            id.variable = speed;
            id.nsUri = "urn:factory";
            id.type = opc_id_type.STRING;
            id.stringId = "Line1.Speed";
            Start(typeof(OpcInstaller));

            // an OPC UA server of this machine takes the server's connection; none listens on the other endpoint
            var plc = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // The listener only accepts TCP; Pending afterwards shows the server opened a
            // connection to it.
            plc.Start();
            string endpoint = "opc.tcp://127.0.0.1:" + ((System.Net.IPEndPoint)plc.LocalEndpoint).Port;
            try
            {
                Assert.True(Await(opc.ConnectAsync(endpoint)));
                Assert.True(plc.Pending());
            }
            finally { plc.Stop(); }
            // Once the listener stops, nothing answers on that endpoint and the same connect
            // returns false.
            Assert.False(Await(opc.ConnectAsync(endpoint)));
            Assert.True(ServerLogged("OpcClient", "connect(" + endpoint + ")"));

            var copy = OnServer(id.Component.ClientComponent);
            // The server holds the OPC client and the variable by their component ids.
            Assert.Equal(opc.Component.ClientComponent.getId(), copy.m_opc_client_id);
            Assert.Equal(speed.UnityComponent.ICComponent.getId(), copy.m_variable_id);
            Assert.Equal("urn:factory", copy.p_ns_uri);
            Assert.Equal(opc_id_type.STRING, copy.p_type);
            Assert.Equal("Line1.Speed", copy.p_string_id);
            // No display name was set here; the server's copy has the variable GameObject's name.
            Assert.Equal("Speed", copy.p_display_name);
        }
    }
}
