/*
 * Wraps a plain Action as a WorkerTask, checks cancellation once before running it, and raises
 * started and completed events around it.
 */
using System;

namespace GARTATRO.Tasks
{
	public class SimpleActionTask : WorkerTask
	{
		private readonly Action m_task;

		public SimpleActionTask(Action p_task)
		{
			this.m_task = p_task;
		}

		public override void Execute(ITaskCancellation p_cancel)
		{
			if (p_cancel.IsCancellationRequested)
			{
				this.OnTaskCompleted(TaskState.CANCELED);
				return;
			}

			this.OnTaskStarted();

			// A null action still reports COMPLETED; if the action throws, no completed event is
			// raised here.
			this.m_task?.Invoke();

			this.OnTaskCompleted(TaskState.COMPLETED);
		}
	}
}
