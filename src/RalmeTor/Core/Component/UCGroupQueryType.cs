/*
 * Configures a group intersection query by linking the scene's collision rule set and the query
 * group's index, and always sets the query type.
 */
using System;
using UnityEngine;
using xde;
using xde.client;
using xde.client.core;
using xde.unity;
using xde_types;
using xde_types.core;
using xde.unity.math;
using RalmeTor.Core.Collision;
namespace RalmeTor.Core.Component
{
    public class UCGroupQueryType : UnityComponent<IntersectQueryType2, XdeGroupQueryType>
    {
        public override void Configure()
        {

            // A missing rule set throws; a disabled one leaves both the rule set and the group
            // unset.
            XdeCollisionRuleSet ruleSet = UnityEngine.Object.FindObjectOfType<XdeCollisionRuleSet>();
            if (ruleSet == null)
            {
                throw new Exception("Group Query Type : no Collision Rule Set found in scene");
            }
            if (XdeBehaviour.EnabledInHierarchy(ruleSet))
            {
                m_icc.ruleset = ruleSet.RuleSet.ClientComponent;
                var groupRefs = ruleSet.GroupIdMap;
                int gindex = -1;
                // A null group leaves p_group_id unset, and a group absent from GroupIdMap throws.
                if (m_behaviour.group != null)
                {
                    if (groupRefs.TryGetValue(m_behaviour.group, out gindex))
                    {
                        m_icc.p_group_id = gindex;
                    }
                    else {
                        throw new Exception("Xde Group Query Type : referenced rule not featured in collision rules");
                    }
                }
            }
            m_icc.p_query_type = m_behaviour.queryType;
        }
    }
}
