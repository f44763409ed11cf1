/*
 * Polls Leap Motion frames from the injected XSM client every tick and writes joint poses into
 * registered LeapMotionTransform components. Each transform is stored under a key built from
 * device id, hand side and bone, and Tick walks each hand's joints in the same key order to find
 * the matching transforms. Each tick it also rebuilds HandIds, the sides seen per device. When
 * ScanHands has flagged a device, its next successful frame fills HandParams with derived palm,
 * finger and bone dimensions. Polling is skipped while nothing is registered, and it starts only
 * once the server reports at least one device. The device list is not refreshed after that.
 */
using System;
using System.Collections.Generic;
using Zenject;

using XdeNetwork;

namespace RalmeTor.Hand.Device
{
    public class LeapMotionManager : IInitializable, ITickable
    {
        [Inject]
        XsmClient m_client;

        /// <summary>
        /// Several transforms may share one key, and all of them receive the same pose.
        /// </summary>
        Dictionary<int, List<LeapMotionTransform>> m_tranforms = new Dictionary<int, List<LeapMotionTransform>>();

        /// <summary>
        /// A single frame object is reused, filled by reference for each device on each tick.
        /// </summary>
        xde_types.leap_frame m_leap_frame = new xde_types.leap_frame();
        List<int> leap_ids = new List<int>();
        /// <summary>
        /// Once set, it stays true, so the device id list read at start is kept for the rest of the
        /// run.
        /// </summary>
        Boolean leap_started = false;

        Dictionary<int, List<xde_types.leap_hands>> handIds = new Dictionary<int, List<xde_types.leap_hands>>();
        public Dictionary<int, List<xde_types.leap_hands>> HandIds { get { return handIds; } }

        Dictionary<int, Dictionary<int, xde_types.hand.hand_parameters>> handParams = new Dictionary<int, Dictionary<int, xde_types.hand.hand_parameters>>();
        public Dictionary<int, Dictionary<int, xde_types.hand.hand_parameters>> HandParams { get { return handParams; } }

        /// <summary>
        /// One flag per device, set by ScanHands and cleared after parameters are built.
        /// </summary>
        Dictionary<int, bool> leapScan = new Dictionary<int, bool>();

        public void Initialize()
        {
        }

        public void Register(LeapMotionTransform at)
        {
            // Each device owns 2 hands of 23 slots. For deviceId 1, a handSide whose integer value
            // is 1, and boneId 3, the key is 46+23+3 = 72. Tick uses offset 23 for a left hand and
            // 0 for a right one, so handSide's integer value must match those offsets for poses to
            // arrive.
            int id = at.deviceId * 2 * 23 + (int)at.handSide * 23 + (int)at.boneId;
            if (m_tranforms.ContainsKey(id))
            {
                // Registering the same transform twice has no effect.
                if (!m_tranforms[id].Contains(at))
                    m_tranforms[id].Add(at);
            }
            else
            {
                var l = new List<LeapMotionTransform>();
                // The list starts with room for one entry and grows as more transforms share the
                // key.
                l.Capacity = 1;
                l.Add(at);
                m_tranforms.Add(id, l);
            }
        }

        public void Unregister(LeapMotionTransform at)
        {
            int id = at.deviceId * 2 * 23 + (int)at.handSide * 23 + (int)at.boneId;
            if (m_tranforms.ContainsKey(id))
            {
                m_tranforms[id].Remove(at);
                // Empty lists are removed, so the map empties once every transform unregisters,
                // and Tick then returns early.
                if (m_tranforms[id].Count == 0)
                    m_tranforms.Remove(id);
            }
        }

