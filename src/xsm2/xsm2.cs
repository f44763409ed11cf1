/*
 * Joins a WAMP realm as a named peer and keeps a live table of the other peers, discovered from a
 * once-per-second "xsm.ping" heartbeat and dropped on session-leave events. Each newcomer's
 * PeerInfo is fetched over RPC and sorted as client, server or device. For a server or device,
 * location and the LAN flag choose between reusing the realm session and opening a direct
 * websocket session to the peer's endpoint. Callers must run TransportConnect, then OpenSession,
 * then call Update repeatedly. Update sends heartbeats, registers one queued peer, pumps every
 * session and marks silent peers inactive, which raises the server disconnect and reconnect
 * callbacks.
 */
using almedor.wamp;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reflection;
using almedor.serialization.msgpack;
using network;

namespace xsm2
{
	public enum XsmPeerType
	{
		XSM_CLIENT, XSM_SERVER, XSM_DEVICE, XSM_OTHER
	}

	/// <summary>
	/// Wire form of a peer, as returned by the "xsm.peerinfo.&lt;sessionId&gt;" RPC; type holds an
	/// XsmPeerType cast to int.
	/// </summary>
	public class PeerInfo {
		public int type;
		public string id;
		public string role;
		public string location;
		public string endpoint;
		public string physics_realm;
		public bool LAN_mode;
	};

	/// <summary>
	/// last_heartbeat is refreshed by onPeerHeartBeat, and active is recomputed by checkPeers from
	/// that time.
	/// </summary>
	public class PeerData {
		public PeerInfo peer;
		public DateTime last_heartbeat;
		public bool active;
	};

	/// <summary>
	/// Snapshot built by getPeerData; version is peers_version at build time, so a caller holding
	/// an older version knows the table changed.
	/// </summary>
	public class PeerMonitorInfo {
		public int version;
		public List<string> clients;
		public List<string> devices;
		public List<string> servers;
		public List<string> inactives;
		public PeerMonitorInfo(int v)
		{
			version = v;
			clients = new List<string>();
			servers = new List<string>();
			devices = new List<string>();
			inactives = new List<string>();
		}
	};

	public class XsmClient : IDisposable
	{
		/// <summary>
		/// Serializers are registered once per process, before any session can send or receive
		/// PeerInfo.
		/// </summary>
		static XsmClient()
		{
			Registry.Register(new xmp_peer_type());
			Registry.Register(new xmp_peer_info());
		}

		public delegate void onNewXsmPeer(PeerInfo peerInfo);
		public delegate void onXsmServerChange();

		private string name;

		/// <summary>
		/// Keyed by WAMP session id; entries are added only by RegisterNewPeerAsync after the
		/// peer's info RPC returns.
		/// </summary>
		Dictionary<long, PeerData> peers = new Dictionary<long, PeerData>();
		/// <summary>
		/// Bumped on each peer added, each peer that leaves and each active/inactive flip.
		/// </summary>
		int peers_version=0;

		string this_location;

		/// <summary>
		/// Session id of the current server peer, or nullServerId (-1) while none is known or after
		/// it left.
		/// </summary>
		long serverId=nullServerId;


		/// <summary>
		/// physics_client is either this same object (remote, LAN or fallback) or a separate
		/// session over physics_client_cnx; it stays null until a server is found.
		/// </summary>
		private almedor.wamp.Client client;
		private almedor.wamp.Client physics_client;

		private network.IWebSocketAsyncTransport client_cnx;
		private network.IWebSocketAsyncTransport physics_client_cnx;

		/// <summary>
		/// bind_device callbacks waiting for a device that has not appeared yet, keyed by device id
		/// and read by onNewDevice.
		/// </summary>
		Dictionary<string, System.Action<almedor.wamp.Client>> devices_registrations_cb = 
			new Dictionary<string, System.Action<almedor.wamp.Client>>();

