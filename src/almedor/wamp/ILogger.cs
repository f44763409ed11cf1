/*
 * Logging sink with three severity levels, each taking a message string.
 */
namespace almedor.wamp
{
	public interface ILogger
	{
		void Log(string msg);
		void LogWarning(string msg);
		void LogError(string msg);
	}
}