        public void Tick()
        {
            // With no registered transforms, neither the server nor the devices are queried.
            if (m_tranforms.Count == 0)
                return;

            // waiting for leap to start
            if (!leap_started)
            {
                // While the server is not ready, this check repeats on each tick.
                if (m_client.serverOK)
                {
                    // get leap ids
                    leap_ids = m_client.client.get_leap_ids();

                    // An empty id list keeps leap_started false, so the query is retried on the
                    // next tick. Scan flags are added only for new ids, and existing flags are
                    // kept.
                    if (leap_ids.Count > 0)
                        leap_started = true;

                    // init scanning vectors
                    for (int i = 0; i < leap_ids.Count; ++i)
                        if (!leapScan.ContainsKey(leap_ids[i]))
                            leapScan.Add(leap_ids[i], false);
                }

                // if not started returns
                if (!leap_started)
                    return;
            }

            // clear previous handids
            handIds.Clear();

            // for all leap devices
            for (int i = 0; i < leap_ids.Count; ++i)
            {
                // add empty list
                handIds.Add(leap_ids[i], new List<xde_types.leap_hands>());

                // get leap frame
                if (m_client.client.get_leap_frame(ref m_leap_frame, leap_ids[i]))
                {
                    // for each hand
                    for (int h = 0; h < m_leap_frame.hands.Count; ++h)
                    {
                        xde_types.leap_hand_data hd = m_leap_frame.hands[h];
                        // Base key for this hand: device id times 46, plus 23 for a left hand. The
                        // slots are then used in order: wrist, palm, each bone's next joint, and
                        // elbow. With 5 fingers of 4 bones, the wrist takes +0, the palm +1, the
                        // bones +2 to +21 and the elbow +22, filling all 23 slots.
                        int t = leap_ids[i] * 2 * 23 + (hd.is_left ? 23 : 0);

                        // A device whose frame read fails still gets an empty list, meaning no
                        // hands seen this tick.
                        handIds[leap_ids[i]].Add(hd.is_left ? xde_types.leap_hands.leap_lefthand : xde_types.leap_hands.leap_righthand);

                        // update transforms
                        AddLeapTransform(t++, hd.wrist_position, hd.confidence > 0.5);
                        // Confidence above 0.5 marks the pose as good; at 0.5 or below the
                        // transforms keep their old pose and only their quality flag changes.
                        AddLeapTransform(t++, hd.palm_position, hd.confidence > 0.5);
                        // for each finger
                        for (int f = 0; f < hd.fingers.Count; ++f)
                        {
                            xde_types.leap_finger_data fd = hd.fingers[f];
                            for (int b = 0; b < fd.bones.Count; ++b)
                            {
                                // Each bone's next_joint is used, so a bone slot holds the pose at
                                // the far end of that bone.
                                AddLeapTransform(t++, fd.bones[b].next_joint, hd.confidence > 0.5);
                            }
                        }
                        AddLeapTransform(t++, hd.elbow_position, hd.confidence > 0.5);
                    }

                    // update params
                    if (leapScan[leap_ids[i]])
                    {
                        // Runs only after a successful frame read; if the read fails, the flag
                        // stays set and the scan is retried on the next tick.
                        UpdateHandParameters(leap_ids[i], m_leap_frame);
                        leapScan[leap_ids[i]] = false;
                    }

                }

            }

        }

        /// <summary>
        /// Keys with no registered transform are ignored, so unused bones cost only a lookup.
        /// </summary>
        void AddLeapTransform(int id, xde.unity.math.Displacement disp, bool quality)
        {
            if (m_tranforms.ContainsKey(id))
            {
                var l = m_tranforms[id];
                // The pose is converted once per key and shared by every transform under that key.
                var new_value = xde.unity.math.YUpDirectToYUpIndirect.Convert(disp);
                for (int i = 0; i < l.Count; ++i)
                {
                    LeapMotionTransform at = l[i];
                    if (quality)
                    {
                        // Non-absolute transforms receive the pose as a local pose. Absolute ones
                        // get it composed with baseFrame's world pose, or with identity when there
                        // is no baseFrame, and applied as a world pose.
                        if (!at.absolute)
                            new_value.ToTransformLocal(at.transform);
                        else
                        {
                            xde.unity.math.Displacement frame;
                            if (at.baseFrame != null)
                                frame = xde.unity.math.Displacement.FromTransformWorld(at.baseFrame);
                            else
                                frame = xde.unity.math.Displacement.identity;
                            (frame * new_value).ToTransformWorld(at.transform);
                        }
                    }
                    // Quality is updated even when the pose is not applied, so readers can tell
                    // that the current pose is stale.
                    at.quality = quality;
                }
            }
        }

