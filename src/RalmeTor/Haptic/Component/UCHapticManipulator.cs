/*
 * Lets a haptic manipulator grab and release a target rigid body, but only while the simulation is
 * active. Create subscribes the manager's simulation start and end events and forwards them to the
 * behaviour. Destroy runs the end handler inside the scene lock before it unsubscribes. Attach and
 * AttachAutoGains ask the remote component to attach to the behaviour's target body; if that call
 * fails they ask whether it is already attached. On success they record the mode in status and
 * tell the behaviour which body is held. Detach reads status to decide whether to remove a
 * quasi-static manipulator first, then always resets status to DETACHED.
 */
using System;
using System.Threading.Tasks;
using xde.client;
using xde.client.haptic;
using xde_types;
using xde_types.core;
using xde_types.haptic;
using RalmeTor.Core;

namespace RalmeTor.Haptic.Component
{
    public class UCHapticManipulator : RalmeTor.Core.Component.UnityComponent<xde.client.haptic.HapticManipulator, XdeHapticManipulator>
    {
        /// <summary>
        /// Attachment state kept between the attach methods and Detach. QUASI_STATICALLY_ATTACHED
        /// tells Detach to remove the manipulator that was registered on the body.
        /// </summary>
        private enum MANIPULATOR_STATUS
        {
            DETACHED,
            QUASI_STATICALLY_ATTACHED,
            DYNAMICALLY_ATTACHED
        }

        private MANIPULATOR_STATUS status;

        public async Task OnSimulationStarted()
        {
            await m_behaviour.OnSimulationStarted();
        }

        public async Task OnSimulationEnded()
        {
            await m_behaviour.OnSimulationEnded();
        }

        public void RegisterEvent()
        {
            // Without a manager, the component never receives simulation start or end
            // notifications.
            if(m_manager != null)
            {
                m_manager.SimulationStarted += OnSimulationStarted;
                m_manager.SimulationEnded += OnSimulationEnded;
            }
        }

        public void UnregisterEvent()
        {
            if (m_manager != null)
            {
                m_manager.SimulationEnded -= OnSimulationEnded;
                m_manager.SimulationStarted -= OnSimulationStarted;
            }
        }

        public override void Create()
        {
            RegisterEvent();
            base.Create();
        }

        public override void Configure()
        {
            // Resets status to DETACHED without touching the body or the remote component.
            status = MANIPULATOR_STATUS.DETACHED;
        }

        public override void Destroy()
        {
            var scene = UnityEngine.Object.FindObjectOfType<XdeScene>();
            if(scene != null)
            {
                // The end handler is awaited inside RunWithLock. When no XdeScene is found, the
                // end handler is not called at all, but unsubscribing still happens.
                scene.RunWithLock(async () => {
                    await OnSimulationEnded();
                });
            }

            UnregisterEvent();
            base.Destroy();
        }

        public async Task<bool> Attach(bool attachAtCenterOfmass)
        {
            // Preconditions are a client component, a target body and an ACTIVE simulation. If any
            // of them fails, the method returns false without contacting the server.
            bool success = m_icc != null && m_behaviour.targetRigidBody != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;

            if (success)
            {
                long bodyId = m_behaviour.targetRigidBody.Component.getId();
                success = await m_icc.call_attachAsync(bodyId, attachAtCenterOfmass);
                if (!success)
                {
                    // A failed attach call still counts as success if the component reports that
                    // it is attached, so calling Attach while already attached returns true.
                    success = await m_icc.call_isAttachedAsync();
                }
                if (success)
                {
                    // QuasiStatic mode gives QUASI_STATICALLY_ATTACHED and also registers a
                    // quasi-static manipulator on the body; any other mode gives
                    // DYNAMICALLY_ATTACHED.
                    status = (m_behaviour.manipulationMode == gvm_evolution.QuasiStatic) ? MANIPULATOR_STATUS.QUASI_STATICALLY_ATTACHED : MANIPULATOR_STATUS.DYNAMICALLY_ATTACHED;
                    if (status == MANIPULATOR_STATUS.QUASI_STATICALLY_ATTACHED)
                    {
                        await m_behaviour.targetRigidBody.Body.AddQuasiStaticManipulator();
                    }

                    m_behaviour.RefreshAttachedRigidBody(true, bodyId);
                }
            }

            return success;
        }

        /// <summary>
        /// Same flow as Attach, but it uses the auto-gains attach call and reads the body id again
        /// for the refresh.
        /// </summary>
        public async Task<bool> AttachAutoGains(bool attachAtCenterOfmass)
        {
            bool success = m_icc != null && m_behaviour.targetRigidBody != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;

            if (success)
            {
                success = await m_icc.call_attachAutoGainsAsync(m_behaviour.targetRigidBody.Component.getId(), attachAtCenterOfmass);

                if (!success)
                {
                    success = await m_icc.call_isAttachedAsync();
                }
            }

            if (success)
            {
                status = (m_behaviour.manipulationMode == gvm_evolution.QuasiStatic) ? MANIPULATOR_STATUS.QUASI_STATICALLY_ATTACHED : MANIPULATOR_STATUS.DYNAMICALLY_ATTACHED;
                if (status == MANIPULATOR_STATUS.QUASI_STATICALLY_ATTACHED)
                {
                    await m_behaviour.targetRigidBody.Body.AddQuasiStaticManipulator();
                }

                m_behaviour.RefreshAttachedRigidBody(true, (long)m_behaviour.targetRigidBody.Component.getId());
            }

            return success;
        }

        public async Task<bool> Detach()
        {
            // Returns false and leaves status unchanged when there is no client component or the
            // simulation is not ACTIVE.
            if (m_icc == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
                return false;

            if (status == MANIPULATOR_STATUS.QUASI_STATICALLY_ATTACHED)
            {
                await m_behaviour.targetRigidBody.Body.RemoveQuasiStaticManipulator();
            }

            bool success = false;
            // When the server is not OK, no detach call is made. The result is forced to true, and
            // the behaviour is told only if something was recorded as attached.
            if (m_manager.ServerOK)
            {
                // A failed server detach returns false, yet status is still reset to DETACHED
                // below.
                success = await m_icc.call_detachAsync();
                if(success)
                {
                    m_behaviour.RefreshAttachedRigidBody(false, -1);
                }
            }
            else
            {
                success = true;
                if (status != MANIPULATOR_STATUS.DETACHED)
                {
                    m_behaviour.RefreshAttachedRigidBody(false, -1);
                }
            }

            status = MANIPULATOR_STATUS.DETACHED;
            return success;
        }

        public async Task<bool> SetDevice()
        {
            // The device must exist and be active and enabled in Unity; otherwise false is
            // returned without any server call.
            bool result = m_icc != null && m_behaviour.device != null && m_behaviour.device.isActiveAndEnabled;

            if (result)
            {
                result = await m_icc.call_setDeviceAsync(m_behaviour.device.DeviceId);
            }

            return result;
        }
    }
}
