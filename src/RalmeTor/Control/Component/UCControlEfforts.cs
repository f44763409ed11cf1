/*
 * Connects a TorquesEstimator behaviour to its control client component, sending external wrenches
 * out and reading joint efforts back. Configure names the client component, links it to the model
 * and records the ids of the external-wrench bodies that are enabled in the hierarchy. Read copies
 * per-body effort vectors into bodyEfforts, keyed by rigid body. Write packs each enabled wrench
 * with its application frame, expressed relative to its body, and sends them in extWrench order.
 * enabledExtWrenchesCount is set in Configure and UpdateExtWrenchBodiesAsync, and Write relies on
 * it matching the bodies that are enabled at that moment.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using xde.client.control;
using Zenject;
using xde;

namespace RalmeTor.Control.Component
{
    public class UCControlEfforts : UnityComponent<TorquesEstimator, XdeControlEfforts> 
    {
        /// <summary>
        /// Reused from one Write to the next so that the pair objects are not rebuilt every cycle.
        /// </summary>
        xde_types.vector_pair_Wrenchd_Displacementd extWrenches = new xde_types.vector_pair_Wrenchd_Displacementd();
        int enabledExtWrenchesCount;
        public override void Configure()
        {
            // The instance id is appended so that each estimator gets its own client component
            // name.
            m_icc.p_name = "Efforts" + m_behaviour.GetInstanceID().ToString();
            m_icc.model  = m_behaviour.model.Component.ClientComponent;

            enabledExtWrenchesCount = 0;
            for (int i = 0; i < m_behaviour.extWrench.Count; ++i)
            {
                if(XdeBehaviour.EnabledInHierarchy(m_behaviour.extWrench[i].body)) {
                    // Ids are added in extWrench order, skipping disabled bodies; Write fills its
                    // slots in the same order.
                    m_icc.p_extWrenchBodies.data.Add(((xde.client.core.Body)m_behaviour.extWrench[i].body.Component).getId());
                    enabledExtWrenchesCount++;
                }
            }
        }

        public override void Read()
        {
            // read_tau fills efforts with pairs of a body name and an effort vector.
            m_icc.read_tau(ref m_behaviour.efforts);
            for(int i = 0 ; i < m_behaviour.efforts.data.Count ; i++) {
                // Names that have no entry in bodyNameToRB are ignored rather than throwing.
                if(m_behaviour.model.bodyNameToRB.ContainsKey(m_behaviour.efforts.data[i].first)) {
                    var rb = m_behaviour.model.bodyNameToRB[m_behaviour.efforts.data[i].first];
                    var vd = m_behaviour.efforts.data[i].second;
                    m_behaviour.bodyEfforts[rb] = vd.data;
                }
            }
        }

        public override void Write()
        {
            // With no enabled wrench bodies, nothing is sent at all.
            if(enabledExtWrenchesCount == 0) {
                return;
            }

            if(extWrenches.data == null) {
                extWrenches.data = new XSMList<xde_types.pair_Wrenchd_Displacementd>();
            }
            // The list is rebuilt only when the enabled count changes, so it always has one slot
            // per enabled body.
            if(extWrenches.data.Count != enabledExtWrenchesCount) {
                extWrenches.data.Clear();
                for(int i = 0 ; i < enabledExtWrenchesCount ; i++) {
                    extWrenches.data.Add(new xde_types.pair_Wrenchd_Displacementd());
                }
            }
            int disabledCount = 0;
            for (int i = 0; i < m_behaviour.extWrench.Count; ++i)
            {
                if(!XdeBehaviour.EnabledInHierarchy(m_behaviour.extWrench[i].body)) {
                    disabledCount++;
                    continue;
                }
                // Slots are packed with no gaps: if entries 0 and 2 are enabled and entry 1 is
                // not, entry 2 fills slot 1 (2 - 1).
                int effortIndex = i - disabledCount;
                extWrenches.data[effortIndex].first = m_behaviour.extWrench[i].wrench;
                if (m_behaviour.extWrench[i].frame != null && m_behaviour.extWrench[i].body != null)
                {
                    // Inverse body displacement times frame displacement gives the frame's pose in
                    // body coordinates.
                    extWrenches.data[effortIndex].second = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.extWrench[i].body.transform).inverse *
                                           xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.extWrench[i].frame);
                }
                else
                {
                    // With no frame, the wrench is given the identity displacement relative to its
                    // body.
                    extWrenches.data[effortIndex].second = xde.unity.math.Displacementd.identity;
                }
            }
            if(m_icc != null) {
                m_icc.write_extWrench(extWrenches, false);
            }
        }

        public async Task UpdateExtWrenchBodiesAsync() {
            if(m_icc == null) {
                return;
            }
            // The count is reset before the await, so Write uses the new count even before the
            // call finishes.
            enabledExtWrenchesCount = 0;
            xde_types.vector_ref ids = new xde_types.vector_ref();
            ids.data = new XSMList<long>();
            for (int i = 0; i < m_behaviour.extWrench.Count; ++i)
            {
                if(XdeBehaviour.EnabledInHierarchy(m_behaviour.extWrench[i].body)) {
                    ids.data.Add(((xde.client.core.Body)m_behaviour.extWrench[i].body.Component).getId());
                    enabledExtWrenchesCount++;
                }
            }
            await m_icc.call_setExtWrenchBodiesAsync(ids);
        }
    }
}
