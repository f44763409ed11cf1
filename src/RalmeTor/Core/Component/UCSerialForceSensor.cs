/*
 * Builds a serial force sensor from up to six joint references, hx through pz: Configure hands
 * each assigned reference's client component to the sensor, copies the force and torque limits,
 * and gives the sensor a unique name.
 */
using UnityEngine;
using RalmeTor.Core;
using xde.unity.math;
using xde.client;
using xde.client.core;
using RalmeTor.Core.Monitoring;


namespace RalmeTor.Core.Component
{
    public class UCSerialForceSensor : UnityComponent<xde.client.core.SerialForceSensor, XdeSerialForceSensor>
    {
        //--------------------------------------------------------------------------
        public override void Configure()
        {
            // Unassigned references are skipped, so the sensor keeps whatever value it already
            // holds for that slot.
            if (m_behaviour.hx != null) m_icc.Hx = m_behaviour.hx.Component.ClientComponent;
            if (m_behaviour.hy != null) m_icc.Hy = m_behaviour.hy.Component.ClientComponent;
            if (m_behaviour.hz != null) m_icc.Hz = m_behaviour.hz.Component.ClientComponent;
            if (m_behaviour.px != null) m_icc.Px = m_behaviour.px.Component.ClientComponent;
            if (m_behaviour.py != null) m_icc.Py = m_behaviour.py.Component.ClientComponent;
            if (m_behaviour.pz != null) m_icc.Pz = m_behaviour.pz.Component.ClientComponent;

            m_icc.p_maxF = m_behaviour.maxForce;
            m_icc.p_maxT = m_behaviour.maxTorque;
            // The instance ID suffix keeps sensors on equally named objects distinct.
            m_icc.p_name = m_behaviour.name + "_sfs_" + m_behaviour.GetInstanceID();
        }
    }
}