		/// <summary>
		/// One entry per direct device connection; Update pumps these sessions and Dispose stops
		/// these transports.
		/// </summary>
		List<almedor.wamp.Client> device_clients = new List<almedor.wamp.Client>();
		List<network.WebSocketAsyncTransport> device_clients_cnx = new List<network.WebSocketAsyncTransport>();

		const long nullServerId = -1;

		DateTime last_hb = DateTime.Now;

		/// <summary>
		/// Ids heard in heartbeats but not yet registered, drained one per Update; left_peers holds
		/// ids whose heartbeats are ignored after they leave.
		/// </summary>
		List<long> connecting_peers = new List<long>();
		List<long> left_peers = new List<long>();

		/// <summary>
		/// Set at the end of OpenSession; until then sendHeartBeat sends nothing.
		/// </summary>
		bool connectedToRealm = false;

		bool connectedToServer = false;

		DateTime last_peer_check = DateTime.Now;

		/// <summary>
		/// True only when physics_client is its own session, so Update pumps it in addition to
		/// client.
		/// </summary>
		bool direct_physics_connection=false;

		Id sessionId;

		ILogger logger;

		/// <summary>
		/// The name is replaced by the id passed to OpenSession.
		/// </summary>
		public XsmClient(string client_name)
		{
			name = client_name;
		}

		public string Name { get { return name;} }

		/// <summary>
		/// Pushes the logger to sessions that already exist; sessions created later read the logger
		/// field when they are built.
		/// </summary>
		public ILogger Logger
		{
			set
			{ 
				logger = value;
				if(client!=null)client.Logger = value;
				if(physics_client!=null)physics_client.Logger = value;
				foreach(var d in device_clients) d.Logger = value;

			}
		}

		/// <summary>
		/// Stops and disposes only the transports; the session objects are not touched.
		/// </summary>
		public void Dispose()
		{
			if(client_cnx!=null)
			{
				client_cnx.Stop();
				client_cnx.Dispose();
			}

			if(physics_client_cnx!=null)
			{
				physics_client_cnx.Stop();
				physics_client_cnx.Dispose();
			}

			foreach(var d in device_clients_cnx)
			{
				d.Stop();
				d.Dispose();
			}
		}

		public void Abort(string reason)
		{
			foreach(var d in device_clients) d.Abort(reason);
			// In LAN or remote mode physics_client is client: its session is aborted once.
			if(physics_client!=null && physics_client!=client) physics_client.Abort(reason);
			client.Abort(reason);
		}


		public bool ConnectedToServer { get { return connectedToServer;}}


		/// <summary>
		/// Must run before OpenSession, which builds the realm session on client_cnx. A malformed
		/// endpoint throws from the Uri parse before any transport is created.
		/// </summary>
		public async Task TransportConnect(string endpoint, ProxyData proxy, bool trustCertificates, bool waitForServer)
		{
			Uri remoteEndpoint;
			try
			{
				remoteEndpoint = new Uri(endpoint);
			}
			catch(Exception e)
			{
				throw e;
			}

			client_cnx = network.WebsocketFactory.getTransport(proxy);
			client_cnx.Logger = logger;
			client_cnx.TrustAllCertificates = trustCertificates;
			if(waitForServer) await client_cnx.ConnectAndStart(remoteEndpoint, proxy);
			else await client_cnx.ConnectAndStartNoWait(remoteEndpoint, proxy);
		}

		public bool ConnectedToTransport { get { return client_cnx==null?false:client_cnx.Connected; }}

