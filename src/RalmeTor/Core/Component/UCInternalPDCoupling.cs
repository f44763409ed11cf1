/*
 * Maps a Unity PD coupling between two rigid bodies onto the client's InternalPDCoupling:
 * Configure pushes the targets, the two displacements and the stiffness and damping gains,
 * ConfigureBehaviour copies them back, and the async methods enable, disable, re-offset or re-tune
 * the coupling at run time. Each runtime method first checks that the client coupling exists.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{

    public class UCInternalPDCoupling : UnityComponent<InternalPDCoupling, XdeInternalPDcoupling>
    {
        public override void Configure()
        {
            // A target body disabled in the hierarchy is sent as null rather than left unset.
            m_icc.target_body1 = XdeBehaviour.EnabledInHierarchy(m_behaviour.targetRigidBody1) ? m_behaviour.targetRigidBody1.Component : null;
            m_icc.target_body2 = XdeBehaviour.EnabledInHierarchy(m_behaviour.targetRigidBody2) ? m_behaviour.targetRigidBody2.Component : null;
            m_icc.p_H_ic_i = Displacementd.CastAndNormalize(m_behaviour.H_1c_1);
            m_icc.p_H_jc_j = Displacementd.CastAndNormalize(m_behaviour.H_2c_2);
            m_icc.p_kr = m_behaviour.kr;
            m_icc.p_kt = m_behaviour.kt;
            m_icc.p_br = m_behaviour.br;
            m_icc.p_bt = m_behaviour.bt;
            m_icc.p_enabled_at_startup = m_behaviour.enableOnStart;
            //important: must be unique name of coupling
            m_icc.p_name = m_behaviour.name + "_ipdc_" + m_behaviour.GetInstanceID();
        }

        /// <summary>
        /// Fills the behaviour from the client coupling; a target body missing from the map leaves
        /// the behaviour's body unchanged.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component,
            System.Collections.Generic.Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            // Assumes both as-casts succeed, since a null result throws at the first member
            // access; the gains and displacements are copied as stored on the client.
            var coupling = behaviour as XdeInternalPDcoupling;
            var clientCoupling = component as InternalPDCoupling;
            if (clientCoupling.target_body1 != null && map.ContainsKey(clientCoupling.target_body1))
                coupling.targetRigidBody1 = map[clientCoupling.target_body1].behaviour as XdeRigidBody;
            if (clientCoupling.target_body2 != null && map.ContainsKey(clientCoupling.target_body2))
                coupling.targetRigidBody2 = map[clientCoupling.target_body2].behaviour as XdeRigidBody;
            coupling.H_1c_1 = clientCoupling.p_H_ic_i;
            coupling.H_2c_2 = clientCoupling.p_H_jc_j;
            coupling.kr = clientCoupling.p_kr;
            coupling.kt = clientCoupling.p_kt;
            coupling.br = clientCoupling.p_br;
            coupling.bt = clientCoupling.p_bt;
            coupling.enableOnStart = clientCoupling.p_enabled_at_startup;
        }

        public async Task EnableCoupling()
        {
            if (m_icc != null)
            {
                await m_icc.call_enableAsync();
            }
        }

        public async Task DisableCoupling()
        {
            if (m_icc != null)
            {
                await m_icc.call_disableAsync();
            }
        }

        /// <summary>
        /// Sends a new offset for the first body; SetOffset2 does the same for the second body.
        /// </summary>
        public async Task SetOffset1(Displacementd d)
        {
            if (m_icc != null)
            {
                await m_icc.call_set_offset_body1Async(d);
            }
        }

        public async Task SetOffset2(Displacementd d)
        {
            if (m_icc != null)
            {
                await m_icc.call_set_offset_body2Async(d);
            }
        }

        /// <summary>
        /// Returns false when no client coupling exists, unlike the joint components' limit
        /// setters, which return true in that case; the gains are passed in the order kt, kr, bt,
        /// br.
        /// </summary>
        public async Task<bool> SetGains(double kt, double kr, double bt, double br)
        {
            var b = m_icc != null;
            if (b)
            {
                b = await m_icc.call_set_gainsAsync(kt, kr, bt, br);
            }
            return b;
        }
    }
}
