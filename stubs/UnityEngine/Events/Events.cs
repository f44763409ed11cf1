// Stand-in for the Unity engine: UnityEngine.Events. The persistent listeners (those a scene or prefab holds, set in the
// editor: a target object, its method's name, and no argument, a static one or the event's own) are called first, then
// the listeners added in code, in order; a clone's persistent listeners call the clone's own objects, as Unity remaps them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// A listener the scene holds: its target, its method and the argument the method is given: none, the int of the
    /// int mode, the string of the string mode, or the event's own (the dynamic mode).
    /// </summary>
    [Serializable]
    internal class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public bool m_IntMode;
        public int m_IntArgument;
        public bool m_StringMode;
        public string m_StringArgument;
        public bool m_Dynamic;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Calls = new List<Delegate>();
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
        public Object GetPersistentTarget(int index) { return m_PersistentCalls[index].m_Target; }
        public string GetPersistentMethodName(int index) { return m_PersistentCalls[index].m_MethodName; }
        public void RemoveAllListeners() { m_Calls.Clear(); }
        internal void Add(Delegate call) { m_Calls.Add(call); }
        internal void Remove(Delegate call) { int i = m_Calls.LastIndexOf(call); if (i >= 0) m_Calls.RemoveAt(i); }

        /// <summary>The persistent listeners whose target still exists, given the event's arguments.</summary>
        internal void InvokePersistent(params object[] p_arguments)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.m_Target == null) continue;
                object[] arguments = call.m_Dynamic ? p_arguments : call.m_IntMode ? new object[] { call.m_IntArgument }
                    : call.m_StringMode ? new object[] { call.m_StringArgument } : new object[0];
                MethodInfo method = call.m_Target.GetType().GetMethod(call.m_MethodName, BindingFlags.Instance | BindingFlags.Public, null,
                    Array.ConvertAll(arguments, p_argument => p_argument.GetType()), null);
                method.Invoke(call.m_Target, arguments);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { InvokePersistent(); foreach (UnityAction c in m_Calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> c in m_Calls.ToArray()) c(arg0); }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    /// <summary>The editor's way of setting a persistent listener, as a scene file then holds it.</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) { AddVoidPersistentListener(unityEvent, call); }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            unityEvent.m_PersistentCalls.Add(new PersistentCall { m_Target = (UnityEngine.Object)call.Target, m_MethodName = call.Method.Name, m_Dynamic = true });
        }

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.m_PersistentCalls.Add(new PersistentCall { m_Target = (UnityEngine.Object)call.Target, m_MethodName = call.Method.Name });
        }

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.m_PersistentCalls.Add(new PersistentCall { m_Target = (UnityEngine.Object)call.Target, m_MethodName = call.Method.Name, m_IntMode = true, m_IntArgument = argument });
        }

        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument)
        {
            unityEvent.m_PersistentCalls.Add(new PersistentCall { m_Target = (UnityEngine.Object)call.Target, m_MethodName = call.Method.Name, m_StringMode = true, m_StringArgument = argument });
        }
    }
}
