/*
 * Holds the topic and trigger threshold of a joint publisher's web-service feature. Clone creates
 * a new instance bound to the same Feature and fills it with Copy, which takes both fields only
 * from another WSTriggerBehaviour.
 */
namespace XRTwin.Data
{
    /// <summary>
    /// WSTriggerBehaviour stores the topic a joint publisher triggers on and its threshold
    /// (WS_TRIGGER feature).
    /// </summary>
    [System.Serializable]
    public class WSTriggerBehaviour : Behaviour
    {
        [BinaryField(0)] private string m_topic = "";
        /// <summary>
        /// Has no initializer, so it stays 0 until set or copied.
        /// </summary>
        [BinaryField(1)] private float m_triggerValue;

        public string Topic { get => m_topic; set => m_topic = value; }
        public float TriggerValue { get => m_triggerValue; set => m_triggerValue = value; }

        public WSTriggerBehaviour(Feature p_feature) : base(p_feature)
        {
        }

        public override void Copy(Behaviour p_behaviour)
        {
            if (p_behaviour is not WSTriggerBehaviour l_behaviour)
                return;

            m_topic = l_behaviour.m_topic;
            m_triggerValue = l_behaviour.m_triggerValue;
        }

        public override Behaviour Clone()
        {
            WSTriggerBehaviour l_result = new WSTriggerBehaviour(Feature);
            l_result.Copy(this);
            return l_result;
        }
    }
}
