/*
 * Configures an override of the LMD distance between two bodies and rewrites the threshold from
 * newLmdValue on every Write, so edits to it apply at run time.
 */
using UnityEngine;
using xde.client.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    public class UCLMDOverride : UnityComponent<LMDOverride, XdeLMDOverride>
    {
        public override void Configure()
        {
            // A body disabled in the hierarchy leaves that client target unchanged instead of
            // clearing it.
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.body1))
            {
                m_icc.target_body1 = m_behaviour.body1.Component;
            }
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.body2))
            {
                m_icc.target_body2 = m_behaviour.body2.Component;
            }
            //important: must be unique name of coupling
            m_icc.p_name = m_behaviour.name + "_lmdov_" + m_behaviour.GetInstanceID();
            m_icc.p_distance = m_behaviour.newLmdValue;
        }

        public override void Write()
        {
            if (m_icc != null)
            {
                m_icc.write_lmd_threshold(m_behaviour.newLmdValue,false);
            }
        }
    }
}
