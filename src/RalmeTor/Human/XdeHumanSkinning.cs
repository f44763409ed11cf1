/*
 * Defines the skinning component for a humanoid. It fixes 21 skin-bone slots, which are left null
 * to be assigned by hand, and fills the skeleton-bone list from 21 named children of the linked
 * humanoid. Both lists use the same fixed bone order that the human manager uses to look up bones.
 */
using System;
using UnityEngine;
using RalmeTor.Core;
using Object = UnityEngine.Object;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/Human/Human Skinning")]
    public class XdeHumanSkinning : XdeSkinning
    {
        /// <summary>
        /// Source of the skeleton bones; when unset, InitSkeletonBones leaves the list empty.
        /// </summary>
        public XdeHumanoid skeleton;

        private void Reset()
        {
            // Unity calls Reset when the component is added or reset in the editor, so the
            // skin-bone slots exist right away.
            InitSkinBones();
        }

        public override void InitSkinBones() // hardcoded coherent with signature
        {
            // Slots that already exist are kept, so a reset does not wipe bones that were assigned
            // by hand.
            if (this.skinBones.Count > 0)
                return; // already defined

            this.skinBones.Clear();
            for (int i = 0; i < 21; ++i) // skin bones MUST be 21, or bad rigging
                this.skinBones.Add(null); // must be assigned in inspector
        }

        public override void InitSkeletonBones()
        {
            // Rebuilt from scratch on each call; a child name that is not found adds a null entry,
            // which keeps every bone at its fixed index.
            this.skeletonBones.Clear();
            if (!this.skeleton)
                return;

            // controlled bones
            this.skeletonBones.Add(this.skeleton.transform.Find("waist"));
            this.skeletonBones.Add(this.skeleton.transform.Find("lumbar_spine_5"));
            this.skeletonBones.Add(this.skeleton.transform.Find("thoracic_spine_4"));
            this.skeletonBones.Add(this.skeleton.transform.Find("neck"));
            this.skeletonBones.Add(this.skeleton.transform.Find("head"));
            this.skeletonBones.Add(this.skeleton.transform.Find("right_clavicular"));
            this.skeletonBones.Add(this.skeleton.transform.Find("right_arm"));
            this.skeletonBones.Add(this.skeleton.transform.Find("right_forearm"));
            this.skeletonBones.Add(this.skeleton.transform.Find("right_hand"));
            this.skeletonBones.Add(this.skeleton.transform.Find("left_clavicular"));
            this.skeletonBones.Add(this.skeleton.transform.Find("left_arm"));
            this.skeletonBones.Add(this.skeleton.transform.Find("left_forearm"));
            this.skeletonBones.Add(this.skeleton.transform.Find("left_hand"));
            this.skeletonBones.Add(this.skeleton.transform.Find("right_thigh"));
            this.skeletonBones.Add(this.skeleton.transform.Find("right_leg"));
            this.skeletonBones.Add(this.skeleton.transform.Find("right_ankle"));
            this.skeletonBones.Add(this.skeleton.transform.Find("right_toes"));
            this.skeletonBones.Add(this.skeleton.transform.Find("left_thigh"));
            this.skeletonBones.Add(this.skeleton.transform.Find("left_leg"));
            this.skeletonBones.Add(this.skeleton.transform.Find("left_ankle"));
            this.skeletonBones.Add(this.skeleton.transform.Find("left_toes"));
        }
    }
}
