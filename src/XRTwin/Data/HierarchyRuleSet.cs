/*
 * Holds an ordered list of hierarchy rules as an asset and reports the first violation. A rule
 * that evaluates true for the given operator makes the result false and carries that rule's
 * message and tips; when no rule matches, the result is true. EvaluateActions checks several
 * operators in order and stops at the first failure. CreateRule, RemoveRule and ReorderRule edit
 * the list in place.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin.Data
{
    public class ResultHolder
    {
        public string Error { get; set; }

        public string Tips { get; set; }

        /// <summary>
        /// Set only by the constructor, while Error and Tips are filled in afterwards by the
        /// evaluation methods.
        /// </summary>
        public bool Result { get; }

        public ResultHolder(bool p_result)
        {
            Result = p_result;
        }
    }
    [CreateAssetMenu(fileName = "Hierarchy RuleSet", menuName = "XRTwin/Library/Hierarchy RuleSet", order = 3)]
    public class HierarchyRuleSet : ScriptableObject
    {
        [SerializeField]
        private List<HierarchyRule> m_rules;

        public IEnumerable<HierarchyRule> Rules => m_rules;

        public ResultHolder EvaluateActions (Entity p_child, Entity p_parent, IEnumerable<HierarchyOperator> p_operators)
        {
            foreach (var op in p_operators)
            {
                var result = EvaluateAction(p_child, p_parent, op);
                if (!result.Result)
                    return result;
            }
            // An empty operator sequence gives a passing result.
            return new ResultHolder(true);
        }

        public ResultHolder EvaluateActions(EntityType p_childType, Entity p_parent, IEnumerable<HierarchyOperator> p_operators)
        {
            foreach (var op in p_operators)
            {
                var result = EvaluateAction(p_childType, p_parent, op);
                if (!result.Result)
                    return result;
            }
            return new ResultHolder(true);
        }

        public ResultHolder EvaluateAction(Entity p_child, Entity p_parent, HierarchyOperator p_operator)
        {
            // Rules are checked in list order, so ReorderRule changes which message is reported
            // when several rules match.
            foreach (HierarchyRule rule in m_rules.Where(p_rule => p_rule.ruleOperator == p_operator))
            {
                bool intermediateResult = rule.Evaluate(p_child, p_parent);
                if (intermediateResult)
                    return new ResultHolder(false) { Error = rule.m_violationMessage, Tips = rule.m_violationTips };
            }
            return new ResultHolder(true);
        }

        public ResultHolder EvaluateAction(EntityType p_childType, Entity p_parent, HierarchyOperator p_operator)
        {
            foreach (HierarchyRule rule in m_rules.Where(p_rule => p_rule.ruleOperator == p_operator))
            {
                bool intermediateResult = rule.Evaluate(p_childType, p_parent);
                if (intermediateResult)
                    return new ResultHolder(false) { Error = rule.m_violationMessage, Tips = rule.m_violationTips };
            }
            return new ResultHolder(true);
        }

        public HierarchyRule CreateRule()
        {
            HierarchyRule rule = new HierarchyRule();
            m_rules.Add(rule);
            return rule;
        }

        public bool RemoveRule(HierarchyRule p_environment)
        {
            return m_rules.Remove(p_environment);
        }

        /// <summary>
        /// The new index applies to the list after removal. For example, moving index 0 to 2 turns
        /// [a,b,c] into [b,c,a]. An index out of range throws ArgumentOutOfRangeException.
        /// </summary>
        public void ReorderRule(int p_oldIndex, int p_newIndex)
        {
            var rule = m_rules[p_oldIndex];
            m_rules.RemoveAt(p_oldIndex);
            m_rules.Insert(p_newIndex, rule);
        }
    }
}
