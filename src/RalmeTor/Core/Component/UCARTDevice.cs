/*
 * Exposes an ART tracking target to the engine as a position provider. Configure copies the
 * behaviour's body type, body, hand and finger ids onto the engine component, plus the y-up flag
 * from the ART settings.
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
    /// <summary>
    /// Feeds an ART tracking target to the engine as a position provider.
    /// </summary>
    public class UCARTDevice : UnityComponent<ARTDevice, XdeART>, IPositionDeviceComponent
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
            // The body type enum is sent as its integer value, so reordering that enum changes
            // what the engine receives.
            m_icc.p_body_type = (int)m_behaviour.type;
            m_icc.p_body_id = m_behaviour.bodyId;
            m_icc.p_hand_id = m_behaviour.handId;
            m_icc.p_finger_id = m_behaviour.fingerId;
            //configure global pass
            XdeArtSettings artSettings = XdeArtSettings.getARTSettings();
            // The y-up flag comes from the shared ART settings, not from this behaviour.
            m_icc.p_is_y_up = artSettings.isYUp;
        }
    }
}
