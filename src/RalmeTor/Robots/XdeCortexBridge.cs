/*
 * Unity behaviour that returns the injected UCCortexBridge as its UnityComponent. At injection
 * time it registers itself with that component, but only if it is enabled in the hierarchy.
 * timeout_ms is an inspector setting in milliseconds.
 */
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Robots.Component;

namespace RalmeTor.Robots
{
    [AddComponentMenu("XDE/Robots/Xde Cortex Bridge")]
    public class XdeCortexBridge : XdeBehaviour
    {
        [TooltipAttribute("timeout to detect cortex connection loss (ms).")]
        public int timeout_ms = 1000;

        [Inject]
        private UCCortexBridge m_component;

        [Inject]
        private void Register()
        {
            // RegisterBehaviour could only be called if component is enabled
            if (EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }
    }
}