		/// <summary>
		/// A non-empty password is offered as a ticket with both "ticket" and "wampcra"; otherwise
		/// the method list is empty. After joining, it subscribes to heartbeats and leave events
		/// and registers its own info RPC under its session id, which is the name
		/// RegisterNewPeerAsync on other peers calls.
		/// </summary>
		public async Task<Id> OpenSession(string realm, string id, string location, string username, string password)
		{
			name = id;
			this_location = location;

			client = new almedor.wamp.Client(name, client_cnx);
			client.Logger = logger;

			var authMethods = new List<string>();

			if(!string.IsNullOrEmpty(password))
			{
				client.Ticket = password;
				authMethods.Add("ticket");
				authMethods.Add("wampcra");
			}

			sessionId = await client.Hello(realm, username, authMethods);

			await client.subscriber.Subscribe<long>("xsm.ping", onPeerHeartBeat);
			await client.callee.Register<PeerInfo>("xsm.peerinfo."+sessionId.Value.ToString(), getPeerInfo);

			await client.subscriber.Subscribe<long>("wamp.session.on_leave", onPeerLeave);

			// Set only after every await above has succeeded, so heartbeats start only once this
			// peer can answer info requests.
			connectedToRealm = true;

			return sessionId;
		}

		/// <summary>
		/// Removes the peer and records it in left_peers so its late heartbeats are not queued
		/// again. When the server leaves, disconnection fires only if the server was connected, and
		/// serverId is reset, so checkPeers will not raise a reconnection for it.
		/// </summary>
		void onPeerLeave(long id)
		{
			if(logger!=null) logger.LogWarning("peer "+id.ToString()+" left simulation");

			peers.Remove(id);

			if(id == serverId)
			{
				if(connectedToServer)
				{
					connectedToServer = false;
					if(onServerDisconnection!=null)
						onServerDisconnection.Invoke();
				}
				serverId = nullServerId;
			}

			left_peers.Add(id);

			peers_version++;
		}

		/// <summary>
		/// Answers the info RPC. This peer always presents itself as a client with an empty
		/// endpoint and physics realm.
		/// </summary>
		PeerInfo getPeerInfo()
		{
			return new PeerInfo()
			{
				type = (int)XsmPeerType.XSM_CLIENT,
				id = name,
				location = this_location,
				endpoint = "",
				LAN_mode = false,
				physics_realm = "",
				role = ""
			};
		}

		/// <summary>
		/// Publishes at most once every 1000 ms; with Update called every 16 ms, a ping goes out on
		/// roughly every 63rd call.
		/// </summary>
		void sendHeartBeat(DateTime now)
		{
			// A lost transport sends nothing, so Update goes on and checkPeers reports the server gone.
			if(!connectedToRealm || !ConnectedToTransport) return;
			if((now - last_hb).TotalMilliseconds > 1000)
			{
				client.publisher.Publish<long>("xsm.ping", (long)sessionId.Value);
				last_hb = now;
			}
		}

		/// <summary>
		/// Checks run in order: peers that left, this peer's own id, ids already queued, and then
		/// unknown ids, which are queued and not registered here because registration needs an
		/// awaited RPC. Only a known peer gets its heartbeat time refreshed.
		/// </summary>
		void onPeerHeartBeat(long id)
		{

			if(left_peers.Contains(id))
			{
				if(logger!=null) logger.LogError("## received peer heartbeat after leave");
				return;
			}

			if((long)client.SessionId.Value == id) return;
			if(connecting_peers.Contains(id)) return;

			if(!peers.ContainsKey(id))
			{
				connecting_peers.Add(id);
				return;
			}

			peers[id].last_heartbeat = DateTime.Now;
		}

		/// <summary>
		/// The peer is stored and the version bumped before the type dispatch. onNewServer is async
		/// void and returns at its first await. In the remote and LAN cases it finishes, including
		/// onServerConnection, before serverId is assigned. The id leaves connecting_peers when it
		/// is dequeued, so until peers holds it a later heartbeat from the same id queues it again.
		/// </summary>
		public async Task RegisterNewPeerAsync(long id)
		{
			if(logger!=null)logger.Log("XSM2 new peer, id="+id.ToString());

			var rpc_name = "xsm.peerinfo."+id.ToString();

			var info = await client.caller.CallRPC<PeerInfo>(rpc_name);

			peers[id] = new PeerData()
			{ 
				peer=info, 
				last_heartbeat = DateTime.Now, 
				active = true 
			};

			peers_version++;

			if(info.type == (int)XsmPeerType.XSM_SERVER)
			{
				onNewServer(info);
				serverId = id;
			}

			if(info.type == (int)XsmPeerType.XSM_DEVICE)
			{
				onNewDevice(info);
			}

			if(info.type == (int)XsmPeerType.XSM_CLIENT && this.onNewClient!=null)
			{
				this.onNewClient.Invoke(info);

			}
		}

