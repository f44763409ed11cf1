using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

using xde.client;
using xde.client.core;
using xde.unity.math;
using xde_types;
using xde_types.core;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Grasp manipulator bridge: Configure sends the initial settings, and the async methods change
    /// the grasp while the simulation is ACTIVE.
    /// </summary>
    public class UCGraspManipulator : UnityComponent<GraspManipulator, XdeGraspManipulator>
    {
        public override void Configure()
        {
            // A disabled main body leaves main_body unset instead of sending a disabled component.
            if (XdeBehaviour.EnabledInHierarchy(
                    m_behaviour.mainGraspBody))
                m_icc.main_body = m_behaviour.mainGraspBody.Component;

            // Only grasp and target bodies enabled in the hierarchy are registered; disabled
            // entries are skipped without a warning.
            for (int i = 0; i < m_behaviour.graspBodies.Count; i++)
                if (XdeBehaviour.EnabledInHierarchy(
                        m_behaviour.graspBodies[i]))
                    m_icc.grasp_bodies.Add(m_behaviour.graspBodies[i].Component);

            for (int i = 0; i < m_behaviour.targetBodies.Count; i++)
                if (XdeBehaviour.EnabledInHierarchy(
                        m_behaviour.targetBodies[i]))
                    m_icc.target_bodies.Add(m_behaviour.targetBodies[i].Component);

            m_icc.p_autocompute_gains = m_behaviour.autoComputeGains;
            m_icc.p_kt = m_behaviour.kt;
            m_icc.p_kr = m_behaviour.kr;
            m_icc.p_bt = m_behaviour.bt;
            m_icc.p_br = m_behaviour.br;
            m_icc.p_tau = m_behaviour.tau;
            m_icc.p_rot_tau = m_behaviour.rotationTau;
            m_icc.p_autocompute_rotation_gains = m_behaviour.autoComputeRotationGains;
            m_icc.p_grasp_offset_mode = (int)m_behaviour.graspOffsetMode;
            // The offset is normalised as it is cast, so its rotation part is sent as a unit
            // rotation.
            m_icc.p_grasp_offset = Displacementd.CastAndNormalize(m_behaviour.graspOffset);
            
            m_icc.p_attach_mindist = m_behaviour.attachMinDist;
            m_icc.p_use_bilateral_coupling = m_behaviour.useBilateralCoupling;
            m_icc.p_enable_saturation = m_behaviour.enableSaturation;
            m_icc.p_pos_saturation = m_behaviour.posSaturation;
            m_icc.p_rot_saturation = m_behaviour.rotSaturation;
        }
        
        /// <summary>
        /// Attachs the grasp manipulator to the default target and returns true if the attach is successful.
        /// </summary>
        public async Task<bool> Attach()
        {
            return await Attach(m_behaviour.defaultTargetBody);
        }

        /// <summary>
        /// Attachs the grasp manipulator to the specific target rigid body and returns true if the attach is successful.
        /// </summary>
        /// <param name="rb">Target rigid body</param>
        public async Task<bool> Attach(XdeRigidBody rb)
        {
            // Calls fail fast with false when the component does not exist yet or the simulation
            // is not active, and never reach the server.
            if (m_icc == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
                return false;

            // rb must not be null; the default target overloads pass defaultTargetBody without
            // checking it.
            var targetBodyId = rb.Component.getId();
            var success = await m_icc.call_attachAsync(targetBodyId);
            if (success)
            {
                // The local attached state and coupled body list are updated only after the server
                // reports success.
                m_behaviour.RefreshAttachedRigidBody(true, targetBodyId);
                RefreshCoupledGraspBodies();
            }
            return success;
        }

        /// <summary>
        /// Attachs the grasp manipulator to the default target and returns true if the attach is successful.
        /// The grasp point is defined in the body frame.
        /// </summary>
        /// <param name="attachPointInBodyFrame">The attachment frame</param>
        public async Task<bool> Attach(Displacementd attachPointInBodyFrame)
        {
            return await Attach(m_behaviour.defaultTargetBody, attachPointInBodyFrame);
        }

        /// <summary>
        /// Attachs the grasp manipulator to the specific target rigid body and returns true if the attach is successful.
        /// The grasp point is defined in the body frame.
        /// </summary>
        /// <param name="rb">Target rigid body</param>
        /// <param name="attachPointInBodyFrame">The attachment frame</param>
        public async Task<bool> Attach(XdeRigidBody rb, Displacementd attachPointInBodyFrame)
        {
            if (m_icc == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
                return false;

            var targetBodyId = rb.Component.getId();
            var success = await m_icc.call_attachAtFrameAsync(targetBodyId, attachPointInBodyFrame);
            if (success)
            {
                m_behaviour.RefreshAttachedRigidBody(true, targetBodyId);
                RefreshCoupledGraspBodies();
            }
            return success;
        }

        /// <summary>
        /// Attaches the grasp manipulator to the default target rigid body using a minimal distance algorithm
        /// Returns true if the attach is successful.
        /// </summary>
        public async Task<bool> AttachAtMinimalDistance()
        {
            return await AttachAtMinimalDistance(m_behaviour.defaultTargetBody);
        }

        /// <summary>
        /// Attaches the grasp manipulator to the specific target rigid body using a minimal distance algorithm
        /// Returns true if the attach is successful.
        /// </summary>
        public async Task<bool> AttachAtMinimalDistance(XdeRigidBody rb)
        {
            if (m_icc == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
                return false;

            var targetBodyId = rb.Component.getId();
            var success = await m_icc.call_attachAtMinDistAsync(targetBodyId);
            if (success)
            {
                m_behaviour.RefreshAttachedRigidBody(true, targetBodyId);
                RefreshCoupledGraspBodies();
            }
            return success;
        }

        /// <summary>
        /// Attaches the grasp manipulator to the closest target and returns true if the attach is successful.
        /// </summary>
        public async Task<bool> AttachClosestTarget()
        {
            if (m_icc == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
                return false;

            // The server chooses the target, so success is decided by whether the returned id
            // resolves in RefreshAttachedRigidBody.
            var targetBodyId = await m_icc.call_attachClosestTargetAsync();
            var success = m_behaviour.RefreshAttachedRigidBody(true, targetBodyId);
            if (success)
            {
                RefreshCoupledGraspBodies();
            }
            return success;
        }


        /// <summary>
        /// Attaches the grasp manipulator to the closest target and returns true if the attach is successful.
        /// The grasp point is defined in the body frame.
        /// </summary>
        /// <param name="attachPointInBodyFrame">The attachment frame expressed in the body frame.</param>
        public async Task<bool> AttachClosestTarget(Displacementd attachPointInBodyFrame)
        {
            if (m_icc == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
                return false;

            var targetBodyId = await m_icc.call_attachClosestTargetAtFrameAsync(attachPointInBodyFrame);
            var success = m_behaviour.RefreshAttachedRigidBody(true, targetBodyId);
            if (success)
            {
                RefreshCoupledGraspBodies();
            }
            return success;
        }

        /// <summary>
        /// Attaches the grasp manipulator to the closest target computed via the minimal distance and returns true if the attach is successful.
        /// </summary>
        public async Task<bool> AttachClosestTargetAtMinimalDistance()
        {
            if (m_icc == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
                return false;

            var targetBodyId = await m_icc.call_attachClosestTargetAtMinDistAsync();
            var success = m_behaviour.RefreshAttachedRigidBody(true, targetBodyId);
            if (success)
            {
                RefreshCoupledGraspBodies();
            }
            return success;
        }

        /// <summary>
        /// Detaches the grasp manipulator from its target.
        /// </summary>
        public async Task<bool> Detach()
        {
            // Unlike attach, detach is sent even when the simulation is not active, as long as the
            // component exists.
            if (m_icc != null)
            {
                var success = await m_icc.call_detachAsync();
                if (success)
                {
                    // The value -1 marks that no body is attached.
                    m_behaviour.RefreshAttachedRigidBody(false, -1);
                    RefreshCoupledGraspBodies();
                }
                return success;
            }
            return false;
        }

        /// <summary>
        /// Returns true if the grasp manipulator is attached to a target
        /// </summary>
        public async Task<bool> IsAttached()
        {
            var attach = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                attach = await m_icc.call_isAttachedAsync();
            }
            return attach;
        }
        
        /// <summary>
        /// Enables/disables the automatic computation of the stiffness and damping gains depending on the selected rigid body.
        /// </summary>
        public async Task<bool> SetAutoComputeGains(bool autoCompute)
        {
            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                success = await m_icc.call_setAutoComputeGainsAsync(autoCompute);
            }
            return success;
        }

        /// <summary>
        /// Sets the joint space coupling gains (stiffness and damping)
        /// </summary>
        public async Task<bool> SetGains(double kt, double kr, double bt, double br)
        {
            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {        
                success = await m_icc.call_setGainsAsync(kt, kr, bt, br);
            }
            return success;
        }

        /// <summary>
        /// Sets the joint space coupling time constants (in order to compute the stiffness and damping)
        /// </summary>
        /// <param name="posTau">The position time constant</param>
        /// <param name="rotTau">The rotation time constant</param>
        public async Task<bool> SetTau(double posTau, double rotTau)
        {
            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                success = await m_icc.call_setTauAsync(posTau, rotTau);
            }
            return success;
        }
        
        public async Task<bool> SetAutoComputeRotationGains(bool autoCompute)
        {
            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                success = await m_icc.call_setAutoComputeRotationGainsAsync(autoCompute);
            }
            return success;
        }

        /// <summary>
        /// Sets the grasp offset mode.
        /// </summary>
        public async Task<bool> SetGraspOffsetMode(grasp_offset_mode mode)
        {
            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                success = await m_icc.call_setGraspOffsetModeAsync((int)mode);
            }
            return success;
        }

        /// <summary>
        /// Sets the grasping offset.
        /// This offset will defines the attachment frame : the frame expressed in the frame of the target body.
        /// </summary>
        public async Task<bool> SetGraspOffset(Displacementd offset)
        {
            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                success = await m_icc.call_setGraspOffsetAsync(offset);
            }
            return success;
        }

        /// <summary>
        /// Sets the list attachment frames for a given target body
        /// </summary>
        public async Task<bool> SetGraspOffsets (vector_displacementd offsets)
        {
            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                success = await m_icc.call_setGraspOffsetsAsync(offsets);
            }
            return success;
        }

        /// <summary>
        /// Sets the grasping offset to the minimal distance.
        /// This distance is measured between the two bodies.
        /// </summary>
        public async Task<bool> SetAttachMinDist(double minDist)
        {
            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                success = await m_icc.call_setAttachMinDistAsync(minDist);
            }
            return success;
        }

        /// <summary>
        /// Sets the Bilateral coupling flag. If set to false, it will use the unilateral coupling. True is default.
        /// </summary>
        public async Task<bool> SetBilateralCoupling (bool enable)
        {
            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                success = await m_icc.call_setBilateralCouplingAsync(enable);
            }
            return success;
        }

        /// <summary>
        /// Enables the virtual force/wrench saturation
        /// </summary>
        public async Task<bool> EnableSaturation(bool enable)
        {
            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                success = await m_icc.call_enableSaturationAsync(enable);
            }
            return success;
        }

        /// <summary>
        /// Changes the velocity command saturation
        /// </summary> 
        public async Task<bool> SetSaturation(double posSat, double rotSat)
        {
            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                success = await m_icc.call_setSaturationAsync(posSat, rotSat);
            }
            return success;
        }

        /// <summary>
        /// Updates the targets list (that contains target rigid bodies used for grasping)
        /// </summary>
        public async Task<bool> UpdateTargets()
        {
            // The id list is built from the enabled targets every call, so disabling a target and
            // calling this removes it on the server.
            var vec = new xde_types.vector_ref();
            vec.data = new XSMList<long>();

            for (int i = 0; i < m_behaviour.targetBodies.Count; i++)
                if (XdeBehaviour.EnabledInHierarchy(
                        m_behaviour.targetBodies[i]))
                    vec.data.Add(m_behaviour.targetBodies[i].Component.getId());

            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                success = await m_icc.call_setTargetsAsync(vec);
            }
            return success;
        }

        /// <summary>
        /// Updates the list of bodies that can grasp other bodies
        /// </summary>
        public async Task<bool> UpdateGraspBodies()
        {
            var vec = new xde_types.vector_ref();
            vec.data = new XSMList<long>();

            for (int i = 0; i < m_behaviour.graspBodies.Count; i++)
                if (XdeBehaviour.EnabledInHierarchy(
                        m_behaviour.graspBodies[i]))
                    vec.data.Add(m_behaviour.graspBodies[i].Component.getId());

            var success = false;
            if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                success = await m_icc.call_setGraspBodiesAsync(vec);
            }

            // Grasp body changes can change which bodies are coupled, so the cached list is
            // reloaded.
            if (success)
            {
                RefreshCoupledGraspBodies();
            }

            return success;
        }


        /// <summary>
        /// Returns the closest target rigid body
        /// </summary>
        public async Task<XdeRigidBody> GetClosestTarget()
        {
            if (m_icc == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
                return null;

            var targetBodyId = await m_icc.call_getClosestTargetAsync();
            // The server id is mapped back to a scene body; the result depends on what
            // GetBodyFromId returns for an unknown id.
            return m_behaviour.GetBodyFromId(targetBodyId);
        }


        /// <summary>
        /// Fire-and-forget wrapper so the attach and detach paths do not wait for the refresh;
        /// exceptions here are not seen by the callers.
        /// </summary>
        private async void RefreshCoupledGraspBodies()
        {
            await RefreshCoupledGraspBodiesAsync();
        }

        public async Task RefreshCoupledGraspBodiesAsync()
        {
            // The list is cleared before the state check, so an inactive simulation reports an
            // empty coupled set and still raises the change event.
            m_behaviour.coupledGraspBodies.Clear();
            if (m_icc == null || m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                m_behaviour.SendGraspBodiesChangedEvent();
                return;
            }

            var coupledIds = await m_icc.call_getCoupledGraspBodiesAsync();
            for (int i = 0; i < coupledIds.data.Count; i++)
            {
                m_behaviour.coupledGraspBodies.Add(m_behaviour.GetBodyFromId(coupledIds.data[i]));
            }
            m_behaviour.SendGraspBodiesChangedEvent();
        }
    }

}
