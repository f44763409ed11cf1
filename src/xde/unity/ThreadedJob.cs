using System.Collections;
using System.Threading;

namespace xde.unity
{
    /// <summary>
    /// A job whose work (ThreadFunction) runs on a worker thread, polled from a coroutine on the main
    /// thread: OnStart before the thread, OnUpdate each frame while it runs, OnFinished once it is done.
    /// </summary>
    public abstract class ThreadedJob
    {
        private Thread m_thread;
        private volatile bool m_isDone;

        public bool IsDone => m_isDone;

        protected abstract bool OnStart();
        protected virtual void OnUpdate() { }
        protected abstract void ThreadFunction();
        protected virtual void OnFinished() { }

        /// <summary>
        /// Starts the worker thread; a job whose OnStart refuses is done at once, without OnFinished.
        /// </summary>
        public void Start()
        {
            m_isDone = false;
            if (!OnStart())
            {
                m_isDone = true;
                return;
            }
            m_thread = new Thread(Run) { IsBackground = true };
            m_thread.Start();
        }

        public IEnumerator WaitFor()
        {
            while (m_thread != null && !m_isDone)
            {
                OnUpdate();
                yield return null;
            }
            if (m_thread != null)
            {
                m_thread = null;
                OnFinished();
            }
        }

        private void Run()
        {
            try
            {
                ThreadFunction();
            }
            finally
            {
                m_isDone = true;
            }
        }
    }
}
