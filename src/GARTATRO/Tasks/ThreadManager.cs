/*
 * Limits how many Workers run at once. New workers join a first-in-first-out queue, and
 * StartPendingWorkers moves as many of them as there are free slots into the active list and
 * starts them. OnWorkerFinished is attached to each queued worker, so every finish frees a slot
 * and pulls in more queued work. Raising MaxThreads also starts pending work.
 */
using System;
using System.Collections.Generic;

namespace GARTATRO.Tasks
{
	public class ThreadManager
	{
		private readonly List<Worker> m_activeThreads;
		private readonly Queue<Worker> m_queuedThreads;

		private uint m_maxThreads;

		public uint MaxThreads
		{
			get => this.m_maxThreads;
			set
			{
				this.m_maxThreads = value;
				this.StartPendingWorkers();
			}
		}

		public ThreadManager(uint p_maxThread)
		{
			this.m_activeThreads = new List<Worker>();
			this.m_queuedThreads = new Queue<Worker>();
			this.m_maxThreads = p_maxThread;
		}

		public void CancelAllActiveThreads()
		{
			foreach (var _activeThread in this.m_activeThreads)
			{
				// Stop only requests cancellation; a worker leaves the active list when its
				// completed event fires.
				_activeThread.Stop();
			}
		}

		public void CancelAllPendingThreads()
		{
			this.m_queuedThreads.Clear();
		}

		public void QueueAction(Action p_action, Action p_callback)
		{
			var _task = new SimpleActionTask(p_action);

			var _worker = new Worker(_task);
			_worker.TaskCompleted += (p_sender, p_event) =>
			{
				// The callback runs only on success. This handler is attached before the
				// manager's, so it runs first.
				if (p_event.Status == TaskState.COMPLETED)
					p_callback();
			};

			this.AddPendingWorker(_worker);
			this.StartPendingWorkers();
		}

		public void QueueWorker(Worker p_worker)
		{
			this.AddPendingWorker(p_worker);
			this.StartPendingWorkers();
		}

		private void AddPendingWorker(Worker p_worker)
		{
			p_worker.TaskCompleted += this.OnWorkerFinished;

			this.m_queuedThreads.Enqueue(p_worker);
		}

		private void StartPendingWorkers()
		{
			// Free slots are MaxThreads minus the active count, and uint minus int is computed as
			// long. Lowering MaxThreads from 4 to 2 while 4 run gives -2, so nothing starts.
			if (this.m_queuedThreads.Count <= 0) return;

			// Calculate free spaces
			var _availableThreads = (int)(this.m_maxThreads - this.m_activeThreads.Count);

			// Start worker
			for (int _i = 0; _i < _availableThreads && this.m_queuedThreads.Count > 0; _i++)
			{
				var _worker = this.m_queuedThreads.Dequeue();

				this.m_activeThreads.Add(_worker);
				_worker.Execute(TaskCancellation.Empty);
			}
		}

		private void OnWorkerFinished(object p_sender, TaskCompletedEventArgs p_args)
		{
			switch (p_args.Status)
			{
				case TaskState.FAILED:
				case TaskState.CANCELED:
				case TaskState.COMPLETED:
					this.m_activeThreads.Remove(p_sender as Worker);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			this.StartPendingWorkers();
		}
	}
}
