using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision;

namespace RalmeTor.Assembly
{
    [System.Serializable]
    [AddComponentMenu("XDE/Assembly/Xde Asb Group Separator")]
    public class XdeAsbGroupSeparator : MonoBehaviour
    {
        public XdeCollisionGroup[] groups;

        /// <summary>
        /// One inner list per entry of groups, same index, holding each body and the slot in its
        /// collisionGroups that was replaced, so CleanGroups can put the original group back.
        /// </summary>
        private List<List<KeyValuePair<XdeBody, int>>> separatedBodies;
        private List<XdeCollisionRule> addedRules;

        private void Awake()
        {
            // Runs on Awake so bodies are split before simulation; the matching cleanup only runs
            // on application quit.
            SeparateGroups();

            //add a callback to clean the changes we made before quitting
            Application.quitting += Quit;
        }

        /// <summary>
        /// Only unsubscribes; destroying the component on a scene change does not restore the
        /// groups.
        /// </summary>
        private void OnDestroy()
        {
            //clean for scene change
            Application.quitting -= Quit;
        }

        private void Quit()
        {
            CleanGroups();
        }

        public void SeparateGroups()
        {
            var ruleSet = FindObjectOfType<XdeCollisionRuleSet>();
            if (ruleSet == null)
            {
                Debug.LogError("AsbGroupSeparator : Missing XdeCollisionRuleSet in scene");
                return;
            }

            //initialize lists
            separatedBodies = new List<List<KeyValuePair<XdeBody, int>>>();
            addedRules = new List<XdeCollisionRule>();

            //get our required data
            var objects = FindObjectsOfType<XdeRigidBody>();
            //getting unique description here to make sure we have a defined order, InternalGroups would work just fine too
            //and maybe be a little cleaner to use but this could be different if forced into unique groups in ruleset class
            //so stick with this
            var ruleSetGroups = new List<XdeCollisionGroup>(ruleSet.UniqueGroups);
            //rules already generated, keyed by the source group they replace
            var splitRules = new Dictionary<XdeCollisionGroup, XdeCollisionRule>();

            //need to split those groups that need separation
            //we will make copies to allow cleaning later
            for (int i = 0; i < groups.Length; i++)
            {
                //get a reference to our group
                //and where it is first used in the rule set, take notes on how to update after that
                XdeCollisionGroup sourceGroup = groups[i];
                // Index of the source group in UniqueGroups, negative when the rule set doesn't
                // know it; the same index is used below to read interaction modes.
                int origRuleId = ruleSet.GroupId(sourceGroup);
                //init data for new rule to replace our collider group
                List<XdeCollisionGroup> splitGroups = new List<XdeCollisionGroup>();
                //list for backup bodies references and indexes
                separatedBodies.Add(new List<KeyValuePair<XdeBody, int>>());

                //we need to find all the bodies with references to our group
                for (int j = 0; j < objects.Length; j++)
                {
                    //go throug all our bodies
                    XdeRigidBody rigidBody = objects[j];
                    // A body listing the source group twice gets two separate new groups, one per
                    // slot.
                    if (rigidBody.collisionGroups.Count > 0)
                    {
                        for (int k = 0; k < rigidBody.collisionGroups.Count; k++)
                        {
                            //if we find a reference
                            if(rigidBody.collisionGroups[k] == sourceGroup)
                            {
                                //create a new group for the specific body
                                string name = rigidBody.name;
                                // Each body gets its own group, so bodies that shared the source
                                // group can now be given rules between each other.
                                var newGroup = ScriptableObject.CreateInstance<XdeCollisionGroup>();
                                newGroup.name = name;
                                //replace our group in body
                                rigidBody.collisionGroups[k] = newGroup;
                                //store data to find this body again later
                                separatedBodies[i].Add(new KeyValuePair<XdeBody, int>(rigidBody, k));

                                //store our generated group too
                                splitGroups.Add(newGroup);
                            }
                        }
                    }
                }

                //if we actually had bodies referencing our group
                if (splitGroups.Count > 0)
                {
                    //we want to add the collision rule in the same order as our rule set, first instance and then superior (greater index)
                    //keeping the rule setup close to original also helps with debugging

                    //we try to respect the ordering in the rule set (the groups defined first will be the base of the triangular rule)
                    XdeCollisionRule newRule = ScriptableObject.CreateInstance<XdeCollisionRule>();
                    newRule.name = groups[i].name + "_rule";
                    //the rule groups are the generated groups
                    newRule.groups = splitGroups;
                    newRule.infos = new List<CGInfo>();
                    //queue up the creation of our rule
                    addedRules.Add(newRule);
                    splitRules[sourceGroup] = newRule;

                    //we need to re-create all the interaction to the rule from the rule set
                    //we use index to know if we were before or after original group in our interaction list
                    if (origRuleId >= 0)
                    {
                        //foreach group in our rule set
                        for (int j = 0; j < ruleSetGroups.Count; j++)
                        {
                            //check the interaction with body and this group
                            var toGroup = ruleSetGroups[j];
                            // Mode between rule set group j and the source group; every new group
                            // inherits it, e.g. with 3 split bodies and 2 interacting groups this
                            // adds 6 infos.
                            var tM = ruleSet.GetMode(j, origRuleId);

                            //if nonzero interaction
                            if (tM != default(xde_types.core.collision_mode))
                            {
                                //link the created group with this interaction
                                foreach (var group in newRule.groups)
                                {
                                    CGInfo cgInfo = new CGInfo(tM, group, toGroup);
                                    newRule.infos.Add(cgInfo);
                                    //also link with the groups already split from toGroup
                                    XdeCollisionRule otherRule;
                                    if (toGroup != sourceGroup && splitRules.TryGetValue(toGroup, out otherRule))
                                    {
                                        foreach (var otherGroup in otherRule.groups)
                                            newRule.infos.Add(new CGInfo(tM, group, otherGroup));
                                    }
                                }

                                //if we are the superior group to our source group in the rule set
                                if (j == origRuleId)
                                {
                                    //fully interact genertated groups too
                                    for (int k = 0; k < newRule.groups.Count; k++)
                                    {
                                        for (int l = 0; l < k; l++)
                                        {
                                            var tG = new CGInfo(tM, newRule.groups[k], newRule.groups[l]);
                                            newRule.infos.Add(tG);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The bodies still get their new groups, but no interactions are copied
                        // for them.
                        Debug.LogWarning("split group " + sourceGroup.name + " wasn't referenced in ruleSet");
                    }
                }
            }

            // Groups are registered before interactions, as the infos refer to the new groups.
            foreach (var rule in addedRules)
            {
                ruleSet.AddGroups(rule.groups);
                ruleSet.SetInteractions(rule.infos);
            }
        }

        public void CleanGroups()
        {
            //if we didn't modify the scene skip the rest
            if (separatedBodies == null || separatedBodies.Count == 0)
                return;

            //replace the original references to collider group in bodies

            for (int i = 0; i < groups.Length; i++)
            {
                //we replace the body references with the original group they were referencing
                var backupList = separatedBodies[i];
                foreach (var body in backupList)
                {
                    // Relies on the slot indexes still being valid; reordering a body's
                    // collisionGroups between separation and cleanup would put the original group
                    // in the wrong slot.
                    body.Key.collisionGroups[body.Value] = groups[i];
                }
            }

            //remove the changes to collision rule set
            var ruleSet = FindObjectOfType<XdeCollisionRuleSet>();

            if (ruleSet != null)
            {
                foreach (var rule in addedRules)
                {
                    // Only the added groups are removed; the source groups were never removed from
                    // the rule set, so their original rules remain.
                    ruleSet.RemoveGroups(rule.groups);
                }
            }

            //reset our internal lists
            separatedBodies.Clear();
            addedRules.Clear();
        }
    }
}
