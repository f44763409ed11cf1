using System.Collections.Generic;
using System.Diagnostics;

using xde.core;
using ZMQ;
using ZMQ.Binding;
using System;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;
using System.Text;

namespace XdeNetwork
{
	/// <summary>
	/// Frame-lock server: clients send a sync request each frame and are all released together once
	/// every known client has reported, or when step_timeout has passed on the physics clock since
	/// the last release.
	/// </summary>
	public class InternalZMQSyncServerAsynchronous : IDisposable
	{
		#region "fields and properties"
		private ClientConfig m_config;
		private XdeZMQContext m_context;
		private  XdeInterConnection m_interconnection;
		private XdeTime m_time;
		public bool asynchronous = false;
		private Text gui_text;

		
		/// <summary>
		/// Per-client state: reported/id_frame track the frame sync, gl_reported/gl_id_frame track
		/// the lock-status sync, and infraction accumulates physics time since the client last
		/// answered.
		/// </summary>
		public class ClientStatus
        {
            public string client_id;
            public bool reported;
            public Message id_frame;
			public float infraction;
            public bool gl_sync;
            public bool gl_reported;
            public Message gl_id_frame;
        }

        private Dictionary<string, ClientStatus> m_clientStatus  = new Dictionary<string, ClientStatus> ();

		float time=0;                    // synchro time : time of last physics step
		float deltaTime=0;               // last physics step's duration
		float time_since_last_go = 0 ;  // time since last green light
		int num_ok=0;
        int num_gl_ok=0;
        int expected_clients=0;
		int router_port=0; // Frame-lock port
		public float sync_timeout = 5.0f ; // no reply during 5 seconds => client may be killed
		public float step_timeout = 0.1f ; // frame-lock may timeout if some client is too slow  

		/// <summary>
		/// Reused buffers so GetLocalData does not allocate every frame; the same netData array is
		/// returned to every caller.
		/// </summary>
		float[] netTimes = { 0, 0};
		byte[] netData = new byte[2*sizeof(float)];

		Socket router = null;             // frame-lock socket
		ZMQPoller poller = null;
		Socket int_REQ = null;            // internal inproc socket
		Socket int_REP = null;            // internal inproc socket
		
		private int frame_number = -1 ;    // current frame number
		/// <summary>
		/// Reused for every received payload; only the first 8 bytes (two floats or one int) are
		/// ever read.
		/// </summary>
		byte[] REPBuffer = new byte[2*sizeof(float)];

		public int frame 
		{
			get
			{ 
				return frame_number ;
			}
		}

		private Stopwatch watch = null ;
		private float[] gl_times ;
		private float fps=0.0f ;
		
		
		#endregion
 

		public InternalZMQSyncServerAsynchronous(ClientConfig config, NetworkSettings settings, XdeZMQContext context,  XdeInterConnection interconnection, XdeTime time, Text text)
		{
            m_config = config;
			m_context = context;
			m_interconnection = interconnection;
			m_time = time;
			gui_text = text;
			expected_clients = settings.replicas.Count ;			
			watch = new Stopwatch ();
			gl_times = new float[8];
			
		}

