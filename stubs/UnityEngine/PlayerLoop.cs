// Stand-in for the Unity engine: the frame loop that Unity itself runs. The start program and the tests drive it:
//   PlayerLoop.AddScene("Main", BuildMain); SceneManager.LoadScene("Main");   // scenes are built in code
//   PlayerLoop.Step();                 // one frame
//   PlayerLoop.Run(100);               // 100 frames (fewer if Application.Quit is called)
//   PlayerLoop.RunUntil(() => done);   // frames until the condition holds, or Quit (returns the condition)
//   PlayerLoop.RunUntilQuit();         // frames until Application.Quit
// Each frame: Time advances by DeltaTime (a fixed step, so runs repeat), FixedUpdate at FixedStep, Start before
// a behaviour's first Update, Update, Invoke timers, coroutines, the continuations posted to the main thread's
// synchronization context (an await resumes there, as in Unity), scene loads, LateUpdate, WaitForEndOfFrame
// coroutines, the Destroy calls due, then the systems a package adds at the frame's end (Netcode's network loop).
// Awake/OnEnable/OnDisable/OnDestroy are sent as Unity sends them, by GameObject, MonoBehaviour and Object. Exceptions
// in a message are logged and the loop goes on.
// Paced = true makes each frame last at least DeltaTime of wall time (for the interactive program).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal enum Phase { Update, EndOfFrame }

        public static float DeltaTime = 1f / 60f;
        public static float FixedStep = 0.02f;
        public static bool Paced;
        public static bool HasQuit { get; private set; }
        /// <summary>The systems a package adds at the end of the frame, after its Destroy calls (Netcode's post-late update).</summary>
        internal static event Action PostLateUpdate;

        internal static readonly List<KeyValuePair<string, Action>> s_BuildScenes = new List<KeyValuePair<string, Action>>();
        internal static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<MonoBehaviour, int> s_Order = new Dictionary<MonoBehaviour, int>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Tuple<MonoBehaviour, string, float>> s_Invokes = new List<Tuple<MonoBehaviour, string, float>>();
        static readonly Dictionary<Tuple<Type, string, int>, MethodInfo> s_Methods = new Dictionary<Tuple<Type, string, int>, MethodInfo>();
        static bool s_QuitRequested;
        static readonly UnitySynchronizationContext s_SyncContext = new UnitySynchronizationContext();
        // once WinForms is in the program, each frame pumps the main thread's window messages, as Unity's frame does:
        // what was posted to a WinForms dialog's context (a BackgroundWorker's completion, started while it was current) runs there
        static bool s_WindowMessages = AppDomain.CurrentDomain.GetAssemblies().Any(IsWinForms);
        static bool IsWinForms(Assembly a) => a.GetName().Name == "System.Windows.Forms";
        static PlayerLoop() { AppDomain.CurrentDomain.AssemblyLoad += (sender, e) => s_WindowMessages |= IsWinForms(e.LoadedAssembly); }

        public static void AddScene(string name, Action build) { s_BuildScenes.Add(new KeyValuePair<string, Action>(name, build)); }
        public static void AddResource(string path, Object asset) { Resources.s_Assets[path] = asset; }

        // Input: a key or mouse button held from now on (pressed = true) or released; "down"/"up" last one frame.
        public static Vector3 MousePosition;
        public static void SetKey(KeyCode key, bool pressed) { SetInput((int)key, pressed); }
        public static void SetMouseButton(int button, bool pressed) { SetInput(Input.MouseBase + button, pressed); }
        public static void SetAxis(string axisName, float value) { Input.s_Axes[axisName] = value; }
        static void SetInput(int code, bool pressed)
        {
            if (pressed && Input.s_Held.Add(code)) Input.s_Down.Add(code);
            if (!pressed && Input.s_Held.Remove(code)) Input.s_Up.Add(code);
        }

        public static void Run(int frames) { for (int i = 0; i < frames && !HasQuit; i++) Step(); }
        public static bool RunUntil(Func<bool> condition)
        {
            while (!HasQuit && !condition()) Step();
            return condition();
        }
        public static void RunUntilQuit() { while (!HasQuit) Step(); }

        public static void Step()
        {
            float start = Time.realtimeSinceStartup;
            s_SyncContext.Install();
            if (s_WindowMessages) PumpWindowMessages();
            Time.frameCount++;
            Time.s_DeltaTime = DeltaTime * Time.timeScale;
            Time.s_Time += Time.s_DeltaTime;

            Time.s_InFixedUpdate = true;
            try
            {
                while (Time.s_FixedTime + FixedStep * Time.timeScale <= Time.s_Time && FixedStep > 0f && Time.timeScale > 0f)
                {
                    Time.s_FixedTime += FixedStep * Time.timeScale;
                    Broadcast("FixedUpdate", false);
                }
            }
            finally { Time.s_InFixedUpdate = false; }

            Broadcast("Start", true);
            Broadcast("Update", false);
            RunInvokes();
            RunCoroutines(Phase.Update);
            s_SyncContext.Exec();
            foreach (var op in s_Operations.ToArray()) if (op.Advance()) s_Operations.Remove(op);
            Broadcast("LateUpdate", false);
            RunCoroutines(Phase.EndOfFrame);
            Object.ProcessPendingDestroys(Time.s_Time);
            try { PostLateUpdate?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            Input.s_Down.Clear();
            Input.s_Up.Clear();
            if (s_QuitRequested) Quit();

            if (Paced)
            {
                int wait = (int)((DeltaTime - (Time.realtimeSinceStartup - start)) * 1000f);
                if (wait > 0) Thread.Sleep(wait);
            }
        }

        static void PumpWindowMessages() { System.Windows.Forms.Application.DoEvents(); }

        // --- behaviours, in the order of DefaultExecutionOrder, then of creation

        internal static void Register(MonoBehaviour mb)
        {
            var attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(mb.GetType(), typeof(DefaultExecutionOrder), true);
            int order = attr != null ? attr.order : 0;
            s_Order[mb] = order;
            int i = s_Behaviours.Count;
            while (i > 0 && s_Order[s_Behaviours[i - 1]] > order) i--;
            s_Behaviours.Insert(i, mb);
        }
        internal static void Unregister(MonoBehaviour mb)
        {
            s_Behaviours.Remove(mb);
            s_Order.Remove(mb);
            s_Coroutines.RemoveAll(c => c.m_Owner == mb);
            s_Invokes.RemoveAll(i => i.Item1 == mb);
        }

        // Start goes to every enabled behaviour not yet started; the other messages to the started ones.
        static void Broadcast(string message, bool start)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                if (!mb.m_Started)
                {
                    mb.m_Started = true;
                    object r = Send(mb, "Start");
                    if (r is IEnumerator e) mb.StartCoroutine(e);
                }
                if (!start && !mb.m_Destroyed && mb.isActiveAndEnabled) Send(mb, message);
            }
        }

        // --- messages: methods of any visibility found by name up the script's classes, cached per type

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = Tuple.Create(type, name, parameters);
            MethodInfo m;
            if (s_Methods.TryGetValue(key, out m)) return m;
            for (Type t = type; m == null && t != null && t.Assembly != typeof(PlayerLoop).Assembly; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters);
            return s_Methods[key] = m;
        }

        internal static object Send(Object target, string message)
        {
            MethodInfo m = FindMethod(target.GetType(), message, 0);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // --- coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            s_Coroutines.Add(c);
            c.Step();
            if (c.m_Done) s_Coroutines.Remove(c);
            return c;
        }
        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (var c in s_Coroutines.Where(c => match(c))) c.m_Done = true;
            s_Coroutines.RemoveAll(match);
        }
        static void RunCoroutines(Phase phase)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (c.Ready(phase) && c.m_Owner) c.Step();
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay) { s_Invokes.Add(Tuple.Create(owner, method, Time.time + delay)); }
        internal static bool IsInvoking(MonoBehaviour owner, string method) { return s_Invokes.Any(i => i.Item1 == owner && i.Item2 == method); }
        static void RunInvokes()
        {
            foreach (var i in s_Invokes.Where(i => i.Item3 <= Time.time).ToArray())
            {
                s_Invokes.Remove(i);
                if (!i.Item1) continue;
                MethodInfo m = FindMethod(i.Item1.GetType(), i.Item2, 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + i.Item1.GetType().Name + "." + i.Item2 + " couldn't be called."); continue; }
                try { m.Invoke(i.Item1, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        // --- quitting: Application.Quit asks, the frame ends, then wantsToQuit, OnApplicationQuit, quitting, and the scenes go

        internal static void RequestQuit() { s_QuitRequested = true; }
        static void Quit()
        {
            s_QuitRequested = false;
            if (!Application.AllowQuit()) return;
            foreach (var mb in s_Behaviours.ToArray()) if (!mb.m_Destroyed) Send(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
            foreach (var go in Object.s_Live.OfType<GameObject>().Where(g => g.transform.parent == null).ToArray()) Object.DestroyImmediate(go);
            HasQuit = true;
        }
    }
}
