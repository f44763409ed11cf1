/*
 * Unity behaviour for a force sensor whose force and torque limits and six per-axis PD controllers
 * are serialized fields. When injected, it registers itself with its UCSerialForceSensor
 * component, but only if it is enabled in the hierarchy. It exposes that component both directly
 * and as its UnityComponent.
 */
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    // Sensor using selected joint to measure constraint forces
    [AddComponentMenu("XDE/Bodies/Xde Serial Force Sensor")]
    public class XdeSerialForceSensor : XdeBehaviour
    {
        /// <summary>
        /// Zenject fills this field before it calls the [Inject] Register method, so Register can
        /// use it.
        /// </summary>
        [Inject]
        UCSerialForceSensor m_component = null;

        // Force limitation
        [Tooltip("Force limitation")]
        public Vector3 maxForce = new Vector3(100f, 100f, 100f);
        // Torque limitation
        [Tooltip("Torque limitation")]
        public Vector3 maxTorque = new Vector3(100f, 100f, 100f);

        // controller of prismatic joint
        [Tooltip("controller of prismatic joint")]
        public XdeUnitJointPDController px;
        public XdeUnitJointPDController py;
        public XdeUnitJointPDController pz;

        // controller of hinge joint
        [Tooltip("controller of hinge joint")]
        public XdeUnitJointPDController hx;
        public XdeUnitJointPDController hy;
        public XdeUnitJointPDController hz;

        // inject XdeComponent
        [Inject]
        void Register()
        {
            // A behaviour that is disabled in the hierarchy keeps its component but never
            // registers with it.
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        // public access to component
        public UCSerialForceSensor Component { get { return m_component; } }

        ///////////////////////// IXdeBehaviour implementation
        override public IUnityComponent UnityComponent { get { return m_component; } }

    }

}
