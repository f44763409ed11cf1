namespace XRTwin.Data
{
    /// <summary>
    /// ActuatorBehaviour is a Behaviour that stores data for controlling a part that has an Actuator.
    /// </summary>
    [System.Serializable]
    public class ActuatorBehaviour : Behaviour
    {
        public ActuatorHandler.CouplingMode actuatorMode;
        public float position = 0;
        public float proportionalGain = 0;
        public float velocity = 0;
        /// <summary>
        /// All controller settings start at zero. Position coupling is the default mode.
        /// </summary>
        public float derivedGain = 0;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ActuatorBehaviour(Feature p_feature) : base(p_feature)
        {
            actuatorMode = ActuatorHandler.CouplingMode.POSITION;
            position = 0;
            proportionalGain = 0;
            velocity = 0;
            derivedGain = 0;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public ActuatorBehaviour(ActuatorBehaviour p_behaviour) : base(p_behaviour)
        {
            actuatorMode = p_behaviour.actuatorMode;
            position = p_behaviour.position;
            proportionalGain = p_behaviour.proportionalGain;
            velocity = p_behaviour.velocity;
            derivedGain = p_behaviour.derivedGain;
        }

        /// <summary>
        /// Copies the content of given ActuatorBehaviour.
        /// </summary>
        public override void Copy(Behaviour p_behaviour)
        {
            // A behaviour of any other type is ignored and leaves this one unchanged.
            if (p_behaviour is not ActuatorBehaviour actuatorBehaviour)
                return;

            actuatorMode = actuatorBehaviour.actuatorMode;
            position = actuatorBehaviour.position;
            proportionalGain = actuatorBehaviour.proportionalGain;
            velocity = actuatorBehaviour.velocity;
            derivedGain = actuatorBehaviour.derivedGain;
        }

        /// <summary>
        /// Clones the ActuatorBehaviour.
        /// </summary>
        /// <returns>The clone</returns>
        public override Behaviour Clone()
        {
            // Clone builds a fresh instance and copies the values into it, so the clone shares no
            // state with the original.
            ActuatorBehaviour result = new ActuatorBehaviour(Feature);

            result.Copy(this);

            return result;
        }
    }
}
