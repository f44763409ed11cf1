/*
 * A serializable parent/child/operator rule with a violation message and tips. Evaluating it runs
 * every evaluator the factory registered for its operator and is true if any of them returns true.
 * HierarchyRuleSet treats true as a violation.
 */
using System;
using System.Linq;

namespace XRTwin.Data
{
	[Serializable]
	public class HierarchyRule
	{
		public EntityType parent;
		public EntityType child;
		public HierarchyOperator ruleOperator;
		public string m_violationMessage;
		public string m_violationTips;

		public delegate bool Entity2EntityEvaluator(Entity p_child, Entity p_parent, HierarchyRule p_rule);
		public delegate bool Type2EntityEvaluator(EntityType p_child, Entity p_parent, HierarchyRule p_rule);
		public bool Evaluate(Entity p_child, Entity p_parent)
		{
			return HierarchyRuleFactory
			.GetEntity2EntityEvaluators(ruleOperator)
			.Any(p_evaluator => p_evaluator(p_child,p_parent,this));
		}
		/// <summary>
		/// Same any-of check, but it uses the type evaluators, which receive a child type instead
		/// of a child entity.
		/// </summary>
		public bool Evaluate(EntityType p_childType, Entity p_parent)
		{
			return HierarchyRuleFactory
			.GetType2EntityEvaluators(ruleOperator)
			.Any(p_evaluator => p_evaluator(p_childType, p_parent, this));
		}
    }
}
