/*
 * A task that pushes its Progress and Message to a ProgressDialog's bar on the main thread, then
 * reports Progress through the task's progress event. Without a dialog set, only the report
 * happens.
 */
using System;
using UnityEngine;
using GARTATRO.Tasks;

namespace GARTATRO.RuntimeEditor
{
	public class ProgressWorker : WorkerTask
	{
		public ProgressDialog ProgressDialog { set	
			{
				m_progressDialog = value;
				m_canRun = value == null ? false : true;
			} 
		}

		private ProgressDialog m_progressDialog;

		public float Progress { get; set; }

		public string Message { get; set; }

		private bool m_canRun;

		public ProgressWorker()
		{
			m_canRun = false;
		}

		public override void Execute(ITaskCancellation p_cancel)
		{
			MainThreadOperator(() => {
				if (!m_canRun) return;
				m_progressDialog.ProgressBarManager.SetProgress(Progress);
				m_progressDialog.ProgressBarManager.SetMessage(Message);
			});

			OnTaskProgressChanged(Progress);
		}
	}
}
