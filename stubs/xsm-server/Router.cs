// Stand-in for the physics server's WAMP router: a WAMP v2 basic-profile router (sub-protocol wamp.2.msgpack)
// for what the xsm clients use. HELLO/WELCOME (with a ticket or wampcra challenge when the client offers one),
// SUBSCRIBE/UNSUBSCRIBE/PUBLISH/EVENT, REGISTER/UNREGISTER/CALL/INVOCATION/YIELD/RESULT/ERROR, GOODBYE/ABORT,
// and the meta event wamp.session.on_leave. Messages are read with the SDK's ParsedMessage and written with its
// Message and msgpack Registry; argument lists are handed on as they came.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using almedor.serialization.msgpack;
using almedor.wamp;

namespace xsm_server
{
    /// <summary>
    /// One WAMP session: a WebSocket peer, or a peer inside the router (Send is null, it only publishes and
    /// serves procedures).
    /// </summary>
    public class Session
    {
        public long Id;
        public string AuthId = "";
        public bool Joined;
        public Action<byte[]> Send;
        internal string AuthMethod;
        internal string Challenge;
    }

    /// <summary>
    /// A procedure served inside the router: takes the CALL, returns the RESULT's argument list, encoded.
    /// An exception becomes the ERROR reply, its message the error URI, as the SDK's Callee does.
    /// </summary>
    public delegate byte[] LocalProcedure(string procedure, ParsedMessage call);

    public class Router
    {
        /// <summary>
        /// Every session, the server peer's loop included, goes through the router under this lock.
        /// </summary>
        public readonly object Sync = new object();

        readonly string realm;
        /// <summary>
        /// Ticket that ticket and wampcra authentication are checked against; null: any ticket is taken.
        /// </summary>
        readonly string secret;

        class Subscription { public long Id; public string Topic; public List<Session> Subscribers = new List<Session>(); }
        class Registration { public long Id; public string Procedure; public bool Prefix; public Session Callee; public LocalProcedure Local; }

        readonly Dictionary<long, Session> sessions = new Dictionary<long, Session>();
        readonly Dictionary<string, Subscription> topics = new Dictionary<string, Subscription>();
        readonly Dictionary<long, Subscription> subscriptions = new Dictionary<long, Subscription>();
        readonly Dictionary<long, Registration> registrations = new Dictionary<long, Registration>();
        /// <summary>
        /// Pending invocations: the router's request id to the caller and its CALL request id.
        /// </summary>
        readonly Dictionary<long, Tuple<Session, long>> invocations = new Dictionary<long, Tuple<Session, long>>();
        readonly ParsedMessage parsed = new ParsedMessage();

        public Router(string realm, string secret)
        {
            this.realm = realm;
            this.secret = secret;
        }

        static long NewId() { return (long)Id.Random().Value; }

        /// <summary>
        /// A new WebSocket peer; it joins the realm once HELLO (and AUTHENTICATE) went through.
        /// </summary>
        public Session Open(Action<byte[]> send)
        {
            return new Session { Send = send };
        }

        /// <summary>
        /// A peer inside the router joins the realm at once.
        /// </summary>
        public Session Join(string authid)
        {
            lock (Sync)
            {
                var s = new Session { Id = NewId(), AuthId = authid, Joined = true };
                sessions[s.Id] = s;
                return s;
            }
        }

        /// <summary>
        /// The session's subscriptions and registrations go, and the others hear of it on
        /// wamp.session.on_leave (session id, authid, authrole).
        /// </summary>
        public void Leave(Session s)
        {
            lock (Sync)
            {
                if (!s.Joined) return;
                s.Joined = false;
                sessions.Remove(s.Id);
                foreach (var sub in subscriptions.Values.Where(x => x.Subscribers.Remove(s) && x.Subscribers.Count == 0).ToList())
                {
                    subscriptions.Remove(sub.Id);
                    topics.Remove(sub.Topic);
                }
                foreach (var reg in registrations.Values.Where(r => r.Callee == s).ToList())
                    registrations.Remove(reg.Id);
                var args = new MemoryStream();
                xsm_headers.WriteArrayHeader(3, args);
                Registry.Write(args, s.Id);
                Registry.Write(args, s.AuthId);
                Registry.Write(args, "user");
                Publish(s, "wamp.session.on_leave", args.ToArray());
            }
        }

