// Stand-in for Zenject: SceneContext, the component that builds a scene's container. On Awake it runs the
// installers of its list, injects the MonoBehaviours of its scene (inactive ones too) and resolves the
// lifecycle bindings; on Start it calls IInitializable.Initialize, on each Update ITickable.Tick (in
// BindExecutionOrder's order), and on destroy (quitting included) IDisposable.Dispose in the reverse order.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    [DefaultExecutionOrder(-9999)]
    public class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        public DiContainer Container { get; private set; }

        List<IInitializable> m_Initializables;
        List<ITickable> m_Tickables;
        List<IDisposable> m_Disposables;

        void Awake()
        {
            Container = new DiContainer();
            foreach (var installer in Installers)
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            var behaviours = gameObject.scene.GetRootGameObjects()
                .SelectMany(go => go.GetComponentsInChildren<MonoBehaviour>(true))
                .Where(mb => !(mb is MonoInstaller) && mb != this).ToList();
            foreach (var mb in behaviours) Container.Inject(mb);
            m_Initializables = Container.ResolveOrdered<IInitializable>();
            m_Tickables = Container.ResolveOrdered<ITickable>();
            m_Disposables = Container.ResolveOrdered<IDisposable>();
            m_Disposables.Reverse();
        }

        void Start()
        {
            foreach (var i in m_Initializables) i.Initialize();
        }

        void Update()
        {
            foreach (var t in m_Tickables) t.Tick();
        }

        void OnDestroy()
        {
            if (m_Disposables == null) return;
            foreach (var d in m_Disposables)
            {
                try { d.Dispose(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            m_Disposables = null;
        }
    }
}
