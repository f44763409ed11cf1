/*
 * Snaps assembly parts onto target keypoints and completes an assembly step once enough parts are
 * placed. A part is placed when one of its interest points comes within a keypoint's distance and
 * angle tolerances, or when the part's monitored joint value meets a keypoint's comparison. Each
 * physics tick, FixedUpdate walks interestPoints, releases drifted parts on repeatable placings,
 * tries SetToNearestKeypointAsync, refreshes bindings through UpdateAssignedKeypoint and counts
 * placed parts toward Complete. A placement goes through SetAtKeypointAsync, which first writes
 * the shared part and keypoint links (reachedKeypoint, assignedKeypoint, isUsed, AssignedPlacing)
 * and then, on the primary instance under the scene lock, welds, unwelds or aligns the part to a
 * temporary pose from GetAjustedKeyTransformAsync. Placement only runs once Activate has rebuilt
 * the dynamic lists and parts, saved the per-placing snapshot that UndoAsync restores and set
 * isActive.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Xde = xde.unity;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Xde Asb Placing")]
    public class XdeAsbPlacing : XdeAsbStep
    {
        /// <summary>
        /// Chooses where the dynamic list builders look around each matched source item. Children,
        /// Parents, Siblings and Itself follow the Unity transform hierarchy. The Xde-prefixed
        /// values follow part bodies through childrenParts and GetParentBody. The keypoint builder
        /// only acts on Children, Parents, Siblings and Itself, so the Xde-prefixed values add no
        /// keypoints there.
        /// </summary>
        public enum DynamicInputSearchDirection
        {
            Children,
            Parents,
            Siblings,
            Itself,
            XdeChildren,
            XdeParents,
            XdeSiblings
        }

        /// <summary>
        /// Selects what is read from the source placing. UsedKeypoint matches its keypoints that
        /// are used and owned by it. PlacedPart matches its parts that sit on one of its own
        /// keypoints, as IsPartPlacedOnMyKeypoint decides on the source placing.
        /// </summary>
        public enum DynamicInputSource
        {
            UsedKeypoint,
            PlacedPart
        }

        /// <summary>
        /// Points whose transforms are compared with keypoints. Their part fields feed the parts
        /// list. Null entries are skipped during placement. Entries from index
        /// staticInterestPointsCount onward were appended by UpdateDynamicInterestPoints and are
        /// cut again on Deactivate.
        /// </summary>
        [FormerlySerializedAs("parts")] public List<XdeAsbInterestPoint> interestPoints = new List<XdeAsbInterestPoint>();
        /// <summary>
        /// Candidate targets. List order matters in three places: the first tolerated joint-state
        /// key wins in SetToNearestKeypointAsync, and both SolveAsync and the second pass of
        /// UpdateAssignedKeypoint take the first free eligible key. Entries from
        /// staticKeypointsCount onward are dynamic.
        /// </summary>
        public List<XdeAsbKeypoint> keypoints = new List<XdeAsbKeypoint>();
        /// <summary>
        /// Distinct parts behind interestPoints, rebuilt by UpdateParts. It drives the completion
        /// count, the grasp events, the unwelding on activation and the restore in UndoAsync.
        /// </summary>
        protected List<XdeAsbPart> parts = new List<XdeAsbPart>();
        /// <summary>
        /// On activation, the primary instance unwelds and unparents each part while the simulation
        /// is active, so parts start loose.
        /// </summary>
        public bool unweldParts = false;
        /// <summary>
        /// When set, a part is only checked and snapped while its manipulators list is non-empty.
        /// </summary>
        public bool heldParts = false;
        /// <summary>
        /// When set, a part already sitting on another placing's keypoint is still a candidate
        /// here. Activation also drops its old assignments.
        /// </summary>
        public bool stealUsedPart = true;
        /// <summary>
        /// Keeps the placing running after completion. A placed part that leaves tolerance is
        /// released through UncompletePart, and another placing taking the part frees this
        /// placing's keypoint in UnasignedPartAndKeypoint.
        /// </summary>
        public bool repeatable = false;
        /// <summary>
        /// When set, operator hands are not re-attached after a weld, and other operator
        /// manipulators holding the part's root are detached before a move.
        /// </summary>
        public bool releaseHand = false;
        /// <summary>
        /// Raised after a part is snapped within tolerance or forced by SolveAsync, after the C#
        /// KeypointReached event.
        /// </summary>
        [SerializeField] public KeypointEvent keypointReached;
        /// <summary>
        /// Raised with the keypoint a part leaves, either from drift in UncompletePart or when
        /// another placing takes a part from a repeatable placing.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("keypointFree")] public KeypointEvent keypointReleased;
        /// <summary>
        /// Raised once per tick for every grasped part while the step is not completed, so
        /// listeners are called repeatedly while the part stays held.
        /// </summary>
        [SerializeField] public GraspEvent partGrasped;

        /// <summary>
        /// Written at the end of every SetAtKeypointAsync, on all instances. Cleared by
        /// Reinitialise and UndoAsync.
        /// </summary>
        [HideInInspector]
        public XdeAsbPart lastPlacedPart;
        /// <summary>
        /// Keypoint that goes with lastPlacedPart, set and cleared at the same points.
        /// </summary>
        [HideInInspector]
        public XdeAsbKeypoint lastUsedKeypoint;
        [HideInInspector]
        public bool showDynamicOptions = false;
        [HideInInspector]
        public bool isDynamicDependency = false;

        /// <summary>
        /// Source placing for dynamic keypoints. When it is set, Activate appends keypoints found
        /// around its results, and Deactivate removes them.
        /// </summary>
        [Tooltip("Dynamic update of the keypoints according the results of another XdeAsbPlacing.")]
        public XdeAsbPlacing dynamicKeypoints;
        /// <summary>
        /// Defaults to PlacedPart, so keypoints are searched around the source's placed parts.
        /// </summary>
        public DynamicInputSource dynamicKeypointsInputSource = DynamicInputSource.PlacedPart;
        /// <summary>
        /// Substring test on GameObject names. It is case-sensitive, as string.Contains is ordinal.
        /// </summary>
        public string dynamicKeypointsFilter = "";
        public DynamicInputSearchDirection dynamicKeypointsInputSearchDirection = DynamicInputSearchDirection.Children;
        /// <summary>
        /// List size before dynamic keypoints were appended. RemoveDynamicKeypoints cuts the list
        /// back to this length.
        /// </summary>
        protected int staticKeypointsCount = 0;

        [Tooltip("Dynamic update of the interest points according the results of another XdeAsbPlacing.")]
        public XdeAsbPlacing dynamicInterestPoints;
        /// <summary>
        /// It has no initializer, so it defaults to the first enum value, UsedKeypoint, unlike the
        /// keypoint source, which defaults to PlacedPart.
        /// </summary>
        public XdeAsbPlacing.DynamicInputSource dynamicInterestPointsInputSource;
        public string dynamicInterestPointsFilter = "";
        public DynamicInputSearchDirection dynamicInterestPointsInputSearchDirection = DynamicInputSearchDirection.Children;
        /// <summary>
        /// List size before dynamic interest points were appended. RemoveDynamicInterestPoints cuts
        /// back to it.
        /// </summary>
        protected int staticInterestPointsCount = 0;


        /// <summary>
        /// The cap is applied in three places: completion in FixedUpdate, binding in
        /// UpdateAssignedKeypoint and forced placement in SolveAsync. Only positive values act as a
        /// cap, so negative values behave like 0.
        /// </summary>
        [Tooltip("Set at 0 to request the maximum number of parts to be placed according the number of available keypoints.")]
        public int nbPartToPlace = 0;
        /// <summary>
        /// Running count of parts bound to or placed on this placing's keypoints. It is compared
        /// against nbPartToPlace. A non-zero value enables the rebinding pass of
        /// UpdateAssignedKeypoint. Reinitialise and UndoAsync reset it to 0.
        /// </summary>
        protected int nbAssignedParts = 0;

        [HideInInspector]
        public bool showOptions = false;

        /// <summary>
        /// Set by UndoAsync and cleared by the next FixedUpdate. Until then, a second UndoAsync
        /// call returns at once.
        /// </summary>
        private bool undoing = false;


        /// <summary>
        /// Returns the live list, not a copy. Other placings read it when this one is their dynamic
        /// source.
        /// </summary>
        public List<XdeAsbPart> Parts
        {
            get => parts;
        }

        /// <summary>
        /// Example: interest points on parts A, A, null and B give parts [A, B]. Order follows
        /// first appearance, and null entries or null parts add nothing.
        /// </summary>
        public void UpdateParts()
        {
            parts.Clear();
            for (int i = 0; i < interestPoints.Count; i++)
            {
                if (interestPoints[i] != null)
                {
                    XdeAsbPart p = interestPoints[i].part;
                    if (p != null && !parts.Contains(p))
                    {
                        parts.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// C# counterpart of keypointReached that also passes the placing and the interest point.
        /// It is raised just before the UnityEvent.
        /// </summary>
        public delegate void KeypointReachedHandler(XdeAsbPlacing placing, XdeAsbInterestPoint intpoint, XdeAsbKeypoint keypoint);
        public event KeypointReachedHandler KeypointReached;

        #region <<<Unity API>>>

        /// <summary>
        /// Refreshes parts so Parts is usable before activation, then logs configuration warnings.
        /// </summary>
        protected void OnEnable()
        {
            UpdateParts();
            CheckSettings();
        }

        /// <summary>
        /// Because the method is async void, Unity does not wait for it. After an awaited snap, the
        /// rest of the loop and the completion count resume later, possibly after further
        /// FixedUpdate calls have started.
        /// </summary>
        protected async override void FixedUpdate()
        {
            if (UpdateForbidden)
                return;

            // An undo in progress makes the next physics tick skip all placement checks once. This
            // stops a part being restored by UndoAsync from snapping straight back onto a
            // keypoint.
            if (undoing)
            {
                undoing = false;
                return;
            }

            base.FixedUpdate();

            // A completed step stops placing parts unless it is repeatable, in which case parts
            // can still be released and placed again.
            if (isCompleted && !repeatable)
                return;

            // Placement runs only while the simulation is running and the step has been activated.
            if (simulationState == Core.SIMULATION_STATE.ACTIVE && isActive)
            {
                for (int i = 0; i < interestPoints.Count; i++)
                {
                    if (interestPoints[i] != null)
                    {
                        // The && tests bind tighter than ||, so the branch below reads (steal and
                        // not on my key) or (no steal and not on any key). Example: a part on
                        // another placing's used key is snapped again with stealUsedPart set, and
                        // left alone without it.
                        bool isPartPlacedOnMyKeypoint = IsPartPlacedOnMyKeypoint(interestPoints[i].part);
                        bool isPartPlacedOnAnyKeypoint = IsPartPlacedOnAnyKeypoint(interestPoints[i].part);

                        // A repeatable placing keeps watching its placed parts and releases the
                        // keypoint once the part drifts out of tolerance.
                        if (isPartPlacedOnMyKeypoint && repeatable)
                        {
                            // A part released here is no longer counted as placed. The completion
                            // check below then sees one fewer placed part.
                            if (!IsPartWithinKeyTolerance(interestPoints[i], interestPoints[i].part.reachedKeypoint))
                            {
                                UncompletePart(interestPoints[i]);
                            }
                        }
                        else if (stealUsedPart && !isPartPlacedOnMyKeypoint || !stealUsedPart && !isPartPlacedOnAnyKeypoint)
                        {
                            await SetToNearestKeypointAsync(interestPoints[i]);
                        }
                    }
                }
                // Bindings are refreshed after this tick's snaps, so keys just used are not handed
                // out as reservations.
                UpdateAssignedKeypoint();

                if (!isCompleted)
                {
                    // Only parts sitting on this placing's own keypoints count. A part stolen by
                    // another placing drops out of the count.
                    int nbPlacedParts = 0;
                    for (int i = 0; i < parts.Count; i++)
                    {
                        if (parts[i] != null)
                        {
                            if (partGrasped != null)
                            {
                                if (IsPartGrasped(parts[i]))
                                {
                                    partGrasped?.Invoke(parts[i]);
                                }
                            }

                            if (IsPartPlacedOnMyKeypoint(parts[i]))
                            {
                                nbPlacedParts++;
                            }
                        }
                    }

                    // With an explicit target count, completion only needs that many parts on this
                    // placing's keypoints, e.g. nbPartToPlace = 2 completes with 2 of 5 parts
                    // placed.
                    if (0 < nbPartToPlace && nbPartToPlace <= nbPlacedParts)
                    {
                        Complete();
                    }
                    else
                    {
                        // A key counts as used whatever placing owns it, since only isUsed is
                        // read.
                        int nbKeyUsed = 0;
                        for (int i = 0; i < keypoints.Count; i++)
                        {
                            if (keypoints[i] != null && keypoints[i].isUsed)
                            {
                                nbKeyUsed++;
                            }
                        }

                        // With no target count, the step completes when every part is placed, or
                        // when every keypoint is used. Example: 3 parts and 5 keypoints complete
                        // once the 3 parts sit on 3 used keys. 5 parts and 3 keypoints complete
                        // once all 3 keys are used and at least 3 parts are placed.
                        if (nbPlacedParts == parts.Count)
                        {
                            // With an empty parts list, both counts are 0 and the step completes
                            // on its first active tick.
                            if (nbPlacedParts <= nbKeyUsed)
                            {
                                Complete();
                            }
                        }
                        else if (nbKeyUsed == keypoints.Count)
                        {
                            // With an empty keypoints list, nbKeyUsed equals the count at 0, so
                            // the step also completes as soon as this branch is reached.
                            if (nbPlacedParts >= nbKeyUsed)
                            {
                                Complete();
                            }
                        }
                    }
                }
            }
        }


        #endregion

        #region <<<Methods>>>

        /// <summary>
        /// Fire-and-forget wrapper. Callers cannot await it, so use SetToNearestKeypointAsync when
        /// the placement must finish before the next step.
        /// </summary>
        public async virtual void SetToNearestKeypoint(XdeAsbInterestPoint intpoint)
        {
            await SetToNearestKeypointAsync(intpoint);
        }

        /// <summary>
        /// Only one tolerance test is made per call: either the first tolerated joint key, or the
        /// single nearest free transform key. When heldParts is false, the manipulators list is not
        /// read.
        /// </summary>
        public async virtual Task SetToNearestKeypointAsync(XdeAsbInterestPoint intpoint)
        {
            // With heldParts set, a part is only snapped while some manipulator holds it.
            // Otherwise it is snapped regardless.
            if (!heldParts || (heldParts && intpoint.part.manipulators.Count > 0))
            {
                float distance;
                // Only transform keypoints take part in the distance race. The nearest free one is
                // then tested against its tolerances, and a near but untolerated key blocks
                // farther tolerated ones this tick.
                float d = float.MaxValue;
                XdeAsbKeypoint closestKeypoint = null;
                for (int i = 0; i < keypoints.Count; i++)
                {
                    if (keypoints[i] != null && !keypoints[i].isUsed)
                    {
                        // Keys whose validation target is neither of these two values are not
                        // considered by this search.
                        if (keypoints[i].validationTarget == XdeAsbKeypoint.ValidationTarget.KeypointTransform)
                        {
                            bool discardKeypoint = false;
                            // A part cannot be welded onto a keypoint carried by one of its own
                            // descendants, since that would parent a body under its own child.
                            // Such keypoints are skipped.
                            if (keypoints[i].parent != null && keypoints[i].welding == XdeAsbKeypoint.Welding.Weld)
                            {
                                XdeAsbPart parentOfKeypoint = keypoints[i].parent.GetComponent<XdeAsbPart>();
                                if (intpoint.part.IsPartDescendants(parentOfKeypoint))
                                {
                                    discardKeypoint = true;
                                }
                            }

                            if (!discardKeypoint)
                            {
                                // Distance is measured from the interest point, not from the
                                // part's origin, so several points on one part can reach different
                                // keys.
                                distance = (intpoint.transform.position - keypoints[i].transform.position).magnitude;
                                if (distance < d)
                                {
                                    d = distance;
                                    closestKeypoint = keypoints[i];
                                }
                            }
                        }
                        else if (keypoints[i].validationTarget == XdeAsbKeypoint.ValidationTarget.JointState)
                        {
                            // Joint-state keypoints are not ranked by distance. The first
                            // tolerated one wins and ends the search, so list order decides
                            // between several matching joint keys.
                            bool isSet = await SetAtKeypointIfToleratedAsync(intpoint, keypoints[i]); // check iteratively all keypoints q to find the nearest one
                            if (isSet)
                                return;
                        }
                    }
                }

                // Example: a free key 0.05 away with distanceTolerance 0.01 beats a key 0.2 away
                // with tolerance 0.5. The near key fails its tolerance test, so nothing is placed
                // this call.
                if (closestKeypoint != null)
                {
                    await SetAtKeypointIfToleratedAsync(intpoint, closestKeypoint);
                }
            }
        }

        /// <summary>
        /// Takes the first free key in list order that tolerates the part, with no distance
        /// ranking. The part itself is passed as the interest point, so tolerance is measured at
        /// the part's own transform rather than at intpoint. The placement call is not awaited, so
        /// the loop breaks before the move finishes.
        /// </summary>
        public void SetAtFirstToleratedKeypoint(XdeAsbInterestPoint intpoint)
        {
            if (!heldParts || (heldParts && intpoint.part.manipulators.Count > 0))
            {
                for (int i = 0; i < keypoints.Count; i++)
                {
                    if (keypoints[i] != null && !keypoints[i].isUsed && IsPartWithinKeyTolerance(intpoint.part, keypoints[i]))
                    {
                        SetAtKeypointIfTolerated(intpoint.part, keypoints[i]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only if the position passes and both axis angles pass. Joint-state keys are
        /// delegated to the joint monitor test instead.
        /// </summary>
        public bool IsPartWithinKeyTolerance(XdeAsbInterestPoint intpoint, XdeAsbKeypoint keypoint)
        {
            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.JointState)
            {
                return IsPartJointWithinTolerance(intpoint, keypoint);
            }

            // else keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.KeypointTransform
            Vector3 S1;
            Vector3 K1;
            Vector3 S2;
            Vector3 K2;

            if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.ForwardAndUp)
            {
                S1 = intpoint.transform.forward;
                K1 = keypoint.transform.forward;
                S2 = intpoint.transform.up;
                K2 = keypoint.transform.up;
            }
            else if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.UpAndRight)
            {
                S1 = intpoint.transform.up;
                K1 = keypoint.transform.up;
                S2 = intpoint.transform.right;
                K2 = keypoint.transform.right;
            }
            else // RightAndForward
            {
                S1 = intpoint.transform.right;
                K1 = keypoint.transform.right;
                S2 = intpoint.transform.forward;
                K2 = keypoint.transform.forward;
            }

            // A negative distance marks "not measured". It is only compared when distanceTolerance
            // is positive, and a tolerance of 0 or less disables the position test.
            float dist = -1;
            if (keypoint.distanceTolerance > 0 && keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.KeypointTransform)
            {
                dist = Vector3.Distance(intpoint.transform.position, keypoint.transform.position);
            }

            // Vector3.Angle returns unsigned degrees from 0 to 180, so tolerances are in degrees.
            float a1 = 0;
            // An angle tolerance of 180 or more accepts any orientation, so the angle is left at 0
            // and always passes.
            if (keypoint.angleToleranceAxis1 < 180)
            {
                a1 = Vector3.Angle(S1, K1);
            }

            float a2 = 0;
            if (keypoint.angleToleranceAxis2 < 180)
            {
                a2 = Vector3.Angle(S2, K2);
            }

            // Orientation is only checked once the position passes, or when position is not
            // tested. Both axes must pass.
            if ((dist < keypoint.distanceTolerance) || (keypoint.distanceTolerance <= 0) || (keypoint.validationTarget != XdeAsbKeypoint.ValidationTarget.KeypointTransform))
            {
                bool is1OK = false;
                // The angle test is also strict. Tolerance 15 rejects exactly 15°, and a tolerance
                // of 0 or less never passes, even for perfect alignment.
                if (Mathf.Abs(a1) < keypoint.angleToleranceAxis1)
                {
                    is1OK = true;
                }
                else if (keypoint.symmetryToleranceAxis1)
                {
                    // With symmetry, a reversed axis counts too. The angle is folded to its
                    // supplement, so 170° becomes 10° and passes a 15° tolerance.
                    a1 = 180 - a1; //  89° --> 91°
                                   //  91° --> 89°
                    if (Mathf.Abs(a1) < keypoint.angleToleranceAxis1)
                    {
                        is1OK = true;
                    }
                }

                bool is2OK = false;
                if (Mathf.Abs(a2) < keypoint.angleToleranceAxis2)
                {
                    is2OK = true;
                }
                else if (keypoint.symmetryToleranceAxis2)
                {
                    a2 = 180 - a2;
                    if (Mathf.Abs(a2) < keypoint.angleToleranceAxis2)
                    {
                        is2OK = true;
                    }
                }

                if ((is1OK) && (is2OK))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares a value from the part's joint monitor with the keypoint target. The interest
        /// point's own transform plays no part here. Without a monitor, it logs a warning on every
        /// call and returns false.
        /// </summary>
        protected bool IsPartJointWithinTolerance(XdeAsbInterestPoint intpoint, XdeAsbKeypoint keypoint)
        {
            Core.Monitoring.XdeUnitJointMonitor XdeMonit = intpoint.part.XdeJointMonitor;

            if (XdeMonit != null)
            {
                float jointTestedValue = 0;
                float jointTargetValue = 0;
                float jointTolerance = 0;

                if (keypoint.jointEvaluatedMetric == XdeAsbKeypoint.JointEvaluatedMetric.Position)
                {
                    jointTestedValue = (float)XdeMonit.currentPosition;
                    jointTargetValue = keypoint.jointPositionTarget;
                    jointTolerance = keypoint.jointPositionTolerance;
                }
                else if (keypoint.jointEvaluatedMetric == XdeAsbKeypoint.JointEvaluatedMetric.Velocity)
                {
                    jointTestedValue = (float)XdeMonit.currentVelocity;
                    jointTargetValue = keypoint.jointVelocityTarget;
                    jointTolerance = keypoint.jointVelocityTolerance;
                }
                else
                {
                    jointTestedValue = (float)XdeMonit.currentPosition;
                    jointTargetValue = keypoint.jointPositionTarget;
                    jointTolerance = keypoint.jointPositionTolerance;
                }

                // Equals and NotEquals use an absolute difference. GreaterThan and LessThan widen
                // the target by the tolerance, e.g. target 1.0, tolerance 0.1: GreaterThan accepts
                // values above 0.9.
                if (keypoint.comparisonOperator == XdeAsbKeypoint.ComparisonOperator.Equal)
                {
                    // Example: position target 1.0 with tolerance 0.1, and velocity target 0 with
                    // tolerance 0.05. For PositionAndVelocity, position 1.05 with velocity 0.02
                    // passes, while velocity 0.1 fails.
                    if (Mathf.Abs(jointTestedValue - jointTargetValue) < jointTolerance)
                    {
                        if (keypoint.jointEvaluatedMetric == XdeAsbKeypoint.JointEvaluatedMetric.PositionAndVelocity)
                        {
                            if (Mathf.Abs((float)XdeMonit.currentVelocity - keypoint.jointVelocityTarget) < keypoint.jointVelocityTolerance)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                else if (keypoint.comparisonOperator == XdeAsbKeypoint.ComparisonOperator.GreaterThan)
                {
                    if (jointTestedValue + jointTolerance > jointTargetValue)
                    {
                        if (keypoint.jointEvaluatedMetric == XdeAsbKeypoint.JointEvaluatedMetric.PositionAndVelocity)
                        {
                            if ((float)XdeMonit.currentVelocity + keypoint.jointVelocityTolerance > keypoint.jointVelocityTarget)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                else if (keypoint.comparisonOperator == XdeAsbKeypoint.ComparisonOperator.LessThan)
                {
                    // LessThan mirrors GreaterThan. With target 1.0 and tolerance 0.1, any value
                    // below 1.1 passes.
                    if (jointTestedValue - jointTolerance < jointTargetValue)
                    {
                        if (keypoint.jointEvaluatedMetric == XdeAsbKeypoint.JointEvaluatedMetric.PositionAndVelocity)
                        {
                            if ((float)XdeMonit.currentVelocity - keypoint.jointVelocityTolerance < keypoint.jointVelocityTarget)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                else // NotEquals
                {
                    // NotEquals passes only outside the band. With target 1.0 and tolerance 0.1,
                    // 1.2 passes and 1.05 fails.
                    if (Mathf.Abs(jointTestedValue - jointTargetValue) > jointTolerance)
                    {
                        if (keypoint.jointEvaluatedMetric == XdeAsbKeypoint.JointEvaluatedMetric.PositionAndVelocity)
                        {
                            if (Mathf.Abs((float)XdeMonit.currentVelocity - keypoint.jointVelocityTarget) > keypoint.jointVelocityTolerance)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            else if (intpoint.part != null)
            {
                Debug.LogWarning("Position of XdeAsbPart  " + intpoint.part.name + " can't be evaluated by XdeAsbPlacing " + this.name + " because XdeUnitJointMonitor component is missing on " + intpoint.part.name + ".");
            }

            return false;
        }

        /// <summary>
        /// Fire-and-forget wrapper around the tolerance-checked placement. The result and the
        /// completion are not visible to the caller.
        /// </summary>
        protected async void SetAtKeypointIfTolerated(XdeAsbInterestPoint intpoint, XdeAsbKeypoint keypoint)
        {
            await SetAtKeypointIfToleratedAsync(intpoint, keypoint);
        }

        /// <summary>
        /// Returns true only when the part was moved and the events were raised. It returns false
        /// when the heldParts gate or the tolerance test fails.
        /// </summary>
        protected async Task<bool> SetAtKeypointIfToleratedAsync(XdeAsbInterestPoint intpoint, XdeAsbKeypoint keypoint)
        {
            if (!heldParts || (heldParts && intpoint.part.manipulators.Count > 0))
            {
                if (IsPartWithinKeyTolerance(intpoint, keypoint))
                {
                    // Update is paused while the part is moved asynchronously, so FixedUpdate does
                    // not evaluate the same part mid-move.
                    StopUpdate();
                    // force is false, so the keypoint's own position and orientation alignment
                    // settings decide how far the part is moved.
                    await SetAtKeypointAsync(intpoint, keypoint, false);
                    StartUpdate();

                    // Events fire only after the part has been moved and the keypoint bookkeeping
                    // is done.
                    KeypointReached?.Invoke(this, intpoint, keypoint);
                    keypointReached?.Invoke(keypoint);
                    return true;
                }
            }

            return false;
        }

        public async void SetAtKeypoint(XdeAsbInterestPoint intpoint, XdeAsbKeypoint keypoint, bool force = false)
        {
            await SetAtKeypointAsync(intpoint, keypoint, force);
        }

        /// <summary>
        /// No tolerance test is made here, and force only widens the alignment. The weld mode
        /// chooses one of three physics sequences. Each one runs only on the primary instance,
        /// between AcquireLock and ReleaseLock.
        /// </summary>
        public async Task SetAtKeypointAsync(XdeAsbInterestPoint intpoint, XdeAsbKeypoint keypoint, bool force = false)
        {
            // Bookkeeping is updated before any physics change, so the keypoint is marked used
            // even on non-primary instances that skip the move.
            UnasignedPartAndKeypoint(intpoint, keypoint);

            if (keypoint.welding == XdeAsbKeypoint.Welding.Weld)
            {
                if (keypoint.parent != null && !intpoint.part.IsXdeUnitJoint())
                {
                    // SetToNearestKeypointAsync already skips such keys, so this guard matters for
                    // direct callers and for SolveAsync.
                    XdeAsbPart parentOfKeypoint = keypoint.parent.GetComponent<XdeAsbPart>();
                    // This is the same self-parenting guard as in the search. Joint parts skip it
                    // because they are aligned and welded in place rather than re-parented.
                    if (intpoint.part.IsPartDescendants(parentOfKeypoint))
                    {
                        return;
                    }
                }

                // Only the primary instance changes the physics scene, under the scene lock. Other
                // instances just keep the bookkeeping.
                if (clientConfig != null && clientConfig.isPrimary) // Is Server
                {
                    await scene.AcquireLock();
                    // Hands are released before welding or moving, so a grip does not fight the
                    // new constraint.
                    await FreeOperatorHandsAsync(intpoint.part);

                    if (!intpoint.part.IsXdeUnitJoint())
                    {
                        // An already welded part is rewelded to the new parent. A free part is
                        // parented first and then welded, and the weld then takes the new parent.
                        if (await intpoint.part.IsWeldedAsync())
                        {
                            // The weld is moved to the new parent body rather than being dropped
                            // and rebuilt.
                            await intpoint.part.ReweldAsync(keypoint.parent);
                        }
                        else
                        {
                            await intpoint.part.SetParentBodyAsync(keypoint.parent);
                            await intpoint.part.WeldAsync();
                        }
                        // For weld keys, GetAjustedKeyTransformAsync builds the target frame under
                        // keypoint.parent, which matches the parent just set.
                        await SetAlignmentAsync(intpoint, keypoint, force);
                    }
                    else
                    {
                        // A joint part must be free while its joint is driven to the target, and
                        // is welded only after alignment.
                        if (await intpoint.part.IsWeldedAsync())
                        {
                            await intpoint.part.UnweldAsync();
                        }
                        await SetAlignmentAsync(intpoint, keypoint, force);
                        await intpoint.part.WeldAsync();
                    }
                    await scene.ReleaseLock();
                }
            }
            else if (keypoint.welding == XdeAsbKeypoint.Welding.Unweld)
            {
                if (clientConfig != null && clientConfig.isPrimary) // Is Server
                {
                    await scene.AcquireLock();
                    await FreeOperatorHandsAsync(intpoint.part);

                    // Re-parenting only happens for a part that was welded. A free part keeps its
                    // parent and is only aligned.
                    if (await intpoint.part.IsWeldedAsync())
                    {
                        await intpoint.part.UnweldAsync();
                        // Re-parenting uses keypoint.parent as it stands, so a key without a
                        // parent passes null.
                        await intpoint.part.SetParentBodyAsync(keypoint.parent);
                    }
                    await SetAlignmentAsync(intpoint, keypoint, force);
                    await scene.ReleaseLock();
                }
            }
            else // NoWelding
            {
                if (clientConfig != null && clientConfig.isPrimary) // Is Server
                {
                    await scene.AcquireLock();
                    await FreeOperatorHandsAsync(intpoint.part);

                    if (!intpoint.part.IsXdeUnitJoint())
                    {
                        await SetAlignmentAsync(intpoint, keypoint, force);
                    }
                    else
                    {
                        // The weld is lifted just for the alignment and put back afterwards, so an
                        // unwelded joint part stays unwelded.
                        bool wasWelded = false;
                        if (await intpoint.part.IsWeldedAsync())
                        {
                            await intpoint.part.UnweldAsync();
                            wasWelded = true;
                        }
                        await SetAlignmentAsync(intpoint, keypoint, force);
                        if (wasWelded)
                        {
                            await intpoint.part.WeldAsync();
                        }
                    }
                    await scene.ReleaseLock();
                }
            }

            // After a weld, hands still holding the part are re-attached to the new parent, unless
            // releaseHand asks to let go.
            if (keypoint.welding == XdeAsbKeypoint.Welding.Weld)
            {
                // This block sits outside the primary-instance checks, so it runs on every
                // instance.
                if (await intpoint.part.IsWeldedAsync() && intpoint.part.manipulators.Count > 0 && keypoint.parent != null)
                {
                    XdeAsbPart parentPart = keypoint.parent.GetComponent<XdeAsbPart>();
                    if (parentPart != null)
                    {
                        foreach (var m in intpoint.part.manipulators)
                        {
                            // Only XdeAsbOperatorHands are re-attached. Other manipulator types
                            // keep whatever state the weld left them in.
                            var oh = m as XdeAsbOperatorHands;
                            if (oh != null && !releaseHand)
                            {
                                await oh.AttachHandAfterWeldAsync(intpoint.part, parentPart);
                            }
                        }
                    }
                }
            }

            // These fields and updateEvent are updated even when the physics sequence above was
            // skipped on a non-primary instance.
            lastPlacedPart = intpoint.part;
            lastUsedKeypoint = keypoint;
            updateEvent?.Invoke(this);
        }

        protected async void SetAlignment(XdeAsbInterestPoint intpoint, XdeAsbKeypoint keypoint, bool force = false)
        {
            await SetAlignmentAsync(intpoint, keypoint, force);
        }

        /// <summary>
        /// Moves the part so that its interest point lands on the keypoint frame, as far as the
        /// key's alignment settings allow. With force, the move is complete.
        /// </summary>
        protected async Task SetAlignmentAsync(XdeAsbInterestPoint intpoint, XdeAsbKeypoint keypoint, bool force = false)
        {
            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.JointState)
            {
                // Joint-state keys move the joint only when alignment is requested or forced.
                // Otherwise only the bookkeeping marks the part placed.
                if ((keypoint.positionAlignment != XdeAsbKeypoint.PositionAlignment.None) || force)
                {
                    await intpoint.part.SetJointPositionAsync(keypoint.jointPositionTarget);
                }
            }
            else // TransformKeypoint or LabelKeypoint
            {
                // The adjusted frame is built even when no alignment is applied, and is destroyed
                // below in either case.
                Transform adjustedKey = await GetAjustedKeyTransformAsync(intpoint, keypoint, force, false);

                if ((keypoint.positionAlignment != XdeAsbKeypoint.PositionAlignment.None || keypoint.orientationAlignment != XdeAsbKeypoint.OrientationAlignment.None) || force)
                {
                    await intpoint.part.SetTransformAsync(adjustedKey);
                }

                // The adjusted key is a temporary GameObject made per call and must be destroyed
                // here, or one is left behind per placement.
                UnityEngine.Object.Destroy(adjustedKey.gameObject);
            }
        }

        /// <summary>
        /// Builds a new GameObject holding the world pose the part should take, and returns its
        /// transform. The caller owns it and must destroy it. In guidingMode, the full key position
        /// is copied, and symmetric axes take their flip from the part whatever symmetryAlignment
        /// says.
        /// </summary>
        static public async Task<Transform> GetAjustedKeyTransformAsync(XdeAsbInterestPoint intpoint, XdeAsbKeypoint keypoint, bool force = false, bool guidingMode = false)
        {
            XdeAsbKeypoint.PositionAlignment positionAlignment = keypoint.positionAlignment;
            XdeAsbKeypoint.OrientationAlignment orientationAlignment = keypoint.orientationAlignment;
            if (force)
            {
                // Forcing ignores the keypoint settings and snaps position and all axes.
                positionAlignment = XdeAsbKeypoint.PositionAlignment.XYZ;
                orientationAlignment = XdeAsbKeypoint.OrientationAlignment.AllAxes;
            }
            // The object is created at the scene root and only then re-parented, so its world pose
            // is set after the parent is chosen.
            GameObject adjustedKey = new GameObject("Adjusted Keypoint");
            // For a weld, the key frame is expressed under the future parent. Otherwise it is
            // expressed under the part's current parent body when welded, or in world space.
            if (keypoint.parent != null && keypoint.welding == XdeAsbKeypoint.Welding.Weld)
            {
                adjustedKey.transform.SetParent(keypoint.parent);
            }
            else
            {
                XdeAsbPart part = intpoint.part;

                // Only a non-joint part that is welded under a parent body gets its frame under
                // that body.
                if (part.XdeJointType == XdeAsbPart.JointType.NoJoint && part.GetParentBody() != null && await part.IsWeldedAsync())
                {
                    adjustedKey.transform.SetParent(part.GetParentBody());
                }
                else
                {
                    adjustedKey.transform.SetParent(null);
                }
            }

            // The start is the interest point's own position, so axes that are not aligned keep
            // their current value.
            adjustedKey.transform.position = intpoint.transform.position;

            // The key position expressed in the chosen parent's space, or in world space when
            // there is no parent. Partial position alignment copies components from it.
            Vector3 localPosition;
            if (adjustedKey.transform.parent != null)
                localPosition = adjustedKey.transform.parent.InverseTransformPoint(keypoint.transform.position);
            else
                localPosition = keypoint.transform.position;

            // Position (local)
            if (guidingMode)
            {
                adjustedKey.transform.position = keypoint.transform.position;
            }
            else
            {
                // Example with no parent and Y alignment: interest point at (2,0,3) and key at
                // (5,1,7) give (2,1,3). The default branch, which covers None, leaves the interest
                // point's position.
                switch (positionAlignment)
                {
                    case XdeAsbKeypoint.PositionAlignment.XYZ:
                        adjustedKey.transform.position = keypoint.transform.position;
                        break;
                    case XdeAsbKeypoint.PositionAlignment.X:
                        adjustedKey.transform.localPosition = new Vector3(localPosition.x, adjustedKey.transform.localPosition.y, adjustedKey.transform.localPosition.z);
                        break;
                    case XdeAsbKeypoint.PositionAlignment.Y:
                        adjustedKey.transform.localPosition = new Vector3(adjustedKey.transform.localPosition.x, localPosition.y, adjustedKey.transform.localPosition.z);
                        break;
                    case XdeAsbKeypoint.PositionAlignment.Z:
                        adjustedKey.transform.localPosition = new Vector3(adjustedKey.transform.localPosition.x, adjustedKey.transform.localPosition.y, localPosition.z);
                        break;
                    case XdeAsbKeypoint.PositionAlignment.XY:
                        adjustedKey.transform.localPosition = new Vector3(localPosition.x, localPosition.y, adjustedKey.transform.localPosition.z);
                        break;
                    case XdeAsbKeypoint.PositionAlignment.YZ:
                        adjustedKey.transform.localPosition = new Vector3(adjustedKey.transform.localPosition.x, localPosition.y, localPosition.z);
                        break;
                    case XdeAsbKeypoint.PositionAlignment.XZ:
                        adjustedKey.transform.localPosition = new Vector3(localPosition.x, adjustedKey.transform.localPosition.y, localPosition.z);
                        break;
                    default:
                        break;
                }
            }


            // Orientation
            switch (orientationAlignment)
            {
                // LookRotation builds a frame from a forward and an up vector. AllAxes copies the
                // key rotation, with optional flips taken from the part on symmetric axes.
                case XdeAsbKeypoint.OrientationAlignment.AllAxes:
                    if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.ForwardAndUp)
                    {
                        // Mathf.Sign returns 1 for 0, so a part axis perpendicular to the key axis
                        // counts as not reversed. A dot product of -1 gives -1 and flips that key
                        // axis.
                        float sign1 = 1;
                        float sign2 = 1;
                        if (keypoint.symmetryToleranceAxis1)
                        {
                            // The sign is taken from the part only when that axis is symmetric and
                            // its flip is not already fixed by symmetryAlignment, so a reversed
                            // part keeps its reversed facing.
                            if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.Axis2 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.None || guidingMode)
                            {
                                Vector3 forwardV = intpoint.transform.forward;
                                sign1 = Mathf.Sign(Vector3.Dot(keypoint.transform.forward, forwardV));
                            }
                        }

                        if (keypoint.symmetryToleranceAxis2)
                        {
                            if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.Axis1 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.None || guidingMode)
                            {
                                Vector3 upV = intpoint.transform.up;
                                sign2 = Mathf.Sign(Vector3.Dot(keypoint.transform.up, upV));
                            }
                        }
                        // Negating only forward turns the frame 180° around up. Negating both
                        // forward and up turns it 180° around right.
                        adjustedKey.transform.rotation = Quaternion.LookRotation(sign1 * keypoint.transform.forward, sign2 * keypoint.transform.up);
                    }
                    else if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.RightAndForward)
                    {
                        // Here sign1 comes from the right axis and sign2 from forward. Since right
                        // is derived from up and forward, negating up also reverses right.
                        float sign1 = 1;
                        float sign2 = 1;
                        if (keypoint.symmetryToleranceAxis1)
                        {
                            if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.Axis2 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.None || guidingMode)
                            {
                                Vector3 rightV = intpoint.transform.right;
                                sign1 = Mathf.Sign(Vector3.Dot(keypoint.transform.right, rightV));
                            }
                        }
                        if (keypoint.symmetryToleranceAxis2)
                        {
                            if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.Axis1 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.None || guidingMode)
                            {
                                Vector3 forwardV = intpoint.transform.forward;
                                sign2 = Mathf.Sign(Vector3.Dot(keypoint.transform.forward, forwardV));
                            }
                        }
                        // The signs are applied to forward and up as built for LookRotation, not
                        // to the keypoint's main axes.
                        adjustedKey.transform.rotation = Quaternion.LookRotation(sign2 * keypoint.transform.forward, sign1 * keypoint.transform.up);
                    }
                    else // MainAxis.UpAndRight
                    {
                        // Here sign1 comes from up and sign2 from right. Negating forward also
                        // reverses the derived right axis, which gives the right-axis flip.
                        float sign1 = 1;
                        float sign2 = 1;
                        if (keypoint.symmetryToleranceAxis1)
                        {
                            if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.Axis2 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.None || guidingMode)
                            {
                                Vector3 upV = intpoint.transform.up;
                                sign1 = Mathf.Sign(Vector3.Dot(keypoint.transform.up, upV));
                            }
                        }
                        if (keypoint.symmetryToleranceAxis2)
                        {
                            if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.Axis1 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.None || guidingMode)
                            {
                                Vector3 rightV = intpoint.transform.right;
                                sign2 = Mathf.Sign(Vector3.Dot(keypoint.transform.right, rightV));
                            }
                        }
                        adjustedKey.transform.rotation = Quaternion.LookRotation(sign2 * keypoint.transform.forward, sign1 * keypoint.transform.up);
                    }
                    break;
                case XdeAsbKeypoint.OrientationAlignment.Axis1:
                    // Only the key's forward is imposed. The part's up serves as the LookRotation
                    // hint, so the part keeps its roll around forward.
                    if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.ForwardAndUp)
                    {
                        if (keypoint.symmetryToleranceAxis1)
                        {
                            if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.Axis2 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.None || guidingMode)
                            {
                                Vector3 forwardV = intpoint.transform.forward;
                                Vector3 forwardKey = keypoint.transform.forward;
                                float sign = Mathf.Sign(Vector3.Dot(forwardKey, forwardV));
                                adjustedKey.transform.rotation = Quaternion.LookRotation(sign * keypoint.transform.forward, intpoint.transform.up);
                            }
                            else
                            {
                                adjustedKey.transform.rotation = Quaternion.LookRotation(keypoint.transform.forward, intpoint.transform.up);
                            }
                        }
                        else
                        {
                            adjustedKey.transform.rotation = Quaternion.LookRotation(keypoint.transform.forward, intpoint.transform.up);
                        }
                    }
                    else if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.RightAndForward)
                    {
                        // Only the main axis is aligned, so the part's frame is projected onto the
                        // plane normal to it and keeps its free rotation around it.
                        Vector3 fprojected = Vector3.ProjectOnPlane(intpoint.transform.forward, keypoint.transform.right);
                        Vector3 uprojected = Vector3.ProjectOnPlane(intpoint.transform.up, keypoint.transform.right);
                        Vector3 cprojected = Vector3.Cross(uprojected, fprojected);
                        // Projection can flip handedness, and the sign of the cross product
                        // against the main axis restores a consistent frame for LookRotation.
                        uprojected *= Mathf.Sign(Vector3.Dot(cprojected, keypoint.transform.right));

                        if (keypoint.symmetryToleranceAxis1)
                        {
                            if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.Axis2 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.None || guidingMode)
                            {
                                Vector3 rightV = intpoint.transform.right;
                                Vector3 rightKey = keypoint.transform.right;
                                float sign = Mathf.Sign(Vector3.Dot(rightKey, rightV));
                                adjustedKey.transform.rotation = Quaternion.LookRotation(fprojected, sign * uprojected);
                            }
                            else
                            {
                                adjustedKey.transform.rotation = Quaternion.LookRotation(fprojected, uprojected);
                            }
                        }
                        else
                        {
                            adjustedKey.transform.rotation = Quaternion.LookRotation(fprojected, uprojected);
                        }
                    }
                    else // MainAxis.UpAndRight
                    {
                        // The part's forward and right are projected onto the plane normal to the
                        // key's up. Their cross product is then turned to point along the key's
                        // up, so only up is aligned and the yaw around it is kept.
                        Vector3 fprojected = Vector3.ProjectOnPlane(intpoint.transform.forward, keypoint.transform.up);
                        Vector3 rprojected = Vector3.ProjectOnPlane(intpoint.transform.right, keypoint.transform.up);
                        Vector3 cprojected = Vector3.Cross(fprojected, rprojected);
                        cprojected *= Mathf.Sign(Vector3.Dot(cprojected, keypoint.transform.up));

                        if (keypoint.symmetryToleranceAxis1)
                        {
                            if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.Axis2 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.None || guidingMode)
                            {
                                Vector3 upV = intpoint.transform.up;
                                Vector3 upKey = keypoint.transform.up;
                                // A reversed part gets its up flipped back to its own side, so it
                                // stays upside down on a symmetric axis.
                                float sign = Mathf.Sign(Vector3.Dot(upV, upKey));
                                adjustedKey.transform.rotation = Quaternion.LookRotation(fprojected, sign * cprojected);
                            }
                            else
                            {
                                adjustedKey.transform.rotation = Quaternion.LookRotation(fprojected, cprojected);
                            }
                        }
                        else
                        {
                            adjustedKey.transform.rotation = Quaternion.LookRotation(fprojected, cprojected);
                        }
                    }
                    break;
                case XdeAsbKeypoint.OrientationAlignment.Axis2:
                    // Axis2 of ForwardAndUp is up, so this uses the same construction as Axis1
                    // with UpAndRight: up is aligned and the yaw around it is kept.
                    if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.ForwardAndUp)
                    {
                        Vector3 fprojected = Vector3.ProjectOnPlane(intpoint.transform.forward, keypoint.transform.up);
                        Vector3 rprojected = Vector3.ProjectOnPlane(intpoint.transform.right, keypoint.transform.up);
                        Vector3 cprojected = Vector3.Cross(fprojected, rprojected);
                        cprojected *= Mathf.Sign(Vector3.Dot(cprojected, keypoint.transform.up));

                        if (keypoint.symmetryToleranceAxis2)
                        {
                            if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.Axis1 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.None || guidingMode)
                            {
                                Vector3 upV = intpoint.transform.up;
                                Vector3 upKey = keypoint.transform.up;
                                float sign = Mathf.Sign(Vector3.Dot(upV, upKey));
                                adjustedKey.transform.rotation = Quaternion.LookRotation(fprojected, sign * cprojected);
                            }
                            else
                            {
                                adjustedKey.transform.rotation = Quaternion.LookRotation(fprojected, cprojected);
                            }
                        }
                        else
                        {
                            adjustedKey.transform.rotation = Quaternion.LookRotation(fprojected, cprojected);
                        }
                    }
                    else if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.RightAndForward)
                    {
                        // Axis2 of RightAndForward is forward, so this matches Axis1 with
                        // ForwardAndUp: the key's forward is imposed, with the part's up as the
                        // hint.
                        if (keypoint.symmetryToleranceAxis2)
                        {
                            if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.Axis1 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.None || guidingMode)
                            {
                                Vector3 fV = intpoint.transform.forward;
                                Vector3 fKey = keypoint.transform.forward;
                                float sign = Mathf.Sign(Vector3.Dot(fKey, fV));
                                adjustedKey.transform.rotation = Quaternion.LookRotation(sign * keypoint.transform.forward, intpoint.transform.up);
                            }
                            else
                            {
                                adjustedKey.transform.rotation = Quaternion.LookRotation(keypoint.transform.forward, intpoint.transform.up);
                            }
                        }
                        else
                        {
                            adjustedKey.transform.rotation = Quaternion.LookRotation(keypoint.transform.forward, intpoint.transform.up);
                        }
                    }
                    else // MainAxis.UpAndRight
                    {
                        // Axis2 of UpAndRight is right. The variable rprojected holds the part's
                        // up projected onto the plane normal to the key's right, and it is
                        // oriented so that the cross product points along the key's right.
                        Vector3 fprojected = Vector3.ProjectOnPlane(intpoint.transform.forward, keypoint.transform.right);
                        Vector3 rprojected = Vector3.ProjectOnPlane(intpoint.transform.up, keypoint.transform.right);
                        Vector3 cprojected = Vector3.Cross(rprojected, fprojected);
                        rprojected *= Mathf.Sign(Vector3.Dot(cprojected, keypoint.transform.right));

                        if (keypoint.symmetryToleranceAxis2)
                        {
                            if (keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.Axis1 || keypoint.symmetryAlignment == XdeAsbKeypoint.OrientationAlignment.None || guidingMode)
                            {
                                Vector3 rightV = intpoint.transform.right;
                                Vector3 rightKey = keypoint.transform.right;
                                float sign = Mathf.Sign(Vector3.Dot(rightV, rightKey));
                                adjustedKey.transform.rotation = Quaternion.LookRotation(fprojected, sign * rprojected);
                            }
                            else
                            {
                                adjustedKey.transform.rotation = Quaternion.LookRotation(fprojected, rprojected);
                            }
                        }
                        else
                        {
                            adjustedKey.transform.rotation = Quaternion.LookRotation(fprojected, rprojected);
                        }
                    }
                    break;
                case XdeAsbKeypoint.OrientationAlignment.None:
                    // Without orientation alignment, the current rotation of the interest point is
                    // kept.
                    adjustedKey.transform.rotation = intpoint.transform.rotation;
                    break;
            }

            // The part is moved, not the interest point, so its pose is chained as adjusted key *
            // inverse(interest point) * part. The part's offset to its interest point is kept, and
            // the interest point lands on the adjusted key. With the interest point 0.1 in front
            // of the part's origin and a key at (1,0,0) with no rotation, the part ends at
            // (0.9,0,0).
            Xde.math.Displacement adjustedTransform = Xde.math.Displacement.FromTransformWorld(adjustedKey.transform) * Xde.math.Displacement.FromTransformWorld(intpoint.transform).inverse * Xde.math.Displacement.FromTransformWorld(intpoint.part.transform);
            // The computed world pose is written back onto the temporary object, which callers
            // read and then destroy.
            adjustedTransform.ToTransformWorld(adjustedKey.transform);

            return adjustedKey.transform;
        }

        /// <summary>
        /// Only runs on the primary instance. Hands touching this placing are let go, and other
        /// operator manipulators are passed to DetachOperatorManipulatorAsync.
        /// </summary>
        protected async Task FreeOperatorHandsAsync(XdeAsbPart part)
        {
            if (clientConfig == null || !clientConfig.isPrimary) // Is Client
                return;

            //Iterative to avoid concurrency problem
            if (part != null)
            {
                // The manipulator list is copied first because detaching changes part.manipulators
                // during the loop.
                var allManip = part.manipulators.ToArray();
                foreach (var m in allManip)
                {
                    var operatorHand = m as XdeAsbOperatorHands;
                    if (operatorHand != null)
                    {
                        // Only a hand touching this placing is detached, right hand before left,
                        // one per manipulator.
                        if (operatorHand.TouchedRight != null && operatorHand.TouchedRight.GetComponent<XdeAsbStep>() == this)
                        {
                            await operatorHand.DetachRightHandAsync();
                        }
                        else if (operatorHand.TouchedLeft != null && operatorHand.TouchedLeft.GetComponent<XdeAsbStep>() == this)
                        {
                            await operatorHand.DetachLeftHandAsync();
                        }
                    }
                    else if (m is XdeAsbOperatorManipulator) // Abstract OperatorManipulator, but not operatorHand
                    {
                        // That method does nothing unless releaseHand is set, so without it these
                        // manipulators keep their hold.
                        await DetachOperatorManipulatorAsync(m as XdeAsbOperatorManipulator, part);
                    }
                }
            }
        }

        /// <summary>
        /// Each side of the manipulator is detached only if the rigid body it holds has the part's
        /// root body as its root. A side holding another assembly is left as is.
        /// </summary>
        protected async Task DetachOperatorManipulatorAsync(XdeAsbOperatorManipulator operatorManip, XdeAsbPart part)
        {
            if (releaseHand)
            {
                // Other manipulators are detached only when releaseHand is set, and only if they
                // hold the same root body as the part.
                XdeAsbPart rootPart = part.GetRoot()?.GetComponent<XdeAsbPart>();
                if (rootPart != null && operatorManip != null && rootPart.manipulators.Contains(operatorManip))
                {
                    if (operatorManip.manipulatorLeft != null && XdeAsbPart.GetRoot(operatorManip.manipulatorLeft.AttachedRigidBody) == rootPart.RigidBody)
                    {
                        await operatorManip.manipulatorLeft.DetachAsync();
                    }
                    if (operatorManip.manipulatorRight != null && XdeAsbPart.GetRoot(operatorManip.manipulatorRight.AttachedRigidBody) == rootPart.RigidBody)
                    {
                        await operatorManip.manipulatorRight.DetachAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Example: key K is bound to part A's interest point and part B arrives. A loses its
        /// assigned key, K is bound to B's point and owned by this placing, and B's old key loses
        /// its point. If B sat on a repeatable placing's key, that key is freed and that placing is
        /// uncompleted. B then records K as reached and assigned, K is used and B is placed.
        /// </summary>
        protected virtual void UnasignedPartAndKeypoint(XdeAsbInterestPoint intPoint, XdeAsbKeypoint keypoint)
        {
            // Before assignation, unassigned old ones if needs to
            if (keypoint.assignedInterestPoint != null)
            {
                keypoint.assignedInterestPoint.part.assignedKeypoint = null;
            }

            keypoint.assignedInterestPoint = intPoint;
            XdeAsbPlacing oldPlacingKeypoint = keypoint.AssignedPlacing;
            keypoint.AssignedPlacing = this;

            if (intPoint.part.assignedKeypoint != null)
            {
                intPoint.part.assignedKeypoint.assignedInterestPoint = null;
            }
            // If the part leaves a keypoint of a repeatable placing, that keypoint is freed and
            // that placing is marked uncompleted. It may place again.
            if (intPoint.part.reachedKeypoint != null && intPoint.part.reachedKeypoint.AssignedPlacing != null && intPoint.part.reachedKeypoint.AssignedPlacing.repeatable)
            {
                intPoint.part.reachedKeypoint.isUsed = false;
                XdeAsbPlacing placingOfPartKeypoint = intPoint.part.reachedKeypoint.AssignedPlacing;
                placingOfPartKeypoint.isCompleted = false;
                placingOfPartKeypoint.updateEvent?.Invoke(placingOfPartKeypoint);
                placingOfPartKeypoint.keypointReleased?.Invoke(intPoint.part.reachedKeypoint);
                placingOfPartKeypoint.uncompletedEvent?.Invoke(this);
            }

            intPoint.part.reachedKeypoint = keypoint;
            intPoint.part.assignedKeypoint = keypoint;
            keypoint.isUsed = true;
            intPoint.part.isPlaced = true;

            // The previous owner of the keypoint is told to refresh when ownership moves to this
            // placing.
            if (oldPlacingKeypoint != null && oldPlacingKeypoint != this)
            {
                oldPlacingKeypoint.updateEvent?.Invoke(oldPlacingKeypoint);
            }
            updateEvent?.Invoke(this);
        }

        /// <summary>
        /// Called from FixedUpdate only for a part on this placing's own key, so reachedKeypoint is
        /// set on entry. assignedKeypoint, and the key's owner and interest-point links, are left
        /// unchanged.
        /// </summary>
        public void UncompletePart(XdeAsbInterestPoint intPoint)
        {
            intPoint.part.isPlaced = false;
            // reachedKeypoint is cleared last because the release event still needs it.
            intPoint.part.reachedKeypoint.isUsed = false;

            isCompleted = false;

            keypointReleased?.Invoke(intPoint.part.reachedKeypoint);
            updateEvent?.Invoke(this);
            uncompletedEvent?.Invoke(this);

            intPoint.part.reachedKeypoint = null;
        }

        /// <summary>
        /// A binding reserves a keypoint for a part, which is not the same as placing it (isUsed).
        /// The first pass moves bindings of held, unplaced parts to their nearest free key. The
        /// second pass binds remaining parts to the first eligible key in list order and counts
        /// parts already placed here.
        /// </summary>
        protected virtual void UpdateAssignedKeypoint()
        {
            bool hasChanged = false;

            // After the first pass, only held, unplaced parts are re-bound to their nearest free
            // keypoint. Keypoints of another placing are taken only once it is completed.
            if (nbAssignedParts > 0) // Use previous result to reduce combinatory
            {
                int nbBindedParts = 0;
                for (int i = 0; i < interestPoints.Count; i++)
                {
                    if (interestPoints[i] != null && interestPoints[i].Part != null)
                    {
                        XdeAsbPart part = interestPoints[i].Part;
                        if (!part.isPlaced && part.manipulators.Count > 0)
                        {
                            // A part bound to a keypoint outside this placing's list is left to
                            // that keypoint's placing.
                            if (part.assignedKeypoint == null || (keypoints.Contains(part.assignedKeypoint)))
                            {
                                float minDist = float.MaxValue;
                                int closestKeypoint = -1;

                                for (int j = 0; j < keypoints.Count; j++)
                                {
                                    if (keypoints[j] != null && !keypoints[j].isUsed)
                                    {
                                        if ((keypoints[j].AssignedPlacing == null || keypoints[j].AssignedPlacing == this || keypoints[j].AssignedPlacing.isCompleted))
                                        {
                                            float dist = Vector3.Distance(keypoints[j].transform.position, interestPoints[i].transform.position);
                                            if (dist < minDist)
                                            {
                                                minDist = dist;
                                                closestKeypoint = j;
                                            }
                                        }
                                    }
                                }
                                if (closestKeypoint >= 0)
                                {
                                    // Only a binding that changes is counted. Example: two held
                                    // parts where one moves to a new nearest key give
                                    // nbBindedParts 1, which then replaces nbAssignedParts.
                                    if (keypoints[closestKeypoint].assignedInterestPoint != interestPoints[i])
                                    {
                                        if (interestPoints[i].part.assignedKeypoint != null)
                                        {
                                            interestPoints[i].part.assignedKeypoint.assignedInterestPoint = null;
                                        }
                                        interestPoints[i].part.assignedKeypoint = keypoints[closestKeypoint];
                                        keypoints[closestKeypoint].assignedInterestPoint = interestPoints[i];
                                        keypoints[closestKeypoint].AssignedPlacing = this;

                                        hasChanged = true;
                                        nbBindedParts++;
                                    }
                                }
                            }
                        }
                    }
                }

                // When bindings moved, links to parts no one holds any more are dropped, and the
                // new binding count replaces the old one.
                if (nbBindedParts > 0) // The number has diminished because old connections have been broken
                {
                    foreach (XdeAsbKeypoint key in keypoints)
                    {
                        if (!key.isUsed && key.assignedInterestPoint != null && key.assignedInterestPoint.part.manipulators.Count == 0)
                        {
                            key.assignedInterestPoint = null;
                        }
                    }
                    foreach (XdeAsbPart part in parts)
                    {
                        if (!part.isPlaced && part.assignedKeypoint != null && part.manipulators.Count == 0)
                        {
                            part.assignedKeypoint = null;
                        }
                    }
                    nbAssignedParts = nbBindedParts;
                }
            }

            // Each interest point adds at most one to nbAssignedParts per call, either for a new
            // binding or for a part already placed here.
            for (int i = 0; i < interestPoints.Count; i++)
            {
                if (interestPoints[i] != null && interestPoints[i].Part != null)
                {
                    // Assignment stops once the requested number of parts is reached. A count of 0
                    // means no limit.
                    if (0 < nbPartToPlace && nbPartToPlace <= nbAssignedParts)
                    {
                        break;
                    }

                    XdeAsbPart part = interestPoints[i].Part;
                    // A part gets a keypoint when it is unplaced and unassigned, when it sits on a
                    // used key without an assignment and stealing is on, or when its assigned key
                    // is ownerless or its owner is done. The first free eligible keypoint in list
                    // order is taken.
                    if (!part.isPlaced && part.assignedKeypoint == null || (part.reachedKeypoint != null && part.reachedKeypoint.AssignedPlacing != null && part.assignedKeypoint == null && stealUsedPart ||
                        !part.isPlaced && part.assignedKeypoint != null && part.reachedKeypoint == null && (part.assignedKeypoint.AssignedPlacing == null || part.assignedKeypoint.AssignedPlacing.isCompleted)))
                    {
                        for (int j = 0; j < keypoints.Count; j++)
                        {
                            if (keypoints[j] != null && !keypoints[j].isUsed)
                            {
                                // A free key is eligible if it is unbound, already bound to this
                                // point, ownerless, or owned by a completed placing. A key that an
                                // uncompleted placing has reserved for another interest point,
                                // including one of this placing's own interest points, is skipped.
                                if ((keypoints[j].assignedInterestPoint == null || keypoints[j].assignedInterestPoint == interestPoints[i] || keypoints[j].AssignedPlacing == null || keypoints[j].AssignedPlacing.isCompleted))
                                {
                                    interestPoints[i].part.assignedKeypoint = keypoints[j];
                                    keypoints[j].assignedInterestPoint = interestPoints[i];
                                    keypoints[j].AssignedPlacing = this;

                                    hasChanged = true;
                                    nbAssignedParts++;
                                    break;
                                }
                            }
                        }
                    }
                    else if (IsPartPlacedOnMyKeypoint(part))
                    {
                        nbAssignedParts++;
                    }
                }
            }

            if (hasChanged)
            {
                updateEvent?.Invoke(this);
            }
        }

        /// <summary>
        /// Preparation runs only for a non-delayed activation of an inactive step. base.Activate is
        /// called after all awaits finish, so it sees the prepared state. A delayed call only
        /// reaches base.Activate.
        /// </summary>
        public override async void Activate(bool delayed=false)
        {
            if (!delayed && !isActive)
            {
                // Dynamic lists are built before UpdateParts, so parts found through them are
                // included.
                UpdateDynamicInterestPoints();
                UpdateDynamicKeypoints();
                UpdateParts();

                StopUpdate(); // Pause update computing during preparing
                for (int i = 0; i < parts.Count; i++)
                {
                    if (parts[i] != null)
                    {
                        // The first branch applies when unweldParts is set and the second only
                        // when it is not.
                        if (unweldParts)
                        {
                            if (clientConfig != null && clientConfig.isPrimary) // Server
                            {
                                if (simulationState == Core.SIMULATION_STATE.ACTIVE)
                                {
                                    // Only the primary instance unwelds while running. Parts
                                    // already placed elsewhere are left alone unless stealing is
                                    // on.
                                    if (stealUsedPart || !parts[i].isPlaced)
                                    {
                                        await parts[i].UnweldAsync();
                                        await parts[i].SetParentBodyAsync(null);
                                        parts[i].isPlaced = false;
                                        if (stealUsedPart)
                                        {
                                            if (parts[i].reachedKeypoint != null)
                                                parts[i].reachedKeypoint.assignedInterestPoint = null;
                                            parts[i].reachedKeypoint = null;
                                            parts[i].assignedKeypoint = null;
                                        }
                                    }
                                }
                            }
                        }
                        else if (stealUsedPart)
                        {
                            // Without unweldParts, stealing only drops the part's reservation. The
                            // part stays where it is and keeps its reached keypoint.
                            parts[i].assignedKeypoint = null;
                        }

                        // A snapshot is stored per placing so UndoAsync can restore this exact
                        // state.
                        parts[i].SaveCurrentState(this);
                    }
                }
                // Bindings are built from the freshly prepared state before updates resume.
                UpdateAssignedKeypoint();

                // The step is marked active before update resumes, so the first tick already runs
                // placement.
                isActive = true;
                StartUpdate(); // Resume update computing after preparing
            }
            base.Activate(delayed);
        }

        /// <summary>
        /// The base class is deactivated first, then the dynamic entries are removed and their
        /// owned keypoints and parts reset.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            // Deactivation strips the dynamically added entries so the next activation rebuilds
            // them.
            RemoveDynamicInterestPoints();
            RemoveDynamicKeypoints();
        }

        /// <summary>
        /// Every keypoint in the list is reset whatever placing owns it, unlike UndoAsync. This
        /// runs before Deactivate trims the list, so dynamic keys are reset too. Part state is not
        /// touched here.
        /// </summary>
        public override void Reinitialise()
        {
            for (int i = 0; i < keypoints.Count; i++)
            {
                if (keypoints[i] != null)
                {
                    keypoints[i].isUsed = false;
                    keypoints[i].assignedInterestPoint = null;
                    keypoints[i].AssignedPlacing = null;
                }
            }
            Deactivate();
            Uncomplete();
            nbAssignedParts = 0;

            lastPlacedPart = null;
            lastUsedKeypoint = null;
        }

        /// <summary>
        /// The parts are restored to the snapshot saved in Activate under the scene lock, then only
        /// this placing's keypoints are freed. Stored counts and last-placement fields are cleared.
        /// </summary>
        public async override Task UndoAsync()
        {
            // Undo is not reentrant. The flag also makes FixedUpdate skip one tick.
            if (undoing)
                return;

            isCompleted = false;
            undoing = true;
            await scene.AcquireLock();
            foreach (XdeAsbPart part in parts)
            {
                part.isPlaced = false;
                await part.RestoreStateAsync(this);
            }
            await scene.ReleaseLock();
            for (int i =0;i < keypoints.Count;i++)
            {
                // Only keypoints owned by this placing are freed. Keypoints held by other placings
                // keep their state.
                if (keypoints[i] != null && keypoints[i].AssignedPlacing == this)
                {
                    keypoints[i].isUsed = false;
                    keypoints[i].assignedInterestPoint = null;
                    keypoints[i].AssignedPlacing = null;
                }
            }
            Uncomplete();
            nbAssignedParts = 0;

            lastPlacedPart = null;
            lastUsedKeypoint = null;
        }

        /// <summary>
        /// Forces parts onto keypoints without tolerance or distance tests, and raises the same
        /// events as a tolerated snap. It does nothing on a completed step. It does not call
        /// Complete, so completion is left to the next FixedUpdate count.
        /// </summary>
        public async override Task SolveAsync()
        {
            if (!isCompleted)
            {
                StopUpdate(); // Pause update computing during preparing
                await scene.AcquireLock();

                int nbPlaceParts = 0;
                for (int i = 0; i < interestPoints.Count; i++)
                {
                    if (interestPoints[i] != null && interestPoints[i].Part != null)
                    {
                        // The optional part count caps auto-solving the same way it caps
                        // completion.
                        if (0 < nbPartToPlace && nbPartToPlace <= nbPlaceParts)
                        {
                            break;
                        }

                        bool isPartPlacedOnMyKeypoint = IsPartPlacedOnMyKeypoint(interestPoints[i].Part);
                        bool isPartPlacedOnAnyKeypoint = IsPartPlacedOnAnyKeypoint(interestPoints[i].Part);

                        // This uses the same candidate rule as FixedUpdate. Each part is forced
                        // onto the first free keypoint, ignoring tolerances and distance.
                        if (stealUsedPart && !isPartPlacedOnMyKeypoint || !stealUsedPart && !isPartPlacedOnAnyKeypoint)
                        {
                            // The first unused key in list order is taken. Its owner is not
                            // checked, so a free key reserved by another placing can be used.
                            for (int j = 0; j < keypoints.Count; j++)
                            {
                                if (keypoints[j] != null && !keypoints[j].isUsed)
                                {
                                    await SetAtKeypointAsync(interestPoints[i], keypoints[j], true);

                                    KeypointReached?.Invoke(this, interestPoints[i], keypoints[j]);
                                    keypointReached?.Invoke(keypoints[j]);
                                    nbPlaceParts++;
                                    break;
                                }
                            }
                        }
                    }
                }
                await scene.ReleaseLock();
                StartUpdate(); // Resume update computing after preparing
            }
        }

        /// <summary>
        /// Example: part C welded under B, which is under A. If A has a manipulator, C counts as
        /// grasped. The recursion stops at a part without a parent body or at a parent body with no
        /// XdeAsbPart.
        /// </summary>
        public bool IsPartGrasped(XdeAsbPart part)
        {
            // A part counts as grasped if it or any ancestor body is held.
            if (part.manipulators.Count > 0)
            {
                return true;
            }

            Transform parentXdETransform = part.GetParentBody();
            if (parentXdETransform != null)
            {
                XdeAsbPart parentXdEPart = parentXdETransform.GetComponent<XdeAsbPart>();
                if (parentXdEPart != null)
                {
                    return IsPartGrasped(parentXdEPart);
                }
            }
            return false;
        }

        private bool IsPartPlacedOnMyKeypoint(XdeAsbPart part)
        {
            // The keypoint must be used, owned by this placing and present in its list. A part
            // placed by another placing on a shared keypoint does not count.
            if (part.reachedKeypoint != null && part.reachedKeypoint.isUsed && part.reachedKeypoint.AssignedPlacing == this && keypoints.Contains(part.reachedKeypoint))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike IsPartPlacedOnMyKeypoint, this ignores ownership, so a part on any placing's used
        /// key counts.
        /// </summary>
        private bool IsPartPlacedOnAnyKeypoint(XdeAsbPart part)
        {
            if (part.reachedKeypoint != null && part.reachedKeypoint.isUsed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keypoints with showPreview off have their preview removed, so toggling the flag and
        /// calling this again updates the scene.
        /// </summary>
        public void DisplayPartsPreview()
        {
            // Previews are only drawn in edit mode. Removal works in both modes.
            if (!Application.isPlaying)
            {
                foreach (XdeAsbKeypoint keypoint in keypoints)
                {
                    if (keypoint != null)
                    {
                        if (keypoint.showPreview)
                        {
                            keypoint.DisplayPartPreview(this);
                        }
                        else
                        {
                            keypoint.RemovePartPreview(true);
                        }
                    }
                }
            }
        }

        public void RemovePartsPreview()
        {
            foreach (XdeAsbKeypoint keypoint in keypoints)
            {
                if (keypoint != null)
                {
                    keypoint.RemovePartPreview(true);
                }
            }
        }

        /// <summary>
        /// Only logs and changes nothing. Each pair of a non-transform key and a non-part interest
        /// point logs once, so 3 such keys and 2 such points give 6 warnings per call.
        /// </summary>
        public void CheckSettings()
        {
            foreach (XdeAsbKeypoint keypoint in keypoints)
            {
                if (keypoint != null)
                {
                    if (keypoint.validationTarget != XdeAsbKeypoint.ValidationTarget.KeypointTransform)
                    {
                        foreach (XdeAsbInterestPoint intp in interestPoints)
                        {
                            // Joint-state validation is evaluated on the interest point's part, so
                            // for a non-part interest point the owning part is what gets tested.
                            if (!(intp is XdeAsbPart) && intp.part != null)
                            {
                                Debug.LogWarning("XdeAsbPlacing \"" + this.name + "\" with XdeAsbKeypoint \"" + keypoint.name + "\" set on validation target \"" + keypoint.validationTarget.ToString() + "\" only support XdeAsbPart. The XdeInterestPoint \"" + intp.name + "\" will be replaced by its related part \"" + intp.part.name + "\".");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends to keypoints the keypoints found around matching items of the source placing,
        /// skipping any already listed. Example: a placed source part with child keypoints whose
        /// names contain the filter adds each of those children once.
        /// </summary>
        protected void UpdateDynamicKeypoints()
        {
            if (dynamicKeypoints != null)
            {
                List<MonoBehaviour> keysToMatch = new List<MonoBehaviour>();
                if (dynamicKeypointsInputSource == DynamicInputSource.UsedKeypoint)
                {
                    keysToMatch.AddRange(dynamicKeypoints.keypoints);
                }
                else if (dynamicKeypointsInputSource == DynamicInputSource.PlacedPart)
                {
                    keysToMatch.AddRange(dynamicKeypoints.Parts);
                }

                // The list size is recorded before additions, so RemoveDynamicKeypoints can cut
                // everything appended after it.
                staticKeypointsCount = keypoints.Count;
                for (int i = 0; i < keysToMatch.Count; i++)
                {
                    if (keysToMatch[i] != null)
                    {
                        bool isKeyMatching = false;
                        if (dynamicKeypointsInputSource == DynamicInputSource.UsedKeypoint)
                        {
                            XdeAsbKeypoint comparedKey = keysToMatch[i] as XdeAsbKeypoint;
                            if (comparedKey != null && comparedKey.isUsed && comparedKey.AssignedPlacing == dynamicKeypoints)
                            {
                                isKeyMatching = true;
                            }
                        }
                        else if (dynamicKeypointsInputSource == DynamicInputSource.PlacedPart)
                        {
                            XdeAsbPart comparedPart = keysToMatch[i] as XdeAsbPart;
                            if (comparedPart != null && dynamicKeypoints.IsPartPlacedOnMyKeypoint(comparedPart))
                            {
                                isKeyMatching = true;
                            }
                        }

                        if (isKeyMatching)
                        {
                            // Search with filter in: Child, Parent, Siblings of the Key
                            List<XdeAsbKeypoint> foundKeypoints = new List<XdeAsbKeypoint>();
                            // GetComponentsInChildren also returns the item's own component and
                            // skips inactive objects, since includeInactive is false.
                            if (dynamicKeypointsInputSearchDirection == DynamicInputSearchDirection.Children)
                            {
                                keysToMatch[i].GetComponentsInChildren<XdeAsbKeypoint>(false, foundKeypoints);
                                foreach (XdeAsbKeypoint keypointFound in foundKeypoints)
                                {
                                    // An empty filter matches every name, since Contains("") is
                                    // true.
                                    if (keypointFound.name.Contains(dynamicKeypointsFilter) && !keypoints.Contains(keypointFound))
                                    {
                                        keypoints.Add(keypointFound);
                                    }
                                }
                            }
                            else if (dynamicKeypointsInputSearchDirection == DynamicInputSearchDirection.Parents)
                            {
                                // GetComponentsInParent also returns the item itself and skips
                                // inactive objects.
                                keysToMatch[i].GetComponentsInParent<XdeAsbKeypoint>(false, foundKeypoints);
                                foreach (XdeAsbKeypoint keypointFound in foundKeypoints)
                                {
                                    if (keypointFound.name.Contains(dynamicKeypointsFilter) && !keypoints.Contains(keypointFound))
                                    {
                                        keypoints.Add(keypointFound);
                                    }
                                }
                            }
                            else if (dynamicKeypointsInputSearchDirection == DynamicInputSearchDirection.Siblings)
                            {
                                // Siblings are searched under the matched item's transform parent,
                                // excluding the item itself.
                                foreach (Transform tsiblings in keysToMatch[i].transform.parent)
                                {
                                    if (keysToMatch[i].transform != tsiblings && tsiblings.name.Contains(dynamicKeypointsFilter))
                                    {
                                        XdeAsbKeypoint kp = tsiblings.GetComponent<XdeAsbKeypoint>();
                                        if (kp != null && !keypoints.Contains(kp))
                                        {
                                            keypoints.Add(kp);
                                        }
                                    }
                                }
                            }
                            else if (dynamicKeypointsInputSearchDirection == DynamicInputSearchDirection.Itself)
                            {
                                XdeAsbKeypoint kp = keysToMatch[i].GetComponent<XdeAsbKeypoint>();
                                if (kp != null && !keypoints.Contains(kp))
                                {
                                    keypoints.Add(kp);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only entries past staticKeypointsCount are removed. The list is cut back to its
        /// pre-activation length.
        /// </summary>
        protected void RemoveDynamicKeypoints()
        {
            if (dynamicKeypoints != null)
            {
                // Removed dynamic keypoints owned by this placing are reset first, so they do not
                // stay marked used.
                if (staticKeypointsCount < keypoints.Count)
                {
                    for (int i = staticKeypointsCount; i < keypoints.Count; i++)
                    {
                        if (keypoints[i] != null && keypoints[i].AssignedPlacing == this)
                        {
                            keypoints[i].isUsed = false;
                            keypoints[i].assignedInterestPoint = null;
                            keypoints[i].AssignedPlacing = null;
                        }
                    }
                    keypoints.RemoveRange(staticKeypointsCount, keypoints.Count - staticKeypointsCount);
                }
            }
        }

        /// <summary>
        /// Appends to interestPoints the interest points found around matching items of the source
        /// placing. The Xde-prefixed directions follow part bodies rather than transforms.
        /// </summary>
        protected void UpdateDynamicInterestPoints()
        {
            // This walks the whole part subtree recursively. The filter decides which parts are
            // added, not which ones are descended into.
            void SearchChildren(XdeAsbPart localPart)
            {
                foreach (XdeAsbPart childPart in localPart.childrenParts)
                {
                    if (childPart != null)
                    {
                        if (childPart.name.Contains(dynamicInterestPointsFilter) && !interestPoints.Contains(childPart))
                        {
                            interestPoints.Add(childPart);
                        }
                        SearchChildren(childPart);
                    }
                }
            }

            if (dynamicInterestPoints != null)
            {
                List<MonoBehaviour> inputToMatch = new List<MonoBehaviour>();
                if (dynamicInterestPointsInputSource == DynamicInputSource.UsedKeypoint)
                {
                    inputToMatch.AddRange(dynamicInterestPoints.keypoints);
                }
                else
                {
                    inputToMatch.AddRange(dynamicInterestPoints.Parts);
                }

                staticInterestPointsCount = interestPoints.Count;
                for (int i = 0; i < inputToMatch.Count; i++)
                {
                    if (inputToMatch[i] != null)
                    {
                        bool isInputMatching = false;
                        if (dynamicInterestPointsInputSource == DynamicInputSource.UsedKeypoint)
                        {
                            XdeAsbKeypoint comparedKey = inputToMatch[i] as XdeAsbKeypoint;
                            if (comparedKey != null && comparedKey.isUsed && comparedKey.AssignedPlacing == dynamicInterestPoints)
                            {
                                isInputMatching = true;
                            }
                        }
                        else if (dynamicInterestPointsInputSource == DynamicInputSource.PlacedPart)
                        {
                            XdeAsbPart comparedPart = inputToMatch[i] as XdeAsbPart;
                            if (comparedPart != null && dynamicInterestPoints.IsPartPlacedOnMyKeypoint(comparedPart))
                            {
                                isInputMatching = true;
                            }
                        }

                        if (isInputMatching)
                        {
                            // Search with filter in: Child, Parent, Siblings of the Key
                            List<XdeAsbInterestPoint> foundInterestPoints = new List<XdeAsbInterestPoint>();
                            if (dynamicInterestPointsInputSearchDirection == DynamicInputSearchDirection.Children)
                            {
                                inputToMatch[i].GetComponentsInChildren<XdeAsbInterestPoint>(false, foundInterestPoints);
                                foreach (XdeAsbInterestPoint interestPointFound in foundInterestPoints)
                                {
                                    if (interestPointFound.name.Contains(dynamicInterestPointsFilter) && !interestPoints.Contains(interestPointFound))
                                    {
                                        interestPoints.Add(interestPointFound);
                                    }
                                }
                            }
                            else if (dynamicInterestPointsInputSearchDirection == DynamicInputSearchDirection.XdeChildren)
                            {
                                // GetComponentInParent also checks the matched object itself, so a
                                // matched part is its own owner.
                                XdeAsbPart ownerPart = inputToMatch[i].GetComponentInParent<XdeAsbInterestPoint>()?.Part;
                                if (ownerPart != null)
                                {
                                    SearchChildren(ownerPart);
                                }
                            }
                            else if (dynamicInterestPointsInputSearchDirection == DynamicInputSearchDirection.Parents)
                            {
                                inputToMatch[i].GetComponentsInParent<XdeAsbInterestPoint>(false, foundInterestPoints);
                                foreach (XdeAsbInterestPoint interestPointFound in foundInterestPoints)
                                {
                                    if (interestPointFound.name.Contains(dynamicInterestPointsFilter) && !interestPoints.Contains(interestPointFound))
                                    {
                                        interestPoints.Add(interestPointFound);
                                    }
                                }
                            }
                            else if (dynamicInterestPointsInputSearchDirection == DynamicInputSearchDirection.XdeParents)
                            {
                                // The owner part itself is not added. Only its parent bodies up to
                                // the root are tested against the filter.
                                XdeAsbPart ownerPart = inputToMatch[i].GetComponentInParent<XdeAsbInterestPoint>()?.Part;
                                // This climbs parent bodies to the root and adds each one that
                                // passes the filter.
                                while (ownerPart != null)
                                {
                                    XdeAsbPart parentPart = ownerPart.GetParentBody()?.GetComponent<XdeAsbPart>();
                                    if (parentPart != null)
                                    {
                                        if (parentPart.name.Contains(dynamicInterestPointsFilter) && !interestPoints.Contains(parentPart))
                                        {
                                            interestPoints.Add(parentPart);
                                        }
                                        ownerPart = parentPart;
                                    }
                                    else
                                    {
                                        ownerPart = null;
                                    }
                                }
                            }
                            else if (dynamicInterestPointsInputSearchDirection == DynamicInputSearchDirection.Siblings)
                            {
                                foreach (Transform tsiblings in inputToMatch[i].transform.parent)
                                {
                                    if (inputToMatch[i].transform != tsiblings && tsiblings.name.Contains(dynamicInterestPointsFilter))
                                    {
                                        XdeAsbInterestPoint intpoint = tsiblings.GetComponent<XdeAsbInterestPoint>();
                                        if (intpoint != null)
                                        {
                                            interestPoints.Add(intpoint);
                                        }
                                    }
                                }
                            }
                            else if (dynamicInterestPointsInputSearchDirection == DynamicInputSearchDirection.XdeSiblings)
                            {
                                // The siblings are the other child parts of the owner's parent
                                // body. With no parent body, nothing is added.
                                XdeAsbPart ownerPart = inputToMatch[i].GetComponentInParent<XdeAsbInterestPoint>()?.Part;
                                if (ownerPart != null)
                                {
                                    XdeAsbPart parentPart = ownerPart.GetParentBody()?.GetComponent<XdeAsbPart>();
                                    if (parentPart != null)
                                    {
                                        foreach (XdeAsbPart siblingPart in parentPart.childrenParts)
                                        {
                                            if (siblingPart != null && siblingPart != ownerPart && siblingPart.name.Contains(dynamicInterestPointsFilter) && !interestPoints.Contains(siblingPart))
                                            {
                                                interestPoints.Add(siblingPart);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                XdeAsbInterestPoint kp = inputToMatch[i].GetComponent<XdeAsbInterestPoint>();
                                if (kp != null)
                                {
                                    interestPoints.Add(kp);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The parts of removed entries lose placement and both keypoint links. The keypoints they
        /// sat on are not changed here.
        /// </summary>
        protected void RemoveDynamicInterestPoints()
        {
            if (dynamicInterestPoints != null)
            {
                if (staticInterestPointsCount < interestPoints.Count)
                {
                    for (int i = staticInterestPointsCount; i < interestPoints.Count; i++)
                    {
                        // Parts of dynamic interest points lose their placement state, since they
                        // leave this placing's list.
                        interestPoints[i].Part.isPlaced = false;
                        interestPoints[i].Part.reachedKeypoint = null;
                        interestPoints[i].Part.assignedKeypoint = null;
                    }
                    interestPoints.RemoveRange(staticInterestPointsCount, interestPoints.Count - staticInterestPointsCount);
                }
            }
        }

        #endregion

        /// <summary>
        /// A concrete subclass of the generic UnityEvent, so Unity can serialize it and show it in
        /// the inspector.
        /// </summary>
        [Serializable]
        public class KeypointEvent : UnityEvent<XdeAsbKeypoint>
        {
        }

        /// <summary>
        /// A concrete serializable event carrying the grasped part, raised from FixedUpdate.
        /// </summary>
        [Serializable]
        public class GraspEvent : UnityEvent<XdeAsbPart>
        {
        }
    }
}
