/*
 * Forwards progress, completion and cancellation callbacks from a CAD Exchanger progress status to
 * C# events. It can also turn the next progress notification into a cancellation of that status.
 */
using System;

namespace GARTATRO.CadExchanger
{
    public class ProgressObserver : cadex.Base_ProgressStatus.Observer
    {
        private bool m_cancel;

        /// <summary>
        /// Progress has changed
        /// </summary>
        public event Action<float> ProgressUpdated;

        /// <summary>
        /// Progress completed
        /// </summary>
        public event Action ImportCompleted;

        /// <summary>
        /// Progress canceled
        /// </summary>
        public event Action ImportCanceled;

        public ProgressObserver() : base()
        {
            m_cancel = false;
        }

        /// <summary>
        /// Only sets a flag; the status is cancelled on its next value change, and Reset clears the
        /// flag.
        /// </summary>
        public void Cancel()
        {
            m_cancel = true;
        }

        public void Reset()
        {
            m_cancel = false;
        }

        public override void ChangedValue(cadex.Base_ProgressStatus p_status)
        {
            if (m_cancel)
            {
                p_status.Cancel();
                return;
            }
            // Without a pending cancel, the new value is passed on to the ProgressUpdated
            // handlers.
            OnProgressUpdated(p_status.Value());
        }

        public override void Canceled(cadex.Base_ProgressStatus p_status)
        {
            OnImportCanceled();
        }

        public override void Completed(cadex.Base_ProgressStatus p_status)
        {
            OnImportCompleted();
        }

        private void OnProgressUpdated(float p_value)
        {
            ProgressUpdated?.Invoke(p_value);
        }

        private void OnImportCompleted()
        {
            ImportCompleted?.Invoke();
        }

        private void OnImportCanceled()
        {
            ImportCanceled?.Invoke();
        }
    }
}
