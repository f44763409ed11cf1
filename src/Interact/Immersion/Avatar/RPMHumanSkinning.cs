/*
 * Collects a fixed set of rig bones found by path under the skin transform, gives each bone a
 * default offset, and then overwrites selected offsets with gender-specific values. InitSkinBones
 * must run before InitOffsets, because the offset count follows the bone count. GenderCalibration
 * needs both to have run, since it writes offsets up to index 10. When Manus gloves are flagged,
 * calibration also sets the forearm and hand local scales directly.
 */
using UnityEngine;
using RalmeTor.Human;
using xde.unity.math;
using RalmeTor.Core;

namespace Interact.Immersion.Avatar
{
    [AddComponentMenu("XDE/Human/RPM Human Skinning")]
    public class RPMHumanSkinning : XdeHumanSkinning
    {
        /// <summary>
        /// Root of every path search. Transform.Find returns null for a missing path, and that null
        /// is still added, so the positions of later bones do not shift.
        /// </summary>
        public Transform skin;
        public bool usingManusGloves = false;
        [ReadOnly]
        public bool isWoman = false;

        /// <summary>
        /// List positions are the contract with offsets: 0 Hips, 2 Spine1, 3 Neck, 4 Head, 5
        /// RightShoulder, 6 RightArm, 9 LeftShoulder, 10 LeftArm, 13 to 20 the legs. Spine2 is only
        /// a path step and gets no entry, so there are 21 bones.
        /// </summary>
        public override void InitSkinBones()
        {
            // Clearing first makes a repeated call rebuild the list instead of appending a second
            // set.
            skinBones.Clear();

            skinBones.Add(skin.transform.Find("Hips"));
            skinBones.Add(skin.transform.Find("Hips/Spine"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/Neck"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/Neck/Head"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand"));
            skinBones.Add(skin.transform.Find("Hips/RightUpLeg"));
            skinBones.Add(skin.transform.Find("Hips/RightUpLeg/RightLeg"));
            skinBones.Add(skin.transform.Find("Hips/RightUpLeg/RightLeg/RightFoot"));
            skinBones.Add(skin.transform.Find("Hips/RightUpLeg/RightLeg/RightFoot/RightToeBase"));
            skinBones.Add(skin.transform.Find("Hips/LeftUpLeg"));
            skinBones.Add(skin.transform.Find("Hips/LeftUpLeg/LeftLeg"));
            skinBones.Add(skin.transform.Find("Hips/LeftUpLeg/LeftLeg/LeftFoot"));
            skinBones.Add(skin.transform.Find("Hips/LeftUpLeg/LeftLeg/LeftFoot/LeftToeBase"));
        }

        public override void InitOffsets()
        {
            offsets.Clear();

            // One offset per bone keeps offsets[i] paired with skinBones[i]. If skinBones is
            // empty, no offsets are added and GenderCalibration's indexing fails.
            for (int i = 0; i < skinBones.Count; i++)
            {
                offsets.Add(new Displacement());
            }
        }

        public void GenderCalibration(bool p_isWoman)
        {
            // Only indices 2, 4, 5, 6, 9 and 10 are rewritten; all other offsets keep whatever
            // they held.
            isWoman = p_isWoman;

            // In both branches the last four values at each index are identical, so only the first
            // three differ, for example index 2 gets 0.00 for a woman and -0.05 otherwise in its
            // second value.
            if (p_isWoman)
            {
                offsets[2] = new Displacement(0.0f, 0.00f, 0.0f, 0.0f, 0.7071068f, 0.0f, 0.7071068f);
                offsets[4] = new Displacement(0.0f, -0.06f, 0.0f, 0.0f, 0.7071068f, 0.0f, 0.7071068f);
                offsets[5] = new Displacement(0.0f, 0.10f, -0.10f, 0.0f, 0.7071068f, -0.7071068f, 0.0f);
                offsets[6] = new Displacement(-0.035f, 0.0f, -0.025f, 0.0f, 0.7071068f, -0.7071068f, 0.0f);
                offsets[9] = new Displacement(0.0f, 0.10f, 0.10f, 0.7071068f, 0.0f, 0.0f, 0.7071068f);
                offsets[10] = new Displacement(0.035f, 0.0f, 0.025f, 0.7071068f, 0.0f, 0.0f, 0.7071068f);
            }
            else
            {
                offsets[2] = new Displacement(0.0f, -0.05f, 0.0f, 0.0f, 0.7071068f, 0.0f, 0.7071068f);
                offsets[4] = new Displacement(0.0f, -0.03f, 0.0f, 0.0f, 0.7071068f, 0.0f, 0.7071068f);
                offsets[5] = new Displacement(0.0f, 0.10f, 0.0f, 0.0f, 0.7071068f, -0.7071068f, 0.0f);
                offsets[6] = new Displacement(0.0f, 0.0f, 0.0f, 0.0f, 0.7071068f, -0.7071068f, 0.0f);
                offsets[9] = new Displacement(0.0f, 0.10f, 0.0f, 0.7071068f, 0.0f, 0.0f, 0.7071068f);
                offsets[10] = new Displacement(0.0f, 0f, 0f, 0.7071068f, 0f, 0f, 0.7071068f);
            }

            // With the flag off, the scales are left as they are, so scales set by an earlier call
            // remain.
            if (usingManusGloves)
            {
                ManusGlovesGenderCalibration(p_isWoman);
            }
        }

        /// <summary>
        /// Adjusts the forearm and hand scales used with the Manus gloves according to the gender calibration.
        /// </summary>
        private void ManusGlovesGenderCalibration(bool p_isWoman)
        {
            // These paths match skinBones 7, 8, 11 and 12. A missing path yields null, and
            // assigning localScale then throws.
            Transform rightForrearmBone = skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm");
            Transform leftForrearmBone = skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm");

            Transform rightHand = skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand");
            Transform leftHand = skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand");

            if (p_isWoman)
            {
                rightForrearmBone.localScale = new Vector3(1.05f, 1.05f, 1.05f);
                leftForrearmBone.localScale = new Vector3(1.05f, 1.05f, 1.05f);

                // The hand is a child of the forearm, so its scale compounds: 1.05 × 1.20 = 1.26
                // relative to the upper arm.
                rightHand.localScale = new Vector3(1.20f, 1.20f, 1.20f);
                leftHand.localScale = new Vector3(1.20f, 1.20f, 1.20f);
            }
            else
            {
                // Resetting to one undoes the enlarged scales from an earlier woman calibration.
                rightForrearmBone.localScale = Vector3.one;
                leftForrearmBone.localScale = Vector3.one;

                rightHand.localScale = Vector3.one;
                leftHand.localScale = Vector3.one;
            }
        }
    }
}
