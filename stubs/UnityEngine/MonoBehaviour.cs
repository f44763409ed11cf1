// Stand-in for the Unity engine: MonoBehaviour, a script component. Its messages (Awake, OnEnable, Start,
// Update, ...) are private methods found by name and sent by the frame loop (see PlayerLoop.cs).
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_EnabledCalled, m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine);
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = PlayerLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return StartCoroutine((IEnumerator)m.Invoke(this, value == null ? null : new[] { value }));
        }
        public void StopCoroutine(Coroutine routine) { PlayerLoop.StopCoroutines(c => c == routine); }
        public void StopCoroutine(IEnumerator routine) { PlayerLoop.StopCoroutines(c => c.m_Owner == this && c.m_Root == routine); }
        public void StopCoroutine(string methodName) { PlayerLoop.StopCoroutines(c => c.m_Owner == this && c.m_MethodName == methodName); }
        public void StopAllCoroutines() { PlayerLoop.StopCoroutines(c => c.m_Owner == this); }

        public void Invoke(string methodName, float time) { PlayerLoop.Invoke(this, methodName, time); }
        public bool IsInvoking(string methodName) { return PlayerLoop.IsInvoking(this, methodName); }

        internal void Activate()
        {
            if (!m_Awoken) { m_Awoken = true; PlayerLoop.Send(this, "Awake"); }
            if (m_Enabled && !m_EnabledCalled && !m_Destroyed && gameObject.activeInHierarchy)
            {
                m_EnabledCalled = true;
                PlayerLoop.Send(this, "OnEnable");
            }
        }

        internal void Deactivate(bool gameObjectInactive)
        {
            if (m_EnabledCalled) { m_EnabledCalled = false; PlayerLoop.Send(this, "OnDisable"); }
            if (gameObjectInactive) StopAllCoroutines();
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Deactivate(true);
            if (m_Awoken) PlayerLoop.Send(this, "OnDestroy");
            PlayerLoop.Unregister(this);
            base.DestroyNow();
        }
    }
}
