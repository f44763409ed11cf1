/*
 * Holds the single topic used to set a part's colour over the web service. Copy takes the topic
 * only from another WSSetColorBehaviour, and Clone makes a fresh instance on the same Feature and
 * fills it through Copy.
 */
namespace XRTwin.Data
{
    /// <summary>
    /// WSSetColorBehaviour stores the web-service topic that sets a part's colour (WS_SETCOLOR feature).
    /// </summary>
    [System.Serializable]
    public class WSSetColorBehaviour : Behaviour
    {
        [BinaryField(0)] private string m_topic = "";

        public string Topic { get => m_topic; set => m_topic = value; }

        public WSSetColorBehaviour(Feature p_feature) : base(p_feature)
        {
        }

        public override void Copy(Behaviour p_behaviour)
        {
            if (p_behaviour is WSSetColorBehaviour l_behaviour)
                m_topic = l_behaviour.m_topic;
        }

        public override Behaviour Clone()
        {
            WSSetColorBehaviour l_result = new WSSetColorBehaviour(Feature);
            l_result.Copy(this);
            return l_result;
        }
    }
}