		/// <summary>
		/// Lets ProcessNewPeers start a registration without Update waiting on the RPC.
		/// </summary>
		public async void RegisterNewPeer(long id)
		{
			await RegisterNewPeerAsync(id);
		}

		/// <summary>
		/// Starts one registration per call; with three peers queued, registration starts over
		/// three Update calls.
		/// </summary>
		public void ProcessNewPeers()
		{
			if(connecting_peers.Count>0)
			{
				var id = connecting_peers[0];
				connecting_peers.RemoveAt(0);
				RegisterNewPeer(id);
			}
		}

		/// <summary>
		/// Inactive peers go to inactives whatever their type; an active XSM_OTHER peer appears in
		/// no list.
		/// </summary>
		public PeerMonitorInfo getPeerData()
		{
			var data = new PeerMonitorInfo(peers_version);

			foreach(var p in peers)
			{
				var info = p.Value.peer;

				

				if(p.Value.active)
				{


					if(info.type == (int)XsmPeerType.XSM_CLIENT)
					{
						data.clients.Add(info.id);
					}
					else if(info.type == (int)XsmPeerType.XSM_DEVICE)
					{
						data.devices.Add(info.id);
					}
					else if(info.type == (int)XsmPeerType.XSM_SERVER)
					{
						data.servers.Add(info.id);
					}
				}
				else
				{
					data.inactives.Add(info.id);
				}
			}

			return data;
		}


		/// <summary>
		/// A remote server is one where both locations are non-blank and differ, for example "A"
		/// and "B"; it is reached through the realm session. A blank location on either side falls
		/// through to the LAN check, and a LAN server also reuses the realm session. Otherwise a
		/// direct websocket is opened to the server's endpoint. In every branch connectedToServer
		/// ends true and onServerConnection fires.
		/// </summary>
		async void onNewServer(PeerInfo peerInfo)
		{
			if(logger!=null) logger.Log("on new server");

			if(!string.IsNullOrWhiteSpace(this_location) && 
				!string.IsNullOrWhiteSpace(peerInfo.location) &&
			   		this_location!=peerInfo.location)
			{
				if(logger!=null) logger.Log("["+name+"] connected to remote server");
				this.physics_client = client;
				this.connectedToServer = true;
			}
			else if(peerInfo.LAN_mode)
			{
				if(logger!=null) logger.Log("["+name+"] connected to local server (LAN mode)");
				this.physics_client = client;
				this.connectedToServer = true;
			}
			else
			{
				if(logger!=null) logger.Log("["+name+"] try direct connection to server at "+peerInfo.endpoint);

				physics_client_cnx = new WebSocketAsyncTransport();

				Uri remoteEndpoint = new Uri(peerInfo.endpoint);
				var connectTask = physics_client_cnx.ConnectAndStartNoWait(remoteEndpoint, null);

				// Yields between checks until the socket reports connected or the connect task
				// faults.
				while(!physics_client_cnx.Connected && !connectTask.IsFaulted)
				{
					await Task.Yield();
				}

				if(!connectTask.IsFaulted)
				{
					physics_client = new almedor.wamp.Client(name+".physics", physics_client_cnx);
					physics_client.Logger = logger;

					// Set before Hello is awaited, so Update already pumps this session while
					// Hello is pending.
					direct_physics_connection = true;

					await physics_client.Hello(peerInfo.physics_realm, "", null);

					connectedToServer = true;
				
					if(logger!=null) logger.Log("["+name+"] direct connection to server done");
				}
				else
				{
					physics_client = client;
					if(logger!=null) logger.Log("["+name+"]  direct connection to server failed, fallback to WAN mode");
					physics_client_cnx.Dispose();

					connectedToServer = true;
				}

			}

			if(onServerConnection!=null)
				onServerConnection.Invoke(peerInfo);
		}