		public void Init (  ) 
		{

			m_context.registerContextUser (this);
			m_interconnection.OnReplicaSentRequest += OnReplicaRequest;

			// Bind the router socket
			// If the frame-lock port is 0, the OS will choose an unused one
			// If the frame-lock port is not 0, we will try to use it
			// There may be some error if it is already in use by another application

			router = new Socket(m_context.ctx, SocketType.ROUTER);
			// The bind below may pick a port, so the real one is read back from the bound endpoint
			// rather than from the config.
			router_port=0 ; 
			router.Bind("tcp://*:"+(m_config.desc.frameLockPort==0?"*":m_config.desc.frameLockPort.ToString()));


			// Bound to a TCP address, we may retrieve our port number
			string localEndpoint = router.LAST_ENDPOINT ;
			int portIndex = localEndpoint.LastIndexOf(":");
			router_port = int.Parse(localEndpoint.Substring (portIndex+1));
            Debug.Log ( "Unity frameLock port : "+ router_port );
							
			// handler to REQREP with clients
			router.OnReceiveReady += OnSYNCREQ;

			// Some timeouts and linger settings you may consider, especially when deadlock in group tests may occur
			router.RCV_TIMEOUT = 100 ;
			router.Linger = 100;
			
			// internal REP 
			// Create and Bind the internal REP sockets for internal dialog between the main Unity thread and the router thread
			int_REP = new Socket(m_context.ctx, SocketType.REP);
			// The router is driven from the poller thread, so the Unity thread never touches it;
			// Tick and OnReplicaRequest go through this REQ/REP pair instead and block until
			// AnswerINTREQ replies.
			int_REP.Bind("inproc://syncserver");
			int_REP.OnReceiveReady += AnswerINTREQ;
			int_REP.RCV_TIMEOUT = 100 ;


			// Create internal REQ socket
			int_REQ = new Socket(m_context.ctx, SocketType.REQ );
			int_REQ.Connect("inproc://syncserver");
			int_REQ.RCV_TIMEOUT = 100 ;

			// Configure the poller to poll on the router and internal REP sockets 
			poller = new ZMQPoller(true,m_context.ctx, "inproc://stopsyncing");
			// Waits without a timeout; Dispose stops the poller before closing the sockets it
			// polls.
			poller.timeout = -1 ;
			poller.AddSocket (router);
			poller.AddSocket (int_REP);
			poller.StartPolling ();

			// Prepare the SYNC_PORT handshake message : 4 bytes with the port number 
			byte[] pdata = BitConverter.GetBytes(router_port);
			MultiMessage answer = new MultiMessage();
			Message partport = Message.Init(pdata);
			answer.Add (partport, true) ;

			// Clients asking for SYNC_PORT receive the 4-byte port; OnReplicaRequest registers
			// them in the same exchange.
			m_interconnection.SetAnswer ("SYNC_PORT", answer );
		}





		/// <summary>
		/// The poller is stopped first so no handler is running on a socket while it is disposed.
		/// </summary>
		public void Dispose()
		{
			if (poller != null && poller.isStarted)
			{
				poller.StopAndJoin();
			}
			if (int_REP != null)
			{
				int_REP.Dispose() ;
			}
			if (int_REQ != null)
			{
				int_REQ.Dispose() ;
			}
			if (router!=null)
			{
				router.Dispose() ;
			}

		}

		
		// Handler to INTERNAL REQREP dialog
        private void AnswerINTREQ(Socket socket)
        {
            
			Message m = Message.Init();
			m.Recv (socket);
			m.GetBytes (REPBuffer);
			// Command codes: 0 = TICK (followed by time and deltaTime), 1 = add client (followed
			// by the client name). A single-part message is only acknowledged.
			int command = BitConverter.ToInt32 (REPBuffer, 0);
			bool more = m.More;
			m.Dispose ();
			if (more) {
				// TICK command
				if (command == 0) {
					Message tick = Message.Init ();
					tick.Recv (socket);
					tick.GetBytes (REPBuffer);
					tick.Dispose ();
					time = BitConverter.ToSingle (REPBuffer, 0);
					deltaTime = BitConverter.ToSingle (REPBuffer, 4);

					// release from the phaslock clients that are "slow" 
					if (m_clientStatus.Count > 0) {
						List<string> to_be_removed = new List<string> ();
						foreach (ClientStatus cs in m_clientStatus.Values) {
							// Infraction grows with physics time, not wall time; with deltaTime
							// 0.02 and sync_timeout 5, a silent client is dropped after 250 ticks.
							cs.infraction += deltaTime;
							if (cs.infraction > sync_timeout) {
								to_be_removed.Add (cs.client_id);
								Debug.LogWarning ("discarding client :" + cs.client_id);
							}
						}
						// Removal is deferred to this second loop because the dictionary cannot be
						// modified while enumerating it.
						foreach (string n in to_be_removed) {
							m_clientStatus.Remove (n);

						}
						// Only counts while at least one client is registered, so with no clients
						// no release is forced.
						time_since_last_go += deltaTime;
						// Finish also the current frame if all slow clients deserted
						if (time_since_last_go > step_timeout) {
							GreenLightSync ();
						}
					
					}
				} else 	if (command == 1) {
					// add client
					Message namemsg = Message.Init ();
					namemsg.Recv (socket);
					string cname = namemsg.DataAsString ();
					namemsg.Dispose ();
					AddClient(cname);
				}
			}
            // REP sockets must answer every request, including unknown commands, or the blocked
            // REQ side and the next request would stall.
            socket.SendEmpty();
        }
		
