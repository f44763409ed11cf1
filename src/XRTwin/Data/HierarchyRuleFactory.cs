/*
 * A static registry that maps each hierarchy operator to lists of evaluators of both delegate
 * kinds. The static constructor registers one entity evaluator and one type evaluator for every
 * enum value, so lookups for defined operators succeed. Register appends further evaluators, which
 * HierarchyRule combines with any-of. The class also holds extension helpers that walk an entity's
 * parent chain or its subtree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XRTwin.Data
{
    public static class HierarchyRuleFactory
    {
		/// <summary>
		/// Each list is created by Register the first time its operator is seen.
		/// </summary>
		private static Dictionary<HierarchyOperator, List<HierarchyRule.Entity2EntityEvaluator>> s_entity2EntityEvaluators;
		private static Dictionary<HierarchyOperator, List<HierarchyRule.Type2EntityEvaluator>> s_type2EntityEvaluators;

		static HierarchyRuleFactory()
		{
			Initialize();
		}

		public static void Register (HierarchyOperator p_operator, HierarchyRule.Entity2EntityEvaluator p_entity2EntityEvaluator)
		{
			List<HierarchyRule.Entity2EntityEvaluator> l_entity2EntityEvaluators;
			if (s_entity2EntityEvaluators.ContainsKey(p_operator))
			{
				l_entity2EntityEvaluators = s_entity2EntityEvaluators[p_operator];
			}
			else
			{
				l_entity2EntityEvaluators = new List<HierarchyRule.Entity2EntityEvaluator>();
				s_entity2EntityEvaluators.Add(p_operator, l_entity2EntityEvaluators);
			}
			l_entity2EntityEvaluators.Add(p_entity2EntityEvaluator);
		}

		public static void Register(HierarchyOperator p_operator, HierarchyRule.Type2EntityEvaluator p_type2EntityEvaluator)
		{
			List<HierarchyRule.Type2EntityEvaluator> l_type2EntityEvaluators;
			if (s_type2EntityEvaluators.ContainsKey(p_operator))
			{
				l_type2EntityEvaluators = s_type2EntityEvaluators[p_operator];
			}
			else
			{
				l_type2EntityEvaluators = new List<HierarchyRule.Type2EntityEvaluator>();
				s_type2EntityEvaluators.Add(p_operator, l_type2EntityEvaluators);
			}
			l_type2EntityEvaluators.Add(p_type2EntityEvaluator);
		}

		public static IReadOnlyList<HierarchyRule.Entity2EntityEvaluator> GetEntity2EntityEvaluators(HierarchyOperator p_operator)
        {
			// The dictionary indexer throws KeyNotFoundException for an operator with no list,
			// which after Initialize can only be a value outside the enum.
			return s_entity2EntityEvaluators[p_operator].AsReadOnly();
		}

		public static IReadOnlyList<HierarchyRule.Type2EntityEvaluator> GetType2EntityEvaluators(HierarchyOperator p_operator)
		{
			return s_type2EntityEvaluators[p_operator].AsReadOnly();
		}

		private static void Initialize()
		{
            s_entity2EntityEvaluators = new Dictionary<HierarchyOperator, List<HierarchyRule.Entity2EntityEvaluator>>();
            s_type2EntityEvaluators = new Dictionary<HierarchyOperator, List<HierarchyRule.Type2EntityEvaluator>>();
            foreach (HierarchyOperator l_operator in Enum.GetValues(typeof(HierarchyOperator)))
			{
				// The overload is chosen by delegate type: DeepCheckTypeEvaluator fits
				// Entity2EntityEvaluator and SemiDeepCheckTypeEvaluator fits Type2EntityEvaluator.
				Register(l_operator, DeepCheckTypeEvaluator);
				Register(l_operator, SemiDeepCheckTypeEvaluator);
			}
		}

		private static bool DeepCheckTypeEvaluator(Entity p_child, Entity p_parent, HierarchyRule p_rule)
		{
			// True when the child's subtree, the child included, holds an entity whose type is in
			// rule.child, and the parent or one of its ancestors has a type in rule.parent.
			return	HasDescendantOfType(p_child, p_rule.child) &&
					IsDescendantOfType(p_parent, p_rule.parent);
		}
		
		private static bool SemiDeepCheckTypeEvaluator(EntityType p_child, Entity p_parent, HierarchyRule p_rule)
		{
			// Ignores the child type and checks only the parent's chain.
			return	IsDescendantOfType(p_parent, p_rule.parent);
		}
		
		private static bool IsDescendantOfType(this Entity p_entity, EntityType p_type)
        {
			// The rule type is a flag set. For example, a rule parent of A|B matches an entity of
			// type B.
			if (p_type.HasFlag(p_entity.EntityType))
				return true;
			// Climbs Parent links up to the root.
			return p_entity.Parent!=null && IsDescendantOfType(p_entity.Parent, p_type);
        }

		public static bool HasDescendantOfType(this Entity p_entity, EntityType p_type)
		{
			if (p_type.HasFlag(p_entity.EntityType))
				return true;
			// Depth-first search that stops at the first match.
			foreach (var child in p_entity.Children)
				if (HasDescendantOfType(child, p_type))
					return true;
			return false;
		}

		public static bool HasDescendantWithFeature (this Entity p_entity, IEnumerable<Feature> p_features)
        {
			// True if the entity has any of the given features; otherwise its children are
			// searched recursively.
			if (p_entity.FeaturesTypes.Intersect(p_features).ToList().Count > 0)
				return true;
			foreach (var child in p_entity.Children)
				if (HasDescendantWithFeature(child, p_features))
					return true;
			return false;
		}
	}
}