		/// <summary>
		/// Applies any pending bind_device callback to the session chosen for the device. Only
		/// location decides: non-blank, differing locations use the realm session, and otherwise a
		/// direct connection is tried on the device's physics realm. Any exception in connect,
		/// Hello or the callback disposes the socket and falls back to the realm session.
		/// known_devices records the chosen session so later bind_device calls subscribe at once.
		/// </summary>
		async void onNewDevice(PeerInfo info)
		{
			if(logger!=null) logger.Log("on new device");

			System.Action<almedor.wamp.Client> register_db = null;

			if(devices_registrations_cb.ContainsKey(info.id))
			{
				register_db = devices_registrations_cb[info.id];
			}
			else
			{
				if(logger!=null) logger.LogWarning("no registration callback found for device '"+info.id+"'");
			}

			if(!string.IsNullOrWhiteSpace(this_location) && 
				!string.IsNullOrWhiteSpace(info.location) &&
			   		this_location!=info.location)
			{
				if(register_db!=null) register_db.Invoke(client);
				if(logger!=null) logger.Log("remoted connected to device '"+info.id+"'");

				known_devices[info.id] = client;
			}
			else
			{
				if(logger!=null) logger.Log("trying direct connection to device '"+info.id+"'");

				var cnx = new WebSocketAsyncTransport();

				try
				{ 

					await cnx.ConnectAndStartNoWait(new Uri(info.endpoint), null);

					device_clients_cnx.Add(cnx);

					var device_client = new almedor.wamp.Client(name+"_for_"+info.id, cnx);
					device_client.Logger = logger;

					device_clients.Add(device_client);

					await device_client.Hello(info.physics_realm, "", null);

					if(register_db!=null) register_db.Invoke(device_client);

					known_devices[info.id] = device_client;

					if(logger!=null)logger.Log("Direct connected to device '"+info.id+"' done");

				}
				catch(Exception)
				{
					cnx.Dispose();

					if(logger!=null)logger.Log("Direct connected to device '"+info.id+"' failed, falling back to WAN mode");

					if(register_db!=null) register_db.Invoke(client);

					known_devices[info.id] = client;
				}
			}

			if(onDeviceConnection!=null)
				onDeviceConnection.Invoke(info);

		}


		/// <summary>
		/// Returns true if any pumped session reported activity. The time spent pumping widens the
		/// heartbeat timeout: if pumping took 300 ms, a peer is marked inactive only after 2300 ms
		/// of silence.
		/// </summary>
		public bool Update()
		{
			var now = DateTime.Now;

			sendHeartBeat(now);
			ProcessNewPeers();

			var had_some = false;

			if(client!=null) 
			{
				had_some |= client.Update();
			}

			if(direct_physics_connection) 
			{
				had_some |= physics_client.Update();
			}

			foreach(var d in device_clients) 
			{
				had_some |= d.Update();
			}

			var duration = DateTime.Now - now;

			var duration_ms = duration.TotalMilliseconds;

			checkPeers(duration_ms);

			return had_some;
		}

		/// <summary>
		/// Runs at most once per second. A peer is active if its last heartbeat is within 2000 ms
		/// plus the update duration, and each flip bumps the version, so two peers going silent add
		/// 2. Both server callbacks fire before connectedToServer changes, so handlers still read
		/// the old ConnectedToServer value. A server lost this way keeps its serverId, so its
		/// resumed heartbeats raise onServerReconnection.
		/// </summary>
		void checkPeers(double update_duration_ms)
		{
			var now = DateTime.Now;

			if((now - last_peer_check).TotalMilliseconds < 1000)
				return;

			foreach(var p in peers)
			{
				var active = true;

				if((now - p.Value.last_heartbeat).TotalMilliseconds > 2000+update_duration_ms)
				{
					active = false;
				}

				if(active != p.Value.active)
				{
					peers_version++;
				}

				p.Value.active = active;
			}

			if(serverId!=nullServerId)
			{
				if(connectedToServer)
				{
					if( !(peers.ContainsKey(serverId) && peers[serverId].active) )
					{

						if(onServerDisconnection!=null)
							onServerDisconnection.Invoke();
						connectedToServer=false;
					}
				}
				else
				{
					if( peers.ContainsKey(serverId) && peers[serverId].active )
					{

						if(onServerReconnection!=null)
							onServerReconnection.Invoke();
						connectedToServer=true;
					}
				}
			}

			last_peer_check = now;
		}

