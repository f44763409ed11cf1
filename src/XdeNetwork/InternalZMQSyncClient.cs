/*
 * Keeps a replica's frames in lockstep with the primary by running a small state machine that
 * moves forward on each Sync call. It first asks the primary, through XdeInterConnection, for a
 * sync port and connects a DEALER socket to that port on the configured server address. It then
 * loops through one request and one blocking reply per call, storing the frame number it receives
 * and handing the time bytes to XdeTime. On a receive failure it drops the socket and either
 * starts again from the port request or stops in UNSYNC. SetAsynchronous and SetSynchronous park
 * the machine in ASYNC and later restore the saved state.
 */
using System;
using UnityEngine;
using System.Collections;

namespace XdeNetwork
{
    public class InternalZMQSyncClient : IDisposable
    {

        private ClientConfig m_config;
        private XdeZMQContext m_context;
        private XdeInterConnection m_interConnection;
        private XdeTime m_time;

        /// <summary>
        /// public signal
        /// </summary>
        public double sync_timeout = 4;
        public delegate void SyncEstablishedHandler(string address);
        public event SyncEstablishedHandler SyncEstablished;

        /// <summary>
        /// Sync acts only in WAITING_FOR_PORT, SENDING_REQUEST and WAITING_ANSWER; in INIT, UNSYNC
        /// and ASYNC each call does nothing.
        /// </summary>
        enum Status
        {
            INIT,
            WAITING_FOR_PORT,
            SENDING_REQUEST,
            WAITING_ANSWER,
            UNSYNC,
            ASYNC
        }

        Status status;
        /// <summary>
        /// The state to go back to when synchronous mode is restored after ASYNC.
        /// </summary>
        Status old_status;

        /// <summary>
        /// Only a request: it takes effect at the next Sync that is in WAITING_FOR_PORT or gets an
        /// answer.
        /// </summary>
        bool to_async = false;
        int sync_tp;

        byte[] timeBuffer = new byte[8];
        /// <summary>
        /// Stays -1 until the first answer from the primary has been parsed.
        /// </summary>
        int frame_number = -1;
        ZMQ.Socket REQ;

        public int frame { get { return frame_number; } }

        public InternalZMQSyncClient(XdeZMQContext context, ClientConfig config, XdeInterConnection interconnection, XdeTime time)
        {
            m_context = context;
            m_config = config;
            m_interConnection = interconnection;
            m_time = time;
            // Registering lets the context dispose this client, and with it the sync socket, when
            // the context is released.
            m_context.registerContextUser(this);

            if (interconnection.isConnectedToServer)
            {
                OnConnectedToPrimary();
            }

            // Subscribing means that each later (re)connection to the primary builds a fresh
            // socket and restarts from the port request, which is how a client in UNSYNC comes
            // back.
            interconnection.OnConnectedToPrimary += OnConnectedToPrimary;
        }

        public void Init()
        {
            sync_tp = (int)(sync_timeout * 1000);
        }

        /// <summary>
        /// Socket timeouts come from sync_tp, so they match sync_timeout only once Init has run.
        /// </summary>
        void OnConnectedToPrimary()
        {
            Debug.LogWarning("connected to primary, sending first request");
            REQ = new ZMQ.Socket(m_context.ctx, ZMQ.Binding.SocketType.DEALER);
            REQ.RCV_TIMEOUT = sync_tp;
            REQ.Linger = sync_tp;
            status = Status.WAITING_FOR_PORT;
        }

        public void Dispose()
        {
            if (REQ != null)
            {
                REQ.Dispose();
            }
        }

        public void SetAsynchronous()
        {
            to_async = true;
        }

        public void SetSynchronous()
        {
            // Resumes wherever the client was before ASYNC; net time mode is restarted only if a
            // sync connection had already been set up.
            status = old_status;
            if (status == Status.SENDING_REQUEST)
            {
                m_time.StarttNetMode();
            }

        }

