/*
 * Carries WAMP msgpack frames over System.Net.WebSockets.ClientWebSocket. Connect opens the
 * socket, retrying every second when told to wait for the server. Start then runs a send loop that
 * drains a queue of outgoing frames, and a receive loop that joins frame fragments into whole
 * messages and queues them. Poll hands queued messages to the OnRecv callback on the caller's
 * thread. Outgoing binary data is copied into buffers drawn from a pool that the send loop
 * refills, and Stop ends both loops through a flag and a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Cache;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using almedor.wamp;

namespace network
{
	class NoCheckCertificatePolicy : ICertificatePolicy
    {
        public NoCheckCertificatePolicy() { }

        /// <summary>
        /// Accepts a certificate only when the problem code is zero.
        /// </summary>
        public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            return certificateProblem == 0;
        }
    }
	public class WebSocketAsyncTransport : IDisposable, IWebSocketAsyncTransport
	{
		/// <summary>
		/// When EnableTiming is set, times the gap from the start of a send to the next received
		/// frame. The receive loop stops the watch and clears the flag, so each enable yields one
		/// measurement.
		/// </summary>
		private Stopwatch watch = new Stopwatch();
		/// <summary>
		/// Seconds before a no-wait Connect is cancelled.
		/// </summary>
		private int connectTimeoutNoWait_s = 3;
		
		/// <summary>
		/// Complete received messages, filled by the receive loop and drained by Poll.
		/// </summary>
		private ConcurrentQueue<byte[]> inputs = new ConcurrentQueue<byte[]>();
		/// <summary>
		/// Outgoing frames, filled by the SendAsync overloads and drained by the send loop.
		/// </summary>
		private ConcurrentQueue<SendItem> send_queue = new ConcurrentQueue<SendItem>();

		private ConcurrentQueue<byte[]> send_buffer_pool = new ConcurrentQueue<byte[]>();
		
		private ClientWebSocket ws;
		private ILogger logger;
        
        /// <summary>
        /// Grows to the largest send size seen. Pooled buffers smaller than it are neither reused
        /// by GetSendBuffer nor returned to the pool by ReleaseSendBuffer.
        /// </summary>
        private int min_send_buffer_size = 8192;

		
		private Action<byte[],int> onRecv;

		private MemoryStream recv_stream = new MemoryStream();

		private const int CHUNK_SIZE = 1024 * 8;

		/// <summary>
		/// Set by Stop. It ends the send loop and the connect retry loop.
		/// </summary>
		private bool connection_cancelled = false;
		private bool connected = false;
		private byte[] buffer = new byte[CHUNK_SIZE];

		private CancellationTokenSource cancel_source;
		private bool timing_enabled = false;

		private bool trustAllCertificates		= false;

		private Thread send_thread;
		private Thread recv_tread;

		
		public ILogger Logger
		{
			set
			{
				logger = value;
			}
		}
		public Action<byte[],int> OnRecv
		{
			set
			{
				onRecv = value;
			}
		}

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

		public void Dispose()
		{
			ws?.Dispose();
		}
		
		public bool TrustAllCertificates
		{
			set
			{
				trustAllCertificates = value;
			}
		}
		
		public bool Connected
		{
			get
			{
				return connected;
			}
		}
		public int ConnectTimeoutNoWait
		{
			set
			{
				connectTimeoutNoWait_s = value;
			}
		}
		
		public async Task Connect(Uri uri, bool waitForServer, ProxyData proxy)
		{
			connected = false;
			connection_cancelled = false;
			while(!connected && !connection_cancelled)
			{
				// Each pass builds a fresh socket and token source, because a ClientWebSocket
				// whose connect failed cannot be connected again.
				cancel_source = new CancellationTokenSource();

				// These ServicePointManager settings are static, so they apply to the whole
				// process and are not undone afterwards.
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

				if(trustAllCertificates)
					ServicePointManager.CertificatePolicy = new NoCheckCertificatePolicy();

				ws = new ClientWebSocket();
				// Asks the server for the WAMP v2 msgpack subprotocol.
				ws.Options.AddSubProtocol("wamp.2.msgpack");

				if(proxy !=null && !string.IsNullOrWhiteSpace(proxy.address))
				{
					ws.Options.Proxy = new WebProxy(proxy.Url);
					logger.Log("connecting through proxy '"+proxy.Url+"'");
				}

				try
				{
					// Without waitForServer the attempt is bounded by connectTimeoutNoWait_s; for
					// example, 3 gives a cancellation after 3000 ms.
					if(!waitForServer)
						cancel_source.CancelAfter(connectTimeoutNoWait_s * 1000);

					await ws.ConnectAsync(uri, cancel_source.Token);
					if(ws.State == WebSocketState.Open)
					{
						connected = true;
					}
				}
				catch(Exception ex)
				{
					// Without waitForServer the first failure, including the timeout cancellation,
					// goes to the caller. With it, the error and each inner error are logged and
					// the loop retries after one second.
					if(!waitForServer)
						throw ex;
					logger.LogWarning(ex.Message);
					for(var inner_except = ex.InnerException; inner_except !=  null; inner_except = inner_except.InnerException)
						logger.LogWarning(inner_except.Message);
					await Task.Delay(1000);
				}
			}
		}
        
		/// <summary>
		/// Expects a completed Connect, since both loops use ws and the receive loop exits at once
		/// unless the socket is open. The new token source replaces the connect one, so Stop
		/// cancels the pending receive.
		/// </summary>
		public void Start()
		{
			cancel_source = new CancellationTokenSource();
			send_thread = new Thread(async () =>
			{
				while(!connection_cancelled)
				{
					// The inner loop drains the queue before idling for 1 ms. A failed TryDequeue
					// yields and then tries again.
					if(send_queue.Count > 0)
					{
						while(send_queue.Count > 0)
						{
							SendItem item;
							if(!send_queue.TryDequeue(out item))
							{
								await Task.Yield();
							}
							else
							{
								// Only the first count bytes are sent, because pooled buffers can
								// be larger than the message.
								ArraySegment<byte> seg = new ArraySegment<byte>(item.data,0,item.count);
								
								if(timing_enabled)
								watch.Restart();
							
								// Stop or a lost connection aborts the socket; the receive thread reports it.
								try { await ws.SendAsync(seg, item.type, true, CancellationToken.None); }
								catch(Exception) { break; }
								// The buffer goes back to the pool only after its send completes,
								// so its bytes are not overwritten while in flight. Text buffers
								// pass through too and are kept only if they reach the minimum
								// size.
								ReleaseSendBuffer(item.data);
								item = default(SendItem);

								
							}
						}
					}
					else
					{
						Thread.Sleep(1);
					}
				}
				logger?.Log("Websocket transport : send thread finished");
			});

			recv_tread = new Thread(async () =>
			{
				List<byte> mesg = new List<byte>();
				byte[] buffer = new byte[CHUNK_SIZE];
				// Runs while the socket stays open. A failed or cancelled receive also ends it
				// through the break below.
				while(ws.State == WebSocketState.Open)
				{
					ArraySegment<byte> seg = new ArraySegment<byte>(buffer);

					WebSocketReceiveResult result;
					try
					{
						// Cancelled by Stop, or the connection lost, which ends the loop.
						result = await ws.ReceiveAsync(seg, cancel_source.Token);
						
						if(timing_enabled)
						{
							watch.Stop();
							timing_enabled = false;
						}
					}
					catch(Exception)
					{
						break;
					}

					byte[] subbuffer = new byte[result.Count];
					Buffer.BlockCopy(seg.Array,0,subbuffer,0,result.Count);
					// Bytes are appended until EndOfMessage. For example, a 20000-byte message
					// read as 8192, 8192 and 3616 bytes is queued as one 20000-byte array.
					mesg.AddRange(subbuffer);
					
					if(result.EndOfMessage)
					{
						inputs.Enqueue(mesg.ToArray());
						mesg.Clear();
					}
				}
				// Connected turns false once the receive loop ends, which is how Stop and a lost
				// connection become visible.
				connected = false;
				logger?.Log("Websocket transport : recv thread finished.");
			});
			send_thread.Start();
			recv_tread.Start();
		}
		
		/// <summary>
		/// Runs OnRecv on the calling thread for each queued message until the queue is empty, then
		/// returns false.
		/// </summary>
		public bool Poll()
		{
			bool done = false;
			while(!inputs.IsEmpty && !done)
			{
				byte[] msg;
				if(inputs.TryDequeue(out msg))
				{
					onRecv(msg,msg.Length);
				}
				else
				{
					done = true;
				}
			}
			return false;
		}
		async Task RecvLoop()
		{
			while(!connection_cancelled)
			{
				await RecvAsync();
				
			}
			connected = false;
		}
		public async Task ConnectAndStart(Uri uri,ProxyData proxy)
		{
			await Connect(uri,true,proxy);
			Start();
		}
		public async Task ConnectAndStartNoWait(Uri uri,ProxyData proxy)
		{
			await Connect(uri, false,proxy);
			Start();
		}
		
		/// <summary>
		/// Cancelling the token aborts the pending receive, and the flag ends the send loop at its
		/// next check.
		/// </summary>
		public void Stop()
		{
			connection_cancelled = true;
			cancel_source?.Cancel();
		}

		/// <summary>
		/// Example with the initial minimum of 8192: a 10000-byte request raises the minimum to
		/// 10000. A pooled 8192-byte buffer is then dequeued, found too small and dropped, and a
		/// new 10000-byte array is returned.
		/// </summary>
		private byte[] GetSendBuffer(int size)
		{
			min_send_buffer_size = Math.Max(size,min_send_buffer_size);

			if(send_buffer_pool.Count > 0)
			{
				byte[] buf;
				if(send_buffer_pool.TryDequeue(out buf))
				{
					if(buf.Length >= size)
						return buf;
					else 
						return new byte[min_send_buffer_size];
				}
				else
					return new byte[min_send_buffer_size];
			}
			else
				return new byte[min_send_buffer_size];
		}

		/// <summary>
		/// Buffers below the current minimum are let go, so the pool keeps only sizes that fit the
		/// largest request seen.
		/// </summary>
		private void ReleaseSendBuffer(byte[] data)
		{
			if(data.Length >= min_send_buffer_size)
			{
				// could clear the buffer entry here, but will be done anyway.
				send_buffer_pool.Enqueue(data);
			}
		}

		/// <summary>
		/// Text is ASCII-encoded and sent as a Text frame. Throws while not connected, including
		/// after the receive loop has ended.
		/// </summary>
		public void SendAsync(string msg)
		{
			if(!connected)
				throw new Exception("cannot send when not connected");
			var buffer = Encoding.ASCII.GetBytes(msg);
			

			SendItem si = new SendItem();
				// Avoid buffer management for string.
			si.data = buffer;
			si.count = buffer.Length;
			si.type = WebSocketMessageType.Text;
			
			send_queue.Enqueue(si);
		}
		/// <summary>
		/// Copies the bytes, so the caller can reuse array at once. The frame is sent as Binary.
		/// </summary>
		public void SendAsync(byte[] array, int count)
		{
			if(!connected)
				throw new Exception("cannot send when not connected");

			SendItem si = new SendItem();
			si.data = GetSendBuffer(count);
			
			System.Buffer.BlockCopy(array,0,si.data,0,count);
			si.count = count;
			si.type = WebSocketMessageType.Binary;
			
			send_queue.Enqueue(si);
		}
		
		/// <summary>
		/// Sends from the start of the backing array up to Length, ignoring Position.
		/// </summary>
		public void SendAsync(MemoryStream data)
		{
			SendAsync(data.GetBuffer(),(int)data.Length);
		}

		async Task RecvAsync()
		{
			ArraySegment<byte> seg = new ArraySegment<byte>(buffer);
			try
			{
				var result = await ws.ReceiveAsync(seg, cancel_source.Token);
				if(recv_stream.Position == 0  && result.EndOfMessage)
				{
					onRecv(buffer, result.Count);
				}
				else
				{
					recv_stream.Write(buffer,0,result.Count);
					if(result.EndOfMessage)
					{
						onRecv(recv_stream.GetBuffer(),(int)recv_stream.Position);
						if(buffer.Length < recv_stream.Position)
						{
							buffer = new byte[recv_stream.Position];
						}
						recv_stream.Position = 0;
						
					}
				}
			}
			catch(Exception)
			{
				await Task.Yield();
			}
		}

		/// <summary>
		/// One queued frame. count can be smaller than data.Length when data came from the pool.
		/// </summary>
		private struct SendItem
		{
			public byte[] data;
			public int count;
			public WebSocketMessageType type;
		}
	}
}
