/*
 * Runs an IUnityTask on a BackgroundWorker thread and passes its events on to listeners. Execute
 * marks the worker as running, raises TaskStarted on the calling thread and starts the background
 * run. OnDoWork gives the task a MainThreadOperator that posts actions through the AsyncOperation
 * captured at construction. It then runs the task with a cancellation that combines Stop with the
 * caller's token. Progress reports are posted the same way. When the run ends, its outcome is
 * mapped to a TaskState, TaskCompleted is raised and the BackgroundWorker is disposed.
 */
using System.ComponentModel;
using System;

namespace GARTATRO.Tasks
{
	public enum WorkerState
	{
		IDLE,
		RUNNING,
		FAILED,
		CANCELED,
		COMPLETED,

		// The same state under the names other parts use.
		Running = RUNNING, WORKING = RUNNING,
	}

	public delegate void MainThreadOperation(Action p_task);

	public interface IUnityTask : ITask
	{
		MainThreadOperation MainThreadOperator { set; }
	}

	public class Worker : ITask
	{
		private WorkerState m_state;
		private string m_error;

		private readonly BackgroundWorker m_worker;
		private readonly AsyncOperation m_operation;

		private readonly IUnityTask m_task;
		private readonly WorkerCancellation m_workerCancellation;

		public event TaskStartedHandler TaskStarted;
		public event TaskCompletedHandler TaskCompleted;
		public event TaskProgressChangedHandler TaskProgressChanged;

		public WorkerState State => this.m_state;
		public string ErrorMessage => this.m_error;

		public IUnityTask Task => this.m_task;

		public Worker(IUnityTask p_task)
		{
			m_state = WorkerState.IDLE;
			m_error = string.Empty;

			// Background worker init
			m_worker								= new BackgroundWorker();
			m_worker.WorkerSupportsCancellation		= true;
			m_worker.WorkerReportsProgress			= true;
			m_worker.DoWork							+= OnDoWork;
			m_worker.RunWorkerCompleted				+= OnRunWorkerCompleted;

			// Captures the synchronization context of the constructing thread; Post later runs
			// callbacks through it.
			m_operation								= AsyncOperationManager.CreateOperation(null);

			// Process init
			this.m_task						= p_task;
			this.m_task.TaskProgressChanged	+= OnWorkProgress;

			this.m_workerCancellation		= new WorkerCancellation(this.m_worker);
		}

		public void Execute(ITaskCancellation p_cancel)
		{
			this.m_state = WorkerState.RUNNING;
			this.m_error = string.Empty;
			this.m_workerCancellation.TaskCancellation = p_cancel;

			this.OnWorkStarted();
			this.m_worker.RunWorkerAsync();
		}

		public void Stop()
		{
			this.m_worker.CancelAsync();
		}

		private void OnDoWork(object p_sender, DoWorkEventArgs p_args)
		{
			var _worker = p_sender as BackgroundWorker;
			if (_worker == null) return;

			this.m_task.MainThreadOperator = (p_action) =>
			{
				this.m_operation.Post(_ => p_action(), EventArgs.Empty);
			};

			this.m_task.Execute(this.m_workerCancellation);

			// Setting Cancel makes RunWorkerCompleted report Cancelled. A task that reached its
			// end after a cancel request therefore still ends as CANCELED.
			p_args.Cancel = this.m_workerCancellation.IsCancellationRequested;
		}

		private void OnRunWorkerCompleted(object p_sender, RunWorkerCompletedEventArgs p_args)
		{
			// Cancellation is checked before Error. An exception thrown by the task arrives in
			// Error and yields FAILED with its message.
			if (p_args.Cancelled)
			{
				m_state = WorkerState.CANCELED;
			}
			else if (p_args.Error != null)
			{
				m_state = WorkerState.FAILED;
				m_error = "Worker error : " + p_args.Error.Message;
			}
			else
			{
				m_state = WorkerState.COMPLETED;
			}

			switch (m_state)
			{
				case WorkerState.IDLE:
				case WorkerState.RUNNING:
					break;
				case WorkerState.FAILED:
					this.OnWorkCompleted(TaskState.FAILED);
					break;
				case WorkerState.CANCELED:
					this.OnWorkCompleted(TaskState.CANCELED);
					break;
				case WorkerState.COMPLETED:
					this.OnWorkCompleted(TaskState.COMPLETED);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			// Cleanup
			this.m_worker.Dispose();
		}

		private void OnWorkStarted()
		{
			this.TaskStarted?.Invoke(this, EventArgs.Empty);
		}

		private void OnWorkProgress(object p_sender, TaskProgressChangedEventArgs p_args)
		{
			this.m_operation.Post(_ =>
			{
				this.TaskProgressChanged?.Invoke(this, new TaskProgressChangedEventArgs(p_args.Progress));
			}, EventArgs.Empty);
		}

		private void OnWorkCompleted(TaskState p_state)
		{
			this.TaskCompleted?.Invoke(this, new TaskCompletedEventArgs(p_state));
		}

		/// <summary>
		/// Handed to the task instead of the caller's token, so that a call to Stop also reaches
		/// the task.
		/// </summary>
		private class WorkerCancellation : ITaskCancellation
		{
			private readonly BackgroundWorker m_worker;
			private ITaskCancellation m_taskCancellation;

			/// <summary>
			/// True if Stop was called or the caller's token asks to cancel. A null token counts as
			/// not asking.
			/// </summary>
			public bool IsCancellationRequested => this.m_worker.CancellationPending || this.m_taskCancellation?.IsCancellationRequested == true;

			public ITaskCancellation TaskCancellation { get => this.m_taskCancellation; set => this.m_taskCancellation = value; }

			public WorkerCancellation(BackgroundWorker p_worker)
			{
				this.m_worker = p_worker;
			}
		}
	}
}
