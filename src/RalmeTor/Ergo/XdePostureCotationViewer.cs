/*
 * Tints a humanoid's bone meshes each frame with a color chosen by a posture score. At Start,
 * named bones under the scored posture's humanoid, plus optional finger bones, are grouped into 25
 * slots, one per score index. Update then reads each filled slot's score from cotation.scores and
 * paints every renderer in that slot with the scoreColors entry at that score value. Several bones
 * share one slot, so they always show the same color.
 */
using System.Collections.Generic;
using RalmeTor.Core;
using UnityEngine;

namespace RalmeTor.Ergo
{
    [AddComponentMenu("XDE/Ergo/Xde Posture Cotation Viewer")]
    public class XdePostureCotationViewer : MonoBehaviour
    {
        [Tooltip("Optional right hand to add colors on fingers")]
        public Transform rightHand = null;
        [Tooltip("Optional left hand to add colors on fingers")]
        public Transform leftHand = null;

        public XdeGenericPostureCotation cotation = null;

        /// <summary>
        /// Indexed by the integer value of a score, so scores must stay within 0 to 7 to match the
        /// eight entries; alpha is 0 on every entry.
        /// </summary>
        public List<Color> scoreColors = new List<Color>()
        {
            new Color(246/255.0f, 244/255.0f, 244/255.0f, 0), // TYPE0: white
            new Color(108/255.0f, 203/255.0f, 0, 0),          // TYPE1: green 1
            new Color(183/255.0f, 203/255.0f, 0, 0),          // TYPE2: green 2
            new Color(216/255.0f, 161/255.0f, 0, 0),          // TYPE3: orange
            new Color(227/255.0f, 2/255.0f, 2/255.0f, 0),     // TYPE4: red1
            new Color(227/255.0f, 2/255.0f, 2/255.0f, 0),     // TYPE5: red1
            new Color(189/255.0f, 17 /255.0f, 17/255.0f, 0),  // TYPE6: red2
            new Color(133/255.0f, 22/255.0f, 22/255.0f, 0)    // TYPE7: red3
        };

        /// <summary>
        /// The outer index is the score slot read from cotation.scores, and the inner list holds
        /// the renderers tinted by that slot; slots that no bone maps to stay empty.
        /// </summary>
        protected List<List<MeshRenderer>> skeletonBones = new List<List<MeshRenderer>>();

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so a cotation on
        /// the same object is linked by default.
        /// </summary>
        protected void Reset()
        {
            cotation = GetComponent<XdeGenericPostureCotation>();
        }
        protected void Start()
        {
            InitSkeletonBones();
        }
        void Update()
        {
            for (int i_bone = 0; i_bone < skeletonBones.Count; i_bone++)
            {
                for (int i_mesh = 0; i_mesh < skeletonBones[i_bone].Count; i_mesh++)
                {
                    if (skeletonBones[i_bone][i_mesh] != null)
                        skeletonBones[i_bone][i_mesh].material.color = scoreColors[(int)cotation.scores[i_bone]];
                }
            }
        }

        protected virtual void InitSkeletonBones()
        {
            skeletonBones.Clear();
            // Exactly 25 slots are created, so any score index from 0 to 24 can be passed to
            // AddSkeletonBoneMesh.
            for (int i = 0; i < 25; i++) skeletonBones.Add(new List<MeshRenderer>());

            // Requires cotation, its posture and that posture's humanoid to be assigned by the
            // time Start runs.
            Transform skeleton = cotation.posture.humanoid.transform;
            AddSkeletonBoneMesh(skeleton, "right_arm", 0);
            AddSkeletonBoneMesh(skeleton, "right_clavicular", 0);
            AddSkeletonBoneMesh(skeleton, "right_forearm", 1);
            AddSkeletonBoneMesh(skeleton, "right_hand", 2);

            AddSkeletonBoneMesh(skeleton, "left_arm", 8);
            AddSkeletonBoneMesh(skeleton, "left_clavicular", 8);
            AddSkeletonBoneMesh(skeleton, "left_forearm", 9);
            AddSkeletonBoneMesh(skeleton, "left_hand", 10);

            AddSkeletonBoneMesh(skeleton, "head", 16);
            AddSkeletonBoneMesh(skeleton, "neck", 16);
            AddSkeletonBoneMesh(skeleton, "waist", 17);
            AddSkeletonBoneMesh(skeleton, "lumbar_spine_5", 17);
            AddSkeletonBoneMesh(skeleton, "lumbar_spine_1", 17);
            AddSkeletonBoneMesh(skeleton, "thoracic_spine_4", 17);
            AddSkeletonBoneMesh(skeleton, "thoracic_spine_1", 17);

            AddSkeletonBoneMesh(skeleton, "right_thigh", 18);
            AddSkeletonBoneMesh(skeleton, "right_leg", 18);
            AddSkeletonBoneMesh(skeleton, "right_ankle", 18);
            AddSkeletonBoneMesh(skeleton, "right_toes", 18);

            AddSkeletonBoneMesh(skeleton, "left_thigh", 18);
            AddSkeletonBoneMesh(skeleton, "left_leg", 18);
            AddSkeletonBoneMesh(skeleton, "left_ankle", 18);
            AddSkeletonBoneMesh(skeleton, "left_toes", 18);

            // Palm and finger meshes join the same slot as the matching hand bone: 2 for the right
            // hand and 10 for the left.
            AddHandBoneMesh(rightHand, 2);
            AddHandBoneMesh(leftHand, 10);
        }
        protected void AddSkeletonBoneMesh(Transform skeleton, string boneName, int scoreType)
        {
            // Transform.Find with a plain name looks only at direct children, so each bone must
            // sit right under the given transform; a missing bone, or one without a MeshRenderer,
            // is skipped.
            var bone = skeleton.Find(boneName);
            if (bone == null) return;

            MeshRenderer mesh = bone.GetComponent<MeshRenderer>();
            if (mesh)
                skeletonBones[scoreType].Add(mesh);
        }

        protected void AddHandBoneMesh(Transform hand, int scoreType)
        {
            // A hand that is left unassigned adds nothing.
            if (hand == null) return;
            AddSkeletonBoneMesh(hand, "palm", scoreType);
            // Indices 0 to 3 give up to four segments per finger, so a hand adds up to 21 meshes
            // counting the palm.
            for (int i = 0; i <= 3; i++)
            {
                AddSkeletonBoneMesh(hand, "thumb_" + i, scoreType);
                AddSkeletonBoneMesh(hand, "index_" + i, scoreType);
                AddSkeletonBoneMesh(hand, "middle_" + i, scoreType);
                AddSkeletonBoneMesh(hand, "annular_" + i, scoreType);
                AddSkeletonBoneMesh(hand, "little_" + i, scoreType);
            }
        }
    }
}
