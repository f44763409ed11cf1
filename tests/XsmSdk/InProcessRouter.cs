/*
 * Routes WAMP messages between test sessions in memory. A session's SendAsync calls Receive
 * directly under the router's lock. The router answers by calling Deliver, which only queues bytes
 * in that session's inbox, and Poll later drains the inbox into the session's OnRecv callback, so
 * nothing arrives until that side is pumped. The router keeps subscriptions per topic, one callee
 * per procedure, and pending invocations, which carry YIELD and ERROR back to the right caller.
 * Pump repeats the pumps until a condition or task completes, with a time limit, and ListLogger
 * stores log lines.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using almedor.serialization.msgpack;
using almedor.wamp;
using network;

namespace Tests.XsmSdk
{
    /// <summary>
    /// A small WAMP router living in the test process: sessions join through InProcessTransport,
    /// messages are read with the SDK's ParsedMessage and written with its Message and msgpack
    /// classes. Arguments are passed on as raw msgpack bytes, as a router does.
    /// </summary>
    class InProcessRouter
    {
        /// <summary>When set, HELLO must offer AuthMethod and answer the challenge with it.</summary>
        public string Ticket;
        /// <summary>
        /// Only "ticket" is checked against Ticket itself; any other method is checked against the
        /// WAMP-CRA signature of Challenge with Ticket as the key, and only "wampcra" sends
        /// Challenge in the CHALLENGE message.
        /// </summary>
        public string AuthMethod = "wampcra";
        public string Challenge = "{\"nonce\":\"6a8e\",\"authid\":\"user\"}";

        /// <summary>
        /// One counter gives out session, subscription, publication, registration and invocation
        /// ids; it increments before use, so the first id is 1001.
        /// </summary>
        ulong nextId = 1000;
        /// <summary>
        /// Topic to (session, subscription id) pairs. A session that subscribes twice gets two
        /// entries and so two events.
        /// </summary>
        readonly Dictionary<string, List<KeyValuePair<InProcessTransport, ulong>>> subscriptions = new Dictionary<string, List<KeyValuePair<InProcessTransport, ulong>>>();
        /// <summary>
        /// Procedure to its one callee session and registration id.
        /// </summary>
        readonly Dictionary<string, KeyValuePair<InProcessTransport, ulong>> registrations = new Dictionary<string, KeyValuePair<InProcessTransport, ulong>>();
        /// <summary>
        /// Invocation id to the caller's session and the request id of its CALL.
        /// </summary>
        readonly Dictionary<ulong, KeyValuePair<InProcessTransport, ulong>> invocations = new Dictionary<ulong, KeyValuePair<InProcessTransport, ulong>>();

        public InProcessTransport Connect() { return new InProcessTransport(this); }

        /// <summary>
        /// Serialises the message, disposes it and queues the bytes for the session.
        /// </summary>
        static void Send(InProcessTransport to, Message m)
        {
            var s = new MemoryStream();
            m.Write(s);
            m.Dispose();
            to.Deliver(s.ToArray());
        }

        /// <summary>Sends a message of count elements: the head, then src's elements from index from on.</summary>
        static void SendRaw(InProcessTransport to, uint count, Action<Stream> head, byte[] src, int from)
        {
            var s = new MemoryStream();
            xsm_headers.WriteArrayHeader((int)count, s);
            head(s);
            var pa = new ParsedArray();
            pa.setData(src, 0);
            // A message with no elements past from, such as a PUBLISH of four elements, gets only
            // the new head.
            if (pa.Size > from)
            {
                int start = (int)pa.Offset(from);
                s.Write(src, start, src.Length - start);
            }
            to.Deliver(s.ToArray());
        }

        /// <summary>
        /// Writes the message type code, then each id as a long.
        /// </summary>
        static void Ids(Stream s, int type, params ulong[] ids)
        {
            Registry.Write(s, type);
            foreach (var id in ids) Registry.Write(s, (long)id);
        }

        internal void Receive(InProcessTransport from, byte[] data)
        {
            // Receive and Leave take the same lock, so the router's tables change for one message
            // at a time. Deliver only queues bytes, so replies go out under the lock without
            // calling back into a session.
            lock (this)
            {
                var m = new ParsedMessage();
                m.setData(data);
                var elements = new ParsedArray();
                // A parsed view of the same bytes, giving the element count and offsets for
                // SendRaw.
                elements.setData(data, 0);
                switch (m.Type)
                {
                    case MessageType.Hello:
                        // With no Ticket, HELLO is welcomed at once with no authentication.
                        if (Ticket == null) { Welcome(from); break; }
                        // A HELLO without authmethods counts as offering none and is aborted.
                        var methods = m.HasDetail("authmethods") ? m.GetDetail<List<string>>("authmethods") : new List<string>();
                        if (!methods.Contains(AuthMethod)) { Send(from, Message.Abort("wamp.error.no_auth_method")); break; }
                        var challenge = Message.Challenge(AuthMethod);
                        if (AuthMethod == "wampcra") challenge.addDetail("challenge", Challenge);
                        Send(from, challenge);
                        break;
                    case MessageType.Authenticate:
                        string expected = AuthMethod == "ticket" ? Ticket : ClientSession.WAMPCRASignature(Challenge, Ticket);
                        if (m.Signature == expected) Welcome(from);
                        else Send(from, Message.Abort("wamp.error.not_authorized"));
                        break;
                    case MessageType.Subscribe:
                        ulong sub = ++nextId;
                        if (!subscriptions.ContainsKey(m.Topic)) subscriptions[m.Topic] = new List<KeyValuePair<InProcessTransport, ulong>>();
                        subscriptions[m.Topic].Add(new KeyValuePair<InProcessTransport, ulong>(from, sub));
                        Send(from, Message.Subscribed(m.RequestId, new Id(sub)));
                        break;
                    case MessageType.Publish:
                        // exclude_me defaults to true: the publisher gets its own event only when it asks
                        bool excludeMe = !m.HasOption("exclude_me") || m.GetOption<bool>("exclude_me");
                        ulong publication = ++nextId;
                        List<KeyValuePair<InProcessTransport, ulong>> subs;
                        // A topic with no subscribers drops the publication; nothing goes back to
                        // the publisher.
                        if (subscriptions.TryGetValue(m.Topic, out subs))
                            foreach (var s in subs.ToArray())
                                if (!(excludeMe && s.Key == from))
                                    SendRaw(s.Key, elements.Size, st => { Ids(st, (int)MessageType.Event, s.Value, publication); Registry.Write(st, new HeterogeneousMap()); }, data, 4);
                        break;
                    case MessageType.Register:
                        // A second registration of a procedure is refused; the first callee keeps
                        // it.
                        if (registrations.ContainsKey(m.Procedure)) { Send(from, Message.Error(MessageType.Register, m.RequestId, "wamp.error.procedure_already_exists")); break; }
                        ulong reg = ++nextId;
                        registrations[m.Procedure] = new KeyValuePair<InProcessTransport, ulong>(from, reg);
                        Send(from, Message.Registered(m.RequestId, new Id(reg)));
                        break;
                    case MessageType.Call:
                        KeyValuePair<InProcessTransport, ulong> callee;
                        if (!registrations.TryGetValue(m.Procedure, out callee))
                        {
                            var error = Message.Error(MessageType.Call, m.RequestId, "wamp.error.no_such_procedure");
                            error.addDetail("procedure", m.Procedure);
                            Send(from, error);
                            break;
                        }
                        ulong invocation = ++nextId;
                        // Recorded so that the callee's YIELD or ERROR, which carry this
                        // invocation id, can go back to the caller.
                        invocations[invocation] = new KeyValuePair<InProcessTransport, ulong>(from, m.RequestId.Value);
                        // CALL [48, Request, Options, Procedure, Args...] becomes INVOCATION [68,
                        // Request, Registration, Details, Args...].
                        SendRaw(callee.Key, elements.Size, st => { Ids(st, (int)MessageType.Invocation, invocation, callee.Value); Registry.Write(st, new HeterogeneousMap()); }, data, 4);
                        break;
                    case MessageType.Yield:
                        // The YIELD's request id is the invocation id; an id not in the table
                        // throws from the indexer.
                        var caller = invocations[m.RequestId.Value];
                        invocations.Remove(m.RequestId.Value);
                        // YIELD [70, Request, Options, Args...] becomes RESULT [50, CallRequest,
                        // Details, Args...]: three elements are dropped and three written.
                        SendRaw(caller.Key, elements.Size, st => { Ids(st, (int)MessageType.Result, caller.Value); Registry.Write(st, new HeterogeneousMap()); }, data, 3);
                        break;
                    case MessageType.Error:
                        var call = invocations[m.RequestId.Value];
                        invocations.Remove(m.RequestId.Value);
                        // The callee's ERROR [8, 68, Request, Details, Error, Args...] is
                        // re-headed for the CALL, keeping the error URI and arguments from element
                        // 4 on.
                        SendRaw(call.Key, elements.Size, st => { Ids(st, (int)MessageType.Error, (ulong)MessageType.Call, call.Value); Registry.Write(st, new HeterogeneousMap()); }, data, 4);
                        break;
                    case MessageType.Goodbye:
                        Send(from, Message.Goodbye("wamp.close.goodbye_and_out"));
                        // Leave takes the lock again; C# locks are re-entrant, so this does not
                        // block.
                        Leave(from);
                        break;
                }
            }
        }

        void Welcome(InProcessTransport session)
        {
            // The id is set on the transport so that Leave can report it later.
            session.SessionId = ++nextId;
            Send(session, Message.Welcome(new Id(session.SessionId)));
        }

        /// <summary>Drops the session's subscriptions and registrations and tells wamp.session.on_leave.</summary>
        internal void Leave(InProcessTransport session)
        {
            lock (this)
            {
                // Topics keep their lists even when they become empty.
                foreach (var subs in subscriptions.Values) subs.RemoveAll(s => s.Key == session);
                // Iterates over a copy of the keys, because removing from a Dictionary while
                // enumerating it throws.
                foreach (var p in new List<string>(registrations.Keys))
                    if (registrations[p].Key == session) registrations.Remove(p);
                List<KeyValuePair<InProcessTransport, ulong>> leave;
                if (!subscriptions.TryGetValue("wamp.session.on_leave", out leave)) return;
                foreach (var s in leave)
                {
                    // The leaving session's subscriptions are already gone, so it gets no event
                    // about its own leave.
                    var ev = Message.Event(new Id(s.Value), new Id(++nextId));
                    ev.addArg((long)session.SessionId);
                    Send(s.Key, ev);
                }
            }
        }
    }

    /// <summary>A session's link to the InProcessRouter, in place of a WebSocket.</summary>
    class InProcessTransport : IWebSocketAsyncTransport
    {
        readonly InProcessRouter router;
        /// <summary>
        /// Holds messages from the router until Poll; a concurrent queue, because other sessions'
        /// sends can deliver here from their own threads.
        /// </summary>
        readonly ConcurrentQueue<byte[]> inbox = new ConcurrentQueue<byte[]>();
        Action<byte[], int> onRecv;
        bool connected;
        public ulong SessionId;

        public InProcessTransport(InProcessRouter router) { this.router = router; }

        internal void Deliver(byte[] message) { inbox.Enqueue(message); }

        /// <summary>The session goes away without GOODBYE, as when its socket closes.</summary>
        public void Close() { connected = false; router.Leave(this); }

        /// <summary>
        /// The address and proxy are ignored; connecting only sets the flag.
        /// </summary>
        public Task Connect(Uri uri, bool waitForServer, ProxyData proxy) { connected = true; return Task.FromResult(0); }
        public Task ConnectAndStart(Uri uri, ProxyData prox) { return Connect(uri, true, prox); }
        public Task ConnectAndStartNoWait(Uri uri, ProxyData prox) { return Connect(uri, false, prox); }
        public void Dispose() { }
        /// <summary>
        /// Hands every queued message to OnRecv in arrival order, and returns false.
        /// </summary>
        public bool Poll()
        {
            byte[] m;
            while (inbox.TryDequeue(out m)) onRecv(m, m.Length);
            return false;
        }
        /// <summary>
        /// ASCII uses one byte per character, so the string's length is the byte count.
        /// </summary>
        public void SendAsync(string msg) { SendAsync(System.Text.Encoding.ASCII.GetBytes(msg), msg.Length); }
        /// <summary>
        /// GetBuffer can be longer than the written data, so Length limits the count.
        /// </summary>
        public void SendAsync(MemoryStream data) { SendAsync(data.GetBuffer(), (int)data.Length); }
        public void SendAsync(byte[] array, int count)
        {
            // The router needs an array exactly count long: SendRaw copies up to the end of the
            // array, so a larger sender buffer would pass its trailing bytes on.
            var copy = new byte[count];
            Buffer.BlockCopy(array, 0, copy, 0, count);
            router.Receive(this, copy);
        }
        public void Start() { }
        public void Stop() { }
        public bool Connected { get { return connected; } }
        public int ConnectTimeoutNoWait { set { } }
        public double Elapsed { get { return 0; } }
        public bool EnableTiming { get; set; }
        public ILogger Logger { set { } }
        public bool TrustAllCertificates { set { } }
        public Action<byte[], int> OnRecv { set { onRecv = value; } }
    }

    /// <summary>Keeps what the SDK logs, for the tests to look at.</summary>
    class ListLogger : ILogger
    {
        public readonly List<string> Lines = new List<string>();
        public void Log(string msg) { lock (Lines) Lines.Add(msg); }
        /// <summary>
        /// Warnings and errors get "W " and "E " prefixes in the shared list.
        /// </summary>
        public void LogWarning(string msg) { lock (Lines) Lines.Add("W " + msg); }
        public void LogError(string msg) { lock (Lines) Lines.Add("E " + msg); }
    }

    static class Pump
    {
        /// <summary>Runs the pumps until done() holds, failing after about five seconds.</summary>
        public static void Until(Func<bool> done, params Action[] pumps)
        {
            // 500 rounds with a 10 ms sleep, about five seconds plus the time the pumps take.
            for (int i = 0; i < 500; i++)
            {
                // Checked before pumping, so a condition that already holds returns at once.
                if (done()) return;
                foreach (var p in pumps) p();
                System.Threading.Thread.Sleep(10);
            }
            throw new TimeoutException("condition not reached");
        }

        public static void Await(Task task, params Action[] pumps)
        {
            Until(() => task.IsCompleted, pumps);
            // GetResult rethrows the task's own exception rather than an AggregateException.
            task.GetAwaiter().GetResult();
        }

        public static T Await<T>(Task<T> task, params Action[] pumps)
        {
            Until(() => task.IsCompleted, pumps);
            return task.GetAwaiter().GetResult();
        }
    }
}
