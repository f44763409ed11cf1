// Stand-in for Zenject: MonoInstaller, a component whose InstallBindings adds bindings to the container that
// injects it (a SceneContext runs the installers of its list).
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        [Inject] DiContainer m_Container = null;

        protected DiContainer Container { get { return m_Container; } }

        public virtual bool IsEnabled { get { return enabled; } }

        public virtual void InstallBindings()
        {
        }
    }
}
