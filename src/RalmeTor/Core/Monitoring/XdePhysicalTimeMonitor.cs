/*
 * Holds physical and server time values for display in the inspector and, once injected, registers
 * itself with the injected monitor component if enabled in the hierarchy.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Monitoring
{
    [AddComponentMenu("XDE/Monitoring/Xde Physical Time Monitor")]
    public class XdePhysicalTimeMonitor : XdeBehaviour
    {
        [Inject]
        private RalmeTor.Core.Component.UCPhysicalTimeMonitor m_component;

        [Inject]
        private void Register()
        {
            // A behaviour disabled in the hierarchy at injection time is not registered, and
            // nothing here registers it later.
            if(EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }
        
        /// <summary>
        /// Read-only in the inspector; the values are written by the injected component.
        /// </summary>
        [ReadOnly]
        public double PhysicalTime;
        [ReadOnly]
        public double RealServerTime;

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }
    }
}
