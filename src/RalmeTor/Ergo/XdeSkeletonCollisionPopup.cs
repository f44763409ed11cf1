/*
 * Each frame, colors one raw image per body-part group on a child panel: white by default, red
 * when a monitor body whose name is in that group has at least one collider. Awake looks up the
 * panel and its images in the same index order as collisionImageIds. RefreshCollisionImages then
 * checks every monitor body against each group. Hand bone names such as "palm" appear in both hand
 * groups, so a body's parent transform decides which hand image it can affect.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// Colors body images on a UI panel red when any bone in their group has a collider.
    /// </summary>
    [AddComponentMenu("XDE/Ergo/Xde Skeleton Collision Popup")]
    public class XdeSkeletonCollisionPopup : MonoBehaviour
    {
        /// <summary>
        /// Supplies the bodies, their per-body collider lists and the two hand transforms; while it
        /// is null, no image is updated.
        /// </summary>
        public XdeSkeletonCollisionMonitor collisionMonitor;

        GameObject collisionPanel;
        /// <summary>
        /// Filled in Awake so that entry i belongs to group i of collisionImageIds.
        /// </summary>
        List<RawImage> collisionImages = new List<RawImage>();

        /// <summary>
        /// The order matches the images Image1 to Image15; index 2 is the right hand group and 5
        /// the left one.
        /// </summary>
        private List<string>[] collisionImageIds = new List<string>[]
        {

            new List<string>(){ "right_clavicular",
                                "right_arm" },
            new List<string>(){ "right_forearm" },
            new List<string>(){ "right_hand",
                                "palm",
                                "thumb_0",
                                "thumb_1",
                                "thumb_2",
                                "thumb_3",
                                "index_0",
                                "index_1",
                                "index_2",
                                "index_3",
                                "middle_0",
                                "middle_1",
                                "middle_2",
                                "middle_3",
                                "annular_0",
                                "annular_1",
                                "annular_2",
                                "annular_3",
                                "little_0",
                                "little_1",
                                "little_2",
                                "little_3" },

            new List<string>(){ "left_clavicular",
                                "left_arm" },
            new List<string>(){ "left_forearm" },
            new List<string>(){ "left_hand",
                                "palm",
                                "thumb_0",
                                "thumb_1",
                                "thumb_2",
                                "thumb_3",
                                "index_0",
                                "index_1",
                                "index_2",
                                "index_3",
                                "middle_0",
                                "middle_1",
                                "middle_2",
                                "middle_3",
                                "annular_0",
                                "annular_1",
                                "annular_2",
                                "annular_3",
                                "little_0",
                                "little_1",
                                "little_2",
                                "little_3" },

            new List<string>(){ "head", "neck" },
            new List<string>(){ "waist",
                                "lumbar_spine_5",
                                "thoracic_spine_4" },

            new List<string>(){ "right_thigh" },
            new List<string>(){ "right_leg" },
            new List<string>(){ "right_ankle", "right_toes" },

            new List<string>(){ "left_thigh" },
            new List<string>(){ "left_leg" },
            new List<string>(){ "left_ankle", "left_toes" }
        };

        /// <summary>
        /// These colors are private, so they are not serialized or shown in the Inspector.
        /// </summary>
        private Color noCollisionColor = Color.white;
        private Color collisionColor = Color.red;

        private void Awake()
        {
            // Expects a child "Collision" with Images/Image1..N; a missing one throws in Awake.
            collisionPanel = transform.Find("Collision").gameObject;
            // Group i maps to the path "Images/Image" + (i + 1), so i = 0 looks up
            // "Images/Image1".
            for (int i = 0; i < collisionImageIds.Length; i++)
            {
                collisionImages.Add(collisionPanel.transform.Find("Images/Image" + (i + 1)).GetComponent<RawImage>());
            }
        }
        private void Update()
        {
            RefreshCollisionImages();
        }

        private void RefreshCollisionImages()
        {
            // Returning before the reset below leaves the images in whatever colors they last had.
            if (collisionMonitor == null) return;
            for (int i = 0; i < collisionImageIds.Length; i++)
            {
                // Each image is reset first, so it turns red only when a body matches in the
                // current frame.
                collisionImages[i].color = noCollisionColor;
                // BodyColliders is read with the same index k, so it has to stay in step with
                // bodies.
                for (int k = 0; k < collisionMonitor.bodies.Count; k++)
                {
                    var rigidbody = collisionMonitor.bodies[k];
                    if (rigidbody == null) continue;
                    // Contains uses exact, case-sensitive string equality on the rigidbody's
                    // object name.
                    if (collisionImageIds[i].Contains(rigidbody.name))
                    {
                        // Hand colliders are only in the palm
                        if (rigidbody.transform.parent == collisionMonitor.rightHand && i != 2) continue;
                        // For example, a "thumb_0" body under leftHand also matches the names in
                        // group 2. It is skipped there, so it can only color image 5.
                        if (rigidbody.transform.parent == collisionMonitor.leftHand && i != 5) continue;

                        // Any collider recorded by the monitor for body k counts as a collision
                        // for the whole group.
                        if (collisionMonitor.BodyColliders[k].colliders.Count > 0)
                        {
                            collisionImages[i].color = collisionColor;
                            // One colliding body is enough to make the image red, so the rest of
                            // the bodies are not scanned for this group.
                            break;
                        }
                    }

                }
            }
        }
    }
}
