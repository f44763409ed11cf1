using System.Collections.Generic;
using UnityEngine;
using xde.unity.math;

namespace RalmeTor.Core
{
    /// <summary>
    /// Copies world poses of skeleton bones onto skin bones by index, with a fixed per-bone offset.
    /// </summary>
    public class XdeSkinning : MonoBehaviour
    {
        // lateUpdate false executes at the end of each update, while true executes at the end of each lateUpdate
        [Tooltip("If unchecked, UpdateSkinBones is called at each Update loop ; else it is called at each LateUpdate loop.")]
        public bool lateUpdate;
        private bool isAttached;
        // external lists that are viewable in inspector
        /// <summary>
        /// The skeleton's bones to animate with.
        /// </summary>
        public List<Transform> skeletonBones = new List<Transform>();
        /// <summary>
        /// The skin bones to animate.
        /// </summary>
        public List<Transform> skinBones = new List<Transform>();
        /// <summary>
        /// The skinning offets between the skeleton bones and their skin correspondances.
        /// </summary>
        public List<Displacement> offsets = new List<Displacement>();

        #region core methods to manage skinning

        void Start()
        {
            Attach();
        }

        /// <summary>
        /// Initializes the skinning parameters (skinBones, skeletonBones, offsets) if not-deterministic.
        /// </summary>
        public virtual void Init()
        {
            InitSkinBones();
            InitSkeletonBones();
            InitOffsets();
        }

        /// <summary>
        /// Initializes the skeletonBones list.
        /// </summary>
        public virtual void InitSkeletonBones()
        {
            skeletonBones.Clear();
        }

        /// <summary>
        /// Initializes the skinBones list.
        /// </summary>
        public virtual void InitSkinBones()
        {
            skinBones.Clear();
        }

        /// <summary>
        /// Initializes the offsets between the skeletonBones and the skinBones.
        /// </summary>
        public virtual void InitOffsets()
        {
            offsets.Clear();
            // Keeps offsets index-aligned with skinBones; unmatched entries get a default
            // Displacement so later indices stay in step.
            for (int i = 0; i < skinBones.Count; i++)
            {
                if (skinBones[i] != null && i < skeletonBones.Count && skeletonBones[i] != null)
                {
                    Displacement tr_sk = Displacement.FromTransformWorld(skinBones[i].transform);
                    Displacement tr_du = Displacement.FromTransformWorld(skeletonBones[i].transform);
                    // Offset is the skin pose in the skeleton bone frame, so skeletonPose * offset
                    // gives back the skin pose.
                    Displacement tr_dif = tr_du.inverse * tr_sk;
                    offsets.Add(tr_dif);
                }
                else
                {
                    offsets.Add(new Displacement());
                }
            }
        }

        /// <summary>
        /// Performs the skinning update from the skeletonBones to the skinBones lists.
        /// </summary>
        public virtual void UpdateSkinBones()
        {
            for (int i = 0; i < skinBones.Count; i++)
            {
                // Entries missing a skeleton bone or offset are skipped and keep their last pose.
                if (skinBones[i] != null && i < skeletonBones.Count && skeletonBones[i] != null && i < offsets.Count)
                {
                    Displacement tr = Displacement.FromTransformWorld(skeletonBones[i].transform) * offsets[i];
                    tr.ToTransformWorld(skinBones[i].transform);
                }
            }
        }

        void Update()
        {
            // Skinning runs only while attached; Start attaches it, Detach stops it without
            // clearing the lists.
            if (!isAttached)
            {
                return;
            }

            if (!lateUpdate)
            {
                UpdateSkinBones();
            }

        }
        void LateUpdate()
        {
            if (!isAttached)
            {
                return;
            }

            if (lateUpdate)
            {
                UpdateSkinBones();
            }
        }

        /// <summary>
        /// Attach the skinning. Call during Start or OnEnable.
        /// </summary>
        public void Attach()
        {
            isAttached = true;
	    }

        /// <summary>
        /// Detach the skinning.
        /// </summary>
        public void Detach()
        {
            isAttached = false;
		}
        #endregion
    }
}
