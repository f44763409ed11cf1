/*
 * Bridges a position-based manipulator behaviour to its simulation client component. Configure
 * copies the gains, time constants, offset and saturation settings. Create subscribes to the
 * manager's simulation-start event, and Destroy unsubscribes. The client API attaches to a target
 * rigid body, selects an input device, writes base and observation frames, and changes gains at
 * runtime. Most runtime calls return false without contacting the simulation unless the client
 * component exists and the simulation state is ACTIVE.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using xde.client.core;

namespace RalmeTor.Core.Component
{
    public class UCPositionBasedManipulator : UnityComponent<PositionBasedManipulator, XdePositionBasedManipulator>
    {
        #region Events Management Hooks
        public void RegisterEvents()
        {
            // Without a manager there is nothing to subscribe to, and the handler simply never
            // fires.
            if (m_manager != null)
            {
                m_manager.SimulationStarted += OnSimulationStarted;
            }
        }
        public void UnregisterEvents()
        {
            if (m_manager != null)
            {
                m_manager.SimulationStarted -= OnSimulationStarted;
            }
        }
        public async Task OnSimulationStarted()
        {
            // The event is forwarded to the behaviour, which does the actual work.
            await m_behaviour.OnSimulationStarted();
        }
        #endregion
        #region Overridable Methods
        public override void Create()
        {
            // The subscription is made before the base creation runs.
            RegisterEvents();
            base.Create();
        }
        public override void Configure()
        {
            m_icc.p_autocompute_gains = m_behaviour.autoComputeGains;
            m_icc.p_kt = m_behaviour.kt;
            m_icc.p_kr = m_behaviour.kr;
            m_icc.p_bt = m_behaviour.bt;
            m_icc.p_br = m_behaviour.br;
            m_icc.p_tau = m_behaviour.tau;
            m_icc.p_rot_tau = m_behaviour.rotationTau;
            m_icc.p_autocompute_rotation_gains = m_behaviour.autoComputeRotationGains;
            m_icc.p_autocompute_offset = m_behaviour.computeOffsetOnAttach;
            // A lever arm maps to offset mode 0, and no lever arm maps to mode 1.
            m_icc.p_offset_mode = m_behaviour.enableLeverArm ? 0 : 1;
            m_icc.p_attach_offset = xde.unity.math.Displacementd.CastAndNormalize(m_behaviour.offset);
            m_icc.p_enable_saturation = m_behaviour.enableSaturation;
            m_icc.p_saturation_translation = m_behaviour.saturationTranslation;
            m_icc.p_saturation_rotation = m_behaviour.saturationRotation;
        }
        public override void Destroy()
        {
            // Unsubscribing first keeps the manager from holding this component after it is
            // destroyed.
            UnregisterEvents();
            base.Destroy();
        }
        #endregion
        #region Client API
        public async Task<bool> Attach()
        {
            // Attach needs an existing client component, a target rigid body and an ACTIVE
            // simulation. The body id comes from the target's client component.
            if (m_icc == null || m_behaviour.targetRigidBody == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE) return false;
            long id = ((xde.client.core.Body)m_behaviour.targetRigidBody.Component).getId();
            bool ok = await m_icc.call_attachAsync(id);
            // The behaviour is told about the attachment only when the remote call succeeds.
            if (ok) m_behaviour.RefreshAttachedRigidBody(true, id);
            return ok;
        }
        /// <summary>
        /// This works like Attach, but the attach point is given as a displacement in the body's
        /// own frame.
        /// </summary>
        public async Task<bool> Attach(xde.unity.math.Displacementd attachPointInBodyFrame)
        {
            if (m_icc == null || m_behaviour.targetRigidBody == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE) return false;
            long id = ((xde.client.core.Body)m_behaviour.targetRigidBody.Component).getId();
            bool ok = await m_icc.call_attachAtFrameAsync(id, attachPointInBodyFrame);
            if (ok) m_behaviour.RefreshAttachedRigidBody(true, id);
            return ok;
        }
        public async Task<bool> Detach()
        {
            // Detach does not check the simulation state. Once the remote call completes, it
            // reports true and clears the behaviour's record with id -1.
            if (m_icc != null)
            {
                await m_icc.call_detachAsync();
                m_behaviour.RefreshAttachedRigidBody(false, -1);
                return true;
            }
            return false;
        }
        public async Task<bool> SetDevice()
        {
            // The device must exist and be active and enabled. The simulation state is not checked
            // here.
            bool ok = m_icc != null && m_behaviour.device != null && m_behaviour.device.isActiveAndEnabled;
            if (ok) ok = await m_icc.call_setDeviceAsync(m_behaviour.device.DeviceId);
            return ok;
        }
        public async Task<bool> IsAttached()
        {
            // When the simulation is not ACTIVE, this returns false without asking the remote
            // side.
            bool ok = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (ok) ok = await m_icc.call_isAttachedAsync();
            return ok;
        }
        public override void Write()
        {
            // When the behaviour denies permission, nothing is written.
            if (!m_behaviour.CheckPermission()) return;
            if (m_icc != null && m_behaviour.baseFrame != null)
            {
                // The frames are sent as world-space displacements built from the Unity
                // transforms.
                m_icc.write_base_frame(xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.baseFrame), false);
            }
            // The observation frame is sent only when both the flag and the transform are set.
            if (m_icc != null && m_behaviour.useObservationFrame && m_behaviour.observationFrame != null)
            {
                m_icc.write_observation_frame(xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.observationFrame), false);
            }
        }
        public async Task<bool> SetAutoComputeGains(bool autoCompute)
        {
            // This and the setters below share one pattern: false without a remote call unless the
            // component exists and the simulation is ACTIVE, otherwise the remote call's result.
            bool ok = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (ok) ok = await m_icc.call_setAutoComputeGainsAsync(autoCompute);
            return ok;
        }
        public async Task<bool> SetGains(double kt, double kr, double bt, double br)
        {
            bool ok = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (ok) ok = await m_icc.call_setGainsAsync(kt, kr, bt, br);
            return ok;
        }
        public async Task<bool> SetTau(double posTau, double rotTau)
        {
            bool ok = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (ok) ok = await m_icc.call_setTauAsync(posTau, rotTau);
            return ok;
        }
        public async Task<bool> SetAutoComputeRotationGains(bool autoCompute)
        {
            bool ok = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (ok) ok = await m_icc.call_setAutoComputeRotationGainsAsync(autoCompute);
            return ok;
        }
        public async Task<bool> EnableSaturation(bool enable)
        {
            bool ok = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (ok) ok = await m_icc.call_enableSaturationAsync(enable);
            return ok;
        }
        public async Task<bool> SetSaturation(double transSaturation, double rotSaturation)
        {
            bool ok = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (ok) ok = await m_icc.call_setSaturationAsync(transSaturation, rotSaturation);
            return ok;
        }
        public async Task<bool> SetAutoComputeOffset(bool autoCompute)
        {
            bool ok = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (ok) ok = await m_icc.call_setAutoComputeOffsetAsync(autoCompute);
            return ok;
        }
        public async Task<bool> SetDeviceOffset(xde.unity.math.Displacementd offset)
        {
            bool ok = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            if (ok) ok = await m_icc.call_setDeviceOffsetAsync(offset);
            return ok;
        }
        public async Task<bool> SetOffsetMode(bool enableLeverArm)
        {
            bool ok = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
            // The bool is mapped to the same 0/1 offset mode that Configure uses.
            if (ok) ok = await m_icc.call_setOffsetModeAsync(enableLeverArm ? 0 : 1);
            return ok;
        }
        #endregion
    }
}
