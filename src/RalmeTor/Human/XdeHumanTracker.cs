/*
 * Rebuilds the tracker's bone mapping for a given skeleton device type. Each entry pairs an
 * integer index from that device's skeleton enum with a text label, and the labels (Head, Waist,
 * Left ForeArm and so on) recur across devices while the indices differ. UpdateBoneMapping empties
 * the inherited boneMapping list and then replaces it with a freshly built list chosen by a switch
 * on the device type. For ART and OPENVR the choice also depends on a flag read from the concrete
 * device object, and for KINECT on the shared Kinect settings. These values are read only at call
 * time, so the method must be called again whenever the device, those flags or the settings
 * change.
 */
using System.Collections.Generic;

using UnityEngine;
using Zenject;

using xde.client.core;
using xde_types.human.device.skeleton;

namespace RalmeTor.Human
{
    /// <summary>
    /// Registers the tracker in the Unity component menu; beyond the base skeleton tracker, its
    /// only behaviour is the mapping chosen by the override below.
    /// </summary>
    [AddComponentMenu("XDE/Human/Xde Human Tracker")]
    public class XdeHumanTracker : Core.XdeSkeletonTracker {
        /// <summary>
        /// Takes the device type to map and leaves the result in boneMapping. No path leaves the
        /// list empty or unchanged, because every case and the default assign a new non-empty list.
        /// </summary>
        public override void UpdateBoneMapping(Core.XdeSkeletonDevice.SkeletonDeviceType deviceType) {
            // Clear runs on the old list before it is replaced, so boneMapping must be non-null on
            // entry. Any other holder of a reference to that old list sees it emptied rather than
            // keeping the previous mapping.
            boneMapping.Clear();
            // Case order does not affect matching. The default label appears before the OPENVR
            // case, but default is taken only for types no case names, so OPENVR still reaches its
            // own block.
            switch (deviceType) {
                // For ART, the index set depends on the concrete device's useArtHuman flag, not
                // only on the device type.
                case Core.XdeSkeletonDevice.SkeletonDeviceType.ART: {
                    // The cast gives null both when device is null and when it is some other
                    // device class. The check below treats both like an ART device with
                    // useArtHuman turned off.
                    var artDevice = device as XdeArtSkeletonDevice;
                    // Fallback path: without the ART human model the IGS index set is used. It has
                    // 14 entries, identical to the IGS case, so keep the two lists in step when
                    // editing either.
                    if (artDevice == null || !artDevice.useArtHuman) {
                        // Indices here come from the IGS enum even though the device type is ART,
                        // so each integer means an IGS bone.
                        boneMapping = new List<PairIntString>()
                        {
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_HEAD_IGS, "Head"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_RIGHT_HAND_IGS, "Right Hand"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_RIGHT_FORE_ARM_IGS, "Right ForeArm"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_RIGHT_ARM_IGS, "Right Arm"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_LEFT_HAND_IGS, "Left Hand"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_LEFT_FORE_ARM_IGS, "Left ForeArm"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_LEFT_ARM_IGS, "Left Arm"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_WAIST_IGS, "Waist"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_RIGHT_THIGH_IGS, "Right Thigh"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_RIGHT_LEG_IGS, "Right Leg"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_RIGHT_FOOT_IGS, "Right Ankle"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_LEFT_THIGH_IGS, "Left Thigh"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_LEFT_LEG_IGS, "Left Leg"),
                            new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_LEFT_FOOT_IGS, "Left Ankle")
                        };
                        // Returning here has the same effect as break, because nothing follows the
                        // switch.
                        return;
                    }

                    // ART human model: 19 entries, the fullest set, adding neck, two spine labels
                    // and both clavicles to the limbs. SPINE_4 gets the label Lumbar Spine 5 and
                    // SPINE_2 gets Thoracic Spine 4, so label numbers do not follow enum numbers.
                    boneMapping = new List<PairIntString>()
                    {
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_WAIST, "Waist"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_SPINE_4, "Lumbar Spine 5"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_SPINE_2, "Thoracic Spine 4"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_NECK, "Neck"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_HEAD, "Head"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_LEFT_CLAVICULAR, "Left Clavicular"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_LEFT_ARM, "Left Arm"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_LEFT_FORE_ARM, "Left ForeArm"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_LEFT_HAND, "Left Hand"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_RIGHT_CLAVICULAR, "Right Clavicular"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_RIGHT_ARM, "Right Arm"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_RIGHT_FORE_ARM, "Right ForeArm"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_RIGHT_HAND, "Right Hand"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_LEFT_THIGH, "Left Thigh"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_LEFT_LEG, "Left Leg"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_LEFT_FOOT, "Left Ankle"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_RIGHT_THIGH, "Right Thigh"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_RIGHT_LEG, "Right Leg"),
                        new PairIntString((int) skeleton_bone_index_art.SKELETON_BONE_RIGHT_FOOT, "Right Ankle")
                    };