        /// <summary>
        /// Registers a procedure served inside the router; a prefix registration serves every procedure that
        /// starts with it and has no exact or longer registration.
        /// </summary>
        public void Register(Session owner, string procedure, bool prefix, LocalProcedure f)
        {
            lock (Sync)
            {
                var r = new Registration { Id = NewId(), Procedure = procedure, Prefix = prefix, Callee = owner, Local = f };
                registrations[r.Id] = r;
            }
        }

        /// <summary>
        /// Publishes an encoded argument list to the topic's subscribers, the publisher left out.
        /// </summary>
        public void Publish(Session from, string topic, byte[] args)
        {
            lock (Sync)
            {
                Deliver(from, topic, new Payload(args, 0, args.Length, 1), true);
            }
        }

        public void Receive(Session s, byte[] data)
        {
            lock (Sync)
            {
                try
                {
                    parsed.setData(data);
                    if (!s.Joined && parsed.Type != MessageType.Hello && parsed.Type != MessageType.Authenticate)
                        throw new InvalidDataException("message before the session was established");
                    Dispatch(s, parsed);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[router] " + e.Message);
                    Send(s, Message.Abort("wamp.error.protocol_violation"));
                    Leave(s);
                }
            }
        }

        void Dispatch(Session s, ParsedMessage m)
        {
            switch (m.Type)
            {
                case MessageType.Hello: OnHello(s, m); break;
                case MessageType.Authenticate: OnAuthenticate(s, m); break;
                case MessageType.Goodbye:
                    Send(s, Message.Goodbye("wamp.close.goodbye_and_out"));
                    Leave(s);
                    break;
                case MessageType.Abort: Leave(s); break;
                case MessageType.Subscribe: OnSubscribe(s, m); break;
                case MessageType.Unsubscribe: OnUnsubscribe(s, m); break;
                case MessageType.Publish: OnPublish(s, m); break;
                case MessageType.Register: OnRegister(s, m); break;
                case MessageType.Unregister: OnUnregister(s, m); break;
                case MessageType.Call: OnCall(s, m); break;
                case MessageType.Yield: OnYield(s, m); break;
                case MessageType.Error: OnError(s, m); break;
                default: throw new InvalidDataException("unexpected message type " + m.Type);
            }
        }

        #region session
        void OnHello(Session s, ParsedMessage m)
        {
            if (s.Joined) throw new InvalidDataException("HELLO in an established session");
            if (m.Realm != realm)
            {
                Send(s, Message.Abort("wamp.error.no_such_realm"));
                return;
            }
            s.AuthId = m.HasDetail("authid") ? m.GetDetail<string>("authid") : "";
            var methods = m.HasDetail("authmethods") ? m.GetDetail<List<string>>("authmethods") : new List<string>();
            if (methods.Contains("wampcra"))
            {
                s.AuthMethod = "wampcra";
                s.Challenge = "{\"authid\":\"" + s.AuthId + "\",\"authrole\":\"user\",\"authmethod\":\"wampcra\",\"authprovider\":\"static\",\"nonce\":\""
                    + NewId() + "\",\"timestamp\":\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\",\"session\":" + NewId() + "}";
                var challenge = Message.Challenge("wampcra");
                challenge.addDetail("challenge", s.Challenge);
                Send(s, challenge);
            }
            else if (methods.Contains("ticket"))
            {
                s.AuthMethod = "ticket";
                Send(s, Message.Challenge("ticket"));
            }
            else if (secret != null)
                Send(s, Message.Abort("wamp.error.not_authorized"));
            else
                Welcome(s, "anonymous");
        }

        void OnAuthenticate(Session s, ParsedMessage m)
        {
            if (s.Joined || s.AuthMethod == null) throw new InvalidDataException("AUTHENTICATE without a challenge");
            string expected = secret == null ? null
                : s.AuthMethod == "ticket" ? secret : ClientSession.WAMPCRASignature(s.Challenge, secret);
            if (expected != null && m.Signature != expected)
                Send(s, Message.Abort("wamp.error.not_authorized"));
            else
                Welcome(s, s.AuthMethod);
        }

