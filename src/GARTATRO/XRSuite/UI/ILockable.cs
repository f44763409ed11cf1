/*
 * Declares a pair of calls that lock and unlock an element.
 */
namespace GARTATRO.XRSuite.UI
{
	public interface ILockable
	{
		void Lock();

		void Unlock();
	}
}
