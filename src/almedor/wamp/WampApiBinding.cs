/*
 * P/Invoke declarations for the native library named by dll_name. A context from create_mt_context
 * feeds mt_peer_new and start_router_thread. Peers and router threads are raw IntPtr handles with
 * no managed ownership, so callers must release them through the matching delete or stop call.
 */
using System;
using System.Runtime.InteropServices;

namespace almedor.wamp
{
	public class WampApiBinding
	{
		const string dll_name = "wamp_api.dll";

		[DllImport(dll_name)]
		public static extern IntPtr create_mt_context();
		[DllImport(dll_name)]
		public static extern IntPtr mt_peer_new(IntPtr ctx);
		[DllImport(dll_name)]
		public static extern IntPtr mt_peer_delete(IntPtr peer);
		[DllImport(dll_name)]
		public static extern void mt_peer_connect(IntPtr peer);
		[DllImport(dll_name)]
		public static extern void mt_peer_bind(IntPtr peer);
		[DllImport(dll_name)]
		public static extern int mt_peer_poll(IntPtr peer);
		/// <summary>
		/// With default marshalling, this bool is read as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport(dll_name)]
		public static extern bool mt_peer_is_connected(IntPtr peer);
		[DllImport(dll_name)]
        public static extern void mt_peer_send_to_server(IntPtr peer, IntPtr data, int size);
		[DllImport(dll_name)]
		public static extern void mt_peer_send(IntPtr peer, IntPtr target, IntPtr data, int size);
		/// <summary>
		/// Size, data and sender describe the peer's current received message; mt_peer_pop_msg is
		/// declared to move past it.
		/// </summary>
		[DllImport(dll_name)]
		public static extern int mt_peer_get_msg_size(IntPtr peer);
		[DllImport(dll_name)]
		public static extern IntPtr mt_peer_get_msg_data(IntPtr peer);
		[DllImport(dll_name)]
		public static extern IntPtr mt_peer_get_msg_sender(IntPtr peer);
		[DllImport(dll_name)]
		public static extern void mt_peer_pop_msg(IntPtr peer);

		[DllImport(dll_name)]
		public static extern IntPtr start_router_thread(IntPtr ctx, string realm);
		[DllImport(dll_name)]
		public static extern void stop_router_thread(IntPtr threadHandle);


	}
}
