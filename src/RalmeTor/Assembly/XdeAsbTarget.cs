/*
 * Shows see-through "ghost" copies of assembly parts at the pose a placing step asks for, and
 * animates them every frame from where each part is now toward that target. UpdateVisualGuide
 * builds one ghost per eligible interest point. It copies the part's mesh hierarchy, poses the
 * copy at the joint target or at the adjusted key transform, and wraps it in centre and pivot
 * objects. It then appends one entry to six parallel lists. Update walks those lists, either
 * stepping a joint coordinate toward its target or interpolating between the part's transform and
 * a freshly fetched key transform. The Clear overloads delete matching entries at the same index
 * from every list, so the lists stay aligned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// It controls the ghost target animation according to the last instructions of a placing
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Target")]
    public class XdeAsbTarget : XdeAsbVisualGuide
    {
        /// <summary>
        /// Target color
        /// </summary>
        [Tooltip("Target color")]
        public Color color = defaultVisualGuideColor;
        
        /// <summary>
        /// Six parallel lists: index i in each one describes the same ghost, so entries are only
        /// ever added together in UpdateVisualGuide and removed together in the Clear overloads.
        /// </summary>
        private List<GameObject> ghosts = new List<GameObject>();
        private List<XdeAsbKeypoint> keypoints = new List<XdeAsbKeypoint>();
        private List<XdeAsbPart> parts = new List<XdeAsbPart>();
        private List<XdeAsbInterestPoint> interestPoints = new List<XdeAsbInterestPoint>();
        /// <summary>
        /// Time.time at which the current animation cycle of entry i began; it is reset once a
        /// cycle completes, so the animation loops.
        /// </summary>
        private List<float> starts = new List<float>();
        /// <summary>
        /// Read only in the branch where speed is not positive but angularSpeed is: true once the
        /// part is within its keypoint's distance tolerance, which starts the rotation animation.
        /// </summary>
        private List<bool> animations = new List<bool>();

        /// <summary>
        /// Minimal duration of the target animation in second
        /// </summary>
        [Tooltip("Minimal duration of the target animation in second")]
        public float durationMin = 1f;
        /// <summary>
        /// Maximal speed on the animated target in unit/s
        /// </summary>
        [Tooltip("Maximal speed on the animated target in unit/s")]
        public float speed = 0.2f;
        /// <summary>
        /// Maximal angular speed on the animated target in degree/s
        /// </summary>
        [Tooltip("Maximal angular speed on the animated target in degree/s")]
        public float angularSpeed = 180f;

        /// <summary>
        /// Every object this class creates has a name containing this text, so
        /// UpdateVisualHelperChild skips such children and never copies a ghost into another ghost.
        /// </summary>
        private const string helpObjectName = "Assembly Ghost Target";

        /// <summary>
        /// True while an Update pass is waiting for an adjusted key transform.
        /// </summary>
        private bool updating = false;

        /// <summary>
        /// Unity calls this every frame, but the method can pause at an await; the updating flag
        /// makes frames that arrive during that pause return at once, so passes never overlap.
        /// </summary>
        private async void Update()
        {
            if (updating)
            {
                return;
            }
            // Nothing is animated unless durationMin is positive and at least one of the two
            // speeds is positive.
            if (durationMin > 0)
            {
                if (speed > 0 || angularSpeed > 0)
                {
                    // Any ghost that has been deactivated is switched back on every frame.
                    foreach (GameObject ghost in ghosts)
                    {
                        if (!ghost.active)
                        {
                            ghost.SetActive(true);
                        }
                    }
                    for (int i = 0; i < ghosts.Count; i++)
                    {
                        // Joint-state keypoints are animated along the joint's own coordinate
                        // through GetJointTarget, not by interpolating transforms.
                        if (keypoints[i].validationTarget == XdeAsbKeypoint.ValidationTarget.JointState)
                        {
                            XdeUnitJointMonitor jointInterface = parts[i].XdeJointMonitor;
                            GameObject ghost = ghosts[i];
                            if (jointInterface != null && ghost != null)
                            {
                                // Only hinge, prismatic and helical joints are animated, and only
                                // when the matching speed is positive; any other joint leaves its
                                // ghost where it is.
                                XdeHingeJoint hinge = jointInterface.targetJoint as XdeHingeJoint;
                                XdePrismaticJoint prismatic = jointInterface.targetJoint as XdePrismaticJoint;
                                XdeHelicalJoint helical = jointInterface.targetJoint as XdeHelicalJoint;
                                if (hinge != null && durationMin > 0 && angularSpeed > 0)
                                {
                                    float diffRot;
                                    if (keypoints[i].jointEvaluatedMetric == XdeAsbKeypoint.JointEvaluatedMetric.Velocity)
                                    {
                                        // A velocity target has no end position, so the ghost
                                        // shows half a turn in the direction of the target
                                        // velocity's sign (Mathf.Sign treats zero as positive).
                                        diffRot = Mathf.Sign(keypoints[i].jointVelocityTarget) * 180f;
                                    }
                                    else
                                    {
                                        diffRot = keypoints[i].jointPositionTarget - (float)jointInterface.currentPosition;
                                    }
                                    // The sweep is limited to one turn either way. Example:
                                    // current 30, target 500 gives 470, clamped to 360; with
                                    // angularSpeed 180, duration = max(2, 1) = 2 s, and at 0.5 s
                                    // the fraction is 0.25, so the ghost sits at 30 + 90 = 120.
                                    diffRot = Mathf.Clamp(diffRot, -360, 360);
                                    float duration = Mathf.Max(Mathf.Abs(diffRot) / angularSpeed, durationMin);
                                    float fraction = (Time.time - starts[i]) / duration;
                                    // When a cycle ends, its start is reset to now, but this frame
                                    // still shows the end pose before the loop restarts.
                                    if (fraction > 1f)
                                    {
                                        starts[i] = Time.time;
                                        fraction = 1f;
                                    }
                                    // The offset is added to the joint's live position, so the
                                    // animation follows the real part as it moves.
                                    keypoints[i].GetJointTarget(parts[i], ghost.transform, (float)jointInterface.currentPosition + fraction * diffRot);
                                }
                                else if (prismatic != null && durationMin > 0 && speed > 0)
                                {
                                    float diffPos;
                                    if (keypoints[i].jointEvaluatedMetric == XdeAsbKeypoint.JointEvaluatedMetric.Velocity)
                                    {
                                        // A velocity target on a prismatic joint shows a 0.1-unit
                                        // move in the sign's direction; unlike rotations,
                                        // translations are not clamped.
                                        diffPos = Mathf.Sign(keypoints[i].jointVelocityTarget) * 0.1f;
                                    }
                                    else
                                    {
                                        diffPos = keypoints[i].jointPositionTarget - (float)jointInterface.currentPosition;
                                    }

                                    // Example: diffPos 0.3 with speed 0.2 gives 1.5 s, which beats
                                    // durationMin 1, so the slide lasts 1.5 s.
                                    float duration = Mathf.Max(Mathf.Abs(diffPos) / speed, durationMin);
                                    float fraction = (Time.time - starts[i]) / duration;
                                    if (fraction > 1f)
                                    {
                                        starts[i] = Time.time;
                                        fraction = 1f;
                                    }
                                    keypoints[i].GetJointTarget(parts[i], ghost.transform, (float)jointInterface.currentPosition + fraction * diffPos);
                                }
                                else if (helical != null && durationMin > 0 && angularSpeed > 0)
                                {
                                    // Helical joints are animated by their angle, in the same way
                                    // as hinges.
                                    float diffRot;
                                    if (keypoints[i].jointEvaluatedMetric == XdeAsbKeypoint.JointEvaluatedMetric.Velocity)
                                    {
                                        diffRot = Mathf.Sign(keypoints[i].jointVelocityTarget) * 180f;
                                    }
                                    else
                                    {
                                        diffRot = keypoints[i].jointPositionTarget - (float)jointInterface.currentPosition;
                                    }
                                    diffRot = Mathf.Clamp(diffRot, -360, 360);
                                    float duration = Mathf.Max(Mathf.Abs(diffRot) / angularSpeed, durationMin);
                                    float fraction = (Time.time - starts[i]) / duration;
                                    if (fraction > 1f)
                                    {
                                        starts[i] = Time.time;
                                        fraction = 1f;
                                    }
                                    keypoints[i].GetJointTarget(parts[i], ghost.transform, (float)jointInterface.currentPosition + fraction * diffRot);
                                }
                            }
                        }
                        else
                        {
                            // The ghost is captured before the await, so that afterwards the code
                            // can tell whether index i still refers to it.
                            GameObject ghost = ghosts[i];
                            Transform from = parts[i]?.transform;
                            Transform to;
                            // The flag is set before awaiting and cleared in finally, so an
                            // exception thrown by the lookup cannot leave later frames blocked
                            // forever.
                            updating = true;
                            try
                            {
                                // A new adjusted key transform is fetched on every frame because
                                // the interest point may have moved; this method destroys its
                                // GameObject after use.
                                to = await XdeAsbPlacing.GetAjustedKeyTransformAsync(interestPoints[i], keypoints[i], false, true);
                            }
                            finally
                            {
                                updating = false;
                            }
                            // The lists may have changed while waiting; the rest of this pass is
                            // then dropped.
                            if (i >= ghosts.Count || !object.ReferenceEquals(ghosts[i], ghost))
                            {
                                // The fetched transform is destroyed even when the pass is
                                // abandoned, so it is not left in the scene.
                                if (to != null)
                                {
                                    Destroy(to.gameObject);
                                }
                                break;
                            }
                            if (ghost != null && from != null && to != null)
                            {
                                // The position gap is measured between interest point and
                                // keypoint, while the rotation gap is measured against the
                                // adjusted transform.
                                float differenceOfPosition = Vector3.Distance(interestPoints[i].transform.position, keypoints[i].transform.position);
                                float differenceOfRotation = Quaternion.Angle(interestPoints[i].transform.rotation, to.rotation);
                                // With both speeds positive, the duration is the largest of the
                                // travel time, the turn time and durationMin. Example: 0.5 units
                                // at 0.2 gives 2.5 s, and 90° at 180°/s gives 0.5 s, so the
                                // duration is 2.5 s. With only speed positive, neither branch runs
                                // and the ghost does not move.
                                if (speed > 0 && angularSpeed > 0)
                                {
                                    float duration = Mathf.Max(differenceOfPosition / speed, durationMin);
                                    duration = Mathf.Max(differenceOfRotation / angularSpeed, duration);
                                    float fraction = (Time.time - starts[i]) / duration;
                                    // The frame that passes the end of a cycle leaves the ghost
                                    // unmoved and only restarts the cycle.
                                    if (fraction <= 1f)
                                    {
                                        // Interpolation starts from the part's current pose, not
                                        // from the ghost's last pose.
                                        ghost.transform.position = Vector3.Lerp(from.position, to.position, fraction);
                                        ghost.transform.rotation = Quaternion.Lerp(from.rotation, to.rotation, fraction);
                                    }
                                    else
                                    {
                                        starts[i] = Time.time;
                                    }
                                }
                                else if (speed <= 0 && angularSpeed > 0)
                                {
                                    // Without a linear speed, the ghost snaps to the target while
                                    // the part is still far away. Once the part comes within
                                    // tolerance, the flag makes the animation start only once
                                    // rather than restart every frame.
                                    if (differenceOfPosition <= keypoints[i].distanceTolerance && !animations[i])
                                    {
                                        animations[i] = true;
                                        starts[i] = Time.time;
                                    }
                                    else if (differenceOfPosition > keypoints[i].distanceTolerance)
                                    {
                                        animations[i] = false;
                                        ghost.transform.position = to.position;
                                        ghost.transform.rotation = to.rotation;
                                    }
                                    if (animations[i])
                                    {
                                        float duration = Mathf.Max(differenceOfRotation / angularSpeed, durationMin);
                                        float fraction = (Time.time - starts[i]) / duration;
                                        if (fraction <= 1f)
                                        {
                                            ghost.transform.position = Vector3.Lerp(from.position, to.position, fraction);
                                            ghost.transform.rotation = Quaternion.Lerp(from.rotation, to.rotation, fraction);
                                        }
                                        else
                                        {
                                            starts[i] = Time.time;
                                        }
                                    }
                                }
                            }
                            // The adjusted transform fetched for this frame is destroyed, so these
                            // temporary objects do not pile up from one frame to the next.
                            Destroy(to.gameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// It computes and shows the ghost target related to the last instruction of a step
        /// </summary>
        /// <param name="step">Current step</param>
        public override async void UpdateVisualGuide(XdeAsbStep step)
        {
            // Only plain placings get ghosts; an endless placing is skipped even if it also
            // matches XdeAsbPlacing.
            XdeAsbPlacing placing = step as XdeAsbPlacing;
            XdeAsbEndlessPlacing endlessPlacing = step as XdeAsbEndlessPlacing;
            if (placing != null && endlessPlacing == null)
            {
                // A completed placing leaves the existing ghosts untouched.
                if (placing.IsCompleted)
                {
                    return;
                }
                for (int i = 0; i < placing.interestPoints.Count; i++)
                {
                    XdeAsbPart part = placing.interestPoints[i]?.part;
                    // A ghost is built only when all of these hold. The part has an unused
                    // assigned keypoint. If interest points outnumber keypoints, the keypoint must
                    // point back to this interest point. The part must be unplaced, unless the
                    // step may steal used parts.
                    if (part != null && part.assignedKeypoint != null && !part.assignedKeypoint.isUsed
                        && (placing.interestPoints.Count <= placing.keypoints.Count || part.assignedKeypoint.assignedInterestPoint == placing.interestPoints[i])
                        && (!part.isPlaced || placing.stealUsedPart))
                    {
                        // Any earlier ghost of this part is removed first, so repeated calls do
                        // not stack ghosts for the same part.
                        Clear(part);

                        GameObject ghost = CopyMesh(part.transform);
                        XdeAsbInterestPoint interestPoint = placing.interestPoints[i];
                        XdeAsbKeypoint keypoint = part.assignedKeypoint;

                        // When GetJointTarget reports false, the ghost is posed from the adjusted
                        // key transform instead. The list entries are appended only after that
                        // await.
                        if (!keypoint.GetJointTarget(part, ghost.transform, keypoint.jointPositionTarget))
                        {
                            Transform trans = await XdeAsbPlacing.GetAjustedKeyTransformAsync(interestPoint, keypoint, false, true);
                            ghost.transform.position = trans.position;
                            ghost.transform.rotation = trans.rotation;
                            Destroy(trans.gameObject);
                        }

                        // The ghost has no parent yet, so setting its local scale to the part's
                        // world scale reproduces the part's size.
                        ghost.transform.localScale = part.transform.lossyScale;
                        UpdateVisualHelperChild(part.transform, ghost.transform);
                        // Visible children are copied with their local layout, while child parts
                        // are added relative to the root part.
                        AddChildrenParts(part, part, ghost.transform);

                        // When the ghost has mesh renderers, it is wrapped so it can be scaled
                        // about the centre of its visible bounds while its stored transform keeps
                        // the part's pose.
                        var renderers = ghost.GetComponentsInChildren<MeshRenderer>(false);
                        if (renderers.Length > 0)
                        {
                            // The first enabled renderer with non-zero size replaces the empty
                            // bounds, and later renderers are merged into them.
                            Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
                            foreach (var rend in renderers)
                            {
                                if (rend.enabled)
                                {
                                    if (bounds.size == Vector3.zero)
                                    {
                                        bounds = rend.bounds;
                                    }
                                    else
                                    {
                                        bounds.Encapsulate(rend.bounds);
                                    }
                                }
                            }

                            GameObject centeredObject = new GameObject("Assembly Ghost Target (Center) " + part.name);
                            centeredObject.transform.position = bounds.center;
                            // The centre object takes this component's rotation, not the part's.
                            centeredObject.transform.rotation = transform.rotation;

                            ghost.transform.parent = centeredObject.transform;
                            
                            // Because the ghost is already parented, this enlarges it by 1% about
                            // its bounds centre.
                            centeredObject.transform.localScale *= 1.01f;
                            
                            // The pivot sits exactly at the ghost's pose, so moving the pivot in
                            // Update moves the ghost as if it had not been wrapped.
                            GameObject pivotObject = new GameObject(ghost.name + " (Pivot) " + part.name);
                            pivotObject.transform.position = ghost.transform.position;
                            pivotObject.transform.rotation = ghost.transform.rotation;

                            centeredObject.transform.parent = pivotObject.transform;
                            // The pivot becomes the stored ghost, so Update moves it and Clear
                            // destroys the whole wrapped hierarchy through it.
                            ghost = pivotObject;
                        }

                        // All six lists are appended together to keep their indexes aligned.
                        starts.Add(Time.time);
                        ghosts.Add(ghost);
                        keypoints.Add(keypoint);
                        parts.Add(part);
                        interestPoints.Add(interestPoint);
                        animations.Add(false);

                        // With no duration or no linear speed, the ghost is parented to the
                        // keypoint so it follows the keypoint; Update may still move it when
                        // angularSpeed is positive.
                        if (durationMin <= 0 || speed <= 0)
                        {
                            ghost.transform.SetParent(keypoint.transform);
                        }
                    }
                    else if (part != null && (part.assignedKeypoint == null || part.assignedKeypoint.isUsed))
                    {
                        // A part whose keypoint is missing or already used loses its ghost.
                        Clear(part);
                    }
                }
            }
        }

        /// <summary>
        /// Always returns a new object; it gets a renderer using the "Ghost" resource material and
        /// the guide colour only when the reference has an enabled MeshRenderer, and otherwise it
        /// is just an empty transform holder.
        /// </summary>
        private GameObject CopyMesh(Transform reference)
        {
            GameObject ghost = new GameObject("Assembly Ghost Target " + reference.name);
            MeshRenderer rendererFrom = reference.GetComponent<MeshRenderer>();
            if (rendererFrom != null && rendererFrom.enabled)
            {
                Material ghostMaterial = Resources.Load<Material>("Ghost");

                MeshFilter meshFilter = ghost.AddComponent<MeshFilter>();
                MeshRenderer meshRenderer = ghost.AddComponent<MeshRenderer>();

                meshFilter.mesh = reference.GetComponent<MeshFilter>().mesh;
                meshRenderer.material = ghostMaterial;
                meshRenderer.material.color = color;

                // For renderers with several materials, every slot gets the ghost material so that
                // each sub-mesh is drawn.
                var materials = rendererFrom.materials;
                if (materials.Length > 1)
                {
                    Material[] materialsTmp = new Material[materials.Length];
                    for (int j = 0; j < materialsTmp.Length; j++)
                    {
                        materialsTmp[j] = ghostMaterial;
                        materialsTmp[j].color = color;
                    }
                    ghost.GetComponent<MeshRenderer>().materials = materialsTmp;
                }
            }
            return ghost;
        }

        /// <summary>
        /// Walks every descendant part recursively, but parents each copy directly under the root
        /// ghost, so poses are computed relative to the root part rather than the direct parent.
        /// </summary>
        private void AddChildrenParts(XdeAsbPart rootPart, XdeAsbPart parentPart, Transform ghostParent)
        {
            foreach (XdeAsbPart childPart in parentPart.childrenParts)
            {
                GameObject ghost = CopyMesh(childPart.transform);
                ghost.transform.SetParent(ghostParent);
                // InverseTransformPoint works in the root part's local space, so the copy lands in
                // the same relative spot under the root ghost.
                ghost.transform.localPosition = rootPart.transform.InverseTransformPoint(childPart.transform.position);
                ghost.transform.localRotation = Quaternion.Inverse(rootPart.transform.rotation) * childPart.transform.rotation;
                // Scale is the ratio of world scales, axis by axis; for example, a child of 2
                // under a root of 4 gives 0.5.
                ghost.transform.localScale = new Vector3(childPart.transform.lossyScale.x / rootPart.transform.lossyScale.x, childPart.transform.lossyScale.y / rootPart.transform.lossyScale.y, childPart.transform.lossyScale.z / rootPart.transform.lossyScale.z);
                UpdateVisualHelperChild(childPart.transform, ghost.transform);
                AddChildrenParts(rootPart, childPart, ghostParent);
            }
        }

        /// <summary>
        /// Copies only while this component is active and enabled and the source object is active,
        /// mirroring each child's local position, rotation and scale and recursing into its
        /// children.
        /// </summary>
        private void UpdateVisualHelperChild(Transform parent, Transform ghostParent)
        {
            if (isActiveAndEnabled && parent.gameObject.activeInHierarchy)
            {
                for (int i = 0; i < parent.childCount; i++)
                {
                    Transform child = parent.GetChild(i);
                    if (child.gameObject.activeInHierarchy && !child.name.Contains(helpObjectName))
                    {
                        GameObject ghost = CopyMesh(child);
                        ghost.transform.SetParent(ghostParent);
                        ghost.transform.localPosition = child.transform.localPosition;
                        ghost.transform.localRotation = child.transform.localRotation;
                        ghost.transform.localScale = child.transform.localScale;
                        UpdateVisualHelperChild(child, ghost.transform);
                    }
                }
            }
        }

        /// <summary>
        /// It clears the target animation
        /// </summary>
        /// <param name="part">Animated part</param>
        public void Clear(XdeAsbPart part)
        {
            // Iterating backwards keeps RemoveAt from skipping entries, so every entry for the
            // part is removed, not just the first.
            for (int i = parts.Count - 1; i >= 0; i--)
            {
                if (part == parts[i])
                {
                    Destroy(ghosts[i]);
                    ghosts.RemoveAt(i);
                    keypoints.RemoveAt(i);
                    parts.RemoveAt(i);
                    starts.RemoveAt(i);
                    interestPoints.RemoveAt(i);
                    animations.RemoveAt(i);
                }
            }
        }
        
        /// <summary>
        /// It clears the target animation
        /// </summary>
        /// <param name="step">Related assembly step</param>
        public override void Clear(XdeAsbStep step)
        {
            // The exact type is checked, so subclasses of XdeAsbPlacing leave their ghosts in
            // place.
            if (step.GetType() == typeof(XdeAsbPlacing))
            {
                XdeAsbPlacing pl = step as XdeAsbPlacing;
                for (int i = 0; i < pl.Parts.Count; i++)
                {
                    for (int j = parts.Count - 1; j >= 0; j--)
                    {
                        // Only entries whose keypoint belongs to this step are removed; ghosts of
                        // the same part built for other steps stay.
                        if (pl.Parts[i] == parts[j] && pl.keypoints.Contains(keypoints[j]))
                        {
                            Destroy(ghosts[j]);
                            ghosts.RemoveAt(j);
                            keypoints.RemoveAt(j);
                            parts.RemoveAt(j);
                            starts.RemoveAt(j);
                            interestPoints.RemoveAt(j);
                            animations.RemoveAt(j);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// It clears the target animations
        /// </summary>
        public override void Clear()
        {
            // Destroying each stored object also destroys its children, and then every list is
            // emptied together.
            foreach (GameObject ghost in ghosts)
            {
                Destroy(ghost);
            }
            ghosts.Clear();
            keypoints.Clear();
            parts.Clear();
            starts.Clear();
            interestPoints.Clear();
            animations.Clear();
        }
    }
}