        void Welcome(Session s, string method)
        {
            s.Id = NewId();
            s.Joined = true;
            sessions[s.Id] = s;
            var welcome = Message.Welcome(new Id((ulong)s.Id));
            welcome.addDetail("authid", s.AuthId);
            welcome.addDetail("authrole", "user");
            welcome.addDetail("authmethod", method);
            welcome.addDetail("roles", new Dictionary<string, Dictionary<string, string>>
                { { "broker", new Dictionary<string, string>() }, { "dealer", new Dictionary<string, string>() } });
            Send(s, welcome);
        }
        #endregion

        #region broker
        void OnSubscribe(Session s, ParsedMessage m)
        {
            // The match option is not read, so a prefix or wildcard subscription gets only the
            // events of the topic spelled exactly as given. A WAMP router with pattern-based
            // subscription delivers every matching topic.
            string topic = m.Topic;
            Subscription sub;
            if (!topics.TryGetValue(topic, out sub))
            {
                sub = new Subscription { Id = NewId(), Topic = topic };
                topics[topic] = sub;
                subscriptions[sub.Id] = sub;
            }
            if (!sub.Subscribers.Contains(s)) sub.Subscribers.Add(s);
            Send(s, Message.Subscribed(m.RequestId, new Id((ulong)sub.Id)));
        }

        void OnUnsubscribe(Session s, ParsedMessage m)
        {
            Subscription sub;
            if (!subscriptions.TryGetValue((long)m.SubscriptionId.Value, out sub) || !sub.Subscribers.Remove(s))
            {
                Send(s, Message.Error(MessageType.Unsubscribe, m.RequestId, "wamp.error.no_such_subscription"));
                return;
            }
            if (sub.Subscribers.Count == 0)
            {
                subscriptions.Remove(sub.Id);
                topics.Remove(sub.Topic);
            }
            Send(s, Message.Unsubscribed(m.RequestId));
        }

        void OnPublish(Session s, ParsedMessage m)
        {
            bool exclude_me = !m.HasOption("exclude_me") || m.GetOption<bool>("exclude_me");
            long publication = Deliver(s, m.Topic, Payload.Of(m), exclude_me);
            if (m.HasOption("acknowledge") && m.GetOption<bool>("acknowledge"))
                Send(s, Message.Published(m.RequestId, new Id((ulong)publication)));
        }

        long Deliver(Session from, string topic, Payload p, bool exclude_me)
        {
            long publication = NewId();
            Subscription sub;
            if (!topics.TryGetValue(topic, out sub)) return publication;
            byte[] evt = Frame(MessageType.Event, 3, w => { Registry.Write(w, sub.Id); Registry.Write(w, publication); xsm_headers.WriteMapHeader(0, w); }, p);
            foreach (var to in sub.Subscribers.ToList())
                if (!(exclude_me && to == from)) Send(to, evt);
            return publication;
        }
        #endregion

        #region dealer
        void OnRegister(Session s, ParsedMessage m)
        {
            string procedure = m.Procedure;
            // Only match "prefix" makes a pattern. A wildcard registration is kept as an exact one
            // and is found only by a call to its literal URI, unlike WAMP pattern-based
            // registration, where empty URI components match any component.
            bool prefix = m.HasOption("match") && m.GetOption<string>("match") == "prefix";
            if (registrations.Values.Any(r => r.Procedure == procedure && r.Prefix == prefix))
            {
                Send(s, Message.Error(MessageType.Register, m.RequestId, "wamp.error.procedure_already_exists"));
                return;
            }
            var reg = new Registration { Id = NewId(), Procedure = procedure, Prefix = prefix, Callee = s };
            registrations[reg.Id] = reg;
            Send(s, Message.Registered(m.RequestId, new Id((ulong)reg.Id)));
        }

        void OnUnregister(Session s, ParsedMessage m)
        {
            Registration reg;
            if (!registrations.TryGetValue((long)m.RegistrationId.Value, out reg) || reg.Callee != s)
            {
                Send(s, Message.Error(MessageType.Unregister, m.RequestId, "wamp.error.no_such_registration"));
                return;
            }
            registrations.Remove(reg.Id);
            Send(s, Message.UnRegistered(m.RequestId));
        }

        /// <summary>
        /// The exact registration, else the longest prefix one.
        /// </summary>
        Registration Find(string procedure)
        {
            return registrations.Values.FirstOrDefault(r => !r.Prefix && r.Procedure == procedure)
                ?? registrations.Values.Where(r => r.Prefix && procedure.StartsWith(r.Procedure))
                    .OrderByDescending(r => r.Procedure.Length).FirstOrDefault();
        }

