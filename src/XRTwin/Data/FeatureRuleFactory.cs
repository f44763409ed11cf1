using System.Collections.Generic;


namespace XRTwin.Data
{
    /// <summary>
    /// FeatureRuleFactory creates a list of FeaturesRule associated with XRModel.
    /// </summary>
    public class FeatureRuleFactory
    {
        /// <summary>
        /// CreateRules creates the list of FeaturesRule and returns it.
        /// </summary>
        /// <returns></returns>
        public List<FeaturesRule> CreateRules()
        {
            List<FeaturesRule> result = new List<FeaturesRule>();

            // Add physics rule for Node, Model and Group without a parent having Combined as a feature
            EntityType parentsTypes = EntityType.NODE | EntityType.MODEL | EntityType.GROUP;
            // The mask covers three types. SELF succeeds when the entity's type is one of them or
            // a combination of them.
            EntityCondition entityCondition = new EntityCondition(Scope.SELF, parentsTypes, true);
            // The PARENTS scope with false holds only when no ancestor has COMBINED, so parts
            // under a combined parent get no physics rule.
            FeatureCondition featureCondition = new FeatureCondition(Scope.PARENTS, Feature.COMBINED, false);

            List<IModelCondition> physicsConditions = new List<IModelCondition>() { entityCondition, featureCondition };

            FeaturesRule physicsRule = new FeaturesRule(new Feature[] { Feature.PHYSICS }, physicsConditions);
            result.Add(physicsRule);

            // Add Actuator rule for RigidBody with a hinge, prismatic or helical actuator
            EntityType rigidbody = EntityType.RIGIDBODY;
            EntityCondition rigidBodyCondition = new EntityCondition(Scope.SELF, rigidbody, true);
            // The flags are OR-ed, so a hinge, prismatic or helical actuator each satisfies the
            // condition.
            ActuatorCondition actuatorCondition = new ActuatorCondition(ActuatorCondition.ActuatorRule.HINGE | ActuatorCondition.ActuatorRule.PRISMATIC | ActuatorCondition.ActuatorRule.HELICAL);
            // This requires that ACTUATOR is not already present, so the rule does not apply again
            // to an entity that already has the feature.
            FeatureCondition actFeatureCondition = new FeatureCondition(Scope.SELF, Feature.ACTUATOR, false);

            List<IModelCondition> actuatorConditions = new List<IModelCondition>() { rigidBodyCondition, actuatorCondition, actFeatureCondition };
            FeaturesRule actuatorRule = new FeaturesRule(new Feature[] { Feature.ACTUATOR }, actuatorConditions);
            result.Add(actuatorRule);


            // The user rule has a single condition: the entity's own type must be covered by
            // PLAYER.
            EntityType user = EntityType.PLAYER;
            EntityCondition userCondition = new EntityCondition(Scope.SELF, user, true);
            List<IModelCondition> userConditions = new List<IModelCondition>() { userCondition };
            FeaturesRule userRule = new FeaturesRule(new Feature[] { Feature.USER }, userConditions);
            result.Add(userRule);

            // Callers receive a new list on every call, so changes to it do not affect later
            // calls.
            return result;
        }
    }
}
