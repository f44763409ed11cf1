/*
 * Connects a collision monitor behaviour to its client component and copies its results back on
 * each Read. Configure finds the scene's collision rule set and turns the bodies, body pairs,
 * groups or group pairs chosen by the filter into rule-set indices. It sends these along with the
 * monitoring settings. Read pulls contact points and interferences into kept buffers, rebuilds the
 * behaviour's interference list and raises its events. Group setters translate groups to indices
 * through the rule set, while body setters send body client ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde;
using xde.client;
using xde.client.core;
using xde.unity;
using xde_types;
using xde_types.core;
using xde.unity.math;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;

namespace RalmeTor.Core.Component
{
    public class UCNeoCollisionMonitor : UnityComponent<CollisionMonitor,XdeCollisionGroupsMonitor>
    {

        /// <summary>
        /// Passed by ref to the client reads in Read and kept between calls.
        /// </summary>
        private xde_types.core.group_contact_events m_points = xde_group_contact_events.default_value();
        private xde_types.core.interference_list m_interferences = xde_interference_list.default_value();
        /// <summary>
        /// Set in Configure and read by FillTrackedElements, UpdateMonitorings and the group
        /// setters.
        /// </summary>
        private XdeCollisionRuleSet collisionRuleSet = null;
        /// <summary>
        /// Only the branch that matches the current filter adds anything. Nothing is added when
        /// there is no rule set or the behaviour is disabled.
        /// </summary>
        private void FillTrackedElements(xde_types.core.monitored_elements elements)
        {
            if(collisionRuleSet == null || ! m_behaviour.enabled)
            {
                return;
            }
            Dictionary<XdeBody, int> bodyRefs = collisionRuleSet.RuleSet.BodyIdMap;
            if (m_behaviour.filter == xde_types.core.monitoring_filter.MONITORING_BODY) {
                foreach(XdeBody body in m_behaviour.bodies)
                {
                    // Bodies disabled in the hierarchy are skipped, and an enabled body missing
                    // from the rule set's body map throws.
                    if(!XdeBehaviour.EnabledInHierarchy(body))
                    {
                        continue;
                    }
                    int bodyRef = -1;
                    if(bodyRefs.TryGetValue(body,out bodyRef))
                    {
                        elements.trackedBodies.Add(bodyRef);
                    }
                    else {
                        throw new System.Exception("Collision Monitor : body not referenced in collision rules");
                    }
                }
            }


            //bodypairs

            if (m_behaviour.filter == monitoring_filter.MONITORING_BODY_BODY)
            {
                foreach (XdeCollisionGroupsMonitor.BodyPair pair in m_behaviour.bodyPairs)
                {
                    int bodyRefA = -1, bodyRefB = -1;

                    if (XdeBehaviour.EnabledInHierarchy(pair.bodyA) && XdeBehaviour.EnabledInHierarchy(pair.bodyB))
                    {
                        if (bodyRefs.TryGetValue(pair.bodyA, out bodyRefA) && bodyRefs.TryGetValue(pair.bodyB, out bodyRefB))
                        {
                            // Pairs are flattened into two consecutive indices each, so pairs
                            // (A,B) and (C,D) with indices 0, 1, 4, 2 give [0, 1, 4, 2].
                            elements.trackedBodyPairs.Add(bodyRefA);
                            elements.trackedBodyPairs.Add(bodyRefB);
                        }
                        else {
                            throw new System.Exception("Collision Monitor : body not referenced in collision rules");
                        }
                    }
                }
            }




            //groups
            var groupRefs = collisionRuleSet.GroupIdMap;
            if (m_behaviour.filter == xde_types.core.monitoring_filter.MONITORING_GROUP)
            {
                foreach(XdeCollisionGroup group in m_behaviour.groups)
                {
                    int groupRef = -1;
                    // Null groups are skipped and groups not in GroupIdMap throw.
                    if(group != null)
                    {
                        if (groupRefs.TryGetValue(group, out groupRef))
                        {
                            elements.trackedGroups.Add(groupRef);
                        }
                        else {
                            throw new System.Exception("Collision Monitor : group not referenced in collision rules");
                        }
                    }
                }
            }


            //groupPairs
            if (m_behaviour.filter == xde_types.core.monitoring_filter.MONITORING_GROUP_GROUP)
            {
                foreach (XdeCollisionGroupsMonitor.GroupPair pair in m_behaviour.groupPairs)
                {
                    int groupRefA = -1, groupRefB = -1;
                    // Pairs with a null side are skipped; pairs with an unknown group throw.
                    if (pair.groupA != null&& pair.groupB!=null)
                    {
                        if (groupRefs.TryGetValue(pair.groupA, out groupRefA) && groupRefs.TryGetValue(pair.groupB, out groupRefB))
                        {
                            elements.trackedGroupPairs.Add(groupRefA);
                            elements.trackedGroupPairs.Add(groupRefB);
                        }
                        else {
                            throw new System.Exception("Collision Monitor : group not referenced in collision rules");

                        }
                    }
                }
            }
        }
        public override void Configure()
        {

            collisionRuleSet = UnityEngine.Object.FindObjectOfType<XdeCollisionRuleSet>();
            // The rules and tracked elements are sent only when the rule set found is enabled in
            // the hierarchy, but the monitoring settings below are set in every case.
            if (XdeBehaviour.EnabledInHierarchy(collisionRuleSet))
            {
                m_icc.rules = collisionRuleSet.RuleSet.ClientComponent;
                monitored_elements elements = xde_monitored_elements.default_value();
                FillTrackedElements(elements);
                m_icc.p_elements = elements;
            }
            //full monitoring enable
            m_icc.p_monitoring_enabled = m_behaviour.enableMonitoring;
            m_icc.p_mfilter = m_behaviour.filter;
            m_icc.p_mtype = m_behaviour.type;
            m_icc.p_tolerance = m_behaviour.tolerance;
        }

        public group_contact_events ContactPoints { get { return m_points; } }
        /// <summary>
        /// Once the buffers and the behaviour's list are cleared, the events are raised once more,
        /// so the last event carries no contact pairs.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            m_points.group_pairs.Clear();
            m_interferences.events.Clear();
            m_behaviour.Interferences.Clear();
            m_behaviour.CallEvents(m_points);
        }
        public override void Read()
        {
            XSMList<XdeCollisionGroupsMonitor.InterferenceInfo> interferences = m_behaviour.Interferences;
            m_icc.read_contactPoints(ref m_points);
            m_icc.read_interferenceResult(ref m_interferences);
            // Sizes the behaviour's list to the event count. Existing entries are reused and have
            // their meshes cleared, and new ones are made only where a slot is null.
            interferences.Capacity = m_interferences.events.Count;
            interferences.Count = m_interferences.events.Count;
            for (int i = 0; i < m_interferences.events.Count; i++) {
                xde_types.core.interference_event cinterf = m_interferences.events[i];
                if (interferences[i] == null) {
                    interferences[i] = new XdeCollisionGroupsMonitor.InterferenceInfo();
                }
                XdeCollisionGroupsMonitor.InterferenceInfo i_info = interferences[i];
                i_info.meshes.Clear();
                // Bodies and meshes arrive as client ids and are mapped back to behaviours through
                // the manager. A mesh id that is not a Collider, or that has no XdeMeshCollider,
                // is left out.
                Body body1 = m_manager.Client.getComponent(cinterf.body1) as Body;
                i_info.body1 = m_manager.GetBody(body1);
                Body body2 = m_manager.Client.getComponent(cinterf.body2) as Body;
                i_info.body2 = m_manager.GetBody(body2);
                for (int j = 0; j < cinterf.meshes.Count; j++) {
                    xde.client.core.Collider meshc = m_manager.Client.getComponent(cinterf.meshes[j]) as xde.client.core.Collider;
                    if (meshc != null) {
                        XdeMeshCollider xmesh = m_manager.GetCollider(meshc);
                        if (xmesh != null) {
                            i_info.meshes.Add(xmesh);
                        }
                    }
                }
            }
            // Events fire after the list is rebuilt, so handlers see this read's interferences.
            m_behaviour.CallEvents(m_points);
        }


        /// <summary>
        /// This and the setters below do nothing while there is no client component.
        /// </summary>
        public async Task EnableMonitoring(bool value)
        {
            if (m_icc != null)
            {
                await m_icc.call_enable_monitoringAsync(value);
            }
        }
        public async Task SetFilter(monitoring_filter filter)
        {
            if (m_icc != null)
            {
                await m_icc.call_set_filterAsync(filter);
            }
        }
        public async Task SetTolerance(float value)
        {
            if (m_icc != null)
            {
                await m_icc.call_set_toleranceAsync(value);
            }
        }
        public async Task SetType(monitoring_type mtype)
        {
            if (m_icc != null)
            {
                await m_icc.call_set_typeAsync(mtype);
            }
        }
        /// <summary>
        /// Rebuilds the tracked set from the behaviour's current fields and sends it whole.
        /// </summary>
        public async Task UpdateMonitorings()
        {
            if (m_icc != null && collisionRuleSet != null)
            {
                monitored_elements elements = xde_monitored_elements.default_value();
                FillTrackedElements(elements);
                await m_icc.call_update_monitored_elementsAsync(elements);
            }
        }
        /// <summary>
        /// Sends the body's client id, not its rule-set index.
        /// </summary>
        public async Task EnableBodyMonitoring(XdeBody body, bool value)
        {
            if (m_icc != null)
            {
                long bodyId = body.BodyClientComponent.getId();
                await m_icc.call_enable_body_monitoringAsync(bodyId, value);
            }
        }
        public async Task EnableBodyXBodyMonitoring(XdeBody body,XdeBody body2, bool value)
        {
            if (m_icc != null)
            {
                long bodyId = body.BodyClientComponent.getId();
                long bodyId2 = body2.BodyClientComponent.getId();
                await m_icc.call_enable_bodybody_monitoringAsync(bodyId, bodyId2, value);
            }
        }
        /// <summary>
        /// A group missing from GroupIdMap only logs a warning and makes no call.
        /// </summary>
        public async Task EnableGroupMonitoring(XdeCollisionGroup group, bool value)
        {
            if (m_icc != null)
            {
                int gindex = -1;
                if (collisionRuleSet.GroupIdMap.TryGetValue(group, out gindex))
                {
                    await m_icc.call_enable_group_monitoringAsync(gindex, value);
                }
                else {
                    Debug.LogWarning("tried  to monitor non referenced group");
                    await Task.FromResult<bool>(false);
                }
                
            }
        }
        public async Task EnableGroupXGroupMonitoring(XdeCollisionGroup group,XdeCollisionGroup group2, bool value)
        {
            if (m_icc != null)
            {
                int gindex, gindex2;
                if (collisionRuleSet.GroupIdMap.TryGetValue(group, out gindex)&&(collisionRuleSet.GroupIdMap.TryGetValue(group2, out gindex2)))
                {
                    await m_icc.call_enable_groupgroup_monitoringAsync(gindex, gindex2, value);
                }
                else {
                    Debug.LogWarning("tried  to monitor non referenced group");
                    await Task.FromResult<bool>(false);
                }

            }
        }
    }
}