		// Answer to a client REQ on SYNC socket
        private void OnSYNCREQ(Socket socket )
		{
            try
            {
                Message id = Message.Init();
                Message m2 = Message.Init();
                Message m3 = Message.Init();
                Message m4 = Message.Init();
				
				// ID
                id.Recv(socket);
                bool more = id.More;
                bool gotata = false;

                if (more)
                {
				// EMPTY                 
					m2.Recv(socket);
                    more = m2.More;
                }
                if (more)
                {
					// PAYLOAD
					m3.Recv(socket);
                    more = m3.More;
                }
                if (more)
                {
 					// Client name					
					m4.Recv(socket);
                    // There is no more
                    gotata = true;
                }


                if (gotata)
				{
					string cname = m4.DataAsString() ;
                    m3.GetBytes(REPBuffer);
                    int command = BitConverter.ToInt32(REPBuffer, 0);
                    // we know this client ?
                    bool ok;
                    // Requests from names never registered through SYNC_PORT are ignored, but they
                    // still trigger the all-reported check below.
                    if (m_clientStatus.ContainsKey(cname))
					{
						ClientStatus cs = m_clientStatus[cname] ;
                        // sync or gl_sync ?
                        if (command == 0)
						{
							if(!cs.reported)
							{
								cs.reported = true;
								num_ok += 1;
								// The identity frame is kept undisposed so GreenLightSync can
								// address the reply to this client.
								cs.id_frame = id;
								cs.infraction = 0;
							}
							else 
							{
								Debug.LogError("twice contacted by the same client ?");	                        
							}
						}
						else 
						{	
							if(!cs.gl_reported)
							{
								cs.gl_reported = true;
								num_gl_ok += 1;
								cs.gl_id_frame = id ;
								cs.infraction = 0;
							}
							else 
							{
								Debug.LogError("twice contacted by the same client ?");	                        
							}
						}

					}
                    // Compared with the current client count, so dropping a slow client can
                    // complete a frame the others already reported for.
                    ok = (num_ok == m_clientStatus.Count);
                    bool gok = (num_gl_ok == m_clientStatus.Count);

					m2.Dispose();
                    m3.Dispose();
                    m4.Dispose();

                    if (ok)
					{
						GreenLightSync();
					}

                    if (gok)
					{
                        GreenLightGLSync();
					}
				}
				else
				{
                    id.Dispose();
				}

            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }

        }

		/// <summary>
		/// Duplicate names are ignored, keeping the existing status.
		/// </summary>
		private void AddClient(string clientname)
		{
            if (!m_clientStatus.ContainsKey(clientname))
			{
                ClientStatus cs = new ClientStatus();
                cs.reported = false;
                cs.client_id = clientname;
				m_clientStatus[clientname] = cs ;
                Debug.Log("accepting client " + clientname);
            }
        }

		
		private void OnReplicaRequest(string topic, string clientname)
		{
			// special message for clients that want to know the SYNC_PORT
			if (topic == "SYNC_PORT" ) 
			{
				// internal request with add-client command and client name
				int_REQ.Send(1,Xde.SNDMORE);
				int_REQ.Send( clientname  );
				// wait for the answer
				Message ack = Message.Init();
				ack.Recv(int_REQ);
				ack.Dispose();
			}
			
		}

		/// <summary>
		/// Called on the Unity thread each physics step; blocks until the poller thread has applied
		/// the tick, so time and deltaTime are set before the next request is answered.
		/// </summary>
		public void Tick()
		{
			// We retrieve the local data from time manager
			byte[] localdata = m_time.GetLocalData();
			// Send the TICK command with data to OUR server thread and wait for OK ACK
			int_REQ.Send(0 ,Xde.SNDMORE);
			int_REQ.Send(localdata);
			Message m = Message.Init();
			m.Recv(int_REQ);
			m.Dispose();
			if (gui_text != null)
			{
				UpdateGUI();
			}
		}

