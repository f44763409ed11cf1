/*
 * Scene component for XdeOptitrackSkeletonDevice with no settings of its own; it registers with
 * its injected component when enabled and stores it in m_component.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/Human/Optitrack Skeleton Device")]
    public class XdeOptitrackSkeletonDevice : XdeSkeletonDevice
    {
        /**************** FIELDS ***************/
        [Inject]
        Component.UCOptitrackSkeletonDevice m_optitrack;

        /**************** INJECTION ***************/
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_optitrack.RegisterBehaviour(this);
            }
            m_component = m_optitrack;
        }
    }
}
