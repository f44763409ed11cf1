/*
 * Attaches a hand skeleton tracker after a short delay once simulation is running, and can detach
 * it when the skeleton drifts too far from the head. Update polls each frame and adds
 * Time.deltaTime to attachTime until it reaches attachTimer, then calls AttachAsync or
 * DetachAsync, which swap the hand tracker with an optional out-of-field tracker. isAttaching
 * blocks overlapping calls, because the async Update keeps running each frame while an await is
 * pending. A simulation stop clears the attach state, and a permission filter, when present, can
 * suppress the whole loop.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor;
using RalmeTor.Core;
using RalmeTor.Hand;

namespace XRTwin
{
    public class HandSmartAttach : MonoBehaviour
    {
        #region Deprecated variables (set to empty as default)
        [HideInInspector] public float distThreshold = 0.7f;
        [HideInInspector] public float attachTimer = 0.5f;
        [HideInInspector, System.Obsolete] public string clientId = "";
        #endregion

        [Zenject.Inject] private XdeNetwork.ClientConfig xdeClient;


        public XdeSkeletonTracker handTracker;
        public bool detachWhenOutOfField;

        [HideInInspector]
        public XdeSkeletonTracker outfieldTracker;
        [HideInInspector]
        public Transform headNode;
        [HideInInspector]
        public Transform skeletonNode;

        private IXdePermissionFilter permissionFilter;
        private XdeScene xdeScene;
        private bool isAttached = false;
        private bool isAttaching = false;
        private float attachTime = 0f;


        private void Reset()
        {
            handTracker = GetComponent<XdeHandTracker>();
        }

        private void Awake()
        {
            xdeScene = FindObjectOfType<XdeScene>();
            permissionFilter = GetComponent<IXdePermissionFilter>();

            // The warning appears only when detaching is on; without a filter CheckPermission
            // always returns true.
            if (detachWhenOutOfField && permissionFilter == null)
                Debug.LogWarning("HandSmartAttach has no permission filter (XdeIdentity): this could lead to awkward behaviours in collaborative scenarios.");
        }

        private void OnEnable()
        {
            xdeScene.SimulationStateChangedEvent += SimulationStateChanged;
        }

        private void OnDisable()
        {
            xdeScene.SimulationStateChangedEvent -= SimulationStateChanged;
        }

        private void SimulationStateChanged(SIMULATION_STATE state)
        {
            // Clearing the flags means the next active run starts as detached with a fresh timer,
            // but the trackers themselves are not detached here.
            if(state == SIMULATION_STATE.STOPPED)
            {
                isAttached = false;
                isAttaching = false;
                attachTime = 0f;
            }
        }

        private bool CheckPermission()
        {
            bool hasPermission = true;

            if (permissionFilter != null)
                hasPermission = permissionFilter.HasPermission();

            return hasPermission;
        }

        private async void Update()
        {
            if (!CheckPermission())
                return;

            if (xdeScene.SimulationState != SIMULATION_STATE.ACTIVE)
                return;

            if (!detachWhenOutOfField)              // If not detach when out of field
            {
                // Without out-of-field detection the timer starts when simulation becomes active,
                // so the attach happens attachTimer seconds later. If AttachAsync fails,
                // isAttached stays false and another attempt follows after a further full
                // interval.
                if (!isAttached) 
                { 
                    attachTime += Time.deltaTime;

                    if (attachTime >= attachTimer)
                    {
                        await AttachAsync();
                        attachTime = 0f;
                    }
                }
            }
            else                                    // If DetachWhenOutOfField
            {
                // Both headNode and skeletonNode must be assigned when detachWhenOutOfField is on.
                // The timer counts only consecutive frames on one side of distThreshold: with 0.5
                // s at 60 fps, about 30 frames within 0.7 m trigger an attach, and a single frame
                // on the other side resets the count.
                float dist = Vector3.Distance(headNode.position, skeletonNode.position);

                if (!isAttached)                    // If not attach
                {
                    if (dist < distThreshold)
                    {
                        attachTime += Time.deltaTime;

                        if (attachTime >= attachTimer)
                        {
                            await AttachAsync();
                            attachTime = 0f;
                        }
                    }
                    else                           
                    {
                        attachTime = 0f;
                    }
                }
                else                                // Else attach
                {
                    if (dist >= distThreshold)
                    {
                        attachTime += Time.deltaTime;

                        if (attachTime >= attachTimer)
                        {
                            await DetachAsync();
                            attachTime = 0f;
                        }
                    }
                    else
                    {
                        attachTime = 0f;
                    }
                }
            }
        }

        private async Task AttachAsync()
        {
            // This branch is also reached on frames where an earlier attach is still being
            // awaited; returning keeps only one attach in flight.
            if (isAttached || isAttaching)
                return;

            isAttaching = true;

            // Order matters here: the out-of-field tracker is detached before the hand tracker
            // attaches, and DetachAsync does the reverse.
            if (detachWhenOutOfField && outfieldTracker != null)
            {
                await outfieldTracker.DetachAsync();
            }

            bool success = await handTracker.AttachAsync();
            isAttached = success;

            isAttaching = false;
        }

        private async Task DetachAsync()
        {
            if (!isAttached || isAttaching)
                return;

            isAttaching = true;

            // isAttached is cleared only after both awaits finish, so Update still sees the
            // attached state while the swap is under way.
            await handTracker.DetachAsync();

            if (detachWhenOutOfField && outfieldTracker != null)
            {
                await outfieldTracker.AttachAsync();
            }

            isAttached = false;
            isAttaching = false;
        }
    }
}
