/*
 * Lifecycle states of a session, with explicit numeric values.
 */
namespace almedor.wamp
{
	public enum SessionState
	{
		CLOSED = 0,
		ESTABLISHING = 1,
		ESTABLISHED = 2,
		SHUTTING_DOWN = 3,
		CLOSING = 4,
		CNX_FAILED = 5,
		AUTHENTICATING = 6,
	}

}
