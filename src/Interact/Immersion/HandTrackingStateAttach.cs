using System.Threading.Tasks;
using Interact.Simulation;
using Interact.XdeExtension;
using UnityEngine;
using RalmeTor.Core;

namespace Interact.Immersion
{
    /// <summary>
    /// Manages hand attach and detach if it stopped tracking or not.
    /// </summary>
    public class HandTrackingStateAttach : MonoBehaviour, IXdePermissionUser
    {
        /// <summary>
        /// The tracked tracker drives the hand while the device tracks. The lost tracker replaces
        /// it when tracking is lost. They are never meant to be attached together.
        /// </summary>
        [SerializeField]
        private XdeOpenXRHandDevice m_handDevice;
        [SerializeField]
        private XdeSkeletonTracker m_trackedHandTracker;
        [SerializeField]
        private XdeSkeletonTracker m_lostHandTracker;

        private IXdePermissionFilter m_permissionFilter = null;
        private XdeScene m_xdeScene;

        private bool m_isAttaching = false; //Re-entrancy flag for attachment
        private bool m_isDetaching = false; //Re-entrancy flag for detachment

        private void Awake()
        {
            // Requires InteractPhysicsManager.Instance to exist before this Awake. OnEnable and
            // OnDisable rely on m_xdeScene being set.
            m_xdeScene = InteractPhysicsManager.Instance.XdeScene;
            UpdatePermission();
        }

        private void OnEnable()
        {
            m_xdeScene.SimulationStateChangedEvent += OnSimulationStateChanged;
            m_handDevice.onTrackingAcquired += OnTrackingAcquired;
            m_handDevice.onTrackingLost += OnTrackingLost;
        }

        private void OnDisable()
        {
            m_xdeScene.SimulationStateChangedEvent -= OnSimulationStateChanged;
            m_handDevice.onTrackingAcquired -= OnTrackingAcquired;
            m_handDevice.onTrackingLost -= OnTrackingLost;
        }

        /// <summary>
        /// This is async void, so a failing attach or detach is not reported to the event source.
        /// Only a change to RUNNING swaps trackers, and here the re-entrancy flags are not checked.
        /// </summary>
        private async void OnSimulationStateChanged(SIMULATION_STATE p_state)
        {
            if (!CheckPermission())
                return;

            if (p_state == SIMULATION_STATE.ACTIVE)
            {
                if (m_handDevice.IsTracked)
                {
                    await Attach();
                }
                else
                {
                    await Detach();
                }
            }
        }

        private async void OnTrackingAcquired()
        {
            if (!CheckPermission())
                return;

            // The flags stop an attach from starting while an earlier attach or detach is still
            // awaiting; that one follows the tracking state when it ends.
            if (!m_isAttaching && !m_isDetaching && m_xdeScene.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                await Attach();
            }
        }

        private async void OnTrackingLost()
        {
            if (!CheckPermission())
                return;

            if (!m_isDetaching && !m_isAttaching && m_xdeScene.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                await Detach();
            }
        }

        /// <summary>
        /// Detach all skeleton trackers.
        /// </summary>
        private async Task DetachAll()
        {
            m_isDetaching = true;

            await m_lostHandTracker.DetachAsync();
            await m_trackedHandTracker.DetachAsync();

            await m_trackedHandTracker.targetSkeleton.GoToResetPostureAsync();

            m_isDetaching = false;
        }

        /// <summary>
        /// Attach the tracked hand skeleton tracker in place of the lost hand one.
        /// </summary>
        private async Task Attach()
        {
            m_isAttaching = true;

            // Detaching the other tracker first keeps both from driving the skeleton at the same
            // time.
            await m_lostHandTracker.DetachAsync();
            await m_trackedHandTracker.AttachAsync();

            m_isAttaching = false;

            if (!m_handDevice.IsTracked && m_xdeScene.SimulationState == SIMULATION_STATE.ACTIVE)
                await Detach();
        }

        /// <summary>
        /// Attach the lost hand skeleton tracker in place of the tracked hand one.
        /// </summary>
        private async Task Detach()
        {
            m_isDetaching = true;

            // Same order as Attach: release the current tracker before attaching the replacement.
            await m_trackedHandTracker.DetachAsync();
            await m_lostHandTracker.AttachAsync();

            m_isDetaching = false;

            if (m_handDevice.IsTracked && m_xdeScene.SimulationState == SIMULATION_STATE.ACTIVE)
                await Attach();
        }

        #region IXdePermissionUser
        public bool CheckPermission()
        {
            bool permission = true;
            if (m_permissionFilter != null)
                permission = m_permissionFilter.HasPermission();
            return permission;
        }

        public void UpdatePermission()
        {
            m_permissionFilter = GetComponent<IXdePermissionFilter>();
        }
        #endregion
    }
}
