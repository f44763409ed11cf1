/*
 * Scene-level raycast behaviour that, once injected, registers itself with its injected
 * UCRaycastScene component and exposes that component both directly and through UnityComponent.
 */
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Core/Xde Raycast Scene")]
    public class XdeRaycastScene : XdeBehaviour
    {
        [Inject]
        private UCRaycastScene m_component;
        [Inject]
        private void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public UCRaycastScene Component { get { return m_component; } }

        public override IUnityComponent UnityComponent { get { return m_component; } }

        public void Reset()
        {
        }
    }
}
