/*
 * WAMP message type codes; the code is element 0 of every message array, and ParsedMessage uses it
 * to choose per-type field positions.
 */
using almedor.serialization.msgpack;

namespace almedor.wamp
{
	/// <summary>
	/// Declared as uint, but ParsedMessage reads the code as int and casts.
	/// </summary>
	public enum MessageType : uint
	{
		Hello = 1,
		Welcome = 2,
		Abort = 3,
		Challenge = 4,
		Authenticate = 5,
		Goodbye = 6,
		Error = 8,

		Publish = 16,
		Published = 17,

		Subscribe = 32,
		Subscribed = 33,
		Unsubscribe = 34,
		Unsubscribed = 35,
		Event = 36,

		Call = 48,
		Result = 50,

		Register = 64,
		Registered = 65,
		Unregister = 66,
		Unregistered = 67,
		Invocation = 68,
		Yield = 70,

	}
}