                    // Leaves the switch with the 19-entry ART list in place.
                    break;
                }

                // IGS devices always get the same 14-entry set: head, waist, and on each side arm,
                // forearm, hand, thigh, leg and foot. The foot indices carry the Ankle labels.
                case Core.XdeSkeletonDevice.SkeletonDeviceType.IGS: {
                    boneMapping = new List<PairIntString>()
                    {
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_HEAD_IGS, "Head"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_RIGHT_HAND_IGS, "Right Hand"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_RIGHT_FORE_ARM_IGS, "Right ForeArm"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_RIGHT_ARM_IGS, "Right Arm"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_LEFT_HAND_IGS, "Left Hand"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_LEFT_FORE_ARM_IGS, "Left ForeArm"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_LEFT_ARM_IGS, "Left Arm"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_WAIST_IGS, "Waist"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_RIGHT_THIGH_IGS, "Right Thigh"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_RIGHT_LEG_IGS, "Right Leg"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_RIGHT_FOOT_IGS, "Right Ankle"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_LEFT_THIGH_IGS, "Left Thigh"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_LEFT_LEG_IGS, "Left Leg"),
                        new PairIntString((int) skeleton_bone_index_igs.SKELETON_BONE_LEFT_FOOT_IGS, "Left Ankle")
                    };

