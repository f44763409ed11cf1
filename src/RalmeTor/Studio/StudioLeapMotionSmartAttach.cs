using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Hand;
using RalmeTor.Hand.Device;
using Zenject;
using xde_types;

namespace RalmeTor.Studio{
    /// <summary>
    /// Attaches the hand tracker, and the optional body tracker, once the Leap hand has stayed in
    /// the sensor's view for attachTimer seconds. With detachWhenOutOfField set, it also detaches
    /// after the hand has been out of view for as long and hands control to outfieldTracker.
    /// </summary>
    public class StudioLeapMotionSmartAttach : MonoBehaviour
    {
        [Inject] private LeapMotionManager leapManager;

        public XdeSkeletonTracker handTracker;

        private int leapId;
        private leap_hands handSide;
        private bool isEnabled = false;

        [HideInInspector] [System.Obsolete]public string clientId = "";

        public bool enableAtStart = true;
        [HideInInspector]public float attachTimer = 0.5f;

        public XdePositionBasedManipulator bodyTracker;

        public bool detachWhenOutOfField;
        [HideInInspector]public XdeSkeletonTracker outfieldTracker;

        IXdePermissionFilter permissionFilter;
        XdeScene xdeScene;

        bool isAttached = false;

        bool isAttaching = false;

        float attachTime = 0;

        /// <summary>
        /// With no permission filter on this object, permission is granted.
        /// </summary>
        bool CheckPermission()
        {
            bool hasPermission = true;
            if(permissionFilter != null)
            {
                hasPermission = permissionFilter.HasPermission();
            }
            return hasPermission;
        }
        void Reset()
        {
            handTracker = GetComponent<RalmeTor.Hand.XdeHandTracker>();
        }
        void Awake()
        {
            xdeScene = FindObjectOfType<XdeScene>();
            permissionFilter = GetComponent<IXdePermissionFilter>();
            // handTracker must carry an XdeLeapSkeletonDevice. Its id and side are read only once,
            // here.
            leapId = handTracker.GetComponent<XdeLeapSkeletonDevice>().deviceId;
            handSide = handTracker.GetComponent<XdeLeapSkeletonDevice>().handSide;

            if (detachWhenOutOfField && permissionFilter == null)
            {
                Debug.LogWarning("LeapSmartAttach permissionFilter is not set: this could lead to awkward behaviours in collaborative scenarios.");
            }
        }

        void OnEnable()
        {
            xdeScene.SimulationStateChangedEvent += SimulationStateChanged;
        }

        void OnDisable()
        {
            xdeScene.SimulationStateChangedEvent -= SimulationStateChanged;
        }

        /// <summary>
        /// Detaches even when enabling. Attachment happens later, from Update, once the dwell time
        /// is reached.
        /// </summary>
        public async Task EnableAsync(bool b) 
        {                        
            // If the user does not have the permission to enable/disable the hand tracker, exit.
            if (!CheckPermission())
            {
                return;
            }

            isEnabled = b;

            await DetachAsync();
        }

        /// <summary>
        /// STOPPED clears all attach state and disables tracking. PLAYING then applies
        /// enableAtStart.
        /// </summary>
        private async void SimulationStateChanged(SIMULATION_STATE state)
        {
            if(state == SIMULATION_STATE.STOPPED)
            {
                isAttached = false;
                isAttaching = false;
                attachTime = 0;
                isEnabled = false;
            }
            else if(state == SIMULATION_STATE.ACTIVE)
            {
                await EnableAsync(enableAtStart);
            }
        }
        
        async void Update()
        {
            // If the user does not have the permission to enable/disable the hand tracker, exit.
            if (!CheckPermission())
            {
                return;
            }

            // The simulation is not playing.
            if (xdeScene.SimulationState !=  SIMULATION_STATE.ACTIVE)
                return;

            // Manual enable/disable.
            if (!isEnabled)
                return;

            // The hand counts as in view only when the device id is known and lists this hand
            // side.
            bool isHandInField = leapManager.HandIds.ContainsKey(leapId) && leapManager.HandIds[leapId].Contains(handSide);

            // If not set to detach when outside the field
            if (!detachWhenOutOfField)
            {
                if (!isAttached)
                {
                    // If the hand is in the field of view, count the time.
                    if (isHandInField)
                    {
                        // The time must be continuous: with attachTimer 0.5 at 60 fps, about 30
                        // frames in a row in view. One frame out of view resets it.
                        attachTime += Time.deltaTime;
                    }
                    // If the user is not in the field of view, reset the time.
                    else
                    {
                        attachTime = 0;
                    }

                    // If the hand has been in the field of view for the required amount of time.
                    if (attachTime >= attachTimer)
                    {
                        // Update is async void, so later frames run while this is pending. The
                        // isAttaching guard stops a second attach.
                        await AttachAsync();
                        attachTime = 0;
                    }
                }
            }

            // If set to detach when outside the field
            else
            {                
                // If the hand is in the field of view, but it is not attached yet, count the time.
                if (!isAttached)
                {
                    if (isHandInField)
                    {
                        attachTime += Time.deltaTime;
                        // If the hand has been in the field of view for the required amount of time.
                        if (attachTime >= attachTimer)
                        {
                            await AttachAsync();
                            attachTime = 0;
                        }
                    }
                    else
                    {
                        attachTime = 0;
                    }
                }

                // If the hand is attached, but it is not in the field of view anymore, count the time.
                else
                {
                    if (!isHandInField)
                    {
                        // The same counter now measures time out of view. It restarts at 0
                        // whenever the hand returns.
                        attachTime += Time.deltaTime;
                        // If the hand has been out of the field of view for the required amount of time.
                        if (attachTime >= attachTimer)
                        {
                            await DetachAsync();
                            attachTime = 0;
                        }
                    }
                    else
                    {
                        attachTime = 0;
                    }
                }
            }
        }

        private async Task AttachAsync()
        {
            // One isAttaching flag guards both attach and detach, so a call made while the other
            // is running is dropped, not queued.
            if (isAttaching)
                return;

            isAttaching = true;

            // The outfield tracker is detached before the hand attaches, and reattached after the
            // hand detaches.
            if (detachWhenOutOfField && outfieldTracker != null)
            {
                await outfieldTracker.DetachAsync();
            }

            bool hasAttached = await handTracker.AttachAsync();
            // Follows the hand tracker's result. The body tracker attaches only if the hand did.
            isAttached = hasAttached;

            if (isAttached && bodyTracker != null)
            {
                await ((XdeManipulator)bodyTracker).AttachAsync();
            }

            isAttaching = false;
        }

        private async Task DetachAsync()
        {
            if (isAttaching)
                return;

            isAttaching = true;
            
            await handTracker.DetachAsync();

            if (bodyTracker != null)
            {
                await ((XdeManipulator)bodyTracker).DetachAsync();
            }

            if (detachWhenOutOfField && outfieldTracker != null)
            {
                await outfieldTracker.AttachAsync();
            }

            isAttached = false;
            isAttaching = false;
        }
        
    } 
}
