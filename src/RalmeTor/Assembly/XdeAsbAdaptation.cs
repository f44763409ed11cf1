/*
 * Runs an adaptive help loop for an assembly task on top of an XdeAsbScenario. Awake makes sure
 * the scenario carries the components it needs and initialises it. Start builds an
 * XdeAsbAdaptationMetrics reader and an XdeAsbAdaptationActions executor over that scenario.
 * Update then reads fresh metrics every frame and picks a help level, which starts at startLevel
 * for each step and rises in stages as task time grows, depending on whether the right part is
 * held, kept near a keypoint, or seen. Update may also widen tolerances, detach a wrong part, move
 * a part to a hand or skip the step, with per-step timers and flags cleared by Reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using RalmeTor.Assembly;
using static RalmeTor.Assembly.XdeAsbScenario;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Awake and Start read scenario, head and the manipulators, so these must be assigned in the
    /// inspector before play.
    /// </summary>
    public class XdeAsbAdaptation : MonoBehaviour
    {
        /// <summary>
        /// Compared with metrics.taskElapsedTime. Above this value the level is at least 1. Above
        /// secondTaskTimeThreshold the stronger rules, with levels 4 and 5, take over.
        /// </summary>
        public float firstTaskTimeThreshold = 10f;
        public float secondTaskTimeThreshold = 40f;
        /// <summary>
        /// When false, Update removes visual help every frame instead of showing the level. Start
        /// also skips copying startLevel into level, though Reset still does it.
        /// </summary>
        public bool addVisualHelp = true;
        /// <summary>
        /// Gates the physical interventions: detaching a wrongly held part and moving a part into a
        /// hand. Start forces it to false when isUsingSpaceMouse is set.
        /// </summary>
        public bool directAssistance = true;
        /// <summary>
        /// Allows distance and angle tolerances to widen while the correct part lingers near a
        /// keypoint.
        /// </summary>
        public bool increaseTolerance = true;
        /// <summary>
        /// Seconds, counted with Time.deltaTime, that the part may stay out of sight before
        /// isPartVisible reports it as not visible.
        /// </summary>
        public float notVisibleTimeThreshold = 1;
        public int startLevel = 1;
        /// <summary>
        /// Seconds, counted with Time.deltaTime, that a part other than the current step's may be
        /// held before the wrong-part branch fires.
        /// </summary>
        public float timeToDetachThreshold = 4;
        public bool goToNext = true;
        /// <summary>
        /// Compared with metrics.taskElapsedTime. Once it is passed with goToNext on, the scenario
        /// advances once per step, provided direct assistance or the space mouse is in use.
        /// </summary>
        public int goNextThreshold = 120;
        /// <summary>
        /// Upper bound on metrics.distancePartKeyPoint for the part to count as close. A distance
        /// of exactly zero does not count and falls into the not-close branch.
        /// </summary>
        public float distancePartKeypointThreshold = 0.1f;
        /// <summary>
        /// Seconds the held part must stay close before one tolerance increase. The timer then
        /// restarts, so increases repeat at this interval while the part stays close.
        /// </summary>
        public float timeCloseToKeypointThreshold = 0.05f;
        /// <summary>
        /// Passed to both tolerance functions, with maxDistanceTolerance or maxAngleTolerance as
        /// the limits.
        /// </summary>
        public float toleranceIncreasePercentage = 0.1f;
        /// <summary>
        /// When an axis angle difference from metrics exceeds this value, that axis also gets its
        /// angle tolerance widened; the axes are numbered 1 and 2.
        /// </summary>
        public float angleDifferenceThreshold = 10f;
        public float maxDistanceTolerance = 1;
        public float maxAngleTolerance = 180;

        /// <summary>
        /// Awake adds any of these that the scenario object lacks. Start checks only the first four
        /// before building adaptationActions.
        /// </summary>
        public Type[] requiredComponents = { typeof(XdeAsbTaskList), typeof(XdeAsbOutline), typeof(XdeAsbGuidingLine), typeof(XdeAsbTarget), typeof(XdeAsbArrowIndication) };


        /// <summary>
        /// Created in Start. While it is null, Update only logs a warning.
        /// </summary>
        XdeAsbAdaptationMetrics metrics;
        /// <summary>
        /// Stays null if Start finds a guidance component missing.
        /// </summary>
        XdeAsbAdaptationActions adaptationActions;

        public XdeAsbScenario scenario;
        public Camera head;
        public GameObject rightHand;
        public GameObject leftHand;
        public XdeAsbOperatorGraspManipulator graspManipulator;
        public RalmeTor.Core.XdeVelocityBasedManipulator spaceMouseManipulator;

        /// <summary>
        /// Steps seen on the previous frame. An empty list means no step has been tracked yet,
        /// which triggers a Reset.
        /// </summary>
        List<XdeAsbStep> theCurrentSteps = new List<XdeAsbStep>();

        void Awake()
        {
            // Missing components are added before Initialise runs, so they exist whenever the
            // scenario initialises.
            if (scenario != null)
            {
                foreach (Type s in requiredComponents)
                {
                    if (!scenario.GetComponent(s))
                    {
                        scenario.gameObject.AddComponent(s);
                    }
                }

                scenario.Initialise();
                if (head != null)
                {
                    // The arrow component is present here because the loop above adds it when
                    // missing.
                    scenario.GetComponent<XdeAsbArrowIndication>().mainCamera = head;
                }
            }
            else
            {
                Debug.LogError("The scenario is not assigned!");
            }
        }

        void Start()
        {
            try
            {
                // Metrics is built before the component check, so Update keeps updating metrics
                // even when adaptationActions could not be created.
                metrics = new XdeAsbAdaptationMetrics(scenario, head, graspManipulator);

                if (scenario.gameObject.GetComponent<XdeAsbTaskList>() != null &&
                    scenario.gameObject.GetComponent<XdeAsbOutline>() != null &&
                    scenario.gameObject.GetComponent<XdeAsbGuidingLine>() != null &&
                    scenario.gameObject.GetComponent<XdeAsbTarget>() != null)
                {
                    adaptationActions = new XdeAsbAdaptationActions(scenario, head, metrics);

                    if (addVisualHelp)
                    {
                        // Sets only the initial level. Update's first frame calls Reset anyway,
                        // because theCurrentSteps starts empty.
                        level = startLevel;
                    }
                }
                else
                {
                    Debug.LogError("You should add visual help components before entering play mode");
                }

            } catch (InvalidCastException e)
            {
                Debug.LogWarning("metrics or/and adaptationActions is null \n Error : " + e);
            }

            
            
            // Runs outside the try, after metrics exists. It turns off direct assistance, so parts
            // are not detached or moved for a space-mouse user, and it hands the manipulator to
            // metrics.
            if (isUsingSpaceMouse)
            {
                directAssistance = false;
                metrics.isUsingSpaceMouse = isUsingSpaceMouse;
                metrics.spaceMouseManipulator = spaceMouseManipulator;
            }
        }
        /// <summary>
        /// Inspector flag read in Start. It also lets the automatic step skip run while
        /// directAssistance is off.
        /// </summary>
        public bool isUsingSpaceMouse;

        /// <summary>
        /// Each frame: refresh metrics, detect step completion, raise the level and apply
        /// interventions by elapsed-time tier, then show or remove visual help for the resulting
        /// level.
        /// </summary>
        void Update()
        {
            if (metrics != null)
            {
                metrics.UpdateMetrics();

                // On the first frame, or while the list is empty, adopt the metrics' step list and
                // reset per-step state.
                if (theCurrentSteps.Count <= 0)
                {
                    theCurrentSteps = metrics.currentSteps;
                    Reset();
                }
                else
                {
                    // Reset runs once for each completed step in the previous list, before that
                    // list is replaced. Several Resets in one frame give the same result as one.
                    foreach (XdeAsbStep s in theCurrentSteps)
                    {
                        if (s.IsCompleted)
                        {
                            Reset();
                        }
                    }
                    theCurrentSteps = metrics.currentSteps;
                }

                // With no current step both tiers are skipped, but visual help is still refreshed
                // below.
                if (metrics.currentStep != null)
                {
                    if (directAssistance || isUsingSpaceMouse)
                    {
                        // The next flag limits this to one GoToNextStep per step, and Reset clears
                        // it. With goNextThreshold 120, the call fires on the first frame
                        // taskElapsedTime passes 120.
                        if (goToNext && metrics.taskElapsedTime > goNextThreshold && !next)
                        {
                            scenario.GoToNextStep();
                            next = true;
                        }
                    }

                    // Second tier. It is checked first, so it wins once both thresholds are
                    // passed: at taskElapsedTime 45 with the defaults of 10 and 40, only this
                    // branch runs.
                    if (metrics.taskElapsedTime > secondTaskTimeThreshold)
                    {
                        // Raises the level to 4 without lowering a level already at 5.
                        if (level < 4)
                        {
                            level = 4;
                        }

                        if (metrics.isGraspedPart)
                        {
                            // Grows only while something is grasped. Holding the correct part
                            // zeroes it, so it passes the threshold only while wrong parts are
                            // held.
                            timeTodetach += Time.deltaTime;

                            // metrics.twoGraspedParts decides whether one grasped part or both
                            // must be checked.
                            if (!metrics.twoGraspedParts) //if one part
                            {
                                if (metrics.isGraspingCurrentStepPart) //if the current step part is grasped
                                {
                                    // Once set, this blocks MovePartToHand for the rest of the
                                    // step, until Reset.
                                    graspedCorrectPart = true;
                                    timeTodetach = 0;
                                    // Close means strictly between zero and
                                    // distancePartKeypointThreshold. With the default 0.1, a
                                    // distance of 0.05 counts, but 0 and 0.1 do not.
                                    if (metrics.distancePartKeyPoint < distancePartKeypointThreshold && metrics.distancePartKeyPoint > 0.00f)
                                    {
                                        timeClosestElapsed += Time.deltaTime;
                                        // With the default threshold of 0.05 and a deltaTime of
                                        // 0.02, the third close frame gives 0.06, which triggers
                                        // one increase and restarts the count.
                                        if (timeClosestElapsed > timeCloseToKeypointThreshold && increaseTolerance)
                                        {
                                            // Widens the distance tolerance at the keypoint
                                            // metrics found closest, then each axis whose angle
                                            // difference exceeds angleDifferenceThreshold.
                                            adaptationActions.ChangeToleranceFunc(metrics.theClosestKeypoint, maxDistanceTolerance, toleranceIncreasePercentage);

                                            if (metrics.angAxis1Diff > angleDifferenceThreshold)
                                            {
                                                adaptationActions.ChangeAngleAxisToleranceFunc(maxAngleTolerance, toleranceIncreasePercentage, 1);
                                            }
                                            if (metrics.angAxis2Diff > angleDifferenceThreshold)
                                            {
                                                adaptationActions.ChangeAngleAxisToleranceFunc(maxAngleTolerance, toleranceIncreasePercentage, 2);
                                            }

                                            timeClosestElapsed = 0;
                                        }
                                    }
                                    else
                                    {
                                        // In this tier, holding the correct part away from the
                                        // keypoint forces level 5 outright, replacing the 4 set
                                        // above.
                                        timeClosestElapsed = 0;
                                        level = 5;
                                    }
                                }
                                else if (!metrics.isGraspingCurrentStepPart && timeTodetach > timeToDetachThreshold)
                                {
                                    // The timer restarts, so if a wrong part is held again, the
                                    // next detach waits another full timeToDetachThreshold.
                                    timeTodetach = 0;
                                    if (directAssistance)
                                    {
                                        adaptationActions.DetachPartFromHand(graspManipulator);

                                    }

                                    // Moves at most one part: the first unplaced part of the
                                    // current step. This happens only if nothing has been moved
                                    // yet this step and the correct part was never grasped.
                                    foreach (XdeAsbPart p in metrics.currentStepParts)
                                    {
                                        if (!p.isPlaced && !moved && directAssistance && !graspedCorrectPart)
                                        {
                                            adaptationActions.MovePartToHand(p, rightHand, leftHand, graspManipulator);
                                            moved = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            else //if two parts
                            {
                                // Fires only when neither grasped part passes CheckPart and the
                                // hold time is over the threshold. The same detach and move as in
                                // the one-part case follow.
                                if (!metrics.CheckPart(metrics.graspedPart) && !metrics.CheckPart(metrics.secondGraspedPart) && timeTodetach > timeToDetachThreshold) //if the right parts are not grasped
                                {
                                    timeTodetach = 0;

                                    if (directAssistance)
                                    {
                                        adaptationActions.DetachPartFromHand(graspManipulator);
                                    }

                                    foreach (XdeAsbPart p in metrics.currentStepParts)
                                    {
                                        if (!p.isPlaced && !moved && directAssistance && !graspedCorrectPart)
                                        {
                                            adaptationActions.MovePartToHand(p, rightHand, leftHand, graspManipulator);
                                            moved = true;
                                            break;
                                        }
                                    }

                                }
                                else if (metrics.isGraspingCurrentStepPart) //if the current step part is grasped
                                {
                                    // Reached when the condition above fails and metrics reports
                                    // the current step part as grasped. It is handled like the
                                    // one-part case.
                                    graspedCorrectPart = true;
                                    timeTodetach = 0;
                                    if (metrics.distancePartKeyPoint < distancePartKeypointThreshold && metrics.distancePartKeyPoint > 0.00f)
                                    {
                                        timeClosestElapsed += Time.deltaTime;
                                        if (timeClosestElapsed > timeCloseToKeypointThreshold && increaseTolerance)
                                        {
                                            adaptationActions.ChangeToleranceFunc(metrics.theClosestKeypoint, maxDistanceTolerance, toleranceIncreasePercentage);

                                            if (metrics.angAxis1Diff > angleDifferenceThreshold)
                                            {
                                                adaptationActions.ChangeAngleAxisToleranceFunc(maxAngleTolerance, toleranceIncreasePercentage, 1);
                                            }
                                            if (metrics.angAxis2Diff > angleDifferenceThreshold)
                                            {
                                                adaptationActions.ChangeAngleAxisToleranceFunc(maxAngleTolerance, toleranceIncreasePercentage, 2);
                                            }

                                            timeClosestElapsed = 0;
                                        }
                                    }
                                    else
                                    {
                                        timeClosestElapsed = 0;
                                        level = 5;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Nothing is grasped in the second tier, so a part is brought to the
                            // hand at once. This is still limited to one per step and blocked
                            // after a correct grasp.
                            foreach (XdeAsbPart p in metrics.currentStepParts)
                            {
                                if (!p.isPlaced && !moved && directAssistance && !graspedCorrectPart)
                                {
                                    adaptationActions.MovePartToHand(p, rightHand, leftHand, graspManipulator);
                                    moved = true;
                                    break;
                                }
                            }
                        }
                    }
                    else if (metrics.taskElapsedTime > firstTaskTimeThreshold)
                    {
                        // First tier: taskElapsedTime is above firstTaskTimeThreshold but not
                        // above secondTaskTimeThreshold. Here every level change is guarded, so
                        // the level only rises.
                        if (level < 1)
                        {
                            level = 1;
                        }

                        //Part grasped
                        if (metrics.isGraspedPart)
                        {
                            // The same detach timer as in the second tier. Reset does not clear
                            // it, so its value carries over between tiers and steps.
                            timeTodetach += Time.deltaTime;

                            if (!metrics.twoGraspedParts) //if one part
                            {
                                if (metrics.isGraspingCurrentStepPart) //if the current step part is grasped
                                {
                                    graspedCorrectPart = true;
                                    timeTodetach = 0;
                                    if (metrics.distancePartKeyPoint < distancePartKeypointThreshold && metrics.distancePartKeyPoint > 0.00f)
                                    {
                                        timeClosestElapsed += Time.deltaTime;
                                        if (timeClosestElapsed > timeCloseToKeypointThreshold && increaseTolerance)
                                        {
                                            adaptationActions.ChangeToleranceFunc(metrics.theClosestKeypoint, maxDistanceTolerance, toleranceIncreasePercentage);

                                            if (metrics.angAxis1Diff > angleDifferenceThreshold)
                                            {
                                                adaptationActions.ChangeAngleAxisToleranceFunc(maxAngleTolerance, toleranceIncreasePercentage, 1);
                                            }
                                            if (metrics.angAxis2Diff > angleDifferenceThreshold)
                                            {
                                                adaptationActions.ChangeAngleAxisToleranceFunc(maxAngleTolerance, toleranceIncreasePercentage, 2);
                                            }


                                            // Closeness that earns a tolerance increase raises the
                                            // level to at least 3.
                                            if (level < 3)
                                            {
                                                level = 3;
                                            }

                                            timeClosestElapsed = 0;
                                        }
                                    }
                                    else
                                    {
                                        timeClosestElapsed = 0;
                                        // Holding the correct part away from its keypoint raises
                                        // the level to at least 4.
                                        if (level < 4)
                                        {
                                            level = 4;
                                        }
                                    }
                                }
                                else if (!metrics.isGraspingCurrentStepPart && timeTodetach > timeToDetachThreshold)
                                {
                                    // In this tier a wrongly held part may be detached, but no
                                    // part is moved to the hand. Instead the level follows whether
                                    // the part is seen.
                                    timeTodetach = 0;
                                    if (directAssistance)
                                    {
                                        adaptationActions.DetachPartFromHand(graspManipulator);

                                    }

                                    // Level stays at least 1 while the part is visible or within
                                    // notVisibleTimeThreshold of going out of sight. It becomes at
                                    // least 2 once the part has been unseen longer.
                                    if (isPartVisible())
                                    {
                                        if (level < 1)
                                        {
                                            level = 1;
                                        }
                                    }
                                    else
                                    {
                                        if (level < 2)
                                        {
                                            level = 2;
                                        }
                                    }
                                }
                            }
                            else //if two parts
                            {
                                // Two parts in the first tier: detach when neither passes
                                // CheckPart past the hold threshold, then set the level by
                                // visibility as in the one-part case.
                                if (!metrics.CheckPart(metrics.graspedPart) && !metrics.CheckPart(metrics.secondGraspedPart) && timeTodetach > timeToDetachThreshold) //if the right parts are not grasped
                                {
                                    timeTodetach = 0;

                                    if (directAssistance)
                                    {
                                        adaptationActions.DetachPartFromHand(graspManipulator);
                                    }

                                    if (isPartVisible())
                                    {
                                        if (level < 1)
                                        {
                                            level = 1;
                                        }
                                    }
                                    else
                                    {
                                        if (level < 2)
                                        {
                                            level = 2;
                                        }
                                    }
                                }
                                else if (metrics.isGraspingCurrentStepPart) //if the current step part is grasped
                                {
                                    // Mirrors the one-part keypoint handling, including the raises
                                    // to 3 and 4.
                                    graspedCorrectPart = true;
                                    timeTodetach = 0;
                                    if (metrics.distancePartKeyPoint < distancePartKeypointThreshold && metrics.distancePartKeyPoint > 0.00f)
                                    {
                                        timeClosestElapsed += Time.deltaTime;
                                        if (timeClosestElapsed > timeCloseToKeypointThreshold && increaseTolerance)
                                        {
                                            adaptationActions.ChangeToleranceFunc(metrics.theClosestKeypoint, maxDistanceTolerance, toleranceIncreasePercentage);

                                            if (metrics.angAxis1Diff > angleDifferenceThreshold)
                                            {
                                                adaptationActions.ChangeAngleAxisToleranceFunc(maxAngleTolerance, toleranceIncreasePercentage, 1);
                                            }
                                            if (metrics.angAxis2Diff > angleDifferenceThreshold)
                                            {
                                                adaptationActions.ChangeAngleAxisToleranceFunc(maxAngleTolerance, toleranceIncreasePercentage, 2);
                                            }


                                            if (level < 3)
                                            {
                                                level = 3;
                                            }

                                            timeClosestElapsed = 0;
                                        }
                                    }
                                    else
                                    {
                                        timeClosestElapsed = 0;
                                        if (level < 4)
                                        {
                                            level = 4;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Nothing is grasped, so only visibility drives the level here and no
                            // part is moved.
                            if (isPartVisible())
                            {
                                if (level < 1)
                                {
                                    level = 1;
                                }
                            }
                            else
                            {
                                if (level < 2)
                                {
                                    level = 2;
                                }
                            }
                        }
                    }
                }

                // Applied every frame, so the level computed above takes effect on the same frame.
                // When addVisualHelp is off, RemoveVisualHelp is called every frame.
                if (addVisualHelp)
                {
                    adaptationActions.AddVisualHelp(level);
                }
                else
                {
                    adaptationActions.RemoveVisualHelp();
                }
            }
            else
            {
                Debug.LogWarning("metrics is null!!!");
            }
        }

        /// <summary>
        /// Returns false only on the frame when the not-visible timer passes
        /// notVisibleTimeThreshold, then restarts the timer. With threshold 1 and deltaTime 0.25,
        /// four unseen calls (0.25 to 1.0) return true and the fifth (1.25) returns false. Callers
        /// only raise the level, so one false keeps level 2 until Reset.
        /// </summary>
        private bool isPartVisible()
        {
            // Holding the current step part counts as visible and leaves the timer untouched.
            if (!metrics.isGraspingCurrentStepPart)
            {
                if (!metrics.IsPartVisible)
                {
                    timeNotVisibleElapsed += Time.deltaTime;

                    if (timeNotVisibleElapsed > notVisibleTimeThreshold)
                    {
                        timeNotVisibleElapsed = 0;
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // Any frame with the part visible restarts the grace period.
                    timeNotVisibleElapsed = 0;
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Per-step reset, called on the first frame and whenever a tracked step completes. It
        /// clears the visibility timer and flags, restores startLevel and pushes it to the scene at
        /// once. It leaves timeClosestElapsed and timeTodetach as they are.
        /// </summary>
        void Reset()
        {
            timeNotVisibleElapsed = 0;
            moved = false;
            level = startLevel;
            if (addVisualHelp)
            {
                adaptationActions.AddVisualHelp(level);
            }
            next = false;
            graspedCorrectPart = false;
        }

        /// <summary>
        /// Set after the single automatic GoToNextStep of a step.
        /// </summary>
        bool next = false;
        /// <summary>
        /// Accumulated seconds the part has been out of sight, advanced only inside isPartVisible.
        /// </summary>
        float timeNotVisibleElapsed;
        /// <summary>
        /// Seconds the held correct part has stayed close to its keypoint since the last tolerance
        /// increase.
        /// </summary>
        float timeClosestElapsed;
        /// <summary>
        /// Seconds a grasped part has been held without a correct grasp zeroing the timer.
        /// </summary>
        float timeTodetach;
        /// <summary>
        /// Help level passed to AddVisualHelp. Update raises it up to 4 in the first tier and may
        /// set it to 5 in the second.
        /// </summary>
        int level;
        /// <summary>
        /// Limits MovePartToHand to one call per step.
        /// </summary>
        bool moved = false;
        bool graspedCorrectPart = false;
    }
}
