/*
 * Holds the single topic of a raycast sensor's web-service feature. Clone creates a new instance
 * on the same Feature and copies the topic through Copy, which leaves the target unchanged when
 * given a behaviour of another type.
 */
namespace XRTwin.Data
{
    /// <summary>
    /// WSSensorBehaviour stores the topic a raycast sensor publishes on (WS_SENSOR feature).
    /// </summary>
    [System.Serializable]
    public class WSSensorBehaviour : Behaviour
    {
        [BinaryField(0)] private string m_topic = "";

        public string Topic { get => m_topic; set => m_topic = value; }

        public WSSensorBehaviour(Feature p_feature) : base(p_feature)
        {
        }

        public override void Copy(Behaviour p_behaviour)
        {
            if (p_behaviour is WSSensorBehaviour l_behaviour)
                m_topic = l_behaviour.m_topic;
        }

        public override Behaviour Clone()
        {
            WSSensorBehaviour l_result = new WSSensorBehaviour(Feature);
            l_result.Copy(this);
            return l_result;
        }
    }
}
