using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests.RalmeTorCore
{
    /// <summary>
    /// The physics server stand-in, run as its own process on a free port for these tests (ended by its
    /// process id); the client settings asset is pointed at it, as the program's settings point at a server.
    /// </summary>
    public class PhysicsServer : IDisposable
    {
        public readonly int Port;
        readonly Process server;

        public PhysicsServer() : this("xsm") { }

        /// <summary>A server of the given realm (the application's embedded path opens "xsm_server").</summary>
        internal PhysicsServer(string realm)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xsm-server.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port " + Port + " --realm " + realm)
                { UseShellExecute = false, RedirectStandardOutput = true });
            server.BeginOutputReadLine();
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < 20)
            {
                try { using (new TcpClient("127.0.0.1", Port)) break; }
                catch (SocketException) { System.Threading.Thread.Sleep(50); }
            }
        }

        public void PointSettings()
        {
            XdeNetwork.ClientSettings.getClientSettings().desc.connection.serverPort = Port;
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }

    [CollectionDefinition("physics server")]
    public class PhysicsServerCollection : ICollectionFixture<PhysicsServer> { }
}
