/*
 * Links haptic-device controllers to the client components they depend on, resolving each
 * reference from its behaviour during Configure. Configure also copies the open and closed values
 * and the trigger source and index. A reference whose behaviour is not enabled in the hierarchy is
 * logged as a warning and set to null.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

using RalmeTor.Core;
using RalmeTor.Core.Component;

using xde.client.core;
using xde.client.haptic;
using xde;

namespace RalmeTor.Haptic.Component {
/*************************************************************************/
public class UCVirtuoseGripperController:
    UnityComponent<VirtuoseGripperController, XdeVirtuoseGripperController>
{

    public override void Configure() {
        // The linked device's client component is cast with as, so a component of another type
        // also ends up null.
        if (XdeBehaviour.EnabledInHierarchy(m_behaviour.virtuose) == false) {
            UnityEngine.Debug.LogWarning("XdeVirtuoseGripperController " +
                    m_behaviour.name + " does not specify a valid virtuose",
                m_behaviour);
            m_icc.virtuose = null;
        }
        else {
            m_icc.virtuose = m_behaviour.virtuose.UnityComponent.ICComponent as
                VirtuoseCartesian;
        }
        m_icc.p_open_value = m_behaviour.openAngle;
        m_icc.p_closed_value = m_behaviour.closeAngle;

        m_icc.p_trigger_input = m_behaviour.triggerSource;
        m_icc.p_trigger_index = m_behaviour.triggerIndex;
    }
} // class UCVirtuoseGripperController

/*************************************************************************/
public class UCVirtuoseUnitJointController:
    UnityComponent<VirtuoseUnitJointController, XdeVirtuoseUnitJointController>
{
    public override void Configure() {
        if (XdeBehaviour.EnabledInHierarchy(m_behaviour.virtuose) == false) {
            UnityEngine.Debug.LogWarning("XdeVirtuoseUnitJointController " +
                    m_behaviour.name + " does not specify a valid virtuose",
                m_behaviour);
            m_icc.virtuose = null;
        }
        else {
            m_icc.virtuose = m_behaviour.virtuose.UnityComponent.ICComponent as
                VirtuoseCartesian;
        }

        // The joint controller is resolved the same way, independently of the device link, so one
        // link can be null while the other is set.
        if (XdeBehaviour.EnabledInHierarchy(m_behaviour.controller) == false) {
            UnityEngine.Debug.LogWarning("XdeVirtuoseUnitJointController " +
                    m_behaviour.name + " does not specify a valid controller",
                m_behaviour);
            m_icc.controller = null;
        }
        else {
            m_icc.controller = m_behaviour.controller.UnityComponent
                .ICComponent as UnitJointController;
        }

        m_icc.p_open_value = m_behaviour.openAngle;
        m_icc.p_closed_value = m_behaviour.closeAngle;

        m_icc.p_trigger_input = m_behaviour.triggerSource;
        m_icc.p_trigger_index = m_behaviour.triggerIndex;
    }


    /// <summary>
    /// Passes the controller's client id, or -1 when gc is disabled or has no component; without a
    /// client it returns true and makes no call.
    /// </summary>
    public async Task<bool> SetController (XdeUnitJointPDController gc) {
        if (m_icc != null) {
            bool controlled =
                XdeBehaviour.EnabledInHierarchy(gc) &&
                gc.Component != null;
            return await m_icc.call_set_controllerAsync (
                controlled ? gc.Component.ClientComponent.getId () : -1);
        }
        return true;
    }

} // class UCVirtuoseUnitJointController

} // namespace RalmeTor.Haptic.Component
