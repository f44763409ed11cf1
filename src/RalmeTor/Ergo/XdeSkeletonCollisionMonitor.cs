/*
 * Builds the list of rigid bodies whose collisions the base collider monitor tracks, taking them
 * from named bones of an optional skeleton and optional hands. The list is rebuilt before the base
 * Awake and before each request to create contact or interference monitors, so it reflects the
 * current skeleton and hand assignments whenever monitors are made. The order in which bones are
 * added sets each body's index, which the exporter writes as the bone number.
 */
using System.Collections.Generic;

using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;

namespace RalmeTor.Ergo
{
    public class XdeSkeletonCollisionMonitor : XdeColliderMonitor
    {
        [Tooltip("Optional skeleton to monitor collisions on full body")]
        public Transform skeleton = null;

        [Tooltip("Optional right hand to monitor collisions on fingers")]
        public Transform rightHand = null;

        [Tooltip("Optional left hand to monitor collisions on fingers")]
        public Transform leftHand = null;

        [System.Obsolete("Deprecated: you should use bodies instead.")]
        public List<XdeRigidBody> SkeletonBones { get { return bodies; } }
        [System.Obsolete("Deprecated: you should use BodyColliders instead.")]
        public List<XdeBodyColliders> SkeletonColliders { get { return bodyColliders; } }

        protected override void Awake()
        {
            // Runs before base.Awake so that the base setup sees a filled bodies list.
            InitSkeletonBones();

            base.Awake();
        }
        public override void CreateContactMonitors()
        {
            InitSkeletonBones();

            base.CreateContactMonitors();
        }
        public override void CreateInterferenceMonitors()
        {
            InitSkeletonBones();

            base.CreateInterferenceMonitors();
        }

        protected virtual void InitSkeletonBones()
        {
            // Clearing first keeps repeated calls from adding the same bodies twice.
            bodies.Clear();

            AddSkeletonBone(skeleton, "waist");
            AddSkeletonBone(skeleton, "lumbar_spine_5");
            AddSkeletonBone(skeleton, "thoracic_spine_4");
            AddSkeletonBone(skeleton, "neck");
            AddSkeletonBone(skeleton, "head");

            AddSkeletonBone(skeleton, "right_clavicular");
            AddSkeletonBone(skeleton, "right_arm");
            AddSkeletonBone(skeleton, "right_forearm");
            AddSkeletonBone(skeleton, "right_hand");

            AddSkeletonBone(skeleton, "left_clavicular");
            AddSkeletonBone(skeleton, "left_arm");
            AddSkeletonBone(skeleton, "left_forearm");
            AddSkeletonBone(skeleton, "left_hand");

            AddSkeletonBone(skeleton, "right_thigh");
            AddSkeletonBone(skeleton, "right_leg");
            AddSkeletonBone(skeleton, "right_ankle");
            AddSkeletonBone(skeleton, "right_toes");

            AddSkeletonBone(skeleton, "left_thigh");
            AddSkeletonBone(skeleton, "left_leg");
            AddSkeletonBone(skeleton, "left_ankle");
            AddSkeletonBone(skeleton, "left_toes");

            AddHandBone(rightHand);
            AddHandBone(leftHand);
        }

        protected void AddSkeletonBone(Transform skel, string boneName)
        {
            // An unassigned skeleton or hand adds nothing. Transform.Find with a plain name checks
            // only direct children.
            if (skel == null) return;

            var bone = skel.Find(boneName);
            if (bone != null)
            {
                bodies.Add(bone.GetComponent<XdeRigidBody>());
            }
        }

        protected void AddHandBone(Transform hand)
        {
            AddSkeletonBone(hand, "palm");
            // Segments are interleaved by index: the order is palm, then thumb_0, index_0,
            // middle_0, annular_0 and little_0, then the same fingers with index 1, and so on up
            // to 3.
            for (int i = 0; i <= 3; i++)
            {
                AddSkeletonBone(hand, "thumb_" + i);
                AddSkeletonBone(hand, "index_" + i);
                AddSkeletonBone(hand, "middle_" + i);
                AddSkeletonBone(hand, "annular_" + i);
                AddSkeletonBone(hand, "little_" + i);
            }
        }
    }
}