                    // Leaves the switch with the 14-entry IGS list.
                    break;
                }
                
                // KINECT chooses between two index enums through a global setting rather than a
                // flag on the device object.
                case Core.XdeSkeletonDevice.SkeletonDeviceType.KINECT: {
                    // The Kinect flavour is read from the shared settings on every call, so a
                    // change to kinectAzure reaches boneMapping only on the next call.
                    if (Core.XdeKinectSettings.GetKinectSettings().kinectAzure) {
                        // Azure indices: 17 entries. Shoulder, elbow and wrist joints carry the
                        // Arm, ForeArm and Hand labels; hip, knee and ankle carry Thigh, Leg and
                        // Ankle.
                        boneMapping = new List<PairIntString>() {
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_SPINEBASE, "Waist"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_SPINE, "Lumbar Spine 5"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_SPINETHORAX, "Thoracic Spine 4"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_NECK, "Neck"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_SHOULDERLEFT, "Left Arm"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_ELBOWLEFT, "Left ForeArm"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_WRISTLEFT, "Left Hand"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_SHOULDERRIGHT, "Right Arm"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_ELBOWRIGHT, "Right ForeArm"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_WRISTRIGHT, "Right Hand"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_HIPLEFT, "Left Thigh"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_KNEELEFT, "Left Leg"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_ANKLELEFT, "Left Ankle"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_HIPRIGHT, "Right Thigh"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_KNEERIGHT, "Right Leg"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_ANKLERIGHT, "Right Ankle"),
                            new PairIntString((int) skeleton_bone_index_microsoft_azure.MKINECTJOINT_HEAD, "Head")
                        };
                    } else {
                        // Non-Azure Kinect: 16 entries, the Azure set without Thoracic Spine 4. It
                        // is built from the other Kinect enum, so the same label may point at a
                        // different integer than in the Azure list.
                        boneMapping = new List<PairIntString>() {
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_SPINEBASE, "Waist"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_SPINE, "Lumbar Spine 5"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_NECK, "Neck"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_HEAD, "Head"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_SHOULDERLEFT, "Left Arm"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_ELBOWLEFT, "Left ForeArm"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_WRISTLEFT, "Left Hand"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_SHOULDERRIGHT, "Right Arm"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_ELBOWRIGHT, "Right ForeArm"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_WRISTRIGHT, "Right Hand"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_HIPLEFT, "Left Thigh"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_KNEELEFT, "Left Leg"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_ANKLELEFT, "Left Ankle"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_HIPRIGHT, "Right Thigh"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_KNEERIGHT, "Right Leg"),
                            new PairIntString((int) skeleton_bone_index_microsoft.MKINECTJOINT_ANKLERIGHT, "Right Ankle"),
                        };
                    }

                // Both Kinect branches end here, so the list chosen by the setting stays in
                // boneMapping.
                break;
                }

                // Catch-all for any type not named above, using the noitom indices: 8 entries,
                // with no upper arms, thighs or ankles. The FEET indices carry the Leg labels.
                default: {
                    boneMapping = new List<PairIntString>()
                    {
                        new PairIntString((int) skeleton_bone_index_noitom.SKELETON_BONE_HEAD_N, "Head"),
                        new PairIntString((int) skeleton_bone_index_noitom.SKELETON_BONE_RIGHT_FORE_ARM_N, "Right ForeArm"),
                        new PairIntString((int) skeleton_bone_index_noitom.SKELETON_BONE_LEFT_FORE_ARM_N, "Left ForeArm"),
                        new PairIntString((int) skeleton_bone_index_noitom.SKELETON_BONE_RIGHT_FEET_N, "Right Leg"),
                        new PairIntString((int) skeleton_bone_index_noitom.SKELETON_BONE_LEFT_FEET_N, "Left Leg"),
                        new PairIntString((int) skeleton_bone_index_noitom.SKELETON_BONE_WAIST_N, "Waist"),
                        new PairIntString((int) skeleton_bone_index_noitom.SKELETON_BONE_RIGHT_HAND_N, "Right Hand"),
                        new PairIntString((int) skeleton_bone_index_noitom.SKELETON_BONE_LEFT_HAND_N, "Left Hand"),
                    };

                    // Leaves the switch with the 8-entry noitom list.
                    break;
                }

                // OPENVR chooses between two index enums, depending on whether the device uses
                // tracker roles.
                case Core.XdeSkeletonDevice.SkeletonDeviceType.OPENVR: {

                    // As with ART, a null device or a device of another class falls into the first
                    // branch below.
                    var opevnVrDevice = device as XdeOpenVRSkeletonDevice;
                    
                    if (opevnVrDevice == null || !opevnVrDevice.useTrackerRoles) {

                        // Without tracker roles: 8 entries from the default OpenVR enum, carrying
                        // the same set of labels as the catch-all case.
                        boneMapping = new List<PairIntString>()
                        {
                            new PairIntString((int) skeleton_bone_index_openvr_default.SKELETON_BONE_HEAD_OPENVR, "Head"),
                            new PairIntString((int) skeleton_bone_index_openvr_default.SKELETON_BONE_RIGHT_HAND, "Right Hand"),
                            new PairIntString((int) skeleton_bone_index_openvr_default.SKELETON_BONE_LEFT_HAND, "Left Hand"),
                            new PairIntString((int) skeleton_bone_index_openvr_default.SKELETON_BONE_RIGHT_FORE_ARM, "Right ForeArm"),
                            new PairIntString((int) skeleton_bone_index_openvr_default.SKELETON_BONE_LEFT_FORE_ARM, "Left ForeArm"),
                            new PairIntString((int) skeleton_bone_index_openvr_default.SKELETON_BONE_RIGHT_FEET, "Right Leg"),
                            new PairIntString((int) skeleton_bone_index_openvr_default.SKELETON_BONE_LEFT_FEET, "Left Leg"),
                            new PairIntString((int) skeleton_bone_index_openvr_default.SKELETON_BONE_WAIST, "Waist"),
                        };

                        // Equivalent to break: the role-based list below is never built in this
                        // branch.
                        return;
                    }

                    // With tracker roles: 13 entries, adding both ankles, both upper arms and
                    // Thoracic Spine 4 to the default OpenVR set.
                    boneMapping = new List<PairIntString>()
                    {
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_HEAD_OPENVR, "Head"),
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_RIGHT_HAND, "Right Hand"),
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_LEFT_HAND, "Left Hand"),
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_RIGHT_FOOT, "Right Ankle"),
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_LEFT_FOOT, "Left Ankle"),
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_RIGHT_ARM, "Right Arm"),
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_LEFT_ARM, "Left Arm"),
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_RIGHT_FORE_ARM, "Right ForeArm"),
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_LEFT_FORE_ARM, "Left ForeArm"),
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_RIGHT_FEET, "Right Leg"),
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_LEFT_FEET, "Left Leg"),
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_WAIST, "Waist"),
                        new PairIntString((int) skeleton_bone_index_openvr.SKELETON_BONE_SPINE_5, "Thoracic Spine 4")
                    };
                    // Leaves the switch with the 13-entry role-based list.
                    break;
                }
            }
        }
    }
}
