/*
 * Translates an XdeLayers behaviour into the server's collision layer matrix and turns the
 * server's contact and interference results back into Unity objects. RegisterBehaviour allocates
 * reusable buffers and hooks Clear to the end of the simulation. Configure then fills the client
 * component with layer names, a body list paired index-for-index with layer ids, and the starting
 * interaction table. Each Read pulls contacts and interference events into the same buffers and
 * raises OnReadContacts and then OnNewInterference. UpdateLayerInteraction and
 * EnableMonitoringAsync push later single changes to the server.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;

using xde.client.core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Serializable holder for the XdeLayerRef entries that XdeLayers reads through
    /// body.layers.refs. Each entry names a matrix and a layer index in it. The constructor starts
    /// the list empty, so callers can add to it without a null check.
    /// </summary>
    [System.Serializable]
    public class XdeLayersTag
    {
        public List<XdeLayerRef> refs;

        public XdeLayersTag()
        {
            refs = new List<XdeLayerRef>();
        }
    }

    /// <summary>
    /// Sends the layer table and pairwise interactions to the server and reads back contacts and
    /// interferences.
    /// </summary>
    public class UCLayerMatrix : UnityComponent<CollisionLayerMatrix, XdeLayers>
    {
        /// <summary>
        /// The Unity-side view of one interference event: the two bodies and the mesh colliders the
        /// server reported for it.
        /// </summary>
        public class InterferenceInfo
        {
            public XdeBody body1;
            public XdeBody body2;
            public List<XdeMeshCollider> meshes;

            public InterferenceInfo()
            {
                meshes = new List<XdeMeshCollider>();
            }
        }

        public delegate void InterferenceHandler(XSMList<InterferenceInfo> interferences);
        public delegate void ContactHandler(xde_types.core.contact_events points);

        /// <summary>
        /// Reused by every read_contactPoints call. Its layer_pairs list is allocated in
        /// RegisterBehaviour and emptied by Clear when the simulation ends.
        /// </summary>
        xde_types.core.contact_events m_points = new xde_types.core.contact_events();
        xde_types.core.interference_list m_interferences = new xde_types.core.interference_list();
        /// <summary>
        /// Stays null until RegisterBehaviour runs with a manager, so Interferences returns null
        /// before then.
        /// </summary>
        XSMList<InterferenceInfo> m_interinfos;

        /// <summary>
        /// Buffers and the end-of-run clear are set up only with a manager; without one, Read fails
        /// on a null list.
        /// </summary>
        public override void RegisterBehaviour(XdeLayers behaviour)
        {
            base.RegisterBehaviour(behaviour);
            if(m_manager != null)
            {
                // These are only starting capacities; Read resizes m_interinfos to each event
                // count.
                m_interinfos = new XSMList<InterferenceInfo>(4);
                m_points.layer_pairs = new XSMList<xde_types.core.contact_layerpair>(10);
                m_manager.SimulationEnded += Clear;
            }
        }

        /// <summary>
        /// Unhooks before the base call, which may clear the manager reference.
        /// </summary>
        public override void UnregisterBehaviour()
        {
            if (m_manager != null)
            {
                m_manager.SimulationEnded -= Clear;
            }
            base.UnregisterBehaviour();
        }

        /// <summary>
        /// Only the contact layer pairs are emptied. Interference entries stay until the next Read
        /// overwrites them. The method finishes synchronously and returns a completed task.
        /// </summary>
        private async Task Clear()
        {
            if (m_points?.layer_pairs != null) 
            {
                m_points.layer_pairs.Clear();
            }
            await Task.CompletedTask;
        }

        public xde_types.core.contact_events ContactPoints { get { return m_points; } }

        public event ContactHandler OnReadContacts;
        [System.Obsolete("Use Interferences instead")]
        public XSMList<InterferenceInfo> Inteferences { get { return Interferences; } }
        public XSMList<InterferenceInfo> Interferences { get { return m_interinfos; } }
        public event InterferenceHandler OnNewInterference;

        public override void Configure()
        {
            m_icc.p_monitoring_enabled = m_behaviour.enableMonitoringAtStartup;
            m_icc.p_tolerance = m_behaviour.tolerance;

            // Bodies are added per layer with a matching layer index, so both lists must keep the
            // same order.
            int len = m_behaviour.layers.Count;

            for (int i = 0; i < len; i++)
            {
                // A layer's name goes in at position i, so names line up with the ids written to
                // p_bodyLayerId.
                m_icc.p_layerNames.data.Add(m_behaviour.layers[i]);

                List<XdeBody> bodies = m_behaviour.GetBodiesFromLayer(i);

                for (int j = 0; j < bodies.Count; j++)
                {
                    // Example: layer 0 with bodies b1 and b2, and layer 1 with b3, give bodies
                    // [b1, b2, b3] and layer ids [0, 0, 1].
                    m_icc.bodies.Add(bodies[j].BodyClientComponent);
                    m_icc.p_bodyLayerId.data.Add(i);
                }
            }

            m_icc.p_impactDetectionThreshold = m_behaviour.impactDectectionThreshold;
            m_icc.p_logImpacts = m_behaviour.logImpacts;
            xde_types.core.layer_interaction_list li = xde_types.core.xde_layer_interaction_list.default_value();
            // Only pairs with j <= i are sent, the lower triangle with diagonal: 3 layers give
            // 3*4/2 = 6 entries.
            li.interactions = new XSMList<xde_types.core.layer_interaction>(len * (len+1)/2);
            m_icc.p_starting_interaction = li;
            for(int i=0; i < len; i++)
            {
                for(int j=0; j <= i; j++)
                {
                    xde_types.core.layer_interaction li2 = new xde_types.core.layer_interaction();
                    li2.layerA = i;
                    li2.layerB = j;
                    // Cells beyond the stored matrix come back as None with monitoring off, so a
                    // short matrix yields no collision for those pairs.
                    LayerInterInfo info = m_behaviour.GetLayerInteraction(i, j);
                    // Any value other than None or Contact is sent as INTERFERENCE.
                    if (info.interaction == LayerInteraction.None)
                    {
                        li2.mode = xde_types.core.collision_mode.NONE;
                    }
                    else if (info.interaction == LayerInteraction.Contact)
                    {
                        li2.mode = xde_types.core.collision_mode.CONTACT;
                    }
                    else
                    {
                        li2.mode = xde_types.core.collision_mode.INTERFERENCE;
                    }

                    if (info.monitoring)
                    {
                        li2.monitoring = xde_types.core.monitoring_mode.ACTIVE_MONITORING;
                    }
                    else
                    {
                        li2.monitoring = xde_types.core.monitoring_mode.NO_MONITORING;
                    }

                    li.interactions.Add(li2);
                }
            }
        }

        /// <summary>
        /// Contacts are handed out before interferences are read; handlers get the live buffers,
        /// which are overwritten on the next Read.
        /// </summary>
        public override void Read()
        {
            // The same buffer is filled on every call, so OnReadContacts handlers see data that
            // the next Read replaces.
            m_icc.read_contactPoints(ref m_points);

            if(OnReadContacts != null)
            {
                OnReadContacts(m_points);
            }

            m_icc.read_interferenceResult(ref m_interferences);

            // Entries are reused between reads and created only when null, so handlers must not
            // keep them.
            m_interinfos.Capacity = m_interferences.events.Count;
            // Count follows the current event count. Example: after 3 events, a read with 2 events
            // refills entries 0 and 1, and entry 2 is no longer counted.
            m_interinfos.Count = m_interferences.events.Count;

            for (int i = 0; i < m_interferences.events.Count; i++)
            {
                xde_types.core.interference_event e = m_interferences.events[i];

                if(m_interinfos[i] == null)
                {
                    m_interinfos[i] = new InterferenceInfo();
                }

                InterferenceInfo info = m_interinfos[i];
                // The entry may hold meshes from an earlier read, so its list is emptied before it
                // is refilled.
                info.meshes.Clear();

                // Bodies with no matching client component map to whatever GetBody gives for null;
                // meshes without a collider are skipped.
                xde.client.core.Body b1 = m_manager.Client.getComponent(e.body1) as xde.client.core.Body;
                info.body1 = m_manager.GetBody(b1);

                xde.client.core.Body b2 = m_manager.Client.getComponent(e.body2) as xde.client.core.Body;
                info.body2 = m_manager.GetBody(b2);
                
                for(int j=0; j < e.meshes.Count; j++)
                {
                    xde.client.core.Collider c = m_manager.Client.getComponent(e.meshes[j]) as xde.client.core.Collider;
                    if(c != null)
                    {
                        XdeMeshCollider mc = m_manager.GetCollider(c);
                        if(mc != null)
                        {
                            info.meshes.Add(mc);
                        }
                    }
                }
            }

            // Subscribers are called even when no events arrived, in which case they receive an
            // empty list.
            if(OnNewInterference != null)
            {
                OnNewInterference(m_interinfos);
            }
        }

        /// <summary>
        /// Sends one pair's current setting; callers should pass indices in the same order as the
        /// initial table.
        /// </summary>
        public async Task UpdateLayerInteraction(int i, int j)
        {
            // Uses the same mode and monitoring mapping as Configure, so a pair keeps the same
            // meaning whether it is set at startup or changed later.
            xde_types.core.layer_interaction li = new xde_types.core.layer_interaction();
            LayerInterInfo info = m_behaviour.GetLayerInteraction(i, j);
            li.layerA = i;
            li.layerB = j;
            if (info.interaction == LayerInteraction.None)
            {
                li.mode = xde_types.core.collision_mode.NONE;
            }
            else if (info.interaction == LayerInteraction.Contact)
            {
                li.mode = xde_types.core.collision_mode.CONTACT;
            }
            else
            {
                li.mode = xde_types.core.collision_mode.INTERFERENCE;
            }

            if(info.monitoring)
            {
                li.monitoring = xde_types.core.monitoring_mode.ACTIVE_MONITORING;
            }
            else
            {
                li.monitoring = xde_types.core.monitoring_mode.NO_MONITORING;
            }
            await m_icc.call_setInteractionModeAsync(li);
        }

        /// <summary>
        /// Callers cannot await this wrapper. XdeLayers.SetMonitoringEnabled records the new value
        /// right after calling it, before the server call completes.
        /// </summary>
        public async void EnableMonitoring(bool value)
        {
            await EnableMonitoringAsync(value);
        }

        /// <summary>
        /// Does nothing when the client component is not set.
        /// </summary>
        public async Task EnableMonitoringAsync(bool value)
        {
            if(m_icc != null)
            {
                await m_icc.call_enable_monitoringAsync(value);
            }
        }
    }

    /// <summary>
    /// One cell of XdeLayers.matrix. default(LayerInterInfo), with monitoring off, is what AddLayer
    /// leaves in a new layer's row and column.
    /// </summary>
    [System.Serializable]
    public struct LayerInterInfo
    {
        public LayerInteraction interaction;
        public bool monitoring;

        public LayerInterInfo(LayerInteraction li, bool monitor)
        {
            interaction = li;
            monitoring = monitor;
        }
    }
}
