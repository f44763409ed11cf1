/*
 * Attaches a hand tracker to the simulation once the simulation is active and permission is
 * granted, and can detach it again when headNode and skeletonNode drift apart. Update runs a timer
 * that must stay on one side of distThreshold for attachTimer seconds before it awaits AttachAsync
 * or DetachAsync. Update and both async methods share the isAttached and isAttaching flags, which
 * are cleared when the simulation goes inactive. With detachWhenOutOfField set and outfieldTracker
 * assigned, the hand tracker and the out-of-field tracker trade places.
 */
using UnityEngine;
using System.Threading.Tasks;
using RalmeTor.Core;
using xde.unity.math;
using Zenject;

namespace RalmeTor.Hand {
    public class HandSmartAttach : MonoBehaviour, RalmeTor.Core.IXdePermissionUser {
        [Inject]
        private XdeNetwork.ClientConfig xdeClient;
        public XdeSkeletonTracker handTracker;
        public bool detachWhenOutOfField;

        [HideInInspector]
        public float distThreshold = 0.7f; // threshold for hiding hand
        [HideInInspector]
        public float attachTimer = 0.5f; // delay timer

        // Out of field
        [HideInInspector]
        public XdeSkeletonTracker outfieldTracker;
        [HideInInspector]
        public Transform headNode;
        [HideInInspector]
        public Transform skeletonNode;

        [System.Obsolete]
        [HideInInspector]
        public string clientId = "";

        private Core.IXdePermissionFilter permissionFilter;

        private XdeScene xdeScene;

        private bool isAttached = false;
        private bool isAttaching = false;
        private float attachTime = 0.0f;

        void Reset() {
            handTracker = GetComponent<XdeHandTracker>();
        }

        /// <summary>
        /// The scene must contain an XdeScene, because OnEnable subscribes to it right after this
        /// runs and Update reads its state every frame.
        /// </summary>
        void Awake() {
            xdeScene = FindObjectOfType<XdeScene>();
            UpdatePermission();

            if (detachWhenOutOfField && permissionFilter == null) {
                Debug.LogWarning("HandSmartAttach has no permission filter (XdeIdentity): this could lead to awkward behaviours in collaborative scenarios.");
            }
        }

        void OnEnable() {
            xdeScene.SimulationStateChangedEvent += SimulationStateChanged;
        }

        void OnDisable() {
            xdeScene.SimulationStateChangedEvent -= SimulationStateChanged;
        }

        /// <summary>
        /// Without this reset the flags would stay set and Update would not reattach when the
        /// simulation starts again.
        /// </summary>
        private void SimulationStateChanged(SIMULATION_STATE state) {
            if (state == SIMULATION_STATE.INACTIVE) {
                isAttached = false;
                isAttaching = false;
                attachTime = 0.0f;
            }
        }

        public bool CheckPermission() {
            bool hasPermission = true;
            if (permissionFilter != null) {
                hasPermission = permissionFilter.HasPermission();
            }
            return hasPermission;
        }

        public void UpdatePermission() {
            permissionFilter = GetComponent<Core.IXdePermissionFilter>();
        }

        async void Update() {
            if (!CheckPermission()) {
                return;
            }
            if (xdeScene.SimulationState != SIMULATION_STATE.ACTIVE)
                return;

            if (detachWhenOutOfField) {
                float dist = Vector3.Distance(headNode.position, skeletonNode.position);
                if (!isAttached)
                { // Attaching
                    if (dist < distThreshold)
                    {
                        // A single frame on the wrong side of the threshold zeroes the timer, so
                        // only an unbroken run of attachTimer seconds triggers the switch.
                        attachTime += Time.deltaTime;
                        if (attachTime >= attachTimer)
                        {
                            // Update is async void, so later frames keep running during this
                            // await; their calls return early through isAttaching, and the timer
                            // is zeroed only once the attach has finished.
                            await AttachAsync();
                            attachTime = 0.0f;
                        }
                    }
                    else
                    {
                        attachTime = 0.0f;
                    }
                }
                else
                { // Detaching
                    if (dist >= distThreshold)
                    {
                        attachTime += Time.deltaTime;
                        if (attachTime >= attachTimer)
                        {
                            await DetachAsync();
                            attachTime = 0.0f;
                        }
                    }
                    else
                    {
                        attachTime = 0.0f;
                    }
                }

            } else {
                // Without out-of-field detection the hand is attached once after attachTimer
                // seconds and is never detached here; a failed attach leaves isAttached false, so
                // the timer starts over and the attach is retried.
                if (!isAttached) {
                    attachTime += Time.deltaTime;
                    if (attachTime >= attachTimer) {
                        await AttachAsync();
                        attachTime = 0.0f;
                    }
                }
            }

        }

        private async Task AttachAsync() {
            if (isAttached || isAttaching)
                return;

            isAttaching = true;

            if (detachWhenOutOfField && outfieldTracker != null) {
                // For the case when the participant is coming back, we detach his hands in the out-field one
                await outfieldTracker.DetachAsync();
            }

            var result = await handTracker.AttachAsync();
            isAttached = result;

            isAttaching = false;
        }

        private async Task DetachAsync() {
            if (!isAttached || isAttaching)
                return;

            isAttaching = true;

            // The hand is detached before the out-of-field tracker is attached, the reverse of
            // AttachAsync, so this component never has both trackers attached at the same moment.
            await handTracker.DetachAsync();
            // In the case the participant get out of the treshold, we attach his hands in the out-field place instead
            if (detachWhenOutOfField && outfieldTracker != null) {
                await outfieldTracker.AttachAsync();
            }

            isAttached = false;
            isAttaching = false;
        }
    }


}
