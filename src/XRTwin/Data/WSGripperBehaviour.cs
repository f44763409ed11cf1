/*
 * Holds the topic and tolerance of a grasp manipulator's web-service feature. Clone builds a new
 * instance on the same Feature and fills it through Copy, which takes both fields from another
 * WSGripperBehaviour.
 */
namespace XRTwin.Data
{
    /// <summary>
    /// WSGripperBehaviour stores the web-service topic and tolerance of a grasp manipulator
    /// (WS_GRIPPER feature).
    /// </summary>
    [System.Serializable]
    public class WSGripperBehaviour : Behaviour
    {
        [BinaryField(0)] private string m_topic = "";
        [BinaryField(1)] private float m_tolerance = 0.1f;

        public string Topic { get => m_topic; set => m_topic = value; }
        public float Tolerance { get => m_tolerance; set => m_tolerance = value; }

        public WSGripperBehaviour(Feature p_feature) : base(p_feature)
        {
        }

        /// <summary>
        /// Reads the source's private fields directly; given a behaviour of another type, it leaves
        /// this one unchanged.
        /// </summary>
        public override void Copy(Behaviour p_behaviour)
        {
            if (p_behaviour is not WSGripperBehaviour l_behaviour)
                return;

            m_topic = l_behaviour.m_topic;
            m_tolerance = l_behaviour.m_tolerance;
        }

        public override Behaviour Clone()
        {
            WSGripperBehaviour l_result = new WSGripperBehaviour(Feature);
            l_result.Copy(this);
            return l_result;
        }
    }
}
