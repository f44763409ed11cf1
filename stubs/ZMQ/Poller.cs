// Stand-in for the ZMQ binding's pollers over NetMQSelector: Poller waits once for the first
// readable socket; ZMQPoller runs a thread that raises each readable socket's OnReceiveReady.
using System;
using System.Collections.Generic;
using System.Threading;
using NetMQ;

namespace ZMQ
{
    public class Poller : IDisposable
    {
        readonly List<Socket> sockets = new List<Socket>();
        readonly NetMQSelector selector = new NetMQSelector();

        public void Add(Socket socket) { sockets.Add(socket); }

        /// <summary>
        /// The first socket with a frame to read, or null when timeout (ms, -1 for none) runs out.
        /// </summary>
        public Socket WaitSocket(int timeout)
        {
            var items = new NetMQSelector.Item[sockets.Count];
            for (int i = 0; i < items.Length; i++)
                items[i] = new NetMQSelector.Item(sockets[i].s, PollEvents.PollIn);
            if (!selector.Select(items, items.Length, timeout))
                return null;
            for (int i = 0; i < items.Length; i++)
                if ((items[i].ResultEvent & PollEvents.PollIn) != 0)
                    return sockets[i];
            return null;
        }

        public void Dispose() { sockets.Clear(); }
    }

    public class ZMQPoller
    {
        readonly Poller poller = new Poller();
        Thread thread;
        volatile bool stop;

        /// <summary>Milliseconds one wait lasts; -1 waits until a socket is readable.</summary>
        public int timeout = -1;

        public bool isStarted { get { return thread != null; } }

        /// <summary>
        /// The binding stops its thread through a PAIR socket at stopEndpoint; here a flag and a
        /// bounded wait do it.
        /// </summary>
        public ZMQPoller(bool ownThread, Context ctx, string stopEndpoint) { }

        public void AddSocket(Socket socket) { poller.Add(socket); }

        public void StartPolling()
        {
            stop = false;
            thread = new Thread(() =>
            {
                while (!stop)
                {
                    Socket s = poller.WaitSocket(timeout < 0 || timeout > 100 ? 100 : timeout);
                    if (s != null && !stop) s.RaiseReceiveReady();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void StopAndJoin()
        {
            stop = true;
            thread.Join();
            thread = null;
        }
    }
}
