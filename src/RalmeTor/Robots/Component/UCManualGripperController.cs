/*
 * Links a ManualGripperController behaviour to its client gripper object. Configure copies the
 * open and close angles once, and each Write call sends the behaviour's current angle as the
 * position.
 */
using UnityEngine;
using xde.client.core;
using xde.client.robots;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Robots.Component
{
    public class UCManualGripperController : UnityComponent<ManualGripperController, XdeManualGripperController>
    {
        public override void Configure()
        {
            m_icc.p_open_value = m_behaviour.openAngle;
            m_icc.p_closed_value = m_behaviour.closeAngle;
        }

        public override void Write()
        {
            
            // Skips the write while m_icc is null instead of throwing.
            if (m_icc == null)
            {
                return;
            }
            m_icc.write_position(m_behaviour.currentAngle, false);

        }
    }
}