		public byte[] GetLocalData()
		{
			netTimes[0] = time;
			netTimes[1] = deltaTime;
			Buffer.BlockCopy(netTimes, 0, netData, 0, netData.Length);
			return netData;
		}

		void UpdateFPS()
		{
			if(watch.IsRunning)
			{
				watch.Stop();
				// ElapsedMilliseconds truncates to whole milliseconds.
				float dt = watch.ElapsedMilliseconds/1000.0f ;
				
				// shift register
				float sum = 0.0f ;
				// Shifts the eight-sample window left and sums it while shifting; fps = 8 / sum,
				// e.g. eight 0.02 s frames give 50 FPS. The sum stays 0 until a non-zero sample
				// arrives, so fps is unchanged until then.
				for(int i = 0 ; i < gl_times.Length-1 ; i++)
				{
					gl_times[i]=gl_times[i+1];
					sum += gl_times[i];
				}
				gl_times[gl_times.Length-1] = dt ;
				sum += dt ;
				// Avoids division by zero while the window is still empty.
				if(sum > 0.0f)
				{
					fps = gl_times.Length/sum ;
				}
			}
			
			watch.Reset();
			watch.Start();
		}

		
		public void GreenLightSync()
		{
			UpdateFPS();	
		
			// Incremented even when no client is waiting, so frame numbers advance on every
			// release, including timeouts.
			frame_number++;

			try
			{
				byte[] ldata = GetLocalData();

				// Reset before sending so that reports arriving during the next frame are counted
				// from zero.
				num_ok = 0;
				foreach (ClientStatus cs in m_clientStatus.Values)
				{
					if (cs.reported)
					{
                        // ROUTER part, adress coded in message
                        cs.id_frame.Send(router, Xde.SNDMORE);
						// empty separator
						router.SendEmpty (Xde.SNDMORE);                        
						// frame number
                        router.Send(frame_number, Xde.SNDMORE);
						// Payload
                        router.Send(ldata);
                        // reset the flags
                        cs.reported= false ;
						time_since_last_go = 0.0f;
					}

				}
			}
			catch (Exception e)
			{
                Debug.LogError(e.ToString());
			}

        }
		
		
		/// <summary>
		/// Answers every waiting client with 1 only if the number of reports equals the configured
		/// replica count, not the currently connected count; otherwise with 0.
		/// </summary>
		public void GreenLightGLSync ()
		{


			UpdateFPS();	
		
			try
			{				
				
				// test if all expected clients reported
 				int gl = (num_gl_ok == expected_clients)?1:0 ;
                num_gl_ok = 0;

				// send to report OK for all reported  clients
				foreach (ClientStatus cs in m_clientStatus.Values)
				{
					if (cs.gl_reported)
					{
						// ROUTER part, adress coded in message
						cs.gl_id_frame.Send(router, Xde.SNDMORE);
						// empty separator
						router.SendEmpty(Xde.SNDMORE) ;
						// lock status
						router.Send(gl,Xde.NOMOREDATA);
						// Reset the flags
						cs.gl_reported = false;
						time_since_last_go = 0.0f;
					}

				}
			}
			catch (Exception e)
			{
                Debug.LogError(e.ToString());
			}

        }
		
		void UpdateGUI()
		{
			if (gui_text == null)
			{
				return ;
			}
			
			StringBuilder str = new StringBuilder();
			str.Append(string.Format("{0:F1}", fps));
			str.Append(" FPS\n ");
			foreach (ClientStatus cs in m_clientStatus.Values)
			{
				str.Append(cs.client_id);
				// Marks a client once it has gone 1.5 step timeouts without answering, e.g. 0.15 s
				// of physics time with the default 0.1.
				if (cs.infraction > 1.5f * step_timeout)
				{
					str.Append(" SLOW");
				}
				str.Append("\n");
			}
			
			gui_text.text = str.ToString();
		}


	}

	
}
