/*
 * Component that instantiates its prefab through the injected Zenject container, so the new
 * object's injections are resolved, and parents it under itself. Remove unregisters the first
 * child's XdeBehaviour components from the scene manager before destroying that child.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Tools/Phy Instanciator")]
    public class PhyInstanciator : MonoBehaviour
    {
        [Inject]
        DiContainer _container;
        [Inject]
        XsmSceneManager m_sceneManager;


        public GameObject prefab;

        public void Instantiate()
        {
            var go = _container.InstantiatePrefab(prefab);
            go.transform.parent = this.transform;
        }

        public void Remove()
        {
            // Nothing to remove without a child; each call removes only child 0.
            if(transform.childCount == 0)
                return;

            var child = transform.GetChild(0).gameObject;
            var components = child.GetComponents<XdeBehaviour>();
            foreach (var c in components)
            {
                m_sceneManager.UnRegisterComponent(c.UnityComponent);
            }

            Destroy(child);
        }

    }

}//EoNamespace
