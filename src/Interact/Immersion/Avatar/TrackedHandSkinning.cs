using System.Collections.Generic;
using UnityEngine;
using xde.unity.math;

namespace Interact.Immersion.Avatar
{
    /// <summary>
    /// Drives the hand skin bones from the tracked hand bones.
    /// </summary>
    public class TrackedHandSkinning : MonoBehaviour
    {
        public bool m_shiftRotations = false;
        public List<Transform> m_trackers;
        public List<Transform> m_skinBones;

        /// <summary>
        /// Offsets to be multiplied by the skinning bones transform.
        /// </summary>
        public List<Displacement> m_offsets;

        // Update is called once per frame
        void Update()
        {
            UpdateTrackedSkinBones();
        }

        /// <summary>
        /// Updates the tracked skin bones riging the hand's bones transforms.
        /// </summary>
        private void UpdateTrackedSkinBones()
        {
            for (int i = 0; i < m_skinBones.Count; i++)
            {
                // Skips a bone that has no matching tracker or offset, so the three lists may
                // differ in length without throwing.
                if (m_skinBones[i] != null && i < m_trackers.Count && m_trackers[i] != null && i < m_offsets.Count)
                {
                    Displacement trackedBoneDisplacement = Displacement.FromTransformWorld(m_trackers[i]);

                    // On bones that are not the first of a group of four, the rotation is taken
                    // from the next tracker when the list has one.
                    if (i % 4 != 0 && m_shiftRotations && i + 1 < m_trackers.Count)
                    {
                        trackedBoneDisplacement.rotation = Displacement.FromTransformWorld(m_trackers[i + 1]).rotation;
                    }

                    // The offset is applied after the rotation shift, so it is expressed in the
                    // frame of the rotation actually used.
                    trackedBoneDisplacement *= m_offsets[i];

                    trackedBoneDisplacement.ToTransformWorld(m_skinBones[i]);
                }
            }
        }
    }
}
