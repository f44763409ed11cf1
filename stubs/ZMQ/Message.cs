// Stand-in for the ZMQ binding's messages: a frame (ZMQFrameBox, Message), a multipart message
// (MultiMessage) and a queue of multipart messages (FrameBuffer), holding the frames' bytes.
using System;
using System.Collections.Generic;
using System.Text;

namespace ZMQ
{
    public class ZMQFrameBox
    {
        protected byte[] data = new byte[0];

        public long Size { get { return data.Length; } }

        /// <summary>Copies the frame to the start of buffer.</summary>
        public void GetBytes(byte[] buffer) { Buffer.BlockCopy(data, 0, buffer, 0, data.Length); }

        public string DataAsString() { return Encoding.ASCII.GetString(data); }

        internal byte[] Data { get { return data; } }
    }

    public class Message : ZMQFrameBox, IDisposable
    {
        /// <summary>True when more frames of the same message follow the one received.</summary>
        public bool More;

        public static Message Init() { return new Message(); }
        public static Message Init(byte[] bytes) { return new Message { data = (byte[])bytes.Clone() }; }

        public void Recv(Socket socket, int flags = 0) { data = socket.ReceiveFrame(out More); }

        public void Send(Socket socket, int flags = 0) { socket.Send(data, flags); }

        public void Dispose() { }
    }

    public class MultiMessage : IDisposable
    {
        readonly List<Message> frames = new List<Message>();

        /// <summary>Receive time (DateTime ticks) that the owner stores with the frames.</summary>
        public long timeStamp;

        public int Count { get { return frames.Count; } }
        public int Capacity { get { return frames.Capacity; } set { frames.Capacity = value; } }
        public ZMQFrameBox this[int i] { get { return frames[i]; } }

        /// <summary>Appends a frame; the message keeps it (owned or not, the bytes are its own).</summary>
        public void Add(Message frame, bool owned) { frames.Add(frame); }
        /// <summary>Appends a frame holding the string's ASCII bytes.</summary>
        public void Add(string frame) { frames.Add(Message.Init(Encoding.ASCII.GetBytes(frame))); }

        public void Reset() { frames.Clear(); }

        /// <summary>Receives every frame of the next message.</summary>
        public void Read(Socket socket, int flags)
        {
            frames.Clear();
            Message m;
            do
            {
                m = Message.Init();
                m.Recv(socket, flags);
                frames.Add(m);
            } while (m.More);
        }

        /// <summary>Sends the frames as one message.</summary>
        public void Send(Socket socket)
        {
            for (int i = 0; i < frames.Count; i++)
                frames[i].Send(socket, i < frames.Count - 1 ? Socket.SNDMORE : 0);
        }

        public void Dispose() { frames.Clear(); }
    }

    /// <summary>Multipart messages kept in arrival order.</summary>
    public class FrameBuffer : IDisposable
    {
        readonly Queue<MultiMessage> messages;
        MultiMessage last;

        public FrameBuffer(int capacity) { messages = new Queue<MultiMessage>(capacity); }

        public int MCount { get { return messages.Count; } }

        /// <summary>Starts a new message at the end of the queue.</summary>
        public void EnqueueMessage()
        {
            last = new MultiMessage();
            messages.Enqueue(last);
        }

        /// <summary>Adds a copy of the frame to the message started last.</summary>
        public void AddFrame(ref Message frame) { last.Add(Message.Init(frame.Data), true); }

        /// <summary>Sends the oldest message and drops it.</summary>
        public void SendFirst(Socket socket) { messages.Dequeue().Send(socket); }

        public void Clear() { messages.Clear(); last = null; }

        public void Dispose() { Clear(); }
    }
}
