/*
 * Supplies a cancellation that never asks to cancel, shared through one static instance.
 */
namespace GARTATRO.Tasks
{
	public class TaskCancellation : ITaskCancellation
	{
		public static readonly TaskCancellation Empty = new TaskCancellation();

		public bool IsCancellationRequested => false;
	}
}
