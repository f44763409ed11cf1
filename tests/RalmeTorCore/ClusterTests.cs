using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using RalmeTor.Core;
using XdeNetwork;

namespace Tests.RalmeTorCore
{
    /// <summary>
    /// The ZMQ services of a display cluster, as the core installer installs them (ZMQInstaller): a primary's
    /// publisher and last-value cache, the answers it keeps for its replicas, and a replica joining the
    /// application (its own process) as its primary.
    /// </summary>
    public class ClusterTests : RalmeTorScene
    {
        [Fact]
        public void A_topic_the_primary_publishes_is_read_back_through_the_LVC()
        {
            Boot();
            PlayerLoop.Run(2);
            var publisher = context.Container.Resolve<XdeZMQPublisher>();
            var lvc = context.Container.Resolve<XdeZMQLVC>();
            string endpoint = publisher.pub.LAST_ENDPOINT;
            lvc.lvc.Connect("tcp://localhost" + endpoint.Substring(endpoint.LastIndexOf(':')));
            lvc.lvc.Subscribe("pose");
            lvc.output.RCV_TIMEOUT = 2000;
            Assert.True(Frames(() =>
            {
                publisher.pub.Send("pose", ZMQ.Socket.SNDMORE);
                publisher.pub.Send("1,2,3");
                return lvc.lvc.GetTopicVersion("pose") > 0;
            }));
            int version = 0;
            try { Assert.True(lvc.startRead("pose", ref version)); }
            catch (ZMQ.ZMQTimeoutException)
            {
                // a request without its empty delimiter leaves the LVC's REP waiting for the next one, which the
                // LVC's disposal needs
                lvc.output.SendEmpty(ZMQ.Socket.SNDMORE);
                lvc.output.Send("pose");
                throw;
            }
            Assert.Equal("1,2,3", lvc.read().DataAsString());
        }

        [Fact]
        public void An_answer_for_the_replicas_is_set_and_removed_on_the_primary()
        {
            Boot();
            PlayerLoop.Run(2);
            var connection = context.Container.Resolve<XdeInterConnection>();
            var answer = new ZMQ.MultiMessage();
            answer.Add("5000");
            Assert.True(Task.Run(() => { connection.SetAnswer("SYNC_PORT", answer); connection.RemoveAnswer("SYNC_PORT"); }).Wait(5000));
        }

        [Fact]
        public void A_replica_started_beside_the_application_gets_its_endpoint_and_is_answered()
        {
            using (var server = new PhysicsServer("xsm_server"))
            {
                // the application as the primary (its input kept open: it quits at the end of its input)
                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XRTwinPlayer.exe") + "\" -xdePort " + server.Port)
                    { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
                start.EnvironmentVariables["HOME"] = dir;
                Process primary = Process.Start(start);
                primary.BeginOutputReadLine();
                try
                {
                    // a replica's settings, as -replica -id= -role= -realm= give them (a copy of the shared connection)
                    XdeInterConnection connection = null;
                    Load(() =>
                    {
                        Add<XdeScene>("World").autoStart = false;
                        ClientDescription desc = Boot().Container.Resolve<ClientConfig>().desc;
                        desc.isPrimary = false;
                        desc.id = desc.role = "replica1";
                        desc.connection = UnityEngine.Object.Instantiate(desc.connection);
                        desc.connection.serverPort = server.Port;
                        desc.connection.serverRealm = "xsm_server";
                        connection = context.Container.Resolve<XdeInterConnection>();
                    });
                    Assert.True(Frames(() => connection.isConnectedToServer, 60));
                    Assert.NotNull(connection.AskPrimary("SYNC_PORT"));
                }
                finally
                {
                    primary.Kill();
                    primary.WaitForExit();
                }
            }
        }
    }
}
