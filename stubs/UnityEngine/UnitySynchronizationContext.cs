// Stand-in for the Unity engine: UnitySynchronizationContext, the context of the main thread. The frame loop
// installs it on the thread that runs the frames; what is posted to it (an await's continuation, such as
// the one after await Task.Yield()) runs at the next frame, after Update, on that thread.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        readonly List<KeyValuePair<SendOrPostCallback, object>> m_Queue = new List<KeyValuePair<SendOrPostCallback, object>>();
        int m_MainThread;

        internal void Install()
        {
            m_MainThread = Thread.CurrentThread.ManagedThreadId;
            if (Current != this) SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Queue) m_Queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_MainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() { return this; }

        // Runs what was posted before this frame's call; what those post in turn waits for the next frame.
        internal void Exec()
        {
            KeyValuePair<SendOrPostCallback, object>[] work;
            lock (m_Queue) { work = m_Queue.ToArray(); m_Queue.Clear(); }
            foreach (var w in work)
            {
                try { w.Key(w.Value); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
