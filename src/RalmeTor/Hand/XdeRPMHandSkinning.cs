/*
 * Drives the bones of a humanoid avatar's hand from a simulated hand skeleton by copying world
 * poses bone by bone. When their roots are set, InitSkinBones and InitSkeletonBones each build a
 * 21-entry list by name lookup, and the two lists are paired by index: the wrist or palm first,
 * then four bones per finger from base to tip in the order thumb, index, middle, ring and little.
 * InitOffsets supplies one rotation offset per skin bone, and UpdateSkinBones composes each
 * skeleton pose with its offset and writes it to the matching skin bone. The side is taken from
 * the skeleton's XdeHandParameters.isLeft.
 */
using UnityEngine;
using xde.unity.math;
namespace RalmeTor.Hand
{
[AddComponentMenu("XDE/Hand/Xde RPM Hand Skinning")]
public class XdeRPMHandSkinning : XdeHandSkinning
{
    public Transform skin;

    public override void InitSkinBones()
    {
        // Clearing first lets this run more than once without growing the list; with no skin
        // assigned the list stays empty and UpdateSkinBones does nothing.
        skinBones.Clear();

        if (skin == null)
            return;

        // The right-hand paths are used when isLeft is false and also when no skeleton is
        // assigned.
        if (skeleton != null && skeleton.GetComponent<XdeHandParameters>().isLeft)
        {
            // Transform.Find follows the slash-separated path below skin and adds null for any
            // bone it cannot find, so a missing bone leaves an empty slot instead of shifting the
            // pairing. Slot 0 is the wrist, slots 1 to 4 the thumb from Thumb1 to Thumb4, and so
            // on in groups of four.
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand"));            
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandThumb1"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandThumb1/LeftHandThumb2"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandThumb1/LeftHandThumb2/LeftHandThumb3"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandThumb1/LeftHandThumb2/LeftHandThumb3/LeftHandThumb4"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandIndex1"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandIndex1/LeftHandIndex2"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandIndex1/LeftHandIndex2/LeftHandIndex3"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandIndex1/LeftHandIndex2/LeftHandIndex3/LeftHandIndex4"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandMiddle1"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandMiddle1/LeftHandMiddle2"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandMiddle1/LeftHandMiddle2/LeftHandMiddle3"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandMiddle1/LeftHandMiddle2/LeftHandMiddle3/LeftHandMiddle4"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandRing1"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandRing1/LeftHandRing2"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandRing1/LeftHandRing2/LeftHandRing3"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandRing1/LeftHandRing2/LeftHandRing3/LeftHandRing4"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandPinky1"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandPinky1/LeftHandPinky2"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandPinky1/LeftHandPinky2/LeftHandPinky3"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm/LeftHand/LeftHandPinky1/LeftHandPinky2/LeftHandPinky3/LeftHandPinky4"));
        }
        else
        {
            // Same slot order as the left side, so index i still pairs with skeletonBones[i].
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandThumb1"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandThumb1/RightHandThumb2"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandThumb1/RightHandThumb2/RightHandThumb3"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandThumb1/RightHandThumb2/RightHandThumb3/RightHandThumb4"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandIndex1"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandIndex1/RightHandIndex2"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandIndex1/RightHandIndex2/RightHandIndex3"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandIndex1/RightHandIndex2/RightHandIndex3/RightHandIndex4"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandMiddle1"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandMiddle1/RightHandMiddle2"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandMiddle1/RightHandMiddle2/RightHandMiddle3"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandMiddle1/RightHandMiddle2/RightHandMiddle3/RightHandMiddle4"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandRing1"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandRing1/RightHandRing2"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandRing1/RightHandRing2/RightHandRing3"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandRing1/RightHandRing2/RightHandRing3/RightHandRing4"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandPinky1"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandPinky1/RightHandPinky2"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandPinky1/RightHandPinky2/RightHandPinky3"));
            skinBones.Add(skin.transform.Find("Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm/RightHand/RightHandPinky1/RightHandPinky2/RightHandPinky3/RightHandPinky4"));
        }
    }

    public override void InitSkeletonBones()
    {
        // Cleared for the same reason as skinBones; a null skeleton leaves the list empty.
        skeletonBones.Clear();

        if (skeleton == null)
            return;
        // Names without a slash match direct children of the skeleton only. The order mirrors the
        // skin list: palm pairs with the wrist bone, thumb_0 with Thumb1, and annular with Ring.
        skeletonBones.Add(skeleton.transform.Find("palm"));
        skeletonBones.Add(skeleton.transform.Find("thumb_0"));
        skeletonBones.Add(skeleton.transform.Find("thumb_1"));
        skeletonBones.Add(skeleton.transform.Find("thumb_2"));
        skeletonBones.Add(skeleton.transform.Find("thumb_3"));
        skeletonBones.Add(skeleton.transform.Find("index_0"));
        skeletonBones.Add(skeleton.transform.Find("index_1"));
        skeletonBones.Add(skeleton.transform.Find("index_2"));
        skeletonBones.Add(skeleton.transform.Find("index_3"));
        skeletonBones.Add(skeleton.transform.Find("middle_0"));
        skeletonBones.Add(skeleton.transform.Find("middle_1"));
        skeletonBones.Add(skeleton.transform.Find("middle_2"));
        skeletonBones.Add(skeleton.transform.Find("middle_3"));
        skeletonBones.Add(skeleton.transform.Find("annular_0"));
        skeletonBones.Add(skeleton.transform.Find("annular_1"));
        skeletonBones.Add(skeleton.transform.Find("annular_2"));
        skeletonBones.Add(skeleton.transform.Find("annular_3"));
        skeletonBones.Add(skeleton.transform.Find("little_0"));
        skeletonBones.Add(skeleton.transform.Find("little_1"));
        skeletonBones.Add(skeleton.transform.Find("little_2"));
        skeletonBones.Add(skeleton.transform.Find("little_3"));
    }

    /// <summary>
    /// Rebuilds the offsets only when there are fewer than skin bones: with 21 skin bones and 21
    /// offsets nothing changes, while with 20 offsets all 21 are regenerated. Each generated offset
    /// has zero translation and the same fixed rotation.
    /// </summary>
    public override void InitOffsets()
    {
        if(offsets.Count < skinBones.Count)
        {
            offsets.Clear();
            for (int i = 0; i < skinBones.Count; i++)
            {
                offsets.Add(new Displacement(0, 0, 0, 0.5f, 0.5f, -0.5f, 0.5f));
            }
        }   
    }

    /// <summary>
    /// When true, every bone except the palm and each finger's last bone takes the rotation of the
    /// next skeleton bone instead of its own.
    /// </summary>
    public bool shiftRotations = true;
    public override void UpdateSkinBones()
    {
        // A slot is skipped when its skin bone is null or when the skeleton or offset list has no
        // usable entry at that index, so a shorter list only leaves the remaining slots untouched.
        for (int i = 0; i < skinBones.Count; i++)
        {
            if (skinBones[i] != null
                && i < skeletonBones.Count && skeletonBones[i] != null
                && i < offsets.Count)
            {
                var skeletonDisplace = Displacement.FromTransformWorld(skeletonBones[i].transform);

                // i % 4 is zero for slot 0, the palm, and for slots 4, 8, 12, 16 and 20, the last
                // bone of each finger, which keep their own rotation. Every other slot copies the
                // rotation of slot i + 1: slot 6, index_1, takes index_2's rotation. The highest
                // shifted slot is 19, so i + 1 reaches at most 20 in a 21-entry list.
                if (i % 4 != 0 && shiftRotations)
                {
                    skeletonDisplace.rotation = Displacement.FromTransformWorld(skeletonBones[i + 1].transform).rotation;
                }

                // The offset is composed after the skeleton pose, and the result is written as the
                // skin bone's world pose.
                skeletonDisplace *= offsets[i];
                skeletonDisplace.ToTransformWorld(skinBones[i].transform);
            }
        }
    }
}
}
