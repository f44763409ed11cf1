// Stand-in for the Unity engine: Coroutine, a running iterator of a MonoBehaviour, stepped by the frame loop.
// A yielded IEnumerator runs nested; null waits a frame; WaitForSeconds, WaitForEndOfFrame, a Coroutine or
// an AsyncOperation wait for what they say.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal bool m_Done;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        float m_ResumeTime;
        int m_YieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_MethodName = routine.GetType().Name.StartsWith("<") ? routine.GetType().Name.Substring(1, routine.GetType().Name.IndexOf('>') - 1) : null;
            m_Stack.Push(routine);
        }

        internal bool Ready(PlayerLoop.Phase phase)
        {
            if (m_Done) return false;
            switch (m_Wait)
            {
                case WaitForEndOfFrame _: return phase == PlayerLoop.Phase.EndOfFrame;
                case WaitForSeconds _: return phase == PlayerLoop.Phase.Update && Time.frameCount > m_YieldFrame && Time.time >= m_ResumeTime;
                case Coroutine c: return phase == PlayerLoop.Phase.Update && c.m_Done;
                case AsyncOperation op: return phase == PlayerLoop.Phase.Update && op.isDone;
                // Any other yield, WaitForFixedUpdate included, resumes on the next Update here;
                // Unity waits for a physics step for WaitForFixedUpdate.
                default: return phase == PlayerLoop.Phase.Update && Time.frameCount > m_YieldFrame;
            }
        }

        internal void Step()
        {
            while (!m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); m_Done = true; return; }
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) m_Done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { m_Stack.Push(nested); continue; }
                m_Wait = y;
                m_YieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) m_ResumeTime = Time.time + w.m_Seconds;
                return;
            }
        }
    }
}
