using UnityEngine;
using RalmeTor.Studio;

namespace XRTwin.Data
{
    /// <summary>
    /// The ActuatorHandler is used to handle parts that have an actuator.
    /// </summary>
    public class ActuatorHandler
    {
        public enum CouplingMode
        {
            POSITION,
            VELOCITY,
            POSITION_VELOCITY
        }

        /// <summary>
        /// The actuator settings are looked up on this entity each time they are needed.
        /// </summary>
        private RigidBodyEntity m_entity = null;

        private readonly ITransformHandler m_transformHandler;

        /// <summary>
        /// Action to be called to when switching coupling mode.
        /// </summary>
        public System.Action<CouplingMode> CouplingModeChanged;

        /// <summary>
        /// Returns the behaviour of the actuator.
        /// </summary>
        private ActuatorBehaviour Behaviour
        {
            get
            {
                // This returns null when the entity has no ACTUATOR behaviour. Every setter below
                // then throws before it reaches the physics engine.
                if (m_entity.TryGetBehaviour(Feature.ACTUATOR, out ActuatorBehaviour actuatorBehaviour))
                {

                    return actuatorBehaviour;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the TransformHandler of the handler.
        /// </summary>
        public ITransformHandler TransformHandler { get { return m_transformHandler; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ActuatorHandler(RigidBodyEntity p_entity, ITransformHandler p_transformHandler)
        {
            m_entity = p_entity;
            m_transformHandler = p_transformHandler;
        }

        #region STUDIO_MODE

        /// <summary>
        /// Gets the coupling mode then use RalmeTor to position the same
        /// Sets the coupling mode and assign them into metadata so that it can be serialize into XSM
        /// </summary>
        public CouplingMode ActuatorMode
        {
            get
            {
                // This reads the live mode from the physics engine, not from the stored behaviour,
                // so the two can differ until a setter or ApplyBehaviourValues runs.
                return (CouplingMode)KinematicsManager.GetPartControllerMode(m_transformHandler.Transform);
            }
            set
            {
                // Subscribers are notified before the behaviour and the engine are updated.
                CouplingModeChanged?.Invoke(value);

                // Each setter writes the stored behaviour first, then the engine, so the saved
                // data and the simulation stay equal.
                Behaviour.actuatorMode = value;
                KinematicsManager.SetTargetControllerMode(m_transformHandler.Transform, value);
            }
        }

        /// <summary>
        /// Gets the Position value then use RalmeTor to position the same
        /// Sets the position value and assign them into metadata so that it can be serialize into XSM
        /// </summary>
        public float Position
        {
            // The getter reads the engine's current target, not the stored behaviour.
            get => (float)KinematicsManager.GetPartControllerDesiredPosition(m_transformHandler.Transform);
            set
            {
                Behaviour.position = value;
                KinematicsManager.SetTargetControllerDesiredPosition(m_transformHandler.Transform, value);
            }
        }

        /// <summary>
        /// Gets the ProportionalGain value then use RalmeTor to position the same
        /// Sets the ProportionalGain value and assign them into metadata so that it can be serialize into XSM
        /// </summary>
        public float ProportionalGain
        {
            get => (float)KinematicsManager.GetPartControllerProportionalGain(m_transformHandler.Transform);

            set
            {

                Behaviour.proportionalGain = value;
                KinematicsManager.SetTargetControllerProportionalGain(m_transformHandler.Transform, value);
            }
        }

        /// <summary>
        /// Gets the Velocity value then use RalmeTor to position the same
        /// Sets the Velocity value and assign them into metadata so that it can be serialize into XSM
        /// </summary>
        public float Velocity
        {
            get => (float)KinematicsManager.GetPartControllerDesiredVelocity(m_transformHandler.Transform);
            set
            {
                Behaviour.velocity = value;
                KinematicsManager.SetTargetControllerDesiredVelocity(m_transformHandler.Transform, value);
            }
        }

        /// <summary>
        /// Gets the DerivedGain value then use RalmeTor to position the same
        /// Sets the DerivedGain value and assign them into metadata so that it can be serialize into XSM
        /// </summary>
        public float DerivedGain
        {
            get => (float)KinematicsManager.GetPartControllerDerivedGain(m_transformHandler.Transform);
            set
            {
                Behaviour.derivedGain = value;
                KinematicsManager.SetTargetControllerDerivedGain(m_transformHandler.Transform, value);
            }
        }

        /// <summary>
        /// Sets the actuatorBehaviour into the behaviour. Used for parsing metadata information from XSM.
        /// Once all information are copied, it assigns their values into RalmeTor
        /// </summary>
        public void CopyMetadataValues(ActuatorBehaviour p_actuatorBehaviour)
        {
            // The values are copied into the entity's own behaviour instance, so the given
            // behaviour is not kept.
            Behaviour.Copy(p_actuatorBehaviour);

            ApplyBehaviourValues();
        }

        /// <summary>
        /// Sets the stored behaviour values into the RalmeTor
        /// </summary>
        private void ApplyBehaviourValues()
        {
            // The mode is sent before the targets and gains, matching the order used by the
            // individual setters.
            KinematicsManager.SetTargetControllerMode(m_transformHandler.Transform, Behaviour.actuatorMode);
            KinematicsManager.SetTargetControllerDesiredPosition(m_transformHandler.Transform, Behaviour.position);
            KinematicsManager.SetTargetControllerProportionalGain(m_transformHandler.Transform, Behaviour.proportionalGain);
            KinematicsManager.SetTargetControllerDesiredVelocity(m_transformHandler.Transform, Behaviour.velocity);
            KinematicsManager.SetTargetControllerDerivedGain(m_transformHandler.Transform, Behaviour.derivedGain);
        }
        #endregion
    }
}
