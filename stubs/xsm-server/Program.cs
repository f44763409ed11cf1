// Stand-in for the physics server (XSM/XDE server), a program: a WAMP router on ws://127.0.0.1:<port>/ws with an
// XSM server peer in it. No physics: bodies keep the poses they were given or last set.
//   mono xsm-server.exe [--port 5555] [--realm xsm] [--secret <ticket>]
// Without --secret, a client's ticket or wampcra answer is taken as it comes. It runs until QUIT or killed.
using System;
using System.Net;
using System.Threading;
using WebSocketSharp.Server;

namespace xsm_server
{
    /// <summary>
    /// One WebSocket connection of the router.
    /// </summary>
    public class WampSocket : WebSocketBehavior
    {
        public Router Router;
        Session session;

        protected override void OnOpen()
        {
            session = Router.Open(data => Send(data));
        }

        protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
        {
            if (e.IsBinary) Router.Receive(session, e.RawData);
        }

        protected override void OnClose(WebSocketSharp.CloseEventArgs e)
        {
            if (session != null) Router.Leave(session);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5555;
            string realm = "xsm", secret = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--realm": realm = args[i + 1]; break;
                    case "--secret": secret = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: xsm-server.exe [--port 5555] [--realm xsm] [--secret <ticket>]");
                        return 2;
                }
            }

            var router = new Router(realm, secret);
            var endpoint = "ws://127.0.0.1:" + port + "/ws";
            var server = new XsmServer(router, endpoint, realm);

            var ws = new WebSocketServer(IPAddress.Loopback, port);
            ws.AddWebSocketService<WampSocket>("/ws", b => { b.Router = router; b.Protocol = "wamp.2.msgpack"; });
            ws.Start();
            Console.WriteLine("xsm-server: router on " + endpoint + ", realm '" + realm + "', server peer session " + server.SessionId);

            server.Run();
            Thread.Sleep(200); // lets the QUIT reply go out
            ws.Stop();
            Console.WriteLine("xsm-server: quit");
            return 0;
        }
    }
}
