/*
 * Runs the client side of a WAMP session on top of a Peer. The constructor registers handlers for
 * Welcome, Abort, Goodbye and Challenge, so replies arriving through the peer drive the state
 * field. Hello moves CLOSED to ESTABLISHING and awaits a completion source that OnWelcome fills
 * with the session id or OnAbort faults. Goodbye or Abort move ESTABLISHED to CLOSING, and a
 * Goodbye reply then moves CLOSING to CLOSED. The ticket must be set before a challenge arrives.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace almedor.wamp
{
    public class ClientSession
    {
        private Peer peer;
        private SessionState state;
        private Id session_id;

        private string ticket;
        private ILogger logger;

        public Peer Peer
        {
            get { return peer; }
        }

        public SessionState State
        {
            get { return state; }
        }

        public Id SessionId
        {
            get { return session_id; }
        }

        public string Ticket
        {
            set { ticket = value; }
        }

        public ILogger Logger
        {
            set { this.logger = value; }
        }

        /// <summary>
        /// Created by Hello just before the Hello message is sent, then completed by OnWelcome or
        /// faulted by OnAbort or a mistimed Welcome.
        /// </summary>
        TaskCompletionSource<Id> hello_completion;

        void OnWelcome(ParsedMessage msg)
        {
            if (state != SessionState.ESTABLISHING)
            {
                hello_completion.SetException(new Exception("onWelcome: wrong state, expecting ESTABLISHING, had " + state.ToString()));
                return;
            }

            session_id = msg.SessionId;
            state = SessionState.ESTABLISHED;
            hello_completion.SetResult(session_id);
        }

        public static string TimeBasedSignature(String key)
        {
            // The cast applies to TotalSeconds, so whole seconds since the Unix epoch are
            // integer-divided by 30 and the value changes every 30 seconds. For example, 95
            // seconds gives 3, and that number as decimal text is what gets signed.
            int epoch = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds / 30;
            return WAMPCRASignature(epoch + "", key);
        }

        public static String WAMPCRASignature(String message, String key)
        {
            // Encoding.ASCII turns characters outside ASCII into '?' before hashing, so such keys
            // or messages sign differently than their UTF-8 bytes would.
            var keyBytes = System.Text.Encoding.ASCII.GetBytes(key);
            var messageBytes = System.Text.Encoding.ASCII.GetBytes(message);
            var cryptographer = new System.Security.Cryptography.HMACSHA256(keyBytes);
            var bytes = cryptographer.ComputeHash(messageBytes);
            return Convert.ToBase64String(bytes);
        }

        private void onChallenge(ParsedMessage m)
        {
            string method = m.AuthMethod;
            // "ticket" sends the stored ticket unchanged, and "wampcra" signs the server's
            // "challenge" detail with the ticket as HMAC key. Any other method throws inside the
            // message handler.
            if ("ticket" == method)
            {
                using (Message m1 = Message.Authenticate(ticket))
                {
                    peer.SendMessage(m1);
                }
            }
            else if ("wampcra" == method)
            {
                using (Message m1 = Message.Authenticate(WAMPCRASignature(m.GetDetail<string>("challenge"), ticket)))
                {
                    peer.SendMessage(m1);
                }
            }
            else
            {
                throw new Exception("Authentication method " + method + " not supported");
            }
        }

        void OnGoodBye(ParsedMessage msg)
        {
            if ( state == SessionState.ESTABLISHED)
            {

                throw new Exception("Goodbye from server side not implemented");
            }
            // Only a Goodbye arriving after our own Goodbye or Abort, in CLOSING, completes a
            // close and clears the id to Id.Null.
            if ( state == SessionState.CLOSING)
            {
                state = SessionState.CLOSED;
                session_id = Id.Null;
                return;
            }
            throw new Exception("client session received 'goodbye' in  state " + state.ToString());
        }

        void OnAbort(ParsedMessage msg)
        {
            // An Abort during the handshake faults the awaiting Hello task. In every state the
            // session then ends in CNX_FAILED with no id, and because Hello demands CLOSED, Hello
            // throws from there.
            if ( state == SessionState.ESTABLISHING)
            {
                hello_completion.SetException(new Exception("Server aborted session, reason='" + msg.Reason + "'"));
            }
            state = SessionState.CNX_FAILED;
            session_id = Id.Null;
            string reason = msg.Reason;
            logger?.Log("Client session : Server aborted session, reason='" + reason + "'");
        }

        public ClientSession(Peer p)
        {
            this.peer = p;
            this.state = SessionState.CLOSED;
            this.peer.registerHandler(MessageType.Welcome, new Action<ParsedMessage>(OnWelcome));
            this.peer.registerHandler(MessageType.Abort, new Action<ParsedMessage>(OnAbort));
            this.peer.registerHandler(MessageType.Goodbye, new Action<ParsedMessage>(OnGoodBye));
            this.peer.registerHandler(MessageType.Challenge, new Action<ParsedMessage>(onChallenge));
        }

        public async Task<Id> Hello(string realm, string authid, List<string> auth_methods)
        {
            if (state != SessionState.CLOSED)
            {
                throw new Exception("Session must be closed before sending Hello");
            }
            // ESTABLISHING is set and the completion source created before SendMessage, so a
            // Welcome or Abort handled right after sending finds both ready.
            state = SessionState.ESTABLISHING;
            using (Message hello_message = Message.Hello(realm))
            {
                // All four roles are announced with empty feature maps. authid and authmethods are
                // added only when non-empty, so null and empty inputs are treated alike.
                Dictionary<string, Dictionary<string, string>> roles = new Dictionary<string, Dictionary<string, string>>
                    {
                        {"publisher", new Dictionary<string, string>()},
                        {"subscriber", new Dictionary<string, string>()},
                        {"caller",new Dictionary<string, string>()},
                        {"callee", new Dictionary<string, string>()}
                    };
                hello_message.addDetail("roles", roles);
                if (authid != null && authid.Length > 0)
                {
                    hello_message.addDetail("authid", authid);
                }
                if (auth_methods != null && auth_methods.Count>0)
                {
                    hello_message.addDetail("authmethods", auth_methods);
                }
                hello_completion = new TaskCompletionSource<Id>();
                SendMessage(hello_message);
            }

            return await hello_completion.Task;
        }



        public void Goodbye(string reason)
        {
            if (state == SessionState.ESTABLISHED)
            {
                using (Message goodbye_m = Message.Goodbye(reason))
                {
                    // CLOSING is set before sending because OnGoodBye finishes the close only from
                    // that state.
                    state = SessionState.CLOSING;
                    SendMessage(goodbye_m);
                }
            }
            else
            {
                throw new Exception("sending goodbye but not connected");
            }
        }

        public void Abort(string reason)
        {
            if (state == SessionState.ESTABLISHED)
            {
                using (Message abort_m = Message.Abort(reason))
                {
                    state = SessionState.CLOSING;
                    SendMessage(abort_m);
                }
            }
            else
            {
                throw new Exception("sending abort but not connected");
            }
        }

        public void SendMessage(Message m)
        {
            peer.SendMessage(m);
        }


    }
}
