/*
 * Switches a body's hands between two skeleton trackers according to how far the headset is from
 * the skeleton's chest node. Each frame, when permission allows and the simulation is inactive, a
 * distance beyond distThreshold moves the hands to the outfield tracker and a shorter one moves
 * them to the infield tracker. The isAttaching and isDetaching flags stay set across each awaited
 * switch so Update starts no other, and the attached flags are re-read from both trackers after
 * every switch.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using Interact.Simulation;

namespace Interact.XdeExtension
{
    public class XdeAsbHandsSmartAttach : MonoBehaviour
    {
        // ----- InfieldSkeleton & OutfieldSkeleton -----
        public XdeSkeletonTracker infieldTracker;
        public XdeSkeletonTracker outfieldTracker;

        // ----- HMD position -----
        public Transform headNode;

        // ----- Skeleton chest body node -----
        public Transform skeletonNode;

        /// <summary>
        /// Compared with the head-to-chest distance: with the default 1.0, a distance of 1.3 takes
        /// the outfield path and 0.6 takes the infield path.
        /// </summary>
        [Tooltip("Threshold (in meters) to determine at what point stretched hands should return to a resting pose")]
        public float distThreshold = 1.0f;

        private XdeScene xdeScene;

        /// <summary>
        /// Looked up once in Awake from this GameObject; when it is null, CheckPermission returns
        /// true.
        /// </summary>
        private IXdePermissionFilter m_permissionFilter;
        void Awake()
        {
            xdeScene = InteractPhysicsManager.Instance.XdeScene;
            GetValueAttached();
            UpdatePermission();
        }

        private bool isAttaching = false;
        private bool isDetaching = false;
        public bool isInfieldAttached = false;
        public bool isOutfieldAttached = false;
        /// <summary>
        /// Queries the two trackers one after the other; callers do not await it, so both flags
        /// change only once both queries have completed.
        /// </summary>
        private async void GetValueAttached()
        {
            isInfieldAttached = await infieldTracker.IsAttachedAsync();
            isOutfieldAttached = await outfieldTracker.IsAttachedAsync();
        }

        void Update()
        {
            if (!CheckPermission()) return;
            // Only acts while the simulation state is INACTIVE and a chest node is assigned.
            if (skeletonNode == null || xdeScene.SimulationState != SIMULATION_STATE.INACTIVE)
                return;
            float dist = Vector3.Distance(headNode.position, skeletonNode.position);
            // A distance exactly equal to distThreshold matches neither branch, so nothing changes
            // that frame.
            if (dist > distThreshold)
            {
                // Skips when the outfield tracker already holds the hands or a switch is still
                // awaiting.
                if (!isOutfieldAttached
                && !isDetaching
                && !isAttaching)
                {
                    DetachSync();
                }
            }
            else if (dist < distThreshold)
            {
                if (!isInfieldAttached
                && !isDetaching
                && !isAttaching)
                {
                    AttachSync();
                }
            }
        }


        /// <summary>
        /// Lets Update start the Task-returning switch without awaiting it; the guard flags keep a
        /// second one from starting meanwhile.
        /// </summary>
        private async void AttachSync()
        {
            await Attach();
        }

        private async void DetachSync()
        {
            await Detach();
        }

        /// <summary>
        /// Releases the outfield tracker and then the infield one, returns the infield target
        /// skeleton to its reset posture, then refreshes the attached flags.
        /// </summary>
        private async Task DetachAll()
        {
            isDetaching = true;
            await outfieldTracker.DetachAsync();
            await infieldTracker.DetachAsync();
            await infieldTracker.targetSkeleton.GoToResetPostureAsync();
            GetValueAttached();
            isDetaching = false;
        }

        private async Task Attach()
        {
            isAttaching = true;
            // The outfield tracker is released before the infield one attaches.
            await outfieldTracker.DetachAsync();
            await infieldTracker.AttachAsync();
            GetValueAttached();
            isAttaching = false;
        }

        private async Task Detach()
        {
            isDetaching = true;
            await infieldTracker.DetachAsync();
            await outfieldTracker.AttachAsync();
            GetValueAttached();
            isDetaching = false;
        }
        private bool CheckPermission()
        {
            bool hasPermission = true;
            if (m_permissionFilter != null)
            {
                hasPermission = m_permissionFilter.HasPermission();
            }
            return hasPermission;
        }
        private void UpdatePermission()
        {
            m_permissionFilter = GetComponent<IXdePermissionFilter>();
        }
    }
}