		/// <summary>
		/// The timing and physics-session calls below need physics_client, which is set only once
		/// onNewServer has run for a server.
		/// </summary>
		public void StartTiming()
		{
			physics_client.EnableTiming();
		}

		public bool TimingDone()
		{
			return physics_client.TimingDone();
		}

		public double ElapsedMilliseconds()
		{
			return physics_client.ElapsedMilliseconds();
		}

		/// <summary>
		/// Calls go to the physics session: the realm session for remote, LAN or fallback servers,
		/// or the direct session otherwise.
		/// </summary>
		public async Task<R> call_operation<R>(string name)
		{
			return await physics_client.caller.CallRPC<R>(name);
		}

		public async Task<R> call_operation<R,A0>(string name, A0 arg0)
		{
			return await physics_client.caller.CallRPC<R, A0>(name, arg0);
		}

		public async Task<R> call_operation<R,A0,A1>(string name, A0 arg0, A1 arg1)
		{
			return await physics_client.caller.CallRPC<R, A0, A1>(name, arg0, arg1);
		}

		public async Task<R> call_operation<R,A0,A1,A2>(string name, A0 arg0, A1 arg1, A2 arg2)
		{
			return await physics_client.caller.CallRPC<R, A0, A1, A2>(name, arg0, arg1, arg2);
		}

		public async Task<R> call_operation<R,A0,A1,A2,A3>(string name, A0 arg0, A1 arg1, A2 arg2, A3 arg3)
		{
			return await physics_client.caller.CallRPC<R, A0, A1, A2, A3>(name, arg0, arg1, arg2, arg3);
		}

		public async Task<R> call_operation<R,A0,A1,A2,A3,A4>(string name, A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4)
		{
			return await physics_client.caller.CallRPC<R, A0, A1, A2, A3, A4>(name, arg0, arg1, arg2, arg3, arg4);
		}

		public void send_subscribe<A0>(string topic, A0 arg0)
		{
			physics_client.publisher.Publish<A0>(topic, arg0);
		}

		public void send_subscribe<A0,A1>(string topic, A0 arg0, A1 arg1)
		{
			physics_client.publisher.Publish<A0,A1>(topic, arg0, arg1);
		}

		/// <summary>
		/// The returned Id is what unbind_publish takes; it is valid only on the physics session.
		/// </summary>
		public async Task<Id> bind_publish<A0>(string name, Action<A0> cb)
		{
			return await physics_client.subscriber.Subscribe<A0>(name, cb);
		}

		public async Task<Id> bind_publish<A0,A1>(string name, Action<A0,A1> cb)
		{
			return await physics_client.subscriber.Subscribe<A0,A1>(name, cb);
		}

		public async Task<object> unbind_publish(Id id)
		{
			return await (Task<object>)physics_client.subscriber.UnSubscribe(id);
		}

		/// <summary>
		/// These subscribe on the realm session, the same session send_rpc publishes to, and not on
		/// the physics session.
		/// </summary>
		public async Task<Id> bind_rpc(string name, MethodInfo cb, object target)
		{
			return await client.subscriber.Subscribe(name, cb, target);
		}

		public async Task<Id> bind_rpc(string name, Action cb)
		{
			return await client.subscriber.Subscribe(name, cb);
		}

