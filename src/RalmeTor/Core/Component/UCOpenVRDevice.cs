/*
 * Exposes an OpenVR tracking device client as a position provider. In Configure it copies the user
 * id, sensor type, tracker id and tracker role, casting both enum fields to int.
 */
using xde;
using xde.client;
using xde.client.core;
using xde.unity;
using UnityEngine;
using xde_types;
using xde_types.core;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    public class UCOpenVRDevice : UnityComponent<OpenVRDevice, XdeOpenVRDevice>, IPositionDeviceComponent
    {
        public long GetDeviceId()
        {
            return m_icc.getId();
        }
        public PositionProvider GetDeviceComponent()
        {
            return this.m_icc;
        }
        public override void Configure()
        {
            m_icc.p_device_id = m_behaviour.userId;
            m_icc.p_sensor_type = (int)m_behaviour.type;
            m_icc.p_sensor_id = m_behaviour.trackerId;
            m_icc.p_sensor_role = (int)m_behaviour.trackerRole;
        }
    }
}
