// Stand-in for the Unity engine: AsyncOperation, work that the frame loop carries out at the next frame
// (once allowSceneActivation is true), then reports through completed.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action m_Work;
        Action<AsyncOperation> m_Completed;
        readonly int m_Frame = Time.frameCount;

        internal AsyncOperation(Action work) { m_Work = work; PlayerLoop.s_Operations.Add(this); }

        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        // Returns true once done; not in the frame that made it.
        internal bool Advance()
        {
            if (Time.frameCount == m_Frame) return false;
            if (!allowSceneActivation) { progress = 0.9f; return false; }
            try { m_Work(); }
            catch (Exception e) { Debug.LogException(e); }
            progress = 1f;
            isDone = true;
            m_Completed?.Invoke(this);
            return true;
        }
    }
}
