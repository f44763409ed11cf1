/*
 * Attaches a hand skeleton tracker once a Leap Motion device has reported the matching hand
 * continuously for m_attachTimer seconds, and can detach it when the hand leaves the device's
 * view. Awake reads the device id and hand side from the tracker's device component, and Update
 * looks them up each frame in the injected manager's HandIds. EnableAsync, driven by simulation
 * state changes, gates the Update loop and always detaches first. AttachAsync and DetachAsync also
 * handle an optional body tracker and swap with an optional out-of-field tracker, while
 * m_isAttaching stops overlapping calls from the async Update.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Hand;
using RalmeTor.Hand.Device;

namespace XRTwin
{
    public class LeapMotionSmartAttach : MonoBehaviour
    {
        #region
        [Zenject.Inject] private readonly LeapMotionManager m_leapManager;

        /// Initialized in Awake
        private int m_leapId;
        private xde_types.leap_hands m_handSide;
        private XdeScene m_xdeScene;
        private IXdePermissionFilter m_permissionFilter;

        private bool m_isEnabled;
        private bool m_isAttached;
        private bool m_isAttaching;

        /// The first interacted hand will locate the body
        private XdePositionBasedManipulator m_bodyTracker;

        [SerializeField] private XdeSkeletonTracker m_handTracker;

        [SerializeField] private bool m_enableAtStart;
        /// <summary>
        /// Holds the seconds the hand has been continuously found, or continuously lost once
        /// attached, and is compared against m_attachTimer; Reset sets it to zero.
        /// </summary>
        [SerializeField] private float m_attachTime;
        [SerializeField] private bool m_detachWhenOutOfField;
        [HideInInspector, SerializeField] private XdeSkeletonTracker m_outfieldTracker;
        [HideInInspector, SerializeField] private float m_attachTimer; //< Time to wait until attach

        public bool DetachWhenOutOfField { get { return m_detachWhenOutOfField; } }
        #endregion

        //------------------------------------------------------------------------------------------
        private void Reset()
        {
            m_handTracker = GetComponent<XdeHandTracker>();
            // By default an attach or detach is triggered after half a second.
            m_attachTimer = 0.5f;

            m_attachTime = 0;
            m_detachWhenOutOfField = false;
            m_enableAtStart = true;
        }

        //------------------------------------------------------------------------------------------
        private void Awake()
        {
            m_xdeScene = FindObjectOfType<XdeScene>();

            // Both values require an XdeLeapSkeletonDevice on the hand tracker's object. They are
            // read only once, so later changes to the device are not picked up.
            m_leapId = m_handTracker.GetComponent<XdeLeapSkeletonDevice>().deviceId;
            m_handSide = m_handTracker.GetComponent<XdeLeapSkeletonDevice>().handSide;

            m_permissionFilter = GetComponent<IXdePermissionFilter>();

            if (m_detachWhenOutOfField && m_permissionFilter == null)
                Debug.LogWarning("LeapSmartAttach has no XdeIdentity: this could lead to awkward behaviours in collaborative scenarios.");
        }

        //------------------------------------------------------------------------------------------
        private bool CheckPermission() 
        {
            bool hasPermission = true;

            if (m_permissionFilter != null)
                hasPermission = m_permissionFilter.HasPermission();

            return hasPermission;
        }

        //------------------------------------------------------------------------------------------
        private void OnEnable()
        {
            m_xdeScene.SimulationStateChangedEvent += SimulationStateChanged;
        }

        //------------------------------------------------------------------------------------------
        private void OnDisable()
        {
            m_xdeScene.SimulationStateChangedEvent -= SimulationStateChanged;
        }

        /// <summary>
        /// Attach tracker if the leap device contains a tracked hasnd,
        /// which skeleton must be considered.
        /// If detachWhenOutOfField is true, the tracker can be detached when the hand is out of the field of view.
        /// </summary>
        //------------------------------------------------------------------------------------------
        public async Task EnableAsync(bool p_b)
        {
            // Without permission the enabled flag is left unchanged and nothing is detached.
            if (!CheckPermission())
                return;

            // The detach runs for both true and false, so enabling always starts from the detached
            // state and lets Update attach again.
            m_isEnabled = p_b;
            await DetachAsync();
        }

        //------------------------------------------------------------------------------------------
        private async void SimulationStateChanged(SIMULATION_STATE p_state)
        {
            // STOPPED also clears m_isEnabled, so Update stays idle until the next ACTIVE state
            // re-enables it from m_enableAtStart.
            if(p_state == SIMULATION_STATE.STOPPED)
            {
                m_isAttached = false;
                m_isAttaching = false;
                m_attachTime = 0f;
                m_isEnabled = false;
            }
            else if(p_state == SIMULATION_STATE.ACTIVE)
            {
                await EnableAsync(m_enableAtStart);
            }
        }

        //------------------------------------------------------------------------------------------
        private async void Update()
        {
            if (!CheckPermission()) 
                return;

            if (m_xdeScene.SimulationState != SIMULATION_STATE.ACTIVE)
                return;

            if (!m_isEnabled)
                return;

            /// Check if current device id is referenced in the hands tracker list
            bool found = m_leapManager.HandIds.ContainsKey(m_leapId) &&
                                                        m_leapManager.HandIds[m_leapId].Contains(m_handSide);
            if (!m_detachWhenOutOfField)            /// If not detach when out of field
            {
                // Without out-of-field detection, losing the hand before the attach resets the
                // timer. Once attached, the hand stays attached until EnableAsync runs or the
                // simulation stops.
                if (!m_isAttached)
                {
                    if (found)                      /// If hand found in tracker, increment detection timer
                    {
                        m_attachTime += Time.deltaTime;
                    }
                    else                            /// Else reset timer to 0
                    {
                        m_attachTime = 0f;
                    }

                    // This check sits outside the found branch, so an m_attachTimer of zero or
                    // less attaches even while the hand is not found.
                    if (m_attachTime >= m_attachTimer)
                    {
                        await AttachAsync();
                        m_attachTime = 0f;
                    }
                }
            }
            else                                    /// If DetachWhenOutOfField
            {
                if (!m_isAttached)                  /// If not attach
                {
                    if (found)                      /// If hand found in tracker, increment detection timer
                    {
                        m_attachTime += Time.deltaTime;

                        if (m_attachTime >= m_attachTimer)
                        {
                            await AttachAsync();
                            m_attachTime = 0f;
                        }
                    }
                    else                            /// Else reset timer to 0
                    {
                        m_attachTime = 0f;
                    }
                }
                else                                /// Else attach
                {
                    if (!found)                     /// If hand wasn't found in tracker, increment detection timer
                    {
                        m_attachTime += Time.deltaTime;

                        // With the 0.5 s default at 60 fps, the hand must be missing for about 30
                        // consecutive frames; a single frame with the hand found resets the count.
                        if (m_attachTime >= m_attachTimer)
                        {
                            await DetachAsync();
                            m_attachTime = 0f;
                        }
                    }
                    else
                    {
                        m_attachTime = 0f;          /// Else reset timer to 0
                    }
                }
            }
        }

        //------------------------------------------------------------------------------------------
        private async Task AttachAsync()
        {
            // Update calls this only while the hand is not attached, so there is no attached check
            // here; a pending attach or detach makes it return at once.
            if (m_isAttaching)
                return;

            m_isAttaching = true;

            // The out-of-field tracker is released before the hand tracker attaches, and
            // DetachAsync reattaches it last.
            if (m_detachWhenOutOfField && m_outfieldTracker != null)
            {
                await m_outfieldTracker.DetachAsync();
            }

            bool success = await m_handTracker.AttachAsync();
            m_isAttached = success;

            // The body tracker follows the hand only when the hand attach succeeded.
            if (m_isAttached && m_bodyTracker != null)
            {
                await m_bodyTracker.AttachAsync();
            }

            m_isAttaching = false;
        }

        //------------------------------------------------------------------------------------------
        private async Task DetachAsync()
        {
            // There is no attached check, so EnableAsync can detach and reset the state even when
            // nothing is attached; a call made while an attach is pending is dropped.
            if (m_isAttaching)
                return;

            m_isAttaching = true;

            await m_handTracker.DetachAsync();

            if (m_bodyTracker != null)
            {
                await m_bodyTracker.DetachAsync();
            }

            if (m_detachWhenOutOfField && m_outfieldTracker != null)
            {
                await m_outfieldTracker.AttachAsync();
            }

            // The state clears only after every await finishes, so Update treats the hand as
            // attached for the whole swap.
            m_isAttached = false;
            m_isAttaching = false;
        }
    }
}
