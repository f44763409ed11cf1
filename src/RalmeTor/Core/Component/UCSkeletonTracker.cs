/*
 * Connects a skeleton-tracking behaviour to its client component and a tracking device. Create
 * subscribes to simulation start and end events before base creation, Destroy removes them, and
 * both events are forwarded to the behaviour. Configure sets the initial bone mapping, colocation
 * offsets, taus, saturation and untracked-bone gains; the Update methods later resend the same
 * settings through remote calls, built from the behaviour's current values. Attach resends the
 * bone mapping, then attaches the target skeleton only while the simulation is active, and Write
 * sends the base frame each cycle. Every async method skips its remote call when no component
 * exists, returning false where it has a result.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Device;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
    public class UCSkeletonTracker : UnityComponent<xde.client.core.SkeletonTracker, XdeSkeletonTracker>
    {
        //--------------------------------------------------------------------------
        // RegisterEvents: Subscribe to sceneManager events
        public void RegisterEvents()
        {
            // Delegates compare by target and method, so the new instances built in
            // UnregisterEvents remove these subscriptions.
            if (m_manager is not null)
            {
                m_manager.SimulationStarted += new XsmSceneManager.SimulationStartedHandler(OnSimulationStarted);
                m_manager.SimulationEnded += new XsmSceneManager.SimulationEndedHandler(OnSimulationEnded);
            }
        }
        // UnregisterEvents: Unsubscribe to sceneManager events
        public void UnregisterEvents()
        {
            if (m_manager is not null)
            {
                m_manager.SimulationStarted -= new XsmSceneManager.SimulationStartedHandler(OnSimulationStarted);
                m_manager.SimulationEnded -= new XsmSceneManager.SimulationEndedHandler(OnSimulationEnded);
            }
        }
        //--------------------------------------------------------------------------
        public Task OnSimulationStarted()
        {
            // The behaviour's work runs synchronously; the completed task only fits the manager's
            // handler type.
            m_behaviour.OnSimulationStarted();
            return Task.FromResult(0);
        }
        public Task OnSimulationEnded()
        {
            m_behaviour.OnSimulationEnded();
            return Task.FromResult(0);
        }
        //--------------------------------------------------------------

		public override void Create()
		{
            Debug.LogWarning("creating SkelTracker");
			// Subscribes before base.Create runs; Destroy unsubscribes before base.Destroy,
			// mirroring this order.
			RegisterEvents();
			base.Create();
		}
		//--------------------------------------------------------------------------
		public override void Configure()
        {
            // Each Init method clears its component list before filling it, so calling Configure
            // again does not duplicate entries.
            InitBoneMapping();
            InitColocation();
            m_icc.p_use_taus = m_behaviour.useTaus;
            m_icc.p_trans_tau = m_behaviour.transTau;
            m_icc.p_rot_tau= m_behaviour.rotTau;

            m_icc.p_use_saturation = m_behaviour.useSaturation;
            m_icc.p_trans_saturation = m_behaviour.transSaturation;
            m_icc.p_rot_saturation = m_behaviour.rotSaturation;

            m_icc.p_reset_on_detach = m_behaviour.resetOnDetach;
            InitUntrackedBoneGains();
        }

        //--------------------------------------------------------------------------
        public override void Destroy()
        {
            UnregisterEvents();
            base.Destroy();
        }

        // Attach: Required to initialize the attachment of a body to the sensor
        public async Task<bool> Attach()
        {
            // The mapping is resent before the checks below, so it is updated even when attaching
            // is then refused.
            await UpdateBoneMapping();
            // Attaching needs a component, a target skeleton and an ACTIVE simulation; if any is
            // missing, the method returns false without a remote call.
            bool result = (m_icc is not null)
                && (m_behaviour.targetSkeleton != null)
                && (m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
            if(result)
                result = await m_icc.call_attachAsync(m_behaviour.targetSkeleton.Skeleton.getId());
            return result;
        }
        //--------------------------------------------------------------------------
        // Detatch: Required to close the connection between the sensor and the attached_body
        public async Task<bool> Detach()
        {
            bool result = (m_icc is not null);
            if(result)
                result = await m_icc.call_detachAsync();
            return result;
        }
        //--------------------------------------------------------------------------
        public async Task<bool> SetDevice()
        {
            // The device must exist and be active and enabled in Unity; only its DeviceId is sent
            // to the component.
            bool result = (m_icc is not null) 
                && (m_behaviour.device != null) 
                && (m_behaviour.device.isActiveAndEnabled);
            if(result)
                result = await m_icc.call_setDeviceAsync(m_behaviour.device.DeviceId);
            return result;
        }
        //--------------------------------------------------------------------------
        public override void Write()
        {
            if (m_icc is not null && m_behaviour.CheckPermission())
            {
                // Without a base frame, the identity displacement is sent, so the base frame is
                // the world origin.
                if (m_behaviour.baseFrame != null)
                    m_icc.write_base_frame(Displacementd.FromTransformWorld(m_behaviour.baseFrame));
                else
                    m_icc.write_base_frame(Displacementd.identity);
            }
        }
        private void InitBoneMapping()
        {
            // Only entries whose enable flag is set are sent; three entries with the second
            // disabled give two pairs.
            m_icc.p_bone_mapping.data.Clear();
            for (int i = 0; i < m_behaviour.boneMapping.Count; i++)
            {
                if (m_behaviour.boneMapping[i].enable)
                {
                    var map = xde_types.xde_pair_int_string.default_value();
                    map.first = m_behaviour.boneMapping[i].index;
                    map.second = m_behaviour.boneMapping[i].name;
                    m_icc.p_bone_mapping.data.Add(map);
                }
            }
        }
        /// <summary>
        /// Runtime counterpart of InitBoneMapping: builds a fresh list from the same enabled
        /// entries and sends it in one remote call.
        /// </summary>
        private async Task UpdateBoneMapping()
        {
            if (m_icc is not null)
            {
                var mappings = xde_types.xde_vector_pair_int_string.default_value();
                mappings.data = new XSMList<xde_types.pair_int_string>();
                // Capacity covers all entries, an upper bound, because disabled entries are
                // dropped.
                mappings.data.Capacity = m_behaviour.boneMapping.Count;
                for (int i = 0; i < m_behaviour.boneMapping.Count; i++)
                {
                    if (m_behaviour.boneMapping[i].enable)
                    {
                        var map = xde_types.xde_pair_int_string.default_value();
                        map.first = m_behaviour.boneMapping[i].index;
                        map.second = m_behaviour.boneMapping[i].name;
                        mappings.data.Add(map);
                    }
                }
                await m_icc.call_setBoneMappingAsync(mappings);
            }
        }

        /// <summary>
        /// Unlike the bone mapping, every custom gain entry is copied, with no enable filter.
        /// </summary>
        private void InitUntrackedBoneGains()
        {
            m_icc.p_use_predefined_untracked_bone_gains = m_behaviour.usePredefinedUntrackedBoneGains;
            m_icc.p_default_untracked_bone_gain = m_behaviour.defaultUntrackedBoneGain;
            m_icc.p_custom_untracked_bone_gains.data.Clear();
            for(int i =0; i< m_behaviour.customUntrackedBoneGains.Count; i++)
            {
                var gains = xde_types.xde_pair_string_double.default_value();
                gains.first = m_behaviour.customUntrackedBoneGains[i].name;
                gains.second = m_behaviour.customUntrackedBoneGains[i].gain;
                m_icc.p_custom_untracked_bone_gains.data.Add(gains);
            }
        }


        /// <summary>
        /// Sends the predefined flag, the default gain and the full custom list in one call,
        /// matching what InitUntrackedBoneGains sets at configuration.
        /// </summary>
        public async Task UpdateUntrackedBoneGains()
        {
            if (m_icc is not null)
            {
                var gains = xde_types.xde_vector_pair_string_double.default_value();
                gains.data = new XSMList<xde_types.pair_string_double>();
                gains.data.Capacity = m_behaviour.customUntrackedBoneGains.Count;
                for (int i = 0; i < m_behaviour.customUntrackedBoneGains.Count; i++)
                {
                    var gain = xde_types.xde_pair_string_double.default_value();
                    gain.first = m_behaviour.customUntrackedBoneGains[i].name;
                    gain.second = m_behaviour.customUntrackedBoneGains[i].gain;
                    gains.data.Add(gain);
                }
                await m_icc.call_setUntrackedBoneGainsAsync(m_behaviour.usePredefinedUntrackedBoneGains, m_behaviour.defaultUntrackedBoneGain, gains);
            }
        }

        /// <summary>
        /// Both the default offset and each per-index offset pass through CastAndNormalize before
        /// being stored.
        /// </summary>
        private void InitColocation() 
        {
            m_icc.p_use_colocation = m_behaviour.useColocation;
            m_icc.p_default_target_offset = xde.unity.math.Displacementd.CastAndNormalize(m_behaviour.targetOffset);
            m_icc.p_custom_target_offsets.data.Clear();
            
            for (int i = 0; i < m_behaviour.customTargetOffsets.Count; i++)
            {
                var coloc = new xde_types.pair_int_Displacementd();
                coloc.first = m_behaviour.customTargetOffsets[i].index;
                coloc.second = xde.unity.math.Displacementd.CastAndNormalize(m_behaviour.customTargetOffsets[i].disp);
                m_icc.p_custom_target_offsets.data.Add(coloc);
            }
        }

        /// <summary>
        /// Runtime counterpart of InitColocation: rebuilds the per-index offset list and sends it
        /// together with the flag and the default offset.
        /// </summary>
        public async Task UpdateColocation()
        {
            if (m_icc is not null)
            {
                var coloc = new xde_types.vector_pair_int_Displacementd();
                coloc.data = new XSMList<xde_types.pair_int_Displacementd>();
                coloc.data.Capacity = m_behaviour.customTargetOffsets.Count;
                for (int i = 0; i < m_behaviour.customTargetOffsets.Count; i++)
                {
                    var map = new xde_types.pair_int_Displacementd();
                    map.first = m_behaviour.customTargetOffsets[i].index;
                    map.second = xde.unity.math.Displacementd.CastAndNormalize(m_behaviour.customTargetOffsets[i].disp);
                    coloc.data.Add(map);
                }
                await m_icc.call_setColocationAsync(m_behaviour.useColocation,
                    xde.unity.math.Displacementd.CastAndNormalize(m_behaviour.targetOffset),
                    coloc);
            }
        }
        /// <summary>
        /// Resends the values Configure set, so tau changes on the behaviour take effect after
        /// configuration.
        /// </summary>
        public async Task UpdateTaus()
        {
            if (m_icc is not null)
            {
                await m_icc.call_setTausAsync(m_behaviour.useTaus, m_behaviour.transTau, m_behaviour.rotTau);
            }
        }

        /// <summary>
        /// Resends the saturation flag and limits from the behaviour, the runtime counterpart of
        /// the values copied in Configure.
        /// </summary>
        public async Task UpdateSaturation()
        {
            if (m_icc is not null)
            {
                await m_icc.call_setSaturationAsync(m_behaviour.useSaturation, m_behaviour.transSaturation, m_behaviour.rotSaturation);
            }
        }

        public async Task CalibrateRotationOffsets()
        {
            if (m_icc is not null)
            {
                // Frame choice is calibBaseFrame if set, else baseFrame, else identity; with only
                // baseFrame set, its world displacement is used.
                xde.unity.math.Displacementd cond = xde.unity.math.Displacementd.identity;
                if (m_behaviour.calibBaseFrame != null)
                {
                    cond = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.calibBaseFrame);
                }
                else if (m_behaviour.baseFrame != null)
                {
                    cond = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.baseFrame);
                }
                await m_icc.call_calibrateRotationOffsetsAsync(cond);
            }
        }
        public async Task ClearRotationOffsets()
        {
            if (m_icc is not null)
            {
                await m_icc.call_clearRotationOffsetsAsync();
            }
        }
        public async Task<bool> IsAttached()
        {
            // Returns false both when nothing is attached and when no component exists, so callers
            // cannot tell these two cases apart.
            bool result = (m_icc is not null);
            if (result)
                result = await m_icc.call_isAttachedAsync();
            return result;
        }
    }
}
