/*
 * Async WebSocket transport contract: connect to a URI with optional proxy data, send text or
 * binary, and poll for received data. OnRecv delivers a buffer plus byte count, the same shape
 * Peer.OnRecv takes.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace network
{
	public interface IWebSocketAsyncTransport
	{
		Task Connect(Uri uri, bool waitForServer, ProxyData proxy);
		Task ConnectAndStart(Uri uri, ProxyData prox);
		Task ConnectAndStartNoWait(Uri uri, ProxyData prox);
		void Dispose();
		bool Poll();
		void SendAsync(string msg);
		void SendAsync(System.IO.MemoryStream data);
		void SendAsync(byte[] array, int count);
		void Start();
		void Stop();
		bool Connected { get;}
		int ConnectTimeoutNoWait { set; }
		double Elapsed { get; }
		bool EnableTiming { get; set; }
		almedor.wamp.ILogger Logger { set; }
		bool TrustAllCertificates { set; }

		System.Action<byte[], int> OnRecv { set;  }

	}
}
