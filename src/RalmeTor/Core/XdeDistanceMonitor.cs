using System.Linq;

using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;
using RalmeTor.Core;
using xde_types.core;

namespace RalmeTor.Core
{
    /// <summary>
    /// XdeBehaviour Class to Control a XDE DistanceMonitor object, If you want low level access to the XDE API for
    /// a distance monitor, use the class RalmeTor.Core.Component.UCDistanceMonitor. You access to this component from a XdeBehaviour object using
    /// its Component property
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Distance Monitor")]
    public class XdeDistanceMonitor : XdeBehaviour   
    {
        [Inject]
        private UCDistanceMonitor m_component;

        /// <summary>
        /// Fields marked ReadOnly show values written back by the monitor component; editing them
        /// in the inspector has no effect on the simulation.
        /// </summary>
        public XdeRigidBody[] targetRigidBody1;
        [ReadOnly]
        public float gap;
        [ReadOnly]
        public Vector3 pos1;
        public XdeRigidBody[] targetRigidBody2;
        [ReadOnly]
        public Vector3 pos2;

        /// <summary>
        /// Registration is skipped when the object is inactive, so an inactive monitor never
        /// reports values.
        /// </summary>
        [Inject]
        void Register()
        {
            if (!EnabledInHierarchy(this))
                return;

            m_component.RegisterBehaviour(this);
        }

        public UCDistanceMonitor Component { get { return m_component; } }
        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }

        void Reset()
        {
        }
    }

}
