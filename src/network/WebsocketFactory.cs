namespace network
{
	public class ProxyData
	{
		public string address;
		public int port;
		public string user;
		public string password;

		/// <summary>
		/// Plain proxy URL without credentials; the port is appended as-is, so 0 yields ":0".
		/// </summary>
		public string Url
		{
			get
			{
				return "http://"+address+":"+port;
			}
		}
		public string AuthenticatedUrl
		{
			get
			{
				// Credentials are embedded only when a user is set; the password is inserted
				// unescaped, so characters like '@' or ':' change how the URL parses.
				if(string.IsNullOrWhiteSpace(user))
					return Url;
				else return "http://"+user+":"+password+"@"+address+":"+port;
			}
		}
	}
	// Factory will choose the transport depending on the use case.
	public class WebsocketFactory
	{
		public static IWebSocketAsyncTransport getTransport(ProxyData proxy)
		{
			IWebSocketAsyncTransport trans = null;
			// A proxy counts only when its address is non-blank; a ProxyData with an empty address
			// selects the direct transport.
			if(proxy !=null && !string.IsNullOrWhiteSpace(proxy.address))
			{
				// Using websocket-sharp asyn transport in order to connect through a proxy
				// Not available in ClientWebSocket implementation
				trans = new WebsocketSharpTransport();
			}
			else
			{
				// Use .net clientwebsocket async
				trans = new WebSocketAsyncTransport();
			}
			return trans;
		}
	}
}
