using System.Collections.Generic;
using UnityEngine;
 
namespace RalmeTor.Core.Collision
{
    /// This class is a helper to add additional XdeCollisionRule components to XdeCollisionRuleSet.
    /// At the initialization of the scene,the Ralmetor manage all XdeCollisionRuleSet components and XdeCollisionRule components.
    [AddComponentMenu("XDE/Collision/Xde Additional Rules")]
    public class XdeAdditionalRules : MonoBehaviour
    {
        ///Rules additionally added to the current collision rule set
        public List<XdeCollisionRule> rules = new List<XdeCollisionRule>();

        
        ///Add each rule to the XdeCollisionRuleSet on the current scene
        public void IntegrateToRuleSet()
        {
            // Finds the first rule set in the scene; if there is none, nothing happens.
            XdeCollisionRuleSet ruleset = GameObject.FindObjectOfType<XdeCollisionRuleSet>();

            if (ruleset != null)
            {
                foreach (XdeCollisionRule rule in rules)
                {
                    if (rule != null)
                        ruleset.IntegrateRule(rule);
                }
            }
        }
        
        ///Remove each rule from the XdeCollisionRuleSet on the current scene
        public void RemoveFromRuleSet()
        {
            // This must find the same rule set that IntegrateToRuleSet used for the removals to
            // match.
            XdeCollisionRuleSet ruleset = GameObject.FindObjectOfType<XdeCollisionRuleSet>();

            if (ruleset != null)
            {
                foreach (XdeCollisionRule rule in rules)
                {
                    if (rule != null)
                    ruleset.RemoveRule(rule);
                }
            }
        }
    }
}