		public async Task<Id> bind_rpc<A0>(string name, Action<A0> cb)
		{
			return await client.subscriber.Subscribe<A0>(name, cb);
		}

		public async Task<Id> bind_rpc<A0,A1>(string name, Action<A0,A1> cb)
		{
			return await client.subscriber.Subscribe<A0,A1>(name, cb);
		}

		public async Task<Id> bind_rpc<A0,A1,A2>(string name, Action<A0,A1,A2> cb)
		{
			return await client.subscriber.Subscribe<A0,A1,A2>(name, cb);
		}

		public async Task<Id> bind_rpc<A0,A1,A2,A3>(string name, Action<A0,A1,A2,A3> cb)
		{
			return await client.subscriber.Subscribe<A0,A1,A2,A3>(name, cb);
		}

		public async Task<Id> bind_rpc<A0,A1,A2,A3,A4>(string name, Action<A0,A1,A2,A3,A4> cb)
		{
			return await client.subscriber.Subscribe<A0,A1,A2,A3,A4>(name, cb);
		}

		public async Task<Id> bind_rpc<A0,A1,A2,A3,A4,A5>(string name, Action<A0,A1,A2,A3,A4,A5> cb)
		{
			return await client.subscriber.Subscribe<A0,A1,A2,A3,A4,A5>(name, cb);
		}

		public async Task<Id> bind_rpc<A0,A1,A2,A3,A4,A5,A6>(string name, Action<A0,A1,A2,A3,A4,A5,A6> cb)
		{
			return await client.subscriber.Subscribe<A0,A1,A2,A3,A4,A5,A6>(name, cb);
		}

		public async Task<Id> bind_rpc<A0,A1,A2,A3,A4,A5,A6,A7>(string name, Action<A0,A1,A2,A3,A4,A5,A6,A7> cb)
		{
			return await client.subscriber.Subscribe<A0,A1,A2,A3,A4,A5,A6,A7>(name, cb);
		}

		public async Task<Id> bind_rpc<A0,A1,A2,A3,A4,A5,A6,A7,A8>(string name, Action<A0,A1,A2,A3,A4,A5,A6,A7,A8> cb)
		{
			return await client.subscriber.Subscribe<A0,A1,A2,A3,A4,A5,A6,A7,A8>(name, cb);
		}

		public async Task<object> unbind_rpc(Id subscription)
		{
			return await (Task<object>)client.subscriber.UnSubscribe(subscription);
		}

		/// <summary>
		/// Reflection picks addArg&lt;T&gt; from each argument's runtime type; for example, args
		/// (3, "x") give addArg&lt;int&gt;(3), then addArg&lt;string&gt;("x"). args must not hold
		/// null, because GetType is called on each element.
		/// </summary>
		public void send_rpc(string name, bool self, params object[] args)
		{
			var pub = new Publication(name);
			for(int i=0; i<args.Length; i++) 
			{
				var cur_arg = args[i];
				var add_arg = typeof(Publication).GetMethod("addArg").MakeGenericMethod(new Type[]{cur_arg.GetType()});
				var gen_args = new object[] {cur_arg};
				add_arg.Invoke(pub, gen_args);
			}

			// WAMP brokers exclude the publisher by default; exclude_me=false makes this client
			// receive its own event as well.
			if(self)
			{
				pub.addOption<bool>("exclude_me", false);
			}

			client.publisher.Publish(pub);
			pub.Message.Dispose();
		}

		public void send_rpc(string name, bool self)
		{
			var pub = new Publication(name);

			if(self)
			{
				pub.addOption<bool>("exclude_me", false);
			}

			client.publisher.Publish(pub);
			pub.Message.Dispose();
		}

		public void send_rpc<A0>(string name, bool self, A0 arg0)
		{
			var pub = new Publication(name);

			pub.addArg<A0>(arg0);

			if(self)
			{
				pub.addOption<bool>("exclude_me", false);
			}

			client.publisher.Publish(pub);
			pub.Message.Dispose();
		}

