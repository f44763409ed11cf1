/*
 * Per-player entry point for calibration. Calibration packs this component's serialized references
 * and the player's eye, body, avatar and hands into a CalibrationStateProps, then hands it to
 * CalibrationManager. Its callbacks notify listeners through Actions and reset the virtual agent
 * animation when that avatar mode is active. In virtual-agent mode, Start sets user 0's height and
 * mass once from eye height, using the same formula as the calibrating step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Interact.Immersion.Avatar;
using UnityEngine;
using XdeNetwork;
using RalmeTor;
using UnityEngine.InputSystem;
using RalmeTor.Human;

namespace Interact.Ergonomics
{
    public class ErgoCalibration : MonoBehaviour
    {
        // Ignore Spelling: tpose
        [SerializeField]
        private bool m_enableStartScreen;

        [SerializeField]
        private AvatarIK m_avatarIk;

        [SerializeField]
        private ManikinManager m_manikinManager;

        [SerializeField]
        private List<InputActionReference> _m_trackingStates;

        [SerializeField]
        private XdeHumanManager _m_xdeHumanManager;

        [SerializeField]
        private PlayerInfo m_playerInfoErgo;

        [SerializeField]
        private MeshRenderer[] m_models;

        /// <summary>
        /// The returned task completes after the switch from NotCalibrating to Calibrating, not
        /// when the user finishes calibrating. It does nothing if a calibration is already running.
        /// </summary>
        public Task Calibration()
        {
            return CalibrationManager.StartCalibrationProcess(new CalibrationStateProps
            {
                m_humanManager = _m_xdeHumanManager,
                m_trackingStates = _m_trackingStates,
                m_manikinManager = m_manikinManager,
                m_body = m_playerInfoErgo.Body,
                m_eye = m_playerInfoErgo.Eye,
                m_ergoCalibration = this,
                m_avatar = m_playerInfoErgo.avatar,
                m_models = m_models,
                m_handLeft = m_playerInfoErgo.m_handLeftErgo,
                m_handRight = m_playerInfoErgo.m_handRightErgo,
                m_onCalibrationReset = () =>
                {
                    Actions.OnTrackerErrorStopErgo?.Invoke(m_playerInfoErgo);
                    // In virtual-agent mode, m_avatarIk must be a VirtualAgentAnim or the cast
                    // throws InvalidCastException.
                    if (RPMMode.avatarMode == AvatarMode.virtualAgent)
                    {
                        ((VirtualAgentAnim)m_avatarIk).ResetAnim();
                    }
                },
                m_onCalibrationFinished = () =>
                {
                    if (RPMMode.avatarMode == AvatarMode.virtualAgent)
                    {
                        ((VirtualAgentAnim)m_avatarIk).ResetAnim();
                    }
                    Actions.OnCalibrationFinish?.Invoke(m_playerInfoErgo);
                    // CalibrateMenuButton sets enabled back to true before starting again.
                    enabled = false;
                }
            });
        }

        /// <summary>
        /// Has an effect only while the Calibrating state is current.
        /// </summary>
        public void ResetCalibration() => CalibrationManager.ResetCalibrationProcess();

        private void Start()
        {
            if (RPMMode.avatarMode == AvatarMode.virtualAgent)
            {
                // Example: eye 1.60 above the body gives height 1.73 and mass 22 × 1.73² ≈ 65.8.
                var eyePos = m_playerInfoErgo.Eye.position.y - m_playerInfoErgo.Body.transform.position.y;
                var l_height = eyePos + 0.13f;
                var l_mass = 22f * l_height * l_height;

                var l_humanManager = m_playerInfoErgo.GetComponentInChildren<XdeHumanManager>();
                l_humanManager.users[0].height = l_height;
                l_humanManager.users[0].mass = l_mass;
                // The task is discarded, so Start does not wait for the update and does not
                // observe any failure from it.
                _ = l_humanManager.UpdateUserAsync();
            }

        }

        /// <summary>
        /// Equivalent to awaiting Calibration directly.
        /// </summary>
        public async Task StartCalibration()
        {
            await Calibration();
        }
    }
}
