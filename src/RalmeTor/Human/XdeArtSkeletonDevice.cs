/*
 * Scene component for an ART skeleton device whose only setting of its own is useArtHuman. It
 * hands itself to the injected component, which copies that flag into the client in Configure.
 */
using UnityEngine;
using RalmeTor.Core;
using Zenject;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/Human/ART Skeleton Device")]
    public class XdeArtSkeletonDevice : XdeSkeletonDevice
    {
        /**************** FIELDS ***************/
        [Inject]
        Component.UCArtSkeletonDevice m_art;

        public bool useArtHuman;

        /**************** INJECTION ***************/
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_art.RegisterBehaviour(this);
            }
            // m_component is assigned whether or not the behaviour was registered.
            m_component = m_art;
        }
    }
}
