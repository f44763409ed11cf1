/*
 * Links a Posture behaviour to its XdePosture client component: Configure names it and attaches
 * the humanoid, and Read copies the posture parameters back into the behaviour.
 */
using xde.client.ergo;
using RalmeTor.Core.Component;
using xde_types;

namespace RalmeTor.Ergo.Component
{
    public class UCPosture : UnityComponent<Posture, XdePosture>
    {
        vector_double postureParameters;

        public override void Configure()
        {
            // Adding the instance ID gives each Posture component a distinct name.
            m_icc.p_name = "Posture" + m_behaviour.GetInstanceID();
            m_icc.humanoid = m_behaviour.humanoid.Humanoid;
        }

        public override void Read()
        {
            m_icc.read_posture_parameters(ref postureParameters);
            m_behaviour.parameters = postureParameters.data;
        }
    }
}
