/*
 * Sets the contract that tasks and workers share: a task runs through Execute, checks an
 * ITaskCancellation to stop early, and reports its start, its progress and a final TaskState
 * through three events. Completion and progress values travel in small read-only argument classes.
 */
using System;

namespace GARTATRO.Tasks
{
	public enum TaskState
	{
		FAILED 		= 0,
		CANCELED 	= 1,
		COMPLETED 	= 2,

		// The same states under the names other parts use.
		Aborted = CANCELED, CANCELLED = CANCELED,
		/// <summary>
		/// Each alias has the same value as its target, so a switch cannot name an alias beside its
		/// target as a separate case.
		/// </summary>
		Completed = COMPLETED, SUCCESS = COMPLETED, Success = COMPLETED,
	}

	public class TaskCompletedEventArgs
	{
		public TaskState Status { get; }

		public TaskCompletedEventArgs(TaskState p_value)
		{
			this.Status = p_value;
		}
	}

	public class TaskProgressChangedEventArgs
	{
		public float Progress { get; }

		public TaskProgressChangedEventArgs(float p_value)
		{
			this.Progress = p_value;
		}
	}

	public interface ITaskCancellation
	{
		bool IsCancellationRequested { get; }
	}

	public delegate void TaskStartedHandler (object p_sender, EventArgs p_event);
	public delegate void TaskCompletedHandler (object p_sender, TaskCompletedEventArgs p_event);
	public delegate void TaskProgressChangedHandler (object p_sender, TaskProgressChangedEventArgs p_event);

	public interface ITaskEventHandler
	{
		event TaskStartedHandler 		TaskStarted;
		event TaskCompletedHandler 		TaskCompleted;
		event TaskProgressChangedHandler TaskProgressChanged;
	}

	public interface ITask : ITaskEventHandler
	{
		void Execute(ITaskCancellation p_cancel);
	}
}
