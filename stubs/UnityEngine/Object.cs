// Stand-in for the Unity engine: Object, the base of every engine object. Keeps the live objects for the
// Find calls, treats destroyed objects as null, and clones objects and GameObject hierarchies for Instantiate (the
// references held in the scripts' serializable classes and structs going to the clone's objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_LastId;
        internal static readonly LinkedList<Object> s_Live = new LinkedList<Object>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();

        int m_InstanceID;
        LinkedListNode<Object> m_Node;
        internal string m_Name = "";
        internal bool m_Destroyed;

        public Object() { Register(); }
        void Register() { m_InstanceID = --s_LastId; m_Node = s_Live.AddLast(this); }

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return m_InstanceID; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return Compare(this, o);
        }

        static bool Compare(Object x, Object y)
        {
            bool xn = ReferenceEquals(x, null), yn = ReferenceEquals(y, null);
            if (xn && yn) return true;
            if (yn) return x.m_Destroyed;
            if (xn) return y.m_Destroyed;
            return ReferenceEquals(x, y);
        }
        public static bool operator ==(Object x, Object y) { return Compare(x, y); }
        public static bool operator !=(Object x, Object y) { return !Compare(x, y); }
        public static implicit operator bool(Object exists) { return !Compare(exists, null); }

        // --- destruction: Destroy waits for the end of the frame (or the delay), DestroyImmediate acts now

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored here, so any object is destroyed at once. Unity refuses
        /// to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj == null) return;
            obj.DestroyNow();
        }

        internal static void ProcessPendingDestroys(float now)
        {
            var due = s_PendingDestroy.Where(p => p.Value <= now).ToList();
            s_PendingDestroy.RemoveAll(p => p.Value <= now);
            foreach (var p in due) if (p.Key) p.Key.DestroyNow();
        }

        internal virtual void DestroyNow() { MarkDestroyed(); }
        internal void MarkDestroyed()
        {
            m_Destroyed = true;
            if (m_Node != null && m_Node.List != null) s_Live.Remove(m_Node);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
        }

        // --- finding live objects

        static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var o in s_Live.ToArray())
            {
                if (o.m_Destroyed || !type.IsInstanceOfType(o)) continue;
                if (!includeInactive)
                {
                    GameObject go = o as GameObject ?? (o as Component)?.gameObject;
                    if (go != null && !go.activeInHierarchy) continue;
                }
                yield return o;
            }
        }
        public static Object FindObjectOfType(Type type) { return FindAll(type, false).FirstOrDefault(); }
        public static Object FindObjectOfType(Type type, bool includeInactive) { return FindAll(type, includeInactive).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindAll(typeof(T), false).FirstOrDefault(); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)FindAll(typeof(T), includeInactive).FirstOrDefault(); }
        public static T FindFirstObjectByType<T>() where T : Object { return FindObjectOfType<T>(); }
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object { return FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include); }
        public static T FindAnyObjectByType<T>() where T : Object { return FindObjectOfType<T>(); }
        public static Object[] FindObjectsOfType(Type type) { return FindAll(type, false).ToArray(); }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) { return FindAll(type, includeInactive).ToArray(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindAll(typeof(T), false).Cast<T>().ToArray(); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { return FindAll(typeof(T), includeInactive).Cast<T>().ToArray(); }
        /// <summary>
        /// sortMode is ignored, and results come in the order the objects were registered. With
        /// FindObjectsSortMode.InstanceID, Unity sorts them by instance ID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object { return FindObjectsOfType<T>(false); }
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        }

        // --- Instantiate: GameObjects and components clone their whole hierarchy, other objects clone their fields

        public static Object Instantiate(Object original) { return Clone(original, null, false, null); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, Tuple.Create(position, rotation)); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, parent, false, Tuple.Create(position, rotation)); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, false, Tuple.Create(position, rotation)); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, false, Tuple.Create(position, rotation)); }

        static Object Clone(Object original, Transform parent, bool worldStays, Tuple<Vector3, Quaternion> pose)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = CloneObject(original, new Dictionary<Object, Object>());
                copy.m_Name = original.name + "(Clone)";
                if (copy is ScriptableObject so) so.SendCreationMessages();
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneHierarchy(srcGo, map);
            foreach (var pair in map.ToList())
                if (!(pair.Key is GameObject) && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            root.m_Name = srcGo.name + "(Clone)";
            Transform t = root.transform, st = srcGo.transform;
            if (parent != null)
            {
                t.SetParent(parent, false);
                if (worldStays) { t.position = st.position; t.rotation = st.rotation; }
            }
            if (pose != null) { t.position = pose.Item1; t.rotation = pose.Item2; }
            if (root.activeInHierarchy) root.ActivateHierarchy(true);
            return map[original];
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            map[src] = go;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_Tag = src.m_Tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            Transform st = src.transform;
            if (st.GetType() != typeof(Transform)) go.ReplaceTransform(st.GetType());
            Transform t = go.transform;
            map[st] = t;
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            foreach (var c in src.m_Components)
            {
                if (c is Transform) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                if (copy is MonoBehaviour mb) PlayerLoop.Register(mb);
                map[c] = copy;
            }
            foreach (Transform child in st)
                CloneHierarchy(child.gameObject, map).transform.SetParent(t, false);
            return go;
        }

        static Object CloneObject(Object src, Dictionary<Object, Object> map)
        {
            Object copy;
            if (src is ScriptableObject) { copy = (Object)Activator.CreateInstance(src.GetType(), true); map[src] = copy; CopyFields(src, copy, map); }
            else { copy = (Object)src.MemberwiseClone(); copy.Register(); map[src] = copy; CopyAllFields(src, copy, map); }
            return copy;
        }

        // Scripts get a fresh instance with their serialized fields copied (as Unity does), those of the engine class they
        // derive from too (a button's click); engine objects copy every field.
        static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            if (src.GetType().Assembly == typeof(Object).Assembly) { CopyAllFields(src, dst, map); return; }
            // No serialization callback runs for the script itself: OnBeforeSerialize is not
            // called on the source and OnAfterDeserialize is not called on the copy. Unity's
            // Instantiate calls both on a script that implements ISerializationCallbackReceiver.
            for (Type t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
        }

        static void CopyAllFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly) f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || v is Delegate || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            if (depth > 10) return v;
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                if (!a.GetType().GetElementType().IsPrimitive)
                    for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            Type type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) list.Add(CloneValue(item, map, depth + 1));
                return list;
            }
            if (!type.IsSerializable || type.IsValueType && (type.Assembly == typeof(object).Assembly || type.Assembly == typeof(Object).Assembly)) return v;
            // a struct of the scripts (v is its own boxed copy) or a class: its fields copied, the references among them to
            // the clone's objects; a class that receives serialization callbacks is told it was deserialized, as Unity does
            object obj = type.IsValueType ? v : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(obj, f.IsNotSerialized ? null : CloneValue(f.GetValue(v), map, depth + 1));
            if (!type.IsValueType) (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return obj;
        }
    }
}
