/*
 * Adapts a native multithreaded peer, reached through WampApiBinding, to the
 * IWebSocketAsyncTransport interface. The constructor creates the native peer from a context
 * handle, and Connect or Bind then picks the client or server role. Poll drains received messages
 * into managed arrays and hands them to the client or server callback. Each send copies bytes into
 * unmanaged memory for the native call. Interface options without a native counterpart throw
 * NotSupportedException, and Start and Stop do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using almedor.wamp;
using almedor.serialization;

namespace network
{
	public class MultiThreadTransport : IDisposable, IWebSocketAsyncTransport
	{
		/// <summary>
		/// Set only by Bind. Poll uses it to decide whether received data goes to onServerRecv with
		/// its sender, or to onRecv.
		/// </summary>
		private bool isServer = false;

		private Action<byte[],int> onRecv;
		private Action<IntPtr /*peer*/,byte[],int> onServerRecv;

		private IntPtr multithread_context = IntPtr.Zero;
		/// <summary>
		/// Native peer handle, created in the constructor and released in Dispose.
		/// </summary>
		private IntPtr wrapped_peer = IntPtr.Zero;

		public bool Connected
		{
			get
			{
				return WampApiBinding.mt_peer_is_connected(wrapped_peer);
			}
		}

		public int ConnectTimeoutNoWait
		{
			set
			{
				throw new NotSupportedException();
			}
		}

		public double Elapsed
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public bool EnableTiming
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public ILogger Logger
		{
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool TrustAllCertificates
		{
			set
			{
				throw new NotSupportedException();
			}
		}

		public Action<byte[], int> OnRecv
		{
			set
			{
				onRecv = value;
			}
		}

		public Action<System.IntPtr, byte[], int> OnServerRecv
		{
			set
			{
				onServerRecv = value;
			}
		}

		public MultiThreadTransport(IntPtr ctx)
		{
			multithread_context = ctx;
			wrapped_peer = WampApiBinding.mt_peer_new(ctx);
		}

		public void Connect()
		{
			WampApiBinding.mt_peer_connect(wrapped_peer);
		}

		/// <summary>
		/// The uri, wait flag and proxy are not passed on, and the returned task is already
		/// complete.
		/// </summary>
		public Task Connect(Uri uri, bool waitForServer, ProxyData proxy)
		{
			WampApiBinding.mt_peer_connect(wrapped_peer);
			return Task.FromResult(0);
		}
		public Task Bind()
		{
			WampApiBinding.mt_peer_bind(wrapped_peer);
			isServer = true;
			return Task.FromResult(0);
		}

		public Task ConnectAndStart(Uri uri, ProxyData prox)
		{
			return Connect(uri,false,prox);
		}

		public Task ConnectAndStartNoWait(Uri uri, ProxyData prox)
		{
			return Connect(uri,false,prox);
		}

		public bool Poll()
		{
			// Number of waiting messages. Each pass reads the current message's size, data and
			// sender and copies the bytes into a managed array before popping it at the end of the
			// loop.
			int count = WampApiBinding.mt_peer_poll(wrapped_peer);

			for(int i = 0; i < count; i++)
			{
				var msg_size = WampApiBinding.mt_peer_get_msg_size(wrapped_peer);
				var msg_data = WampApiBinding.mt_peer_get_msg_data(wrapped_peer);
				var msg_sender = WampApiBinding.mt_peer_get_msg_sender(wrapped_peer);

				byte[] msg_array = new byte[msg_size];

				Marshal.Copy(msg_data,msg_array,0,msg_size);

				// Without a callback for the current role, the message is still popped and so
				// dropped.
				if(onRecv != null && !isServer)
				{
					onRecv(msg_array,msg_size);
				}
				if(onServerRecv != null && isServer)
				{
					onServerRecv(msg_sender,msg_array,msg_size);
				}
				WampApiBinding.mt_peer_pop_msg(wrapped_peer);
			}
			
			// Always returns false, whatever was received.
			return false;
		}

		public  void SendAsync(string msg)
		{
			byte[] buf_msg = Encoding.UTF8.GetBytes(msg);
			SendAsync(buf_msg,buf_msg.Length);

		}

		public void SendAsync(MemoryStream data)
		{
			// GetBuffer plus Length sends bytes 0 to Length-1 of the stream's backing array,
			// ignoring Position. For example, a 100-byte stream whose buffer holds 256 bytes sends
			// 100 bytes.
			SendAsync(data.GetBuffer(),(int)data.Length);
		}

		/// <summary>
		/// Copies the bytes into a temporary unmanaged block for the native call and frees it
		/// afterwards. The overloads with a sender address that one peer through mt_peer_send
		/// instead of the server.
		/// </summary>
		public void SendAsync(byte[] array, int count)
		{			
			IntPtr msg = Marshal.AllocHGlobal(count);
			Marshal.Copy(array,0,msg,count);
			WampApiBinding.mt_peer_send_to_server(wrapped_peer,msg,count);
			Marshal.FreeHGlobal(msg);
		}

		public void SendAsync(System.IntPtr sender, string msg)
		{
			byte[] buf_msg = Encoding.UTF8.GetBytes(msg);
			SendAsync(sender,buf_msg,buf_msg.Length);
		}

		public void SendAsync(System.IntPtr sender, MemoryStream data)
		{
			SendAsync(sender,data.GetBuffer(),(int)data.Length);
		}

		public void SendAsync(System.IntPtr sender, byte[] array, int count)
		{
			IntPtr msg = Marshal.AllocHGlobal(count);
			Marshal.Copy(array,0,msg,count);
			WampApiBinding.mt_peer_send(wrapped_peer,sender,msg,count);
			Marshal.FreeHGlobal(msg);
		}

		public void Start()
		{
		}

		public void Stop()
		{
		}
		/// <summary>
		/// Releases the native peer. The context handle passed to the constructor is not released
		/// here.
		/// </summary>
		public void Dispose()
		{
			WampApiBinding.mt_peer_delete(wrapped_peer);
		}
	}
}
