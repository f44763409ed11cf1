/*
 * Turns the collision rules set up on the behaviour into the index-based data the client component
 * needs, then forwards group changes made at runtime. Create numbers the bodies. Configure checks
 * the rules, then sends the bodies, each group's body indices, the interaction modes that are not
 * NONE and the disabled pairs. Later calls find a group's index through the behaviour's GroupIdMap
 * and send a body by its client id. A static counter lets only one instance be configured until
 * Destroy resets it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using xde;
using xde.client;
using xde.client.core;
using xde.unity;
using xde_types;
using xde_types.core;
using xde.unity.math;
using RalmeTor.Core.Collision;
using System.Threading.Tasks;

namespace RalmeTor.Core.Component
{
    public class UCCollisionRuleSet : UnityComponent<CollisionRuleSet, XdeCollisionRuleSet>
    {

        /// <summary>
        /// Shared by all instances. Configure throws while it is above 0 and only Destroy sets it
        /// back to 0. It is raised before the validation checks, so a Configure that throws on bad
        /// rules still leaves it at 1.
        /// </summary>
        static int nbInitializations = 0;
        /// <summary>
        /// Maps each body to its position in bodyList. That index is also the body's position in
        /// the client's body list, and the group and disabled-pair data refer to it.
        /// </summary>
        private Dictionary<XdeBody, int> bodyRefs = new Dictionary<XdeBody, int>();
        private List<XdeBody> bodyList = new List<XdeBody>();
        private xde_types.core.group_contact_events m_points = xde_group_contact_events.default_value();
        private xde_types.core.interference_list m_interferences = xde_interference_list.default_value();
        /// <summary>
        /// Returns the live dictionary, so readers see whatever PrepareBodyMap last built.
        /// </summary>
        public Dictionary<XdeBody, int> BodyIdMap { get { return bodyRefs; } }
        

        /// <summary>
        /// Returns false when a rule pair names a null group, a group not listed in its own rule,
        /// or a group pair that is already claimed. Null rules and null infos are only logged and
        /// skipped.
        /// </summary>
        private bool ConsistencyCheck()
        {
            bool isconsistent = true;
            Dictionary<string, bool> interactions = new Dictionary<string, bool>();
            Dictionary<XdeCollisionGroup, bool> groupSet = new Dictionary<XdeCollisionGroup, bool>();
            foreach (XdeCollisionRule rules in m_behaviour.UniqueRules)
            {
                if (rules == null)
                {
                    UnityEngine.Debug.LogWarning("null Collision rule referenced in XdeCollisionRuleSet or additional rules");
                    continue;
                }
                // Rebuilt for each rule, because a rule's infos may only reference groups listed
                // in that same rule.
                groupSet.Clear();
                foreach (XdeCollisionGroup group in rules.groups)
                {
                    if (group != null)
                    {
                        groupSet[group] = true;
                    }
                }
                foreach (CGInfo ci in rules.infos)
                {
                    if (ci == null)
                    {
                        UnityEngine.Debug.LogWarning("null collision rule in collision rules");
                        continue;
                    }

                    if (ci.groupA == null || ci.groupB == null)
                    {
                        UnityEngine.Debug.LogWarning("null group referenced in collision rules");
                        isconsistent = false;
                        continue;
                    }
                    if ((!groupSet.ContainsKey(ci.groupA)) || !groupSet.ContainsKey(ci.groupB))
                    {
                        UnityEngine.Debug.LogWarning(string.Format("groups in rule {0}  interactions not referenced in list", rules.name));
                        isconsistent = false;
                        continue;
                    }

                    // Orders the two ids by hash code so A/B and B/A give one key; ids "arm" and
                    // "table" yield the same key whichever one is groupA.
                    int hkcode1 = ci.groupA.Id.GetHashCode();
                    int hkcode2 = ci.groupB.Id.GetHashCode();
                    string key = (hkcode1 <= hkcode2) ? ci.groupA.Id + "/" + ci.groupB.Id : ci.groupB.Id + "/" + ci.groupA.Id;
                    if (interactions.ContainsKey(key))
                    {
                        UnityEngine.Debug.LogWarning("several collision rules applied to the same groups " + ci.groupA.name + " " + ci.groupB.name);
                        isconsistent = false;
                    }
                    else {
                        interactions.Add(key, true);
                    }
                }
            }
            // Overrides are checked for duplicates only among themselves, so an override may
            // restate a pair the regular rules already set.
            interactions.Clear();
            foreach (CGInfo ci in m_behaviour.overrideRules)
            {
                if (ci == null)
                {
                    UnityEngine.Debug.LogWarning(m_behaviour.name+": null rule in override collision rules");
                    continue;
                }
                if (ci.groupA == null || ci.groupB == null)
                {
                    UnityEngine.Debug.LogWarning(m_behaviour.name+": null group referenced in override collision rules");
                    isconsistent = false;
                    continue;
                }
                int hkcode1 = ci.groupA.Id.GetHashCode();
                int hkcode2 = ci.groupB.Id.GetHashCode();
                string key = (hkcode1 <= hkcode2) ? ci.groupA.Id + "/" + ci.groupB.Id : ci.groupB.Id + "/" + ci.groupA.Id;
                if (interactions.ContainsKey(key))
                {
                    UnityEngine.Debug.LogWarning(m_behaviour.name+" : several collision rules applied to the same groups " + ci.groupA.name + " " + ci.groupB.name);
                    isconsistent = false;
                }
                else {
                    interactions.Add(key, true);
                }
            }
            return isconsistent;
        }
        /// <summary>
        /// Numbers bodies 0, 1, 2… in the key order of BodyMap after PrepareBodyCollisionData
        /// rebuilds it. Both collections are cleared first, so a second call does not throw on
        /// duplicate keys in Add.
        /// </summary>
        private void PrepareBodyMap()
        {
            bodyRefs.Clear();
            bodyList.Clear();
            m_behaviour.PrepareBodyCollisionData();
            Dictionary<XdeBody, List<XdeCollisionGroup>> bodyMap = m_behaviour.BodyMap;

            int i = 0;
            foreach (XdeBody body in bodyMap.Keys)
            {
                bodyList.Add(body);
                bodyRefs.Add(body, i++);
            }
         }
        public override void Create()
        {
            base.Create();

            // Configure reads bodyList and bodyRefs, so this must run before it.
            PrepareBodyMap();
        }

        public override void Configure()
        {
            if (nbInitializations > 0)
            {
                throw new System.Exception(m_behaviour.name+" There can be only one active XdeCollisionRuleSet in the scene");
            }
            nbInitializations++;

            if (m_behaviour.InvalidGroups)
            {
                throw new System.Exception(m_behaviour.name+" Invalid collision group names (double or empty)");
            }

            if (!ConsistencyCheck())
            {
                throw new System.Exception(m_behaviour.name+" Collision rules have internal inconsistency");
            }
            if (m_behaviour.OrphanBodies)
            {
                UnityEngine.Debug.LogWarning(m_behaviour.name+" some bodies belong to groups not referenced in the rules");
            }


            collision_rule_data rule_data = xde_collision_rule_data.default_value();
            // Adding in bodyList order keeps each body's client-side position equal to its index
            // in bodyRefs.
            foreach (XdeBody body in bodyList)
            {
                m_icc.bodies.Add(body.BodyClientComponent);
            }

            Dictionary<XdeCollisionGroup, List<XdeBody>> groupMap = m_behaviour.GroupMap;
            List<XdeCollisionGroup> uniqueGroups = m_behaviour.UniqueGroups;
            int nbGroups = uniqueGroups.Count;
            // A group's position in UniqueGroups is its index, and it sets the order of
            // p_groupNames, of group_bodies and of the matrix rows and columns read below.
            foreach (XdeCollisionGroup g in uniqueGroups)
            {
                // This local hides the field of the same name and holds only group g's bodies. A
                // body missing from BodyMap makes bodyRefs throw KeyNotFoundException.
                List<XdeBody> bodyList = groupMap[g];
                m_icc.p_groupNames.data.Add(g.Id);
                vector_int group_bodies = xde_vector_int.default_value();
                foreach (XdeBody body in bodyList)
                {
                    group_bodies.data.Add(bodyRefs[body]);
                }
                rule_data.group_bodies.Add(group_bodies);
            }
            collision_mode[,] matrix = m_behaviour.InteractionMatrix;
            // Only the lower triangle with the diagonal is read, so each unordered pair is sent
            // once. With 3 groups, at most 6 cells are sent (0/0, 1/0, 1/1, 2/0, 2/1, 2/2), and
            // NONE cells are skipped.
            for (int i = 0; i < nbGroups; i++)
            {
                for (int j = 0; j <= i; j++)
                {
                    if (matrix[i, j] != collision_mode.NONE)
                    {
                        group_interaction ginteraction = xde_group_interaction.default_value();
                        ginteraction.groupA = i;
                        ginteraction.groupB = j;
                        ginteraction.mode = matrix[i, j];
                        rule_data.interactions.Add(ginteraction);
                    }
                }
            }
            m_icc.p_rule_data = rule_data;
            // Pairs are sent as body indices from bodyRefs, not as client ids.
            foreach (XdeDisableCollisionPair pair in m_behaviour.DisabledPairs)
            {
                m_icc.p_disabledPairs.data.Add(
                    new pair_int_int
                    {
                        first = bodyRefs[pair.bodyI],
                        second = bodyRefs[pair.bodyJ]
                    });
            }

        }

        /// <summary>
        /// Resetting the shared counter lets a rule set be configured again.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            nbInitializations = 0;
        }

        public group_contact_events ContactPoints { get { return m_points; } }

        /// <summary>
        /// The group indices are sent as given, with no lookup.
        /// </summary>
        public async Task SetInteraction(int groupA, int groupB, collision_mode mode)
        {
            if (m_icc != null)
            {
                group_interaction gi = new group_interaction();
                gi.groupA = groupA;
                gi.groupB = groupB;
                gi.mode = mode;
                await m_icc.call_setInteractionModeAsync(gi);
            }
        }
        /// <summary>
        /// The body goes by its client id from getId and the group by its GroupIdMap index. An
        /// unknown group only logs a warning and makes no call.
        /// </summary>
        public async Task AddBody(XdeCollisionGroup group, XdeBody body)
        {
            if (m_icc != null)
            {
                long bodyId = body.BodyClientComponent.getId();
                int gindex = -1;
                if (m_behaviour.GroupIdMap.TryGetValue(group, out gindex))
                {
                    await m_icc.call_addRigidBodyToGroupAsync(bodyId, gindex);
                }
                else {
                    Debug.LogWarning(string.Format("{0} tried to add body to non referenced group <{1}>", this.m_behaviour.name, group.name));
                    await Task.FromResult<bool>(false);
                }
            }
        }
        public async Task RemoveBody(XdeCollisionGroup group, XdeBody body)
        {
            if (m_icc != null)
            {
                long bodyId = body.BodyClientComponent.getId();
                int gindex = -1;
                if (m_behaviour.GroupIdMap.TryGetValue(group, out gindex))
                {
                    await m_icc.call_removeRigidBodyFromGroupAsync(bodyId, gindex);
                }
                else {
                    Debug.LogWarning(string.Format("{0} tried to remove body to non referenced group <{1}>", this.m_behaviour.name , group.name));
                    await Task.FromResult<bool>(false);
                }

            }
        }
        public async Task UpdateCollisions()
        {
            if (m_icc != null)
            {
                await m_icc.call_updateCollisionsAsync();
            }
        }

        /// <summary>
        /// Packs every operation into one message of three parallel lists, where entry k of each
        /// list describes one operation. Operations whose group is not in GroupIdMap are dropped
        /// silently, and if none remain an empty message is still sent.
        /// </summary>
        public async Task MultiGroupOperation(List<BodyGroupOperation> operations)
        {
            if (m_icc == null)
            {
                return;
            }
            group_changes gc = xde_group_changes.default_value();
            foreach (BodyGroupOperation op in operations)
            {
                long bodyId = op.body.BodyClientComponent.getId();
                int gindex = -1;
                if (m_behaviour.GroupIdMap.TryGetValue(op.group, out gindex))
                {
                    gc.body_refs.Add(bodyId);
                    gc.group_refs.Add(gindex);
                    gc.adding.Add(op.type == BodyGroupOperation.Type.Adding);
                }
            }
            await m_icc.call_multiBodyChangeAsync(gc);
        }
    }
}
