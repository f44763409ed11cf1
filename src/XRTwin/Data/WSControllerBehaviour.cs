namespace XRTwin.Data
{
    /// <summary>
    /// WSControllerBehaviour stores the web-service topics and scales that drive a joint controller
    /// (WS_CONTROLLER feature); the subscriber handler copies them onto the part's component.
    /// </summary>
    [System.Serializable]
    public class WSControllerBehaviour : Behaviour
    {
        [BinaryField(0)] public string positionTopic = "";
        [BinaryField(1)] public float positionScale = 1f;
        [BinaryField(2)] public string velocityTopic = "";
        [BinaryField(3)] public float velocityScale = 1f;

        public WSControllerBehaviour(Feature p_feature) : base(p_feature)
        {
        }

        public override void Copy(Behaviour p_behaviour)
        {
            if (p_behaviour is not WSControllerBehaviour l_behaviour)
                return;

            positionTopic = l_behaviour.positionTopic;
            positionScale = l_behaviour.positionScale;
            velocityTopic = l_behaviour.velocityTopic;
            velocityScale = l_behaviour.velocityScale;
        }

        public override Behaviour Clone()
        {
            WSControllerBehaviour l_result = new WSControllerBehaviour(Feature);
            l_result.Copy(this);
            return l_result;
        }
    }
}
