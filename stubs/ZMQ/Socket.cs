// Stand-in for the ZMQ binding's Socket, over a NetMQ socket of the same type: bind/connect,
// subscribe, one-frame sends and receives (SNDMORE for all but the last frame of a message),
// the reusable work and receive buffers, and the receive-ready event a ZMQPoller raises.
using System;
using System.Text;
using NetMQ;
using NetMQ.Sockets;

namespace ZMQ
{
    public class Socket : IDisposable
    {
        public const int SNDMORE = Constants.SNDMORE;

        internal readonly NetMQSocket s;
        byte[] work = new byte[256];
        TimeSpan rcvTimeout = TimeSpan.MinValue;

        /// <summary>Receive buffer handed to Recv(ref byte[]), grown to the largest frame read.</summary>
        public byte[] gcbuffer = new byte[256];

        /// <summary>Raised by a ZMQPoller when a frame can be read.</summary>
        public event Action<Socket> OnReceiveReady;

        public Socket(Context ctx, Binding.SocketType type)
        {
            switch (type)
            {
                case Binding.SocketType.PAIR: s = new PairSocket(); break;
                case Binding.SocketType.PUB: s = new PublisherSocket(); break;
                case Binding.SocketType.SUB: s = new SubscriberSocket(); break;
                case Binding.SocketType.REQ: s = new RequestSocket(); break;
                case Binding.SocketType.REP: s = new ResponseSocket(); break;
                case Binding.SocketType.DEALER: s = new DealerSocket(); break;
                case Binding.SocketType.ROUTER: s = new RouterSocket(); break;
                case Binding.SocketType.PULL: s = new PullSocket(); break;
                default: s = new PushSocket(); break;
            }
        }

        static string Endpoint(string address)
        {
            // "tcp://*:*" asks for any free port
            return address.EndsWith(":*") ? address.Substring(0, address.Length - 1) + "0" : address;
        }

        public void Bind(string address)
        {
            try { s.Bind(Endpoint(address)); }
            catch (NetMQException e) { throw new ZMQException(e.Message); }
        }

        /// <summary>
        /// An inproc connect may come before the bind, as with libzmq; NetMQ needs the bind first, so the
        /// connect waits for it (up to a second).
        /// </summary>
        public void Connect(string address)
        {
            for (int tries = 0; ; tries++)
            {
                try { s.Connect(Endpoint(address)); return; }
                catch (EndpointNotFoundException) when (address.StartsWith("inproc://") && tries < 100) { System.Threading.Thread.Sleep(10); }
                catch (NetMQException e) { throw new ZMQException(e.Message); }
            }
        }

        public void Subscribe(string topic) { ((SubscriberSocket)s).Subscribe(topic); }

        public string LAST_ENDPOINT { get { return s.Options.LastEndpoint; } }

        /// <summary>Milliseconds that unsent frames are kept after Dispose.</summary>
        public int Linger { set { s.Options.Linger = TimeSpan.FromMilliseconds(value); } }

        /// <summary>Milliseconds a receive waits before throwing ZMQTimeoutException; -1 waits forever.</summary>
        public int RCV_TIMEOUT { set { rcvTimeout = value < 0 ? TimeSpan.MinValue : TimeSpan.FromMilliseconds(value); } }

        /// <summary>A buffer of at least size bytes, reused by the next call.</summary>
        public byte[] GetWorkBuffer(int size)
        {
            if (work.Length < size) work = new byte[size];
            return work;
        }

        public void Send(byte[] data, int offset, int size, int flags)
        {
            if (offset != 0)
            {
                byte[] part = new byte[size];
                Buffer.BlockCopy(data, offset, part, 0, size);
                data = part;
            }
            s.SendFrame(data, size, (flags & SNDMORE) != 0);
        }

        public void Send(byte[] data, int flags = 0) { Send(data, 0, data.Length, flags); }
        public void Send(string data, int flags = 0) { Send(Encoding.ASCII.GetBytes(data), flags); }
        public void Send(int value, int flags = 0) { Send(BitConverter.GetBytes(value), flags); }
        public void SendEmpty(int flags = 0) { Send(new byte[0], flags); }

        internal byte[] ReceiveFrame(out bool more)
        {
            if (rcvTimeout == TimeSpan.MinValue)
                return s.ReceiveFrameBytes(out more);
            byte[] frame;
            if (!s.TryReceiveFrameBytes(rcvTimeout, out frame, out more))
                throw new ZMQTimeoutException();
            return frame;
        }

        /// <summary>Receives one frame into buffer, growing it when the frame is longer.</summary>
        public void Recv(ref byte[] buffer)
        {
            bool more;
            byte[] frame = ReceiveFrame(out more);
            if (buffer == null || buffer.Length < frame.Length) buffer = new byte[frame.Length];
            Buffer.BlockCopy(frame, 0, buffer, 0, frame.Length);
            if (buffer.Length > gcbuffer.Length) gcbuffer = buffer;
        }

        internal void RaiseReceiveReady() { OnReceiveReady?.Invoke(this); }

        public void Dispose() { s.Dispose(); }
    }
}