		public void send_rpc<A0,A1>(string name, bool self, A0 arg0, A1 arg1)
		{
			var pub = new Publication(name);

			pub.addArg<A0>(arg0);
			pub.addArg<A1>(arg1);

			if(self)
			{
				pub.addOption<bool>("exclude_me", false);
			}

			client.publisher.Publish(pub);
			pub.Message.Dispose();
		}

		public void send_rpc<A0,A1,A2>(string name, bool self, A0 arg0, A1 arg1, A2 arg2)
		{
			var pub = new Publication(name);

			pub.addArg<A0>(arg0);
			pub.addArg<A1>(arg1);
			pub.addArg<A2>(arg2);

			if(self)
			{
				pub.addOption<bool>("exclude_me", false);
			}

			client.publisher.Publish(pub);
			pub.Message.Dispose();
		}

		public void send_rpc<A0,A1,A2,A3>(string name, bool self, A0 arg0, A1 arg1, A2 arg2, A3 arg3)
		{
			var pub = new Publication(name);

			pub.addArg<A0>(arg0);
			pub.addArg<A1>(arg1);
			pub.addArg<A2>(arg2);
			pub.addArg<A3>(arg3);

			if(self)
			{
				pub.addOption<bool>("exclude_me", false);
			}

			client.publisher.Publish(pub);
			pub.Message.Dispose();
		}

		public void send_rpc<A0,A1,A2,A3,A4>(string name, bool self, A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4)
		{
			var pub = new Publication(name);

			pub.addArg<A0>(arg0);
			pub.addArg<A1>(arg1);
			pub.addArg<A2>(arg2);
			pub.addArg<A3>(arg3);
			pub.addArg<A4>(arg4);

			if(self)
			{
				pub.addOption<bool>("exclude_me", false);
			}

			client.publisher.Publish(pub);
			pub.Message.Dispose();
		}

		public void send_rpc<A0,A1,A2,A3,A4,A5>(string name, bool self, A0 arg0, A1 arg1, 
			A2 arg2, A3 arg3, A4 arg4, A5 arg5)
		{
			var pub = new Publication(name);

			pub.addArg<A0>(arg0);
			pub.addArg<A1>(arg1);
			pub.addArg<A2>(arg2);
			pub.addArg<A3>(arg3);
			pub.addArg<A4>(arg4);
			pub.addArg<A5>(arg5);

			if(self)
			{
				pub.addOption<bool>("exclude_me", false);
			}

			client.publisher.Publish(pub);
			pub.Message.Dispose();
		}

		/// <summary>
		/// The topic is the device id. A device that is already known is subscribed at once on its
		/// session; otherwise the callback waits for onNewDevice, replacing any earlier binding
		/// stored for the same name.
		/// </summary>
		public void bind_device<A0>(string device_name, Action<A0> onDeviceFrame)
		{
			var reg = new Action<almedor.wamp.Client>(async c=> {
				await c.subscriber.Subscribe<A0>(device_name, onDeviceFrame );
				return;
			});

			if(known_devices.ContainsKey(device_name))
			{
				reg.Invoke(known_devices[device_name]);
			}
			else
			{
				devices_registrations_cb[device_name] = reg;
			}
			
		}

		/// <summary>
		/// Null means no handler. Server connection is raised by onNewServer, device connection by
		/// onNewDevice and new clients by RegisterNewPeerAsync; disconnection comes from
		/// onPeerLeave or checkPeers, and reconnection only from checkPeers.
		/// </summary>
		public onNewXsmPeer onServerConnection;
		public onNewXsmPeer onDeviceConnection;
		public onNewXsmPeer onNewClient;
		public onXsmServerChange onServerDisconnection;
		public onXsmServerChange onServerReconnection;

		/// <summary>
		/// Device id mapped to the session that device was bound on, either the realm session or
		/// its direct session.
		/// </summary>
		Dictionary<string, almedor.wamp.Client> known_devices = new Dictionary<string, almedor.wamp.Client>();

	}


}
