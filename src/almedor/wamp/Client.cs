/*
 * Assembles a WAMP client over a WebSocket transport. One Peer carries the messages, and one
 * ClientSession on that peer tracks the session state. The caller, callee, publisher and
 * subscriber role objects all share that session. The constructor links the peer and the transport
 * in both directions: outgoing messages go to the transport's SendAsync, and incoming data goes to
 * peer.OnRecv. Hello, Goodbye, Abort, State and SessionId pass straight to the session, while
 * Update and the timing members act on the transport.
 */
using System;
using System.Collections.Generic;
using network;
using System.Threading.Tasks;

namespace almedor.wamp
{
    public class Client
    {
        IWebSocketAsyncTransport networkPeer;
        Peer peer;
        ClientSession session;
        public Caller caller;
        public Callee callee;
        public Publisher publisher;
        public Subscriber subscriber;

        /// <summary>
        /// Pushes the same logger into the peer, the session and the transport. All three are
        /// assigned in the constructor, so this can be set any time after construction.
        /// </summary>
        public ILogger Logger
        {
            set
            {
                peer.Logger = value;
                session.Logger = value;
                networkPeer.Logger = value;
            }
        }

        public Client(string name, IWebSocketAsyncTransport networkPeer)
        {
            peer = new Peer(name);
            this.networkPeer = networkPeer;            
            session = new ClientSession(peer);
            caller = new Caller(session);
            callee = new Callee(session);
            subscriber = new Subscriber(session);
            publisher = new Publisher(session);
            peer.sender = this.networkPeer.SendAsync;
            this.networkPeer.OnRecv = peer.OnRecv;
        }

        public string Ticket
        {
            set { session.Ticket = value; }
        }

        public async Task<Id> Hello(string realm, string authid, List<string> methods)
        {
            return await session.Hello(realm, authid, methods);
        }

        public SessionState State
        {
            get { return session.State; }
        }

        public Id SessionId
        {
            get { return session.SessionId; }
        }

        public void Goodbye(string reason)
        {
            session.Goodbye(reason);
        }

        public void Abort(string reason)
        {
            session.Abort(reason);
        }

        public bool Update()
        {
            // Polls the transport and returns false whatever the poll does.
            networkPeer.Poll();
            return false;
        }

        public void EnableTiming()
        {
            networkPeer.EnableTiming = true;
        }

        /// <summary>
        /// True once the transport has cleared the EnableTiming flag that EnableTiming set.
        /// </summary>
        public bool TimingDone()
        {
            return !networkPeer.EnableTiming;
        }

        public double ElapsedMilliseconds()
        {
            return networkPeer.Elapsed;
        }

    }
}
