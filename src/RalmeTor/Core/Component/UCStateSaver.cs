/*
 * Passes the behaviour's initial physical time to the state saver component at configuration and
 * exposes that component through the StateSaver property; ConfigureBehaviour is overridden with an
 * empty body, so it does nothing for this type.
 */
using System.Collections.Generic;
//---- remote ICC ---
using xde.client;

namespace RalmeTor.Core.Component
{
    public class UCStateSaver : UnityComponent<xde.client.core.StateSaver, XdeStateSaver>
    {
        public xde.client.core.StateSaver StateSaver { get { return m_icc; } }

        public override void Configure()
        {
            m_icc.p_initialPhyTime = m_behaviour.initialPhysicalTime;
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
        }
    }
}