        /// <summary>
        /// The indexer adds the key if it is missing; Tick acts only on flags for ids it read at
        /// start.
        /// </summary>
        public void ScanHands(int leapId) { leapScan[leapId] = true; }
        /// <summary>
        /// Builds per-hand parameters for one device under keys 0 for right and 1 for left. Cleared
        /// first, so hands missing from this frame disappear.
        /// </summary>
        void UpdateHandParameters(int leapId, xde_types.leap_frame leapFrame)
        {
            if (!handParams.ContainsKey(leapId))
                handParams.Add(leapId, new Dictionary<int, xde_types.hand.hand_parameters>());

            handParams[leapId].Clear();

            // Because the clear happens before this check, a null frame or null hand list leaves
            // an empty entry for the device.
            if (leapFrame == null || leapFrame.hands == null)
                return;

            for (int h = 0; h < leapFrame.hands.Count; ++h)
            {
                xde_types.leap_hand_data hd = leapFrame.hands[h];
                // If a frame reports two hands of the same side, the second Add throws, since the
                // key already exists.
                int idx = hd.is_left ? 1 : 0;

                // create new structure
                handParams[leapId].Add(idx, new xde_types.hand.hand_parameters());

                // build transformation matrices
                var bx = new xde.unity.math.Displacementd(new xde.unity.math.Vector3d(0, 0, 0), xde.unity.math.Quaterniond.CastAndNormalize(UnityEngine.Quaternion.AngleAxis(90, UnityEngine.Vector3.right)));
                // A right hand gets an extra 180° turn about the forward axis, composed in front
                // of the left hand's 90° turn about right.
                if (!hd.is_left)
                {
                    bx = new xde.unity.math.Displacementd(new xde.unity.math.Vector3d(0, 0, 0), xde.unity.math.Quaterniond.CastAndNormalize(UnityEngine.Quaternion.AngleAxis(180, UnityEngine.Vector3.forward))) * bx;
                }
                // by and bz are fixed rotations that re-express palm and finger frames in the hand
                // model's axes.
                var by = new xde.unity.math.Displacementd(new xde.unity.math.Vector3d(0, 0, 0), xde.unity.math.Quaterniond.CastAndNormalize(UnityEngine.Quaternion.AngleAxis(-90, UnityEngine.Vector3.forward))) *
                            new xde.unity.math.Displacementd(new xde.unity.math.Vector3d(0, 0, 0), xde.unity.math.Quaterniond.CastAndNormalize(UnityEngine.Quaternion.AngleAxis(90, UnityEngine.Vector3.right)));
                var bz = new xde.unity.math.Displacementd(new xde.unity.math.Vector3d(0, 0, 0), xde.unity.math.Quaterniond.CastAndNormalize(UnityEngine.Quaternion.AngleAxis(90, UnityEngine.Vector3.up))) *
                            new xde.unity.math.Displacementd(new xde.unity.math.Vector3d(0, 0, 0), xde.unity.math.Quaterniond.CastAndNormalize(UnityEngine.Quaternion.AngleAxis(-90, UnityEngine.Vector3.right)));

                // convert positions
                var wrist = xde.unity.math.Displacementd.CastAndNormalize(hd.wrist_position);
                var palm = xde.unity.math.Displacementd.CastAndNormalize(hd.palm_position);

                // The palm pose is made relative to the wrist, then re-framed by bx on the left
                // and by's inverse on the right.
                var hpalm = wrist.inverse * palm;
                hpalm = bx * hpalm * by.inverse;

                handParams[leapId][idx].H_palm_root = hpalm;
                // Fingers and their bones keep the order of the frame's finger and bone lists.
                handParams[leapId][idx].fingers = new XSMList<xde_types.hand.finger_parameters>(hd.fingers.Count);
                for (int f = 0; f < hd.fingers.Count; ++f)
                {
                    // get finger data
                    xde_types.leap_finger_data fd = hd.fingers[f];

                    // The first bone's next joint anchors the finger, which requires every finger
                    // to have at least one bone.
                    var pmetacarpal = xde.unity.math.Displacementd.CastAndNormalize(fd.bones[0].next_joint);

                    // The finger anchor is expressed relative to the palm, then re-framed by by on
                    // the left and bz on the right.
                    var hfingerpalmIndex = palm.inverse * pmetacarpal;

                    hfingerpalmIndex = by * hfingerpalmIndex * bz;

                    handParams[leapId][idx].fingers[f] = new xde_types.hand.finger_parameters();
                    handParams[leapId][idx].fingers[f].H_finger_palm = hfingerpalmIndex;
                    handParams[leapId][idx].fingers[f].finger_bones = new XSMList<xde_types.hand.finger_bone_parameters>(fd.bones.Count);

                    for (int b = 0; b < fd.bones.Count; ++b)
                    {
                        xde_types.leap_bone_data bd = fd.bones[b];
                        handParams[leapId][idx].fingers[f].finger_bones[b] = new xde_types.hand.finger_bone_parameters();
                        handParams[leapId][idx].fingers[f].finger_bones[b].length = bd.length;
                        // Radius is half the reported width; a width of 0.016 gives 0.008.
                        handParams[leapId][idx].fingers[f].finger_bones[b].radius = bd.width / 2;
                    }
                }
            }
        }

    }
}
