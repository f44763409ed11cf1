// Stand-in for Zenject: DiContainer, the bindings of contract types to concrete types (one shared instance
// per concrete type with AsSingle, a new one per request with AsTransient), the injection of [Inject]
// members, the components it instantiates, and the execution order of the lifecycle interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class DiContainer
    {
        internal sealed class Binding { public Type Concrete; public bool Single; public object Instance; }

        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        readonly Dictionary<Type, List<Binding>> m_Bindings = new Dictionary<Type, List<Binding>>();
        readonly Dictionary<Type, object> m_Singles = new Dictionary<Type, object>();
        readonly Dictionary<Type, int> m_Orders = new Dictionary<Type, int>();
        static readonly Dictionary<Type, MemberInfo[]> s_Injectables = new Dictionary<Type, MemberInfo[]>();

        public DiContainer()
        {
            Add(typeof(DiContainer), new Binding { Concrete = typeof(DiContainer), Instance = this });
        }

        void Add(Type contract, Binding binding)
        {
            List<Binding> list;
            if (!m_Bindings.TryGetValue(contract, out list)) m_Bindings[contract] = list = new List<Binding>();
            list.Add(binding);
        }

        public ConcreteBinder<TContract> Bind<TContract>()
        {
            var binding = new Binding { Concrete = typeof(TContract) };
            Add(typeof(TContract), binding);
            return new ConcreteBinder<TContract>(binding);
        }

        // Lower values are initialized and ticked first, and disposed last; types without an order have 0.
        public void BindExecutionOrder<T>(int order) { m_Orders[typeof(T)] = order; }

        int OrderOf(object o)
        {
            int order;
            for (Type t = o.GetType(); t != null; t = t.BaseType)
                if (m_Orders.TryGetValue(t, out order)) return order;
            return 0;
        }

        internal List<T> ResolveOrdered<T>() { return ResolveAll(typeof(T)).Cast<T>().OrderBy(x => OrderOf(x)).ToList(); }

        // --- resolving

        public T Resolve<T>() { return (T)Resolve(typeof(T)); }
        public object Resolve(Type contract)
        {
            List<Binding> list;
            // Both failures throw InvalidOperationException here, where Zenject throws
            // ZenjectException.
            if (!m_Bindings.TryGetValue(contract, out list) || list.Count == 0)
                throw new InvalidOperationException("Unable to resolve '" + contract + "': it is not bound");
            if (list.Count > 1)
                throw new InvalidOperationException("Found multiple matches when only one was expected for type '" + contract + "'");
            return Get(list[0]);
        }

        public List<object> ResolveAll(Type contract)
        {
            List<Binding> list;
            return m_Bindings.TryGetValue(contract, out list) ? list.Select(Get).ToList() : new List<object>();
        }

        object Get(Binding binding)
        {
            if (binding.Instance != null) return binding.Instance;
            object o;
            if (binding.Single && m_Singles.TryGetValue(binding.Concrete, out o)) return o;
            if (typeof(Component).IsAssignableFrom(binding.Concrete))
                throw new InvalidOperationException("Unable to create '" + binding.Concrete + "' with new: it is a component");
            var ctor = binding.Concrete.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderByDescending(c => c.IsDefined(typeof(InjectAttribute), false)).ThenBy(c => c.IsPublic ? 0 : 1).ThenBy(c => c.GetParameters().Length).First();
            o = ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
            // the instance is kept before its members are injected, so that singles may refer to each other
            if (binding.Single) m_Singles[binding.Concrete] = o;
            Inject(o);
            return o;
        }

        // --- injection: [Inject] fields and properties, then [Inject] methods, base classes first

        public void Inject(object injectable)
        {
            foreach (var m in InjectablesOf(injectable.GetType()))
            {
                if (m is FieldInfo f) f.SetValue(injectable, Resolve(f.FieldType));
                else if (m is PropertyInfo p) p.SetValue(injectable, Resolve(p.PropertyType), null);
                else
                {
                    var method = (MethodInfo)m;
                    try { method.Invoke(injectable, method.GetParameters().Select(x => Resolve(x.ParameterType)).ToArray()); }
                    catch (TargetInvocationException e) { throw e.InnerException ?? e; }
                }
            }
        }

        static MemberInfo[] InjectablesOf(Type type)
        {
            MemberInfo[] members;
            if (s_Injectables.TryGetValue(type, out members)) return members;
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            var values = chain.SelectMany(t => t.GetFields(Members).Cast<MemberInfo>().Concat(t.GetProperties(Members)));
            var methods = chain.SelectMany(t => t.GetMethods(Members));
            members = values.Concat(methods).Where(m => m.IsDefined(typeof(InjectAttribute), false)).ToArray();
            return s_Injectables[type] = members;
        }

        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var mb in gameObject.GetComponentsInChildren<MonoBehaviour>(true)) Inject(mb);
        }

        // --- instantiation of components and prefabs, injected

        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            return (T)InstantiateComponent(typeof(T), gameObject);
        }
        public Component InstantiateComponent(Type componentType, GameObject gameObject)
        {
            var component = gameObject.AddComponent(componentType);
            Inject(component);
            return component;
        }

        /// <summary>
        /// Here members are injected only after Instantiate returns; Zenject instantiates the
        /// prefab inactive and injects it before its components' Awake runs.
        /// </summary>
        public GameObject InstantiatePrefab(Object prefab)
        {
            var go = (GameObject)Object.Instantiate(prefab);
            InjectGameObject(go);
            return go;
        }
    }
}
