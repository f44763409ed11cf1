/*
 * Carries WAMP msgpack messages over a websocket-sharp WebSocket routed through an HTTP proxy.
 * Connect creates the socket, wires its open, close, error and message events, and waits for the
 * open. Incoming messages are queued by the library's message event and handed to OnRecv only when
 * Poll is called. Sends go straight to the library's asynchronous send, and failures are only
 * logged. Start, Stop and Dispose therefore have nothing to do.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Text;
using WebSocketSharp;
using almedor.wamp;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;

namespace network
{
	public class WebsocketSharpTransport : IDisposable, IWebSocketAsyncTransport
	{
		/// <summary>
		/// Seconds a no-wait Connect waits for the open event before throwing.
		/// </summary>
		private int connectTimeoutNoWait_s = 3;
		
		private Stopwatch watch = new Stopwatch();
		public int ConnectTimeoutNoWait
		{
			set
			{
				connectTimeoutNoWait_s = value;
			}
		}
		
		/// <summary>
		/// Messages queued by the OnMessage event and drained by Poll.
		/// </summary>
		private ConcurrentQueue<byte[]> inputs = new ConcurrentQueue<byte[]>();
		private WebSocket ws;
		private bool connected = false;

		private bool timing_enabled = false;
		public bool EnableTiming
		{
			get
			{
				return timing_enabled;
			}
			set
			{
				timing_enabled = value;
			}
		}
		public double Elapsed
		{
			get
			{
				return watch.Elapsed.TotalMilliseconds;
			}
		}

		private ILogger logger;
		public ILogger Logger
		{
			set
			{
				logger = value;
			}
		}

		private Action<byte[],int> onRecv;
		public Action<byte[],int>	OnRecv
		{
			set
			{
				onRecv = value;
			}
		}
		/// <summary>
		/// Only logs a warning when set to true, so a logger must be set first.
		/// </summary>
		public bool TrustAllCertificates
		{
			set
			{
				// not implemented in websocket-sharp
				if(value)
					logger.LogWarning("TrustAllCertificates not supported in websocket-sharp transport");
			}
		}
		/// <summary>
		/// Only usable with a non-null proxy: proxy fields are read without a check. With
		/// waitForServer a refused connection is retried; without it, the no-wait timeout applies.
		/// </summary>
		public async Task Connect(Uri uri, bool waitForServer, ProxyData proxy)
		{
			// Each Connect builds a new socket requesting the WAMP v2 msgpack subprotocol, and the
			// handlers below are attached to that socket only.
			ws = new WebSocket(uri.AbsoluteUri,"wamp.2.msgpack");
			ws.SetProxy(proxy.Url,proxy.user,proxy.password);
			logger.Log("connecting through proxy '"+proxy.Url+"' with user '"+proxy.user+"'");

			connected = false;
			var opened = new TaskCompletionSource<bool>();
			// The handlers capture the local variable opened. After the retry loop assigns a fresh
			// source, later open or close events complete the new one.
			ws.OnOpen+= (sender, e) =>
			{
				connected = true;
				opened.TrySetResult(true);
			};
			ws.OnError += (sender,e) =>
			{
				string msg = e.Message;
				logger.LogError(msg);
			};
			// A close completes the wait with false, which the checks below treat as a failed
			// attempt.
			ws.OnClose += (sender,e) =>
			{
				logger.Log("closing websocket connection, reason :'"+e.Reason+"'");
				connected = false;
				opened.TrySetResult(false);
			};

			// The first message after a timed send stops the stopwatch and clears timing, so
			// Elapsed covers one send-to-message gap.
			ws.OnMessage += (sender, e) =>
			{
				byte[] msg = e.RawData;
				if(timing_enabled)
				{
					watch.Stop();
					timing_enabled = false;
				}
				inputs.Enqueue(msg);
			};

			// ConnectAsync returns at once, and the outcome arrives through OnOpen or OnClose.
			ws.ConnectAsync();

			// Waits until the connection opens. With waitForServer a closed attempt is retried every second;
			// without it, a close or the no-wait timeout is thrown.
			while(waitForServer && !await opened.Task)
			{
				await Task.Delay(1000);
				opened = new TaskCompletionSource<bool>();
				ws.ConnectAsync();
			}
			// Example with the default 3 s: if neither open nor close fires within 3 s, the delay
			// wins and this throws. A close within 3 s also throws, because the result is false.
			if(!waitForServer && (await Task.WhenAny(opened.Task, Task.Delay(TimeSpan.FromSeconds(connectTimeoutNoWait_s))) != opened.Task || !opened.Task.Result))
				throw new Exception("connection to '"+uri+"' failed");
		}

		/// <summary>
		/// Same as Connect with waiting, since there are no loops to start.
		/// </summary>
		public async Task ConnectAndStart(Uri uri,ProxyData proxy)
		{
			await Connect(uri,true,proxy);
		}

		public async Task ConnectAndStartNoWait(Uri uri,ProxyData proxy)
		{
			await Connect(uri, false,proxy);
		}
		public bool Connected
		{
			get
			{
				return connected;
			}
		}

		public void Dispose() {}
		/// <summary>
		/// Runs OnRecv on the calling thread for each queued message, then returns false.
		/// </summary>
		public bool Poll()
		{
			while(inputs.Count > 0)
			{
				byte[] msg = null;
				if(inputs.TryDequeue(out msg))
				{
					onRecv(msg,msg.Length);
				}
			}
			return false;
		}

		/// <summary>
		/// Completion callback for each send. A false status is logged as an error.
		/// </summary>
		private void onSend(bool status)
		{
			if(!status)
				logger.LogError("websocket send failed");
		}
		/// <summary>
		/// Text is sent as UTF-8 bytes through the stream send, not as a text frame.
		/// </summary>
		public void SendAsync(string msg)
		{
			var buffer = Encoding.UTF8.GetBytes(msg);
			SendAsync(buffer,buffer.Length);
			
		}
		public void SendAsync(MemoryStream data)
		{
			// A timed send restarts the stopwatch first. The stream is then rewound, so Length
			// bytes go out from its start whatever the caller's position.
			if(timing_enabled)
				watch.Restart();
			data.Position = 0;
			ws.SendAsync(data,(int)data.Length,onSend);
		}
		public void SendAsync(byte[] array, int count)
		{
			// Wraps the first count bytes of the array without copying them.
			var msg = new MemoryStream(array,0,count);
			SendAsync(msg);
		}
		
		/// <summary>
		/// The event-driven socket runs no loops, so these are no-ops.
		/// </summary>
		public void Start() {}
		public void Stop() {}
	}
}
