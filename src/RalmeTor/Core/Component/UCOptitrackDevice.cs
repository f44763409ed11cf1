/*
 * Exposes an Optitrack device client as a position provider and, in Configure, passes it the
 * behaviour's body id.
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
    public class UCOptitrackDevice : UnityComponent<OptitrackDevice, XdeOptitrackDevice>, IPositionDeviceComponent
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
            m_icc.p_body_id = m_behaviour.bodyId;
        }
    }
}