        void OnCall(Session s, ParsedMessage m)
        {
            long request = (long)m.RequestId.Value;
            string procedure = m.Procedure;
            var reg = Find(procedure);
            if (reg == null)
            {
                var error = Message.Error(MessageType.Call, m.RequestId, "wamp.error.no_such_procedure");
                error.addDetail("procedure", procedure);
                Send(s, error);
            }
            else if (reg.Local != null)
            {
                byte[] result;
                try
                {
                    result = reg.Local(procedure, m);
                }
                catch (Exception e)
                {
                    Send(s, Message.Error(MessageType.Call, new Id((ulong)request), (e.InnerException ?? e).Message));
                    return;
                }
                Send(s, Frame(MessageType.Result, 2, w => { Registry.Write(w, request); xsm_headers.WriteMapHeader(0, w); },
                    new Payload(result, 0, result.Length, 1)));
            }
            else
            {
                long invocation = NewId();
                invocations[invocation] = Tuple.Create(s, request);
                Send(reg.Callee, Frame(MessageType.Invocation, 3, w => { Registry.Write(w, invocation); Registry.Write(w, reg.Id); xsm_headers.WriteMapHeader(0, w); },
                    Payload.Of(m)));
            }
        }

        void OnYield(Session s, ParsedMessage m)
        {
            Tuple<Session, long> call;
            if (!invocations.TryGetValue((long)m.RequestId.Value, out call)) return;
            // The first YIELD ends the call even when its options mark it as progressive, and the
            // RESULT goes out without the progress detail. A WAMP router with progressive call
            // results forwards it as such and waits for the final YIELD.
            invocations.Remove((long)m.RequestId.Value);
            Send(call.Item1, Frame(MessageType.Result, 2, w => { Registry.Write(w, call.Item2); xsm_headers.WriteMapHeader(0, w); }, Payload.Of(m)));
        }

        void OnError(Session s, ParsedMessage m)
        {
            Tuple<Session, long> call;
            if (m.ErrorType != MessageType.Invocation || !invocations.TryGetValue((long)m.RequestId.Value, out call)) return;
            invocations.Remove((long)m.RequestId.Value);
            string error = m.ErrorMessage;
            Send(call.Item1, Frame(MessageType.Error, 4, w =>
            {
                Registry.Write(w, (int)MessageType.Call);
                Registry.Write(w, call.Item2);
                xsm_headers.WriteMapHeader(0, w);
                Registry.Write(w, error);
            }, Payload.Of(m)));
        }
        #endregion

        #region encoding
        /// <summary>
        /// The argument list and keyword map that end a message, left encoded: Count is 0, 1 or 2 elements.
        /// </summary>
        struct Payload
        {
            public byte[] Data; public int Offset, Length, Count;
            public Payload(byte[] data, int offset, int length, int count) { Data = data; Offset = offset; Length = length; Count = count; }

            public static Payload Of(ParsedMessage m)
            {
                if (!m.HasArgs) return new Payload(new byte[0], 0, 0, 0);
                var args = m.GetArguments();
                uint length = MsgPackObject.GetSize(args.data, args.offset);
                if (m.HasKwArgs) length += MsgPackObject.GetSize(args.data, args.offset + length);
                return new Payload(args.data, (int)args.offset, (int)length, m.HasKwArgs ? 2 : 1);
            }
        }

        /// <summary>
        /// A message of the given type: the fields the writer puts, then the payload.
        /// </summary>
        static byte[] Frame(MessageType type, int fields, Action<Stream> write, Payload p)
        {
            var s = new MemoryStream();
            xsm_headers.WriteArrayHeader(1 + fields + p.Count, s);
            Registry.Write(s, (int)type);
            write(s);
            s.Write(p.Data, p.Offset, p.Length);
            return s.ToArray();
        }

        static void Send(Session s, Message m)
        {
            using (m)
            {
                var stream = new MemoryStream();
                m.Write(stream);
                Send(s, stream.ToArray());
            }
        }

        static void Send(Session s, byte[] data)
        {
            if (s.Send == null) return;
            try
            {
                s.Send(data);
            }
            catch (Exception e)
            {
                Console.WriteLine("[router] send failed: " + e.Message);
            }
        }
        #endregion
    }
}
