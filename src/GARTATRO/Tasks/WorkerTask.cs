/*
 * Serves as the base for tasks that Worker can run. Subclasses implement Execute and call the
 * protected On methods to raise the events. Worker sets MainThreadOperator before calling Execute,
 * so the task can send actions back to the thread that created the Worker.
 */
using System;

namespace GARTATRO.Tasks
{
	public abstract class WorkerTask : IUnityTask
	{
		public MainThreadOperation MainThreadOperator { get; set; }

		public abstract void Execute(ITaskCancellation p_cancel);

		public event TaskStartedHandler TaskStarted;
		public event TaskCompletedHandler TaskCompleted;
		public event TaskProgressChangedHandler TaskProgressChanged;

		protected virtual void OnTaskStarted()
		{
			this.TaskStarted?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnTaskCompleted(TaskState p_state)
		{
			this.TaskCompleted?.Invoke(this, new TaskCompletedEventArgs(p_state));
		}

		protected virtual void OnTaskProgressChanged(float p_progressPercent)
		{
			this.TaskProgressChanged?.Invoke(this, new TaskProgressChangedEventArgs(p_progressPercent));
		}
	}
}
