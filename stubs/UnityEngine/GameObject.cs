// Stand-in for the Unity engine: GameObject, a named, tagged holder of components in a scene's hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal string m_Tag = "Untagged";
        internal int m_SceneHandle;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            m_Name = name;
            Attach(new Transform());
            SceneManager.AddRoot(this, SceneManager.GetActiveScene().handle);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public GameObject gameObject { get { return this; } }
        public Scene scene { get { return new Scene(transform.root.gameObject.m_SceneHandle); } }
        /// <summary>
        /// Any integer is kept as the layer here, whereas Unity only accepts layers 0 to 31 and
        /// reports an error for any other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        /// <summary>
        /// Any string is stored as the tag here, whereas Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        public bool CompareTag(string tag) { return m_Tag == tag; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && !m_Destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) ActivateHierarchy(!was);
        }

        // Sends Awake/OnEnable (or OnDisable) down the part of the hierarchy whose activeInHierarchy changed.
        internal void ActivateHierarchy(bool active)
        {
            foreach (var c in m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed) { if (active) mb.Activate(); else mb.Deactivate(true); }
            foreach (Transform child in transform.Children())
                if (child.gameObject.m_ActiveSelf) child.gameObject.ActivateHierarchy(active);
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        internal void ReplaceTransform(Type type)
        {
            Transform old = transform, t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = this;
            t.TakeOver(old);
            m_Components[0] = t;
            old.MarkDestroyed();
        }

        // --- components

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (transform.GetType() != componentType) ReplaceTransform(componentType);
                return transform;
            }
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (c is MonoBehaviour mb)
            {
                PlayerLoop.Register(mb);
                if (activeInHierarchy) mb.Activate();
            }
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c)); }
        public Component GetComponent(string type) { return m_Components.FirstOrDefault(c => !c.m_Destroyed && c.GetType().Name == type); }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() { return Live().OfType<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(Live().OfType<T>()); }
        public Component[] GetComponents(Type type) { return Live().Where(type.IsInstanceOfType).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return InChildren(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return InChildren(type, includeInactive).ToArray(); }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)InParent(typeof(T), includeInactive).FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return InParent(type, false).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return InParent(typeof(T), includeInactive).Cast<T>().ToArray(); }

        IEnumerable<Component> Live() { return m_Components.Where(c => !c.m_Destroyed).ToArray(); }

        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in Live()) if (type.IsInstanceOfType(c)) yield return c;
            foreach (Transform child in transform.Children())
                foreach (var c in child.gameObject.InChildren(type, includeInactive)) yield return c;
        }

        IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.Live()) if (type.IsInstanceOfType(c)) yield return c;
        }

        // --- finding

        public static GameObject Find(string name)
        {
            bool path = name.Contains("/");
            foreach (var go in s_Live.OfType<GameObject>().ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (!path) { if (go.name == name) return go; continue; }
                string rest = name.StartsWith("/") ? name.Substring(1) : name;
                if (name.StartsWith("/") && go.transform.parent != null) continue;
                int slash = rest.IndexOf('/');
                if (go.name != rest.Substring(0, slash)) continue;
                Transform t = go.transform.Find(rest.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
        /// <summary>
        /// A tag that no object carries gives an empty array in this stub, even when the tag is not
        /// defined at all; Unity throws for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return s_Live.OfType<GameObject>().Where(g => !g.m_Destroyed && g.activeInHierarchy && g.m_Tag == tag).ToArray();
        }

        /// <summary>
        /// Only an empty MeshFilter and a MeshRenderer are added here. Unlike Unity, no primitive
        /// mesh, default material or collider is set up, so the object has no shape and takes no
        /// part in physics.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            return go;
        }

        // Destroying a GameObject: OnDisable where enabled, then OnDestroy of its components, then its children.
        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) ActivateHierarchy(false);
            foreach (var c in m_Components.ToArray()) if (!(c is Transform)) c.DestroyNow();
            foreach (Transform child in transform.Children()) child.gameObject.DestroyNow();
            Transform t = transform;
            if (t.parent != null) t.parent.m_Children.Remove(t);
            else SceneManager.RemoveRoot(this);
            t.MarkDestroyed();
            MarkDestroyed();
        }
    }
}
