/*
 * Runs a last-value cache on its own thread. A SUB socket receives multipart messages whose first
 * frame is the topic; the remaining frames are kept per topic, as the latest value only or queued
 * when the topic is buffered. Other processes query it over a REP socket with a topic frame and
 * get back a found flag, the version and the stored frames. The caller's public methods only send
 * commands over an inproc PAIR socket to the worker, which owns its sockets and the topic
 * dictionary; Init must run first, and Dispose sends FINISH, waits for the reply and joins the
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZMQ;
using lvc_command = xde_types.lvc_command;
using xde_types_zmq;

namespace xde.client {

  //////////////////////////////////////////////////////////////////////////
  //  LVC
  //////////////////////////////////////////////////////////////////////////

  /// @brief Last Value Cache
  public class LVC : IDisposable {

//////
//  Pattern :
//
//  - A worker ZMQ thread listen to data and stores it in a array associated to a topic (multipart message)
//  - A client can communicate via a client ZMQ pattern to this worker thread to retrieve a topic
//
//  - The Synchronization is done via a command ZMQ pattern (the client send commands the the worker)
//

    private String command_address;

    private ZMQ.Context     m_ctx;
    /// <summary>
    /// Used only from the caller's thread; its peer is order_socket on the worker, in the same
    /// context as inproc requires.
    /// </summary>
    private ZMQ.Socket      m_command_socket;

    private ZMQ.Socket      sub_socket;
    private ZMQ.Socket      rep_socket;
    private ZMQ.Socket      order_socket;

    private String          m_sub_address;
    private String          m_rep_binding;
    private Thread          m_thread;

    /// <summary>
    /// Created and accessed only on the worker thread, with ByteKeyComparer so lookups compare
    /// bytes rather than references.
    /// </summary>
    private Dictionary<ByteKey, TopicStorage> topics;

    /// <summary>
    /// Scratch key refilled from each incoming topic frame; lookups use it directly, but new
    /// entries store a copy because its bytes change on the next receive. Topic frames longer than
    /// 1024 bytes make ReadMessage throw.
    /// </summary>
    private ByteKey         topicBuffer = new ByteKey(1024);

    private int MAX_BUFFER = 50; // Maximum size of a topic buffer, value picked arbitrarly

    private ByteKey tickKey = new ByteKey("tick");

    public LVC() {
    }

    public void Init(ZMQ.Context ctx, String name, String sub_address, String rep_binding) {

      m_ctx = ctx;

      m_sub_address = sub_address;
      m_rep_binding = rep_binding;

      // The name keeps each instance's command endpoint distinct; binding the same inproc address
      // twice in one context fails.
      command_address = "inproc://"+name+"_command";

      m_command_socket = new ZMQ.Socket(ctx, ZMQ.Binding.SocketType.PAIR);
      m_command_socket.Bind(command_address);

      // The address is already bound when the thread starts, so the worker's Connect to it finds
      // an endpoint.
      m_thread = new Thread(run);
      m_thread.Start();

    }

    /// <summary>
    /// The command goes with SNDMORE and the topic as the final frame; the worker reads both before
    /// its next poll. An empty topic subscribes to everything but creates no storage entry.
    /// </summary>
    public void Subscribe(String topic) {
      xde_lvc_command.send(m_command_socket, lvc_command.SUBSCRIBE, true);
      xde_string.send(m_command_socket, topic, false);
    }

    public void SubscribeBuffered(String topic) {
      xde_lvc_command.send(m_command_socket, lvc_command.SUBSCRIBE_BUF, true);
      xde_string.send(m_command_socket, topic, false);
    }

    public void SetBuffered(String topic) {
      xde_lvc_command.send(m_command_socket, lvc_command.SET_BUFFERED, true);
      xde_string.send(m_command_socket, topic, false);
    }

    public void Connect(String endpoint) {
      xde_lvc_command.send(m_command_socket, lvc_command.CONNECT, true);
      xde_string.send(m_command_socket, endpoint, false);
    }

    /// <summary>
    /// The topic goes as a raw frame, not through xde_string, because the worker copies the frame
    /// bytes straight into topicBuffer. Blocks until the worker replies; -1 means the topic is
    /// unknown.
    /// </summary>
    public int GetTopicVersion(String topic) {
      xde_lvc_command.send(m_command_socket, lvc_command.GET_VERSION, true);
      m_command_socket.Send(topic);

      int v = -1;
      xde_int.recv(m_command_socket, ref v);

      return v;
    }

    public void ClearTopic(String topic) {
      xde_lvc_command.send(m_command_socket, lvc_command.CLEAR_TOPIC, true);
      m_command_socket.Send(topic);
    }

    /// <summary>
    /// The reply confirms the worker has seen FINISH; Join then waits until it has disposed its
    /// sockets.
    /// </summary>
    void Finish() {
      xde_lvc_command.send(m_command_socket, lvc_command.FINISH, false);

      int agreement = 0;
      xde_int.recv(m_command_socket, ref agreement);

      m_thread.Join();

    }

    public void Dispose() {
      Finish();
      m_command_socket.Dispose();
    }

    /// <summary>
    /// Sockets are created here, on the thread that uses them, since ZMQ sockets must not be shared
    /// between threads.
    /// </summary>
    void run() {

      topics = new Dictionary<ByteKey, TopicStorage>(new ByteKeyComparer());

      sub_socket = new ZMQ.Socket(m_ctx, ZMQ.Binding.SocketType.SUB);
      if (m_sub_address != null) {
         sub_socket.Connect(m_sub_address);
      }

      rep_socket = new ZMQ.Socket(m_ctx, ZMQ.Binding.SocketType.REP);
      rep_socket.Bind(m_rep_binding);

      order_socket = new ZMQ.Socket(m_ctx, ZMQ.Binding.SocketType.PAIR);
      order_socket.Connect(command_address);


      Poller poller = new Poller();

      poller.Add(sub_socket);
      poller.Add(rep_socket);
      poller.Add(order_socket);

      bool finished = false;
      int timeout = -1;

      while (!finished) {

        // A timeout of -1 waits indefinitely; each handler reads a whole multipart message so the
        // next wait starts on a message boundary.
        Socket s = poller.WaitSocket(timeout);

        if (s == sub_socket) {
          OnSubReceive();
        }

        if (s == rep_socket) {
          OnRepReceive();
        }

        if (s == order_socket) {
          OnCommand(ref finished);
        }
      }

      poller.Dispose();

      sub_socket.Dispose();
      order_socket.Dispose();
      rep_socket.Dispose();

    }

    /// <summary>
    /// Each branch reads the frames that follow its command so the PAIR stream stays aligned; a
    /// command matching no branch is ignored.
    /// </summary>
    void OnCommand(ref bool finished) {

      lvc_command cmd = lvc_command.FINISH;
      xde_lvc_command.recv(order_socket, ref cmd);

      if (cmd == lvc_command.FINISH) {
        finished = true;
        xde_int.send(order_socket, 0, false);
      }

      if (cmd == lvc_command.SUBSCRIBE) {

        String topic = "";
        xde_string.recv(order_socket, ref topic);

        // ZMQ subscriptions match by prefix, so topics that merely start with this string are
        // received too.
        sub_socket.Subscribe(topic);

        // Init if needed
        if (topic != "") {
          ByteKey key = new ByteKey(topic);

          if (!topics.ContainsKey(key)) {
              TopicStorage new_t = new TopicStorage(false);
              new_t.MM.Capacity = 4;
              topics.Add(key, new_t);
          }

        }

      }

      if (cmd == lvc_command.SUBSCRIBE_BUF) {

        String topic = "";
        xde_string.recv(order_socket, ref topic);

        sub_socket.Subscribe(topic);

        // Init if needed
        if (topic != "") {
          ByteKey key = new ByteKey(topic);

          if (!topics.ContainsKey(key)) {
              TopicStorage new_t = new TopicStorage(true);
              new_t.MM.Capacity = 4;
              topics.Add(key, new_t);
          }

        }

      }

      // Only topics already in the dictionary are switched; the new FrameBuffer replaces any
      // earlier one, while MM is left as it was.
      if (cmd == lvc_command.SET_BUFFERED) {
          String topic = "";
          xde_string.recv(order_socket, ref topic);

          ByteKey key = new ByteKey(topic);

          if (topics.ContainsKey(key)) {
              TopicStorage t = topics[key];
              t.buffered = true;
              t.FB = new FrameBuffer(10);
          }
      }

      if (cmd == lvc_command.CONNECT) {

        String topic = "";
        xde_string.recv(order_socket, ref topic);

        sub_socket.Connect(topic);
      }

      if (cmd == lvc_command.GET_VERSION) {

        Message m = Message.Init();
        m.Recv(order_socket, 0);
        topicBuffer.ReadMessage(ref m);

        ByteKey key = new ByteKey(topicBuffer);

        m.Dispose();

        int version = -1;
        if (topics.ContainsKey(key)) {
          version = topics[key].version;
        }

        // A reply goes out in every case because GetTopicVersion blocks waiting for it.
        xde_int.send(order_socket, version, false);
      }

      if (cmd == lvc_command.CLEAR_TOPIC) {

        Message m = Message.Init();
        m.Recv(order_socket, 0);
        topicBuffer.ReadMessage(ref m);
        m.Dispose();

        ByteKey key = new ByteKey(topicBuffer);


        if (topics.ContainsKey(key)) {
          // Clear sets the version to -1, so the next arrival for the topic brings it back to 0.
          topics[key].Clear();
        }
      }
    }

    /// <summary>
    /// An unknown topic is created unbuffered at version 0; each later arrival increments the
    /// version, even when a full buffered queue then drops the message.
    /// </summary>
    void OnSubReceive() {

      Message m = Message.Init();
      m.Recv(sub_socket, 0);

      bool more = m.More;

      topicBuffer.ReadMessage(ref m);
      m.Dispose();

      TopicStorage t;

      // Allocate a Multi_Message if not already there
      if (!(topics.ContainsKey(topicBuffer))) {
        t = new TopicStorage(false);
        t.MM.Capacity = 4;
        ByteKey key = new ByteKey(topicBuffer);
        topics[key] = t;
      } else {
        t = topics[topicBuffer];
        t.version++;
      }

      if (!t.buffered) {
        // Reset discards the previous frames so only the latest message is kept; the stamp is in
        // DateTime ticks of local time.
        t.MM.Reset();
        // Storing sp_timestamp

        t.MM.timeStamp = DateTime.Now.Ticks;

        while(more) {
          Message ms = Message.Init();
          ms.Recv(sub_socket, 0);
          more = ms.More;

          t.MM.Add(ms, true);
        }
      } else {

          // Once FB.MCount exceeds MAX_BUFFER (50), the next arrival is read and dropped instead
          // of being enqueued.
          if (t.FB.MCount > MAX_BUFFER){
            // The remaining frames must still be read so the next poll starts at a topic frame.
            while(more) {
              Message md = Message.Init();
              md.Recv(sub_socket, 0);
              more = md.More;
              md.Dispose();
            }
            return;
          }

          t.FB.EnqueueMessage();

          while(more) {
            Message ms = Message.Init();
            ms.Recv(sub_socket, 0);
            more = ms.More;

            t.FB.AddFrame(ref ms);

            ms.Dispose();

          }
      }

    }

    /// <summary>
    /// A REP socket must read the whole request and send exactly one reply before its next receive,
    /// so frames after the topic are read and discarded. The reply is either a single false, or
    /// true, the version and the stored frames.
    /// </summary>
    void OnRepReceive() {
      Message m = Message.Init();
      m.Recv(rep_socket, 0);


      bool more = m.More;

      topicBuffer.ReadMessage(ref m);
      m.Dispose();

      while(more) {
        m = Message.Init();
        m.Recv(rep_socket, 0);
        more = m.More;
        m.Dispose();
      }

      if (topics.ContainsKey(topicBuffer)) {

        TopicStorage t = topics[topicBuffer];

        if (!t.buffered) {

            // A topic known but empty, for example subscribed but never received or just cleared,
            // answers false like an unknown one.
            if (t.MM.Count == 0) {
              xde_bool.send(rep_socket, false, false);
            } else {
              xde_bool.send(rep_socket, true, true);
              xde_int.send( rep_socket, t.version, true);
              t.MM.Send(rep_socket);
            }
        } else {
            if (t.FB.MCount == 0) {
              xde_bool.send(rep_socket, false, false);
            } else {
              xde_bool.send(rep_socket, true, true);
              xde_int.send( rep_socket, t.version, true);
              t.FB.SendFirst(rep_socket);
            }
        }

      } else {
        xde_bool.send(rep_socket, false, false);
      }


    }

  }
}
