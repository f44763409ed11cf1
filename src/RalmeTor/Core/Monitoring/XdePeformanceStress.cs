/*
 * Lets the inspector set an added bandwidth in mbps and an extra CPU time in ms and passes them to
 * the injected component on request.
 */
using UnityEngine;

namespace RalmeTor.Core.Monitoring
{
    [AddComponentMenu("XDE/Monitoring/Xde Performance Stress")]
    public class XdePeformanceStress : XdeBehaviour {

// ********  UC component ********
[Zenject.Inject]
private RalmeTor.Core.Component.UCPerformanceStress m_component;

// Injection method to set by framework
[Zenject.Inject]
void Register(){
    if( EnabledInHierarchy(this)){
        m_component.RegisterBehaviour( this);
    }
}

public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get => m_component; }

// ******** End UC management ********

        [Tooltip("Added bandwidth in mbps")]
        public float mbps = 100.0f;
        [Tooltip("Added cpu tme in ms")]
        public float extra_cpu = 0.0f;

        /// <summary>
        /// Editing the fields alone sends nothing; the current value goes out only when one of
        /// these methods is called.
        /// </summary>
        public void UpdateBandwidth() {
            m_component.update_bandwidth( this.mbps);
        }

        public void UpdateExtraCpu() {
                m_component.update_extra_time( this.extra_cpu);
        }

    }

}
