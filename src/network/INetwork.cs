/*
 * Abstract network endpoint and its factory: bind or connect by endpoint string, send streams to a
 * peer or the server, poll, and receive bytes through onRecv.
 */
using System;
using System.IO;

namespace network
{
	public abstract class INetwork : IDisposable
	{
		public delegate void onRecvCallback(PeerDesc peer, byte[] data);
		public onRecvCallback onRecv;
		public abstract string bind(string endpoint);
		public abstract void connect(string endpoint);
		public abstract void send(PeerDesc target, MemoryStream data);
		public abstract void sendToServer(MemoryStream data);
		public abstract bool poll();
		public abstract void Dispose();
	}
	public abstract class INetworkFactory
	{
		public abstract INetwork connect(string endpoint);
	}
}
