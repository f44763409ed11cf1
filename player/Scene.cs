// The start: what Unity does when it loads the main scene and its assets, done in code. Objects are made
// inactive, their serialized fields are filled as the scene file would fill them, then the assets get OnEnable
// and the scene's objects are activated (Awake, OnEnable), SceneContext first, the application's controller (which
// reads the other controllers in its Awake and OnEnable) last.
//
// Where a serialized field's value comes from:
// - set by name in Program.BuildMain: the values a designer typed (extensions, folders, undo size, the window
//   library's layouts, the launcher's pages and actions, the licence the checker checks);
// - otherwise as Unity deserializes a field that the scene leaves at its default: a string is "", a list or an
//   array is empty, a [Serializable] class is a new instance (its own fields filled the same way);
// - a UI part (UnityEngine.UI, TMPro): a new child of the owner's object, the plain kind where the field names an
//   abstract one (a TMP_Text is a TextMeshProUGUI, a Graphic an Image);
// - a reference to a component or an asset: the scene's one object of that type (the scene holds one of each
//   controller, and the objects those reference are made once: a blank GameObject with that component, or an
//   asset with its defaults); inside a prefab, a new child of that prefab (a prefab holds its own parts);
// - a reference the scene leaves empty (Scene.Empty): none;
// - a GameObject or Transform: a blank one, the placeholder of missing art (in a prefab, a child of it);
// - sprites, textures, materials, shaders, meshes, clips: none (null), as missing art.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace XRTwinPlayer
{
    static class Scene
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly List<ScriptableObject> s_assets = new List<ScriptableObject>();
        static readonly List<GameObject> s_roots = new List<GameObject>();
        static readonly List<Object> s_toWire = new List<Object>();
        static readonly HashSet<Object> s_wired = new HashSet<Object>();
        static readonly HashSet<(object, string)> s_empty = new HashSet<(object, string)>();
        static GameObject s_prefabs;

        public static bool Verbose;

        /// <summary>Forgets the objects of the scene last built: each load builds the scene anew.</summary>
        public static void Clear()
        {
            s_assets.Clear(); s_roots.Clear(); s_toWire.Clear(); s_wired.Clear(); s_empty.Clear();
            s_prefabs = null;
        }

        /// <summary>An asset, its fields not yet filled (Unity enables it once it is read).</summary>
        public static T Asset<T>() where T : ScriptableObject { return (T)Asset(typeof(T)); }
        public static ScriptableObject Asset(Type p_type)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(p_type, true);
            asset.name = p_type.Name;
            s_assets.Add(asset);
            s_toWire.Add(asset);
            if (Verbose) Debug.Log("[player] asset " + p_type.FullName);
            return asset;
        }

        /// <summary>A root object of the scene, activated with the others once the scene is read.</summary>
        public static GameObject Root(string p_name)
        {
            var go = new GameObject(p_name);
            go.SetActive(false);
            s_roots.Add(go);
            return go;
        }

        /// <summary>A prefab: kept under an inactive holder, so only its clones wake.</summary>
        public static GameObject Prefab(string p_name)
        {
            if (s_prefabs == null) { s_prefabs = new GameObject("(prefabs)"); s_prefabs.SetActive(false); }
            var go = new GameObject(p_name);
            go.transform.SetParent(s_prefabs.transform, false);
            return go;
        }

        /// <summary>A child object; in the UI (a parent with a RectTransform), a UI object with its own RectTransform.</summary>
        public static GameObject Child(GameObject p_parent, string p_name)
        {
            var go = new GameObject(p_name);
            if (p_parent.transform is RectTransform) go.AddComponent<RectTransform>();
            go.transform.SetParent(p_parent.transform, false);
            return go;
        }

        public static T Add<T>(GameObject p_go) where T : Component { return (T)Add(p_go, typeof(T)); }
        public static Component Add(GameObject p_go, Type p_type)
        {
            Component c = p_go.GetComponent(p_type) ?? p_go.AddComponent(p_type);
            foreach (Component each in p_go.GetComponents<Component>()) if (!s_wired.Contains(each) && !s_toWire.Contains(each)) s_toWire.Add(each);
            if (Verbose) Debug.Log("[player] " + p_go.name + ": " + p_type.FullName);
            return c;
        }

        public static void Set(object p_target, string p_field, object p_value)
        {
            for (Type t = p_target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(p_field, Fields);
                if (f != null) { f.SetValue(p_target, p_value); return; }
            }
            throw new MissingFieldException(p_target.GetType().Name, p_field);
        }

        /// <summary>A reference that the scene leaves empty (None in the inspector): Wire does not fill it.</summary>
        public static void Empty(object p_target, string p_field) { s_empty.Add((p_target, p_field)); }

        public static object Get(object p_target, string p_field)
        {
            for (Type t = p_target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(p_field, Fields);
                if (f != null) return f.GetValue(p_target);
            }
            throw new MissingFieldException(p_target.GetType().Name, p_field);
        }

        /// <summary>Fills the serialized fields left unset, until every object made on the way is filled.</summary>
        public static void Wire()
        {
            while (s_toWire.Count > 0)
            {
                Object o = s_toWire[0];
                s_toWire.RemoveAt(0);
                if (!s_wired.Add(o)) continue;
                WireObject(o, o, PrefabOf(o), 0);
            }
        }

        /// <summary>The assets get OnEnable (those they use first), then the roots wake: the first ones, the others, the last one, those after it.</summary>
        public static void Enable(GameObject[] p_first, GameObject p_last, params GameObject[] p_after)
        {
            // the last root's behaviours come last in the frame loop too: their Start after the Start of the controllers
            // they read (made anew, fields and all, before anything is awake or injected; those that others reference stay)
            var referenced = new HashSet<object>(s_wired.SelectMany(o => References(o, 0)));
            foreach (MonoBehaviour mb in p_last.GetComponents<MonoBehaviour>().Where(b => !referenced.Contains(b)))
            {
                Component again = p_last.AddComponent(mb.GetType());
                foreach (FieldInfo f in SerializedFields(mb.GetType())) f.SetValue(again, f.GetValue(mb));
                Object.DestroyImmediate(mb);
            }
            var enabled = new HashSet<ScriptableObject>();
            foreach (ScriptableObject asset in s_assets.ToArray()) EnableAsset(asset, enabled);
            foreach (GameObject go in p_first.Concat(s_roots.Except(p_after.Append(p_last))).Append(p_last).Concat(p_after).Distinct().ToArray()) go.SetActive(true);
        }

        static void EnableAsset(ScriptableObject p_asset, HashSet<ScriptableObject> p_enabled)
        {
            if (!p_enabled.Add(p_asset)) return;
            foreach (ScriptableObject used in References(p_asset, 0).OfType<ScriptableObject>()) if (s_assets.Contains(used)) EnableAsset(used, p_enabled);
            Send(p_asset, "Awake");
            Send(p_asset, "OnEnable");
        }

        static IEnumerable<object> References(object p_target, int p_depth)
        {
            if (p_target == null || p_depth > 6) yield break;
            foreach (FieldInfo f in SerializedFields(p_target.GetType()))
            {
                object v = f.GetValue(p_target);
                if (v is Object) yield return v;
                else if (v is IList list) { foreach (object item in list) if (item is Object) yield return item; else if (IsPlain(item?.GetType())) foreach (object r in References(item, p_depth + 1)) yield return r; }
                else if (IsPlain(v?.GetType())) foreach (object r in References(v, p_depth + 1)) yield return r;
            }
        }

        /// <summary>A message as Unity sends it: the first method of that name up the script's classes.</summary>
        public static void Send(object p_target, string p_message)
        {
            for (Type t = p_target.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(p_message, Fields, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(p_target, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }

        static GameObject PrefabOf(Object p_object)
        {
            if (s_prefabs == null || !(p_object is Component c)) return null;
            for (Transform t = c.transform; t != null; t = t.parent)
                if (t.parent == s_prefabs.transform) return t.gameObject;
            return null;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type p_type)
        {
            for (Type t = p_type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (!f.IsInitOnly && !f.IsNotSerialized && !f.Name.Contains("<") && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        // a [Serializable] class of the program or a library (not of the framework, not of the engine)
        static bool IsPlain(Type p_type)
        {
            return p_type != null && p_type.IsClass && !p_type.IsAbstract && p_type.IsSerializable && !typeof(Object).IsAssignableFrom(p_type)
                && p_type != typeof(string) && !p_type.IsArray && !(p_type.Namespace ?? "").StartsWith("System") && p_type.Assembly != typeof(object).Assembly;
        }

        // a [Serializable] struct of the program or a library: its fields are filled in the boxed copy, then put back
        static bool IsStruct(Type p_type)
        {
            return p_type.IsValueType && !p_type.IsPrimitive && !p_type.IsEnum && p_type.IsSerializable
                && p_type.Assembly != typeof(object).Assembly && p_type.Assembly != typeof(Object).Assembly;
        }

        // the plain UI part that the scene lays where a field names an abstract one
        static readonly Dictionary<Type, Type> s_concrete = new Dictionary<Type, Type>
        {
            { typeof(TMPro.TMP_Text), typeof(TMPro.TextMeshProUGUI) },
            { typeof(UnityEngine.UI.Graphic), typeof(UnityEngine.UI.Image) },
            { typeof(UnityEngine.UI.MaskableGraphic), typeof(UnityEngine.UI.Image) },
        };

        static void WireObject(object p_target, Object p_owner, GameObject p_prefab, int p_depth)
        {
            if (p_depth > 6) return;
            foreach (FieldInfo f in SerializedFields(p_target.GetType()))
            {
                Type type = f.FieldType;
                object value = f.GetValue(p_target);
                if (s_empty.Contains((p_target, f.Name))) continue;
                if (value is Object o ? o != null : value != null)
                {
                    if (value is IList list && !(value is Array a && a.GetType().GetElementType().IsValueType))
                    {
                        foreach (object item in list) if (IsPlain(item?.GetType())) WireObject(item, p_owner, p_prefab, p_depth + 1);
                    }
                    else if (IsPlain(value.GetType())) WireObject(value, p_owner, p_prefab, p_depth + 1);
                    else if (IsStruct(type)) { WireObject(value, p_owner, p_prefab, p_depth + 1); f.SetValue(p_target, value); }
                    continue;
                }
                if (type == typeof(string)) value = "";
                else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
                else if (typeof(Object).IsAssignableFrom(type)) value = Resolve(type, f.Name, p_owner, p_prefab);
                else if (type.IsClass && type.IsSerializable && !type.IsAbstract && type.GetConstructor(Fields, null, Type.EmptyTypes, null) != null
                         && !(type.Namespace ?? "").StartsWith("System"))
                {
                    value = Activator.CreateInstance(type, true);
                    if (IsPlain(type)) WireObject(value, p_owner, p_prefab, p_depth + 1);
                }
                else continue;
                if (value != null) f.SetValue(p_target, value);
            }
        }

        static readonly Type[] s_general = { typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Object), typeof(ScriptableObject) };

        static Object Resolve(Type p_type, string p_field, Object p_owner, GameObject p_prefab)
        {
            if (s_general.Contains(p_type)) return null;
            string name = p_field.StartsWith("m_") ? p_field.Substring(2) : p_field.TrimStart('_');
            if (typeof(ScriptableObject).IsAssignableFrom(p_type))
            {
                ScriptableObject asset = s_assets.FirstOrDefault(p_type.IsInstanceOfType);
                return asset != null || p_type.IsAbstract ? asset : Asset(p_type);
            }
            bool isPrefab = p_field.ToLower().Contains("prefab");
            if (p_type == typeof(GameObject)) return Place(name, p_owner, p_prefab, isPrefab);
            if (p_type == typeof(Transform)) return Place(name, p_owner, p_prefab, isPrefab).transform;
            if (!typeof(Component).IsAssignableFrom(p_type)) return null;
            // a UI part (a text, an image, a toggle, a field, a themed control...): the owner's own, a new child of its object
            if (p_type.Namespace == "UnityEngine.UI" || p_type.Namespace == "TMPro" || typeof(UnityEngine.UI.Selectable).IsAssignableFrom(p_type))
            {
                if (s_concrete.TryGetValue(p_type, out Type part)) p_type = part;
                if (!p_type.IsAbstract && p_owner is Component owner) return Add(Child(owner.gameObject, name), p_type);
            }
            // the scene's own object of that type (in a prefab, the prefab's)
            IEnumerable<Component> candidates = p_prefab != null
                ? p_prefab.GetComponentsInChildren<Component>(true)
                : s_roots.SelectMany(r => r.GetComponentsInChildren<Component>(true));
            Component found = candidates.FirstOrDefault(c => c.GetType() == p_type) ?? candidates.FirstOrDefault(p_type.IsInstanceOfType);
            if (found != null) return found;
            if (s_concrete.TryGetValue(p_type, out Type concrete)) p_type = concrete;
            if (p_type.IsAbstract || p_type.IsInterface || p_type.ContainsGenericParameters) return null;
            GameObject go = Place(p_type.Name, p_owner, p_prefab, isPrefab);
            return Add(go, p_type);
        }

        static GameObject Place(string p_name, Object p_owner, GameObject p_prefab, bool p_isPrefab = false)
        {
            if (p_prefab != null) return Child(p_prefab, p_name);
            if (p_isPrefab) return Prefab(p_name);
            return Root(p_name);
        }
    }
}
