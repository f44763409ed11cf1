/*
 * Empty abstract base for peer descriptors; only subclasses can construct it.
 */
namespace network
{
	public abstract class PeerDesc
	{
		protected PeerDesc() {}
	}
}