        public void Sync()
        {
            if (status == Status.WAITING_FOR_PORT)
            {
                if (to_async)
                {

                    old_status = status;
                    status = Status.ASYNC;
                    to_async = false;
                    return;
                }
                // Ask primary for the sync port
                ZMQ.MultiMessage mm = m_interConnection.AskPrimary("SYNC_PORT");

                if (mm != null && mm.Count > 0)
                {
                    ZMQ.ZMQFrameBox syncport = mm[0];

                    // Only a 4-byte frame is taken as a port; it is read with BitConverter, so it
                    // uses this machine's byte order.
                    if (syncport.Size == 4)
                    {
                        byte[] portbuffer = new byte[4];
                        syncport.GetBytes(portbuffer);
                        int port = BitConverter.ToInt32(portbuffer, 0);
                        string endpoint = string.Format("tcp://{0}:{1}", m_config.desc.connection.serverAddress, port);
                        REQ.Connect(endpoint);
                        status = Status.SENDING_REQUEST;
                        Debug.Log("starting sync CLIENT " + port.ToString());
                        m_time.StarttNetMode();

                        if (SyncEstablished != null)
                        {
                            SyncEstablished(endpoint);
                        }
                    }
                }
                if (mm != null)
                {
                    mm.Dispose();
                }
                return;
            }
            else if (status == Status.SENDING_REQUEST)
            {
                // A request is two frames: an int zero, then this client's id.
                int empty = 0;
                REQ.Send(empty, ZMQ.Constants.SNDMORE);
                REQ.Send(m_config.desc.id, 0);
                status = Status.WAITING_ANSWER;
            }
            // Not an else branch, so a request sent just above is also waited for in the same
            // call, blocking up to the receive timeout.
            if (status == Status.WAITING_ANSWER)
            {
                ZMQ.Message framemessage = ZMQ.Message.Init();
                ZMQ.Message timemessage = ZMQ.Message.Init();


                try
                {
                    framemessage.Recv(REQ);
                    timemessage.Recv(REQ);

                    // The answer is read but ignored here; old_status is set to SENDING_REQUEST so
                    // that SetSynchronous resumes with a new request.
                    if (to_async)
                    {
                        m_time.StoptNetMode();
                        old_status = Status.SENDING_REQUEST;
                        to_async = false;
                        status = Status.ASYNC;
                    }
                    else
                    {

                        byte[] framenum = REQ.gcbuffer;
                        framemessage.GetBytes(framenum);
                        // Only the first 4 bytes of the frame buffer are read as the frame number.
                        frame_number = BitConverter.ToInt32(framenum, 0);

                        timemessage.GetBytes(timeBuffer);
                        m_time.SetDistantData(timeBuffer);

                        // Going back to SENDING_REQUEST makes each Sync call exactly one request
                        // and reply round trip.
                        status = Status.SENDING_REQUEST;
                    }

                    timemessage.Dispose();
                    framemessage.Dispose();

                }
                catch (ZMQ.ZMQException e)
                {
                    if (!(e is ZMQ.ZMQTimeoutException))
                    {
                        Debug.LogError(e.ToString());
                    }
                    // A timeout is logged only as lost sync, and any other ZMQ error is logged in
                    // full as well.
                    Debug.LogError("Lost Synchro with server");
                    REQ.Dispose();
                    REQ = null;
                    m_time.StoptNetMode();
                    // SERVER DISCONNECT PROCEDURE
                    if (m_interConnection.CheckServer())
                    {
                        OnConnectedToPrimary();
                    }
                    else
                    {
                        status = Status.UNSYNC;
                    }
                }

            }
        }

        public void Tick()
        {
            Sync();
        }

        /// <summary>
        /// Runs Sync once per rendered frame, after rendering; the loop never ends, so the owner
        /// has to stop the coroutine.
        /// </summary>
        public IEnumerator Request()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                Sync();
            }
        }
    }
}
