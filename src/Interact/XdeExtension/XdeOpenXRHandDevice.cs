/*
 * Turns OpenXR hand tracking from Unity's XR Hands package into the pose list a
 * displacement-skeleton device exposes, for either the left or the right hand. Update keeps the
 * component bound to the first running XRHandSubsystem, re-binding whenever it has none or its
 * subsystem stops. The subsystem's callbacks then drive the rest: tracking events update IsTracked
 * and raise this component's own events, and each non-Dynamic hand update rewrites the joint poses
 * in world space relative to m_baseFrame. LateUpdate writes the inherited m_transform. Update, the
 * hand-update callback and LateUpdate all return early when CheckPermission fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SubsystemsImplementation;
using UnityEngine.XR.Hands;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using xde.unity.math;

namespace Interact.XdeExtension
{
    public class XdeOpenXRHandDevice : XdeDisplacementSkeletonDevice
    {
        /// <summary>
        /// Indicates the hand this component will track.
        /// </summary>
        public bool m_isLeft;

        /// <summary>
        /// The OpenXR camera rig.
        /// </summary>
        [Tooltip("The OpenXR camera rig.")]
        [SerializeField]
        private Transform m_baseFrame;

        /// <summary>
        /// Datas of each joints.
        /// </summary>
        private List<Displacement> m_bonePoses = new List<Displacement>();

        /// <summary>
        /// Static buffer that GetSubsystems refills on each call; it is shared by all instances, so
        /// no list is allocated per lookup.
        /// </summary>
        private static readonly List<XRHandSubsystem> SubsystemsReuse = new List<XRHandSubsystem>();

        private XRHandSubsystem m_subsystem;

        /// <summary>
        /// Seeded from the hand state when a subsystem is bound, then kept current by the tracking
        /// events for this hand only.
        /// </summary>
        private bool m_isTracked = false;

        /// <summary>
        /// Exposes the live list, so readers see the entries that UpdateJoint overwrites in place.
        /// </summary>
        public override List<Displacement> DeviceData => m_bonePoses;

        public event Action onTrackingLost;
        public event Action onTrackingAcquired;

        public bool IsTracked => m_isTracked;

        // Start is called before the first frame update
        void Start()
        {
            // Allocates one identity entry per joint index from Wrist up to, but not including,
            // EndMarker; entry 0 is the wrist, matching the offset subtracted in UpdateJoint.
            // Joint updates that arrive before Start meet an empty list and are dropped by the
            // Count check there.
            m_bonePoses = new List<Displacement>();
            for (int i = UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(UnityEngine.XR.Hands.XRHandJointID.Wrist); i < UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(UnityEngine.XR.Hands.XRHandJointID.EndMarker); i++)
            {
                m_bonePoses.Add(Displacement.identity);
            }
        }

        private void Update()
        {
            if (!CheckPermission()) return;

            // Runs the lookup every frame until a running subsystem is found, and again if the
            // bound one stops running.
            if (m_subsystem == null || !m_subsystem.running)
            {
                ResetHandSubsystem();
            }
        }

        private void ResetHandSubsystem()
        {
            // Unhooks the old subsystem first so its callbacks are not registered twice if it is
            // bound again.
            if (m_subsystem != null)
            {
                m_subsystem.trackingAcquired -= OnTrackingAcquired;
                m_subsystem.trackingLost -= OnTrackingLost;
                m_subsystem.updatedHands -= OnUpdatedHands;
            }

            SubsystemManager.GetSubsystems(SubsystemsReuse);

            // With no hand subsystem present, the handlers stay detached and m_subsystem keeps its
            // old reference until a later frame finds one.
            if (SubsystemsReuse.Count == 0)
            {
                return;
            }

            // Only the first subsystem is considered; when it is not running, nothing is bound
            // this frame.
            if (SubsystemsReuse[0] != null && SubsystemsReuse[0].running)
            {
                m_subsystem = SubsystemsReuse[0];
                m_subsystem.trackingAcquired += OnTrackingAcquired;
                m_subsystem.trackingLost += OnTrackingLost;
                m_subsystem.updatedHands += OnUpdatedHands;

                // Seeds the tracked state from the current hand, since the tracking events only
                // report later changes.
                m_isTracked = m_isLeft ? m_subsystem.leftHand.isTracked : m_subsystem.rightHand.isTracked;
            }
        }

        /// <summary>
        /// The subsystem reports both hands through the same event, so events for the other hand
        /// are ignored.
        /// </summary>
        private void OnTrackingAcquired(XRHand p_hand)
        {
            var targetHandedness = m_isLeft ? Handedness.Left : Handedness.Right;
            if (p_hand.handedness != targetHandedness)
                return;
            m_isTracked = true;
            onTrackingAcquired?.Invoke();
        }

        private void OnTrackingLost(XRHand p_hand)
        {
            var targetHandedness = m_isLeft ? Handedness.Left : Handedness.Right;
            if (p_hand.handedness != targetHandedness)
                return;
            m_isTracked = false;
            onTrackingLost?.Invoke();
        }

        private void OnUpdatedHands(XRHandSubsystem p_subsystem,
            XRHandSubsystem.UpdateSuccessFlags p_updateSuccessFlags, XRHandSubsystem.UpdateType p_updateType)
        {
            // Only the non-Dynamic pass is used, which in XR Hands is the before-render update.
            if (p_updateType == XRHandSubsystem.UpdateType.Dynamic)
                return;

            if (!CheckPermission()) return;

            var hand = m_isLeft ? p_subsystem.leftHand : p_subsystem.rightHand;
            // Each hand has its own success flag; when this hand's joints failed to update, the
            // previous poses are kept.
            var jointsUpdated = m_isLeft ? (p_updateSuccessFlags & XRHandSubsystem.UpdateSuccessFlags.LeftHandJoints) != 0
                : (p_updateSuccessFlags & XRHandSubsystem.UpdateSuccessFlags.RightHandJoints) != 0;
            if (jointsUpdated)
            {
                UpdateHandJoints(hand);
            }
        }

        private void UpdateHandJoints(XRHand p_hand)
        {
            // The rig's world pose is read once per update and shared by every joint of this hand.
            var originPose = Displacement.FromTransformWorld(m_baseFrame);
            // Each joint's index is found by passing its ID through GetJoint and back. The last
            // argument is true only for the thumb's proximal and distal joints and for the other
            // fingers' intermediate and distal joints; for each of these, the joint one index
            // earlier lies on the same finger.
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.Wrist).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.Palm).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.ThumbMetacarpal).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.ThumbProximal).id), true);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.ThumbDistal).id), true);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.ThumbTip).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.IndexMetacarpal).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.IndexProximal).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.IndexIntermediate).id), true);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.IndexDistal).id), true);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.IndexTip).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.MiddleMetacarpal).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.MiddleProximal).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.MiddleIntermediate).id), true);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.MiddleDistal).id), true);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.MiddleTip).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.RingMetacarpal).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.RingProximal).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.RingIntermediate).id), true);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.RingDistal).id), true);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.RingTip).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.LittleMetacarpal).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.LittleProximal).id), false);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.LittleIntermediate).id), true);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.LittleDistal).id), true);
            UpdateJoint(originPose, p_hand, UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointID.LittleTip).id), false);
        }

        /// <summary>
        /// Stores one joint's world pose at its slot in m_bonePoses. The parent is simply the joint
        /// one index earlier, and index 0 uses itself. When p_shiftRotation is set, the stored pose
        /// keeps the joint's own position but takes the parent's rotation: IndexIntermediate gets
        /// its own position with IndexProximal's rotation.
        /// </summary>
        private void UpdateJoint(Displacement p_originPose, XRHand p_hand, int p_jointIndex, bool p_shiftRotation)
        {
            bool shiftRotation = p_shiftRotation;
            XRHandJoint joint = p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointIDUtility.FromIndex(p_jointIndex)); 
            XRHandJoint parentJoint;
            if (p_jointIndex > 0)
            {
                parentJoint = p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointIDUtility.FromIndex(p_jointIndex - 1));
            }
            else
            {
                parentJoint = p_hand.GetJoint(UnityEngine.XR.Hands.XRHandJointIDUtility.FromIndex(0)); //Default joint type Wrist
            }

            var jointIndex = UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(joint.id);
            // Returns without change when Start has not yet sized the list or the runtime has no
            // pose for this joint, so the entry keeps its last value.
            if (m_bonePoses.Count <= jointIndex || !joint.TryGetPose(out Pose jPose))
            {
                return;
            }

            parentJoint.TryGetPose(out Pose ppose);
            if (shiftRotation)
            {
                // Subtracting the wrist index maps the joint index onto m_bonePoses, whose entry 0
                // is the wrist.
                m_bonePoses[jointIndex - UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(UnityEngine.XR.Hands.XRHandJointID.Wrist)] = GetLocalDisplacement(p_originPose,
                    new Displacement(jPose.position, ppose.rotation));
            }
            else
            {
                m_bonePoses[jointIndex - UnityEngine.XR.Hands.XRHandJointIDUtility.ToIndex(UnityEngine.XR.Hands.XRHandJointID.Wrist)] = GetLocalDisplacement(p_originPose,
                    new Displacement(jPose.position, jPose.rotation));
            }
        }

        /// <summary>
        /// Skipped when m_transform, declared outside this class, is null or permission is denied.
        /// </summary>
        private void LateUpdate()
        {
            if (m_transform == null) return;
            if (!CheckPermission()) return;
            m_transform.Write();
        }
        /// <summary>
        /// Composes a frame pose p_a with a pose p_b given in that frame: p_b's position is rotated
        /// by p_a's rotation and offset by p_a's position, and the two rotations multiply. With the
        /// rig at (0, 1, 0) and a 90-degree yaw, a joint at (1, 0, 0) in rig space lands at (0, 1,
        /// -1).
        /// </summary>
        private static Displacement GetLocalDisplacement(Displacement p_a, Displacement p_b)
        {
            return new Displacement()
            {
                position = p_a.position + p_a.rotation * p_b.position,
                rotation = p_a.rotation * p_b.rotation
            };
        }
    }

}
