using System;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Control.Component;
using xde.unity.math;
using Zenject;
using System.Threading.Tasks;
using XdeNetwork;

/**
 * \file XdeControlRobotMonitor.cs
 * \brief Implementation of robot monitoring / safety.
 */

namespace RalmeTor.Control
{
    /**
     * \class XdeControlRobotMonitor
     * \brief Monitor of various properties of a robot in the XDE. This class is used to define zones of interest that will be watched and possibly emit events when undesirable states are encountered. This component is primarily aimed at robot safety analysis, in particular to monitor contact surface, speed, etc.
     */
    [AddComponentMenu("XDE/Control/Robot Monitor")]
    public class XdeControlRobotMonitor : XdeBehaviour
    {
        // Custom serializable class with RB to avoid heavy copying of all the rigid body of the XDE scene
        [Serializable]
        public class PairRBDouble
        {
            public XdeRigidBody body;
            public double torque;
            public PairRBDouble(XdeRigidBody b, double t)
            {
                body = b;
                torque = t;
            }
        }

        [Inject] private UCControlRobotMonitor m_component = null;

        //!< Maximal torques applicable by the actuators (the control inputs of the model)
        [HideInInspector] public float defaultMaxTorque = 10;                   //!< Default value for max torque
        [HideInInspector] public List<PairRBDouble> maxTorques = new List<PairRBDouble>(); //!< Max torques defined in the editor window

        [Tooltip("Max authorized effort in N")]
        public float maxEffort = 150;
        [Tooltip("Max authorized pressure in N/cm2")]
        public float maxPressure = 150;
        [Tooltip("Area of contact in cm2")]
        public float contactArea = 1;
        public float maxSpeed = 0.25f;
        public float maxEnergy = 10.0f;
        public float maxSingularityRatio = 10.0f;

        public XdeControlModel model;                       //!< Kinematic chain that defines the robot whose dynamics is monitored
        public XdeRigidBody body;                           //!< Body whose desired frame is being watched
        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public UCControlRobotMonitor Component
        {
            get { return m_component; }
        }

        [Inject]
        void Register()
        {
            if(EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        //!< Set to `true` to compute the force polytope (slower), and `false` otherwise
        private bool computeForcePolytope = true;
        /// <summary>
        /// Setting the property also pushes the flag to the component, while the private field
        /// default is never sent on its own.
        /// </summary>
        public bool ComputeForcePolytope
        {
            set
            {
                computeForcePolytope = value;
                EnableForcePolytopeComputation(value);
            }
            get { return computeForcePolytope; }
        }

        public Transform toolFrame;     //!< Transform of the desired end-effector frame
        public Transform sensorFrame;   //!< Transform of the desired sensor frame

        [ReadOnly] public double kineticEnergy;   //!< Kinetic energy of the end effector

        [ReadOnly] public double effectiveMass;   //!< EtffectiveMass of the end effector

        [ReadOnly] public xde.unity.math.Twist toolFrameVelocity;              //!< Twist velocity of the end effector
        [ReadOnly] public Vector3 effectiveEffort;                    //!< Effective effort applied to the robot assuming that the pressure is applied on an area defined in contactArea
        [ReadOnly] [Tooltip("Current pressure in cm2")] public float effectivePressure;               //!< Effective pressure applied
        [ReadOnly] public Vector3 maxEffectiveEffort;
        [ReadOnly] public bool isEffortDangerous;                        //!< Checks if we are developping too much effort or not.
        [ReadOnly] public bool isPressureDangerous;                      //!< Checks if we are applaying too much pressure or not.
        [ReadOnly] public bool isSpeedDangerous;                        //!< Checks if we are too fast or not.
        [ReadOnly] public bool isEnergyDangerous;                        //!< Checks if the kinetic energy is too high or not.
        [ReadOnly] public bool isCloseToSingularity;                        //!< Checks if we are close to a singularity or not.

        [ReadOnly] public XSMList<double> manipulatibilityEigenValues = new XSMList<double>();
        [ReadOnly] public XSMList<Vector3> manipulatibilityEigenVectors = new XSMList<Vector3>();

        [ReadOnly] public XSMList<double> massEigenValues = new XSMList<double>();
        [ReadOnly] public XSMList<Vector3> massEigenVectors = new XSMList<Vector3>();

        [ReadOnly] public XSMList<Vector3d> forcePolytopeVertices = new XSMList<Vector3d>();
        [ReadOnly] public XSMList<xde_types.fixed_vector3i> forcePolytopeFacets = new XSMList<xde_types.fixed_vector3i>();

        /// <summary>
        /// Fixed at three; Start sizes the eigen lists to it and Update reads indices 0 and 2 from
        /// them.
        /// </summary>
        int numDofs = 3;
        public int NumDofs
        {
            get { return numDofs; }
        }

        /**
         * \brief Unity initializer.
         */
        public void Reset()
        {
            model = GetComponent<XdeControlModel>();
        }

        /**
         * \brief Unity initializer.
         */
        void Start()
        {
            manipulatibilityEigenValues.Clear();
            manipulatibilityEigenVectors.Clear();
            massEigenValues.Clear();
            massEigenVectors.Clear();

            // Pre-filled with zeros so Update can index them before the component writes values.
            for (int i = 0; i < numDofs; ++i)
            {
                manipulatibilityEigenValues.Add(0);
                manipulatibilityEigenVectors.Add(Vector3.zero);
                massEigenValues.Add(0);
                massEigenVectors.Add(Vector3.zero);
            }
        }

        /**
         * \brief Unity frame update.
         *
         * Sets the desired frames.
         */
        void Update()
        {
            if(m_component != null)
            {
                m_component.WriteFrame();
                m_component.WriteMotionDirection();
            }

            // Effective pressure computation
            effectivePressure = effectiveEffort.magnitude / contactArea; // Scale the pressure acoording to the specified contact area

            // Check various motion variables
            isEffortDangerous   = (effectiveEffort.magnitude > maxEffort);
            // Strict comparisons: a value equal to its limit is not dangerous.
            isPressureDangerous = (effectivePressure > maxPressure);
            isSpeedDangerous    = (toolFrameVelocity.linearVelocity.magnitude > maxSpeed);
            isEnergyDangerous   = (kineticEnergy > maxEnergy);
            // Ratio of the first to third eigenvalue; with 5 and 0.4 it is 12.5, above the default
            // 10. A third eigenvalue at or below 1e-6 counts as singular.
            isCloseToSingularity= manipulatibilityEigenValues[2] > 0.000001 ? ((manipulatibilityEigenValues[0] / manipulatibilityEigenValues[2]) > maxSingularityRatio) : true;
        }

        public async void UpdateMaxTorques()
        {
            await UpdateMaxTorquesAsync();
        }

        public async Task UpdateMaxTorquesAsync()
        {
            if (m_component != null)
            {
                // All joints get the default first, then the per-body entries override it, so this
                // order matters.
                await m_component.SetAllMaxTorques(defaultMaxTorque);
                await m_component.SetMaxTorques(maxTorques);
            }
        }

        public async void EnableForcePolytopeComputation(bool enable)
        {
            await EnableForcePolytopeComputationAsync(enable);
        }

        public async Task EnableForcePolytopeComputationAsync(bool enable)
        {
            if(m_component != null)
            {
                await m_component.EnableForcePolytopeComputation(enable);
            }
        }
    }

    
}
