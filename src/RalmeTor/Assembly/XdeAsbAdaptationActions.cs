/*
 * Turns the adaptation loop's decisions into changes in the scene: which help components on the
 * scenario object are on, where a part is moved and which hand holds it, and how loose a
 * keypoint's tolerances are. It keeps no per-step state of its own. Every method reads the shared
 * metrics object (grasped parts, closest keypoint, whether the current step part is held) at the
 * moment it runs, so results follow metrics' latest update. The tolerance methods multiply the
 * stored tolerance in place, so repeated calls compound. Hand-over goes through the part's
 * weldable joint and the grasp manipulator's async attach and detach calls.
 */
using UnityEngine;
using RalmeTor.Assembly;
using static RalmeTor.Assembly.XdeAsbScenario;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Applies the adaptation chosen by XdeAsbAdaptation: help level display, part return,
    /// hand-over and tolerance changes on keypoints.
    /// </summary>
    public class XdeAsbAdaptationActions
    {
        /// <summary>
        /// The help methods fetch TaskList, Outline, GuidingLine, Target and ArrowIndication from
        /// this object with GetComponent on every access, so all five must already be on it.
        /// </summary>
        public XdeAsbScenario scenario;
        public Camera head;

        /// <summary>
        /// Read on every call for grasp state and the closest keypoint, so each method acts on
        /// whatever metrics computed last.
        /// </summary>
        XdeAsbAdaptationMetrics metrics;

        /// <summary>
        /// Only stores the references. A null argument shows up later, in the first method that
        /// reads it.
        /// </summary>
        public XdeAsbAdaptationActions(XdeAsbScenario scenario, Camera head, XdeAsbAdaptationMetrics metrics)
        {
            this.scenario = scenario;
            this.head = head;
            this.metrics = metrics;
        }

        /// <summary>
        /// Only parts with a weldable joint can be moved; the right hand is used first, the left
        /// only if the right is busy, and nothing happens if both hold a part.
        /// </summary>
        public void MovePartToHand(XdeAsbPart partToMove, GameObject rightHand, GameObject leftHand, XdeAsbOperatorGraspManipulator graspManipulator)
        {
            if (partToMove.GetComponent<RalmeTor.Core.XdeWeldableJoint>() != null && graspManipulator != null)
            {
                if (graspManipulator?.AttachedPartRight == null)
                {
                    // The displacement is built from the hand's world position alone. The part is
                    // placed there before the attach call, so the manipulator attaches it where
                    // the hand is.
                    xde.unity.math.Displacement disp = new xde.unity.math.Displacement(rightHand.transform.position);
                    partToMove.GetComponent<RalmeTor.Core.XdeWeldableJoint>().SetPosition(disp);
                    if (partToMove.GetComponent<RalmeTor.Core.XdeRigidBody>() != null)
                    {
                        // Attaching needs an XdeRigidBody. A part without one is still moved onto
                        // the hand but is left unattached.
                        graspManipulator.manipulatorRight.AttachRigidBodyAsync(partToMove.GetComponent<RalmeTor.Core.XdeRigidBody>());
                    }
                }
                else if (graspManipulator?.AttachedPartLeft == null)
                {
                    // Same sequence as the right-hand branch, reached only when the right hand
                    // already holds something.
                    xde.unity.math.Displacement disp = new xde.unity.math.Displacement(leftHand.transform.position);
                    partToMove.GetComponent<RalmeTor.Core.XdeWeldableJoint>().SetPosition(disp);
                    if (partToMove.GetComponent<RalmeTor.Core.XdeRigidBody>() != null)
                    {
                        graspManipulator.manipulatorLeft.AttachRigidBodyAsync(partToMove.GetComponent<RalmeTor.Core.XdeRigidBody>());
                    }
                }
            }
        }

        /// <summary>
        /// A part with no parent body is still loose, so it goes back to its initial position and
        /// both hands let go; a part already welded to a parent is left alone.
        /// </summary>
        public void DetachPartFromHand(XdeAsbOperatorGraspManipulator graspManipulator)
        {
            // graspedPart is read without a null test, so this relies on the caller having seen a
            // grasped part. Both hands are released even if only one holds the loose part.
            if (metrics.graspedPart.XdeWeldableJoint.parentBody == null)
            {
                metrics.graspedPart.SetAtInitialPosition();
                graspManipulator.manipulatorLeft.DetachAsync();
                graspManipulator.manipulatorRight.DetachAsync();
            }
            // The twoGraspedParts test comes first, so secondGraspedPart is only read when two
            // parts are held. With two loose parts, both parts are reset and the detach calls run
            // twice.
            if (metrics.twoGraspedParts && metrics.secondGraspedPart.XdeWeldableJoint.parentBody == null)
            {
                metrics.secondGraspedPart.SetAtInitialPosition();
                graspManipulator.manipulatorLeft.DetachAsync();
                graspManipulator.manipulatorRight.DetachAsync();
            }
        }

        /// <summary>
        /// Level 0 hides all help; 1 to 5 pick different sets. Levels outside 0 to 5 change nothing
        /// except the arrow sync at the end.
        /// </summary>
        public void AddVisualHelp(int level = 0)
        {
            // Level 0 is also the default argument, so AddVisualHelp() hides all five components
            // and, through the sync at the end, the arrow object too.
            if (level == 0)
            {
                scenario.GetComponent<XdeAsbTaskList>().enabled = false;
                scenario.GetComponent<XdeAsbGuidingLine>().enabled = false;
                scenario.GetComponent<XdeAsbOutline>().enabled = false;
                scenario.GetComponent<XdeAsbTarget>().enabled = false;
                scenario.GetComponent<XdeAsbArrowIndication>().enabled = false;
            }
            else if (level == 1)
            {
                // Level 1 shows the task list, outline, guiding line and a still target (speed 0),
                // with no arrow.
                scenario.GetComponent<XdeAsbTaskList>().enabled = true;
                scenario.GetComponent<XdeAsbOutline>().enabled = true;
                scenario.GetComponent<XdeAsbGuidingLine>().enabled = true;
                // The target is disabled before enabling so a speed change takes effect when it is
                // re-enabled; if speed already matches, enabling alone is enough.
                if(scenario.GetComponent<XdeAsbTarget>().speed != 0.0f)
                {
                    scenario.GetComponent<XdeAsbTarget>().enabled = false;
                    scenario.GetComponent<XdeAsbTarget>().speed = 0.0f;
                }                
                scenario.GetComponent<XdeAsbTarget>().enabled = true;
                scenario.GetComponent<XdeAsbArrowIndication>().enabled = false;
            }
            else if (level == 2)
            {
                // Level 2 drops the guiding line and adds the arrow and a moving target at speed
                // 0.2. Here speed is set before disabling, which gives the same result because the
                // target is re-enabled right after.
                scenario.GetComponent<XdeAsbGuidingLine>().enabled = false;
                scenario.GetComponent<XdeAsbOutline>().enabled = true;
                scenario.GetComponent<XdeAsbTaskList>().enabled = true;
                if (scenario.GetComponent<XdeAsbTarget>().speed != 0.2f)
                {
                    scenario.GetComponent<XdeAsbTarget>().speed= 0.2f;
                    scenario.GetComponent<XdeAsbTarget>().enabled = false;
                }
                scenario.GetComponent<XdeAsbTarget>().enabled = true;
                scenario.GetComponent<XdeAsbArrowIndication>().enabled = true;
            }
            else if (level == 3)
            {
                // Level 3 is level 2 without the arrow: task list, outline and moving target only.
                scenario.GetComponent<XdeAsbTaskList>().enabled = true;
                scenario.GetComponent<XdeAsbOutline>().enabled = true;
                scenario.GetComponent<XdeAsbGuidingLine>().enabled = false;
                if (scenario.GetComponent<XdeAsbTarget>().speed != 0.2f)
                {
                    scenario.GetComponent<XdeAsbTarget>().speed= 0.2f;
                    scenario.GetComponent<XdeAsbTarget>().enabled = false;
                }
                scenario.GetComponent<XdeAsbTarget>().enabled = true;
                scenario.GetComponent<XdeAsbArrowIndication>().enabled = false;
            }
            else if (level == 4)
            {
                // Level 4 brings the guiding line back alongside the moving target, still without
                // the arrow.
                scenario.GetComponent<XdeAsbTaskList>().enabled = true;
                scenario.GetComponent<XdeAsbOutline>().enabled = true;
                if (scenario.GetComponent<XdeAsbTarget>().speed != 0.2f)
                {
                    scenario.GetComponent<XdeAsbTarget>().speed = 0.2f;
                    scenario.GetComponent<XdeAsbTarget>().enabled = false;
                }
                scenario.GetComponent<XdeAsbTarget>().enabled = true;
                scenario.GetComponent<XdeAsbGuidingLine>().enabled = true;
                scenario.GetComponent<XdeAsbArrowIndication>().enabled = false;
            }
            else if (level == 5)
            {
                // Level 5 turns on all five components, with the target moving at 0.2.
                scenario.GetComponent<XdeAsbGuidingLine>().enabled = true;
                scenario.GetComponent<XdeAsbOutline>().enabled = true;
                scenario.GetComponent<XdeAsbTaskList>().enabled = true;
                if (scenario.GetComponent<XdeAsbTarget>().speed != 0.2f)
                {
                    scenario.GetComponent<XdeAsbTarget>().speed = 0.2f;
                    scenario.GetComponent<XdeAsbTarget>().enabled = false;
                }
                scenario.GetComponent<XdeAsbTarget>().enabled = true;
                scenario.GetComponent<XdeAsbArrowIndication>().enabled = true;
            }

            // The arrow object follows the component's enabled state, since disabling the
            // component alone does not hide it.
            if(!scenario.GetComponent<XdeAsbArrowIndication>().enabled)
            {
                // The arrow reference may be null, in which case nothing is toggled.
                scenario.GetComponent<XdeAsbArrowIndication>().arrow?.SetActive(false);
            }
            else
            {
                scenario.GetComponent<XdeAsbArrowIndication>().arrow?.SetActive(true);
            }
        }

        public void RemoveVisualHelp()
        {
            // Unlike AddVisualHelp(0), this only disables the components and leaves the arrow
            // object's active state as it was.
            scenario.GetComponent<XdeAsbTaskList>().enabled = false;
            scenario.GetComponent<XdeAsbGuidingLine>().enabled = false;
            scenario.GetComponent<XdeAsbOutline>().enabled = false;
            scenario.GetComponent<XdeAsbTarget>().enabled = false;
            scenario.GetComponent<XdeAsbArrowIndication>().enabled = false;
        }

        /// <summary>
        /// Only Position and JointState keypoints are changed; other validation targets keep their
        /// tolerance.
        /// </summary>
        void ChangeTolerance(XdeAsbKeypoint keypoint, float newTolerance)
        {
            // KeypointTransform keypoints take the value as their distance tolerance and
            // JointState keypoints as their joint position tolerance. The value is written as
            // given, with no bounds.
            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.KeypointTransform)
            {
                keypoint.distanceTolerance = newTolerance;
            }
            else if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.JointState)
            {
                keypoint.jointPositionTolerance = newTolerance;
            }
        }

        /// <summary>
        /// Multiplies the keypoint's current tolerance by (1 + percentage) while below maxValue.
        /// Values between 1 and 100 are read as percent, so 10 means 0.1; 100 or more is capped at
        /// 1, which doubles the tolerance.
        /// </summary>
        public void ChangeToleranceFunc(XdeAsbKeypoint keypoint, float maxValue = 1.0f, float toleranceIncreasePercentage = 0.2f)
        {
            // The warning also fires when the current step part is not held, even though its text
            // only mentions null or used keypoints.
            if (keypoint != null && !keypoint.isUsed && metrics.isGraspingCurrentStepPart)
            {
                float newValue;
                // Any target other than JointState reads distanceTolerance, but ChangeTolerance
                // writes back only for KeypointTransform, so other types end up unchanged.
                if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.JointState)
                {
                    newValue = keypoint.jointPositionTolerance;
                }
                else
                {
                    newValue = keypoint.distanceTolerance;
                }

                // The result is not clamped, so one step can pass maxValue: 0.95 with 0.1 gives
                // 1.045 when maxValue is 1.
                if (newValue != float.NaN && newValue < maxValue && !keypoint.isUsed)
                {
                    // Exactly 1.0 is left as is and doubles the tolerance, and values below 1 are
                    // taken as fractions. A negative value passes through and shrinks the
                    // tolerance: -0.5 halves it.
                    if (toleranceIncreasePercentage > 1.0f && toleranceIncreasePercentage < 100.0f)
                    {
                        toleranceIncreasePercentage /= 100.0f;
                    }
                    else if (toleranceIncreasePercentage >= 100.0f)
                    {
                        toleranceIncreasePercentage = 1.0f;
                    }

                    // Growth is multiplicative, so a tolerance of zero stays zero however often
                    // this runs. From 0.01 with 0.1, successive calls give 0.011, 0.0121 and so
                    // on.
                    newValue *= (1 + toleranceIncreasePercentage);

                    ChangeTolerance(keypoint, newValue);
                }
            }
            else
            {
                Debug.LogWarning("ChangeToleranceFunc keypoint param is null or used");
            }
        }

        /// <summary>
        /// Same as the overload above, applied to the closest keypoint reported by metrics.
        /// </summary>
        public void ChangeToleranceFunc(float maxValue = 1.0f, float toleranceIncreasePercentage = 0.2f)
        {
            // Same rules as the overload above, but the keypoint is taken from
            // metrics.theClosestKeypoint each time instead of being passed in.
            if (metrics.theClosestKeypoint != null && !metrics.theClosestKeypoint.isUsed && metrics.isGraspingCurrentStepPart)
            {
                float newValue;
                if (metrics.theClosestKeypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.JointState)
                {
                    newValue = metrics.theClosestKeypoint.jointPositionTolerance;
                }
                else
                {
                    newValue = metrics.theClosestKeypoint.distanceTolerance;
                }

                if (newValue != float.NaN && newValue < maxValue && !metrics.theClosestKeypoint.isUsed)
                {
                    if (toleranceIncreasePercentage > 1.0f && toleranceIncreasePercentage < 100.0f)
                    {
                        toleranceIncreasePercentage /= 100.0f;
                    }
                    else if (toleranceIncreasePercentage >= 100.0f)
                    {
                        toleranceIncreasePercentage = 1.0f;
                    }

                    newValue *= (1 + toleranceIncreasePercentage);

                    ChangeTolerance(metrics.theClosestKeypoint, newValue);
                }
            }
            else
            {
                Debug.LogWarning("ChangeToleranceFunc keypoint param is null or used");
            }
        }

        /// <summary>
        /// Thin pass-through, so callers holding only this object can advance the scenario.
        /// </summary>
        public void GoToNextStep()
        {
            scenario.GoToNextStep();
        }

        /// <summary>
        /// Writes both axes at once and only for KeypointTransform keypoints. Other targets are
        /// left unchanged without a message.
        /// </summary>
        void ChangeAngleTolerance(XdeAsbKeypoint keypoint, float newToleranceAxis1, float newToleranceAxis2)
        {
            if (keypoint != null && keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.KeypointTransform)
            {
                keypoint.angleToleranceAxis1 = newToleranceAxis1;
                keypoint.angleToleranceAxis2 = newToleranceAxis2;
            }
        }

        /// <summary>
        /// Grows both angle tolerances together, only while both are below maxValue, and clamps
        /// each to maxValue. With 0.2, 10 degrees becomes 12.
        /// </summary>
        public void ChangeAngleToleranceFunc(XdeAsbKeypoint keypoint, float maxValue = 180.0f, float toleranceIncreasePercentage = 0.2f)
        {
            // Requires an unused keypoint and the current step part in hand, the same guard as the
            // distance version.
            if (keypoint != null && !keypoint.isUsed && metrics.isGraspingCurrentStepPart)
            {

                if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.KeypointTransform)
                {
                    float newValueAngle1 = keypoint.angleToleranceAxis1;
                    float newValueAngle2 = keypoint.angleToleranceAxis2;

                    // Both axes must be below maxValue: with axis 1 at 180 and axis 2 at 20,
                    // neither one grows.
                    if (newValueAngle1 < maxValue && newValueAngle2 < maxValue)
                    {
                        // Same percent reading as the distance methods: 20 becomes 0.2 and 150
                        // becomes 1.
                        if (toleranceIncreasePercentage > 1.0f && toleranceIncreasePercentage < 100.0f)
                        {
                            toleranceIncreasePercentage /= 100.0f;
                        }
                        else if (toleranceIncreasePercentage >= 100.0f)
                        {
                            toleranceIncreasePercentage = 1.0f;
                        }

                        newValueAngle1 *= (1 + toleranceIncreasePercentage);
                        newValueAngle2 *= (1 + toleranceIncreasePercentage);
                        // Clamping keeps each axis at or below maxValue: 160 × 1.2 = 192 is stored
                        // as 180.
                        if (newValueAngle1 > maxValue) { newValueAngle1 = maxValue; }
                        if (newValueAngle2 > maxValue) { newValueAngle2 = maxValue; }
                        ChangeAngleTolerance(keypoint, newValueAngle1, newValueAngle2);
                    }
                }

            }
            else
            {
                // Also logged when the keypoint is already used or the current step part is not
                // held.
                Debug.LogWarning("ChangeToleranceOverTime keypoint param is null");
            }
        }

        /// <summary>
        /// Grows one axis only; unlike the distance version the percentage is used as given, with
        /// no percent conversion, so 10 would multiply by 11.
        /// </summary>
        public void ChangeAngleAxisToleranceFunc(float maxValue = 180.0f, float toleranceIncreasePercentage = 0.2f, int axisIndex = 1)
        {
            // Uses the closest keypoint from metrics. The percentage must already be a fraction
            // here, since no conversion is applied.
            if (metrics.theClosestKeypoint != null && !metrics.theClosestKeypoint.isUsed && metrics.isGraspingCurrentStepPart)
            {

                // Keypoints with any other validation target pass the guard but keep their angles,
                // and no warning is logged.
                if (metrics.theClosestKeypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.KeypointTransform)
                {
                    if (axisIndex == 1)
                    {
                        float newValueAngle1 = metrics.theClosestKeypoint.angleToleranceAxis1;
                        // Once an axis reaches maxValue it stops growing, so after the clamp
                        // further calls leave it unchanged.
                        if (newValueAngle1 < maxValue)
                        {
                            newValueAngle1 *= (1 + toleranceIncreasePercentage);
                            // Clamp keeps the angle tolerance at or below maxValue, e.g. 170 × 1.1
                            // = 187 becomes 180.
                            if (newValueAngle1 > maxValue) { newValueAngle1 = maxValue; }
                            ChangeAngleAxisTolerance(metrics.theClosestKeypoint, newValueAngle1, axisIndex);
                        }
                    }
                    else if (axisIndex == 2)
                    {
                        float newValueAngle2 = metrics.theClosestKeypoint.angleToleranceAxis2;
                        if (newValueAngle2 < maxValue)
                        {
                            newValueAngle2 *= (1 + toleranceIncreasePercentage);
                            if (newValueAngle2 > maxValue) { newValueAngle2 = maxValue; }
                            ChangeAngleAxisTolerance(metrics.theClosestKeypoint, newValueAngle2, axisIndex);
                        }
                    }

                }

            }
            else
            {
                Debug.LogWarning("ChangeToleranceOverTime keypoint param is null");
            }
        }

        /// <summary>
        /// Same per-axis rules as the overload above, for a keypoint passed in by the caller.
        /// </summary>
        public void ChangeAngleAxisToleranceFunc(XdeAsbKeypoint keypoint, float maxValue = 180.0f, float toleranceIncreasePercentage = 0.2f, int axisIndex = 1)
        {
            if (keypoint != null && !keypoint.isUsed && metrics.isGraspingCurrentStepPart)
            {

                if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.KeypointTransform)
                {
                    if (axisIndex == 1)
                    {
                        float newValueAngle1 = keypoint.angleToleranceAxis1;
                        if (newValueAngle1 < maxValue)
                        {
                            newValueAngle1 *= (1 + toleranceIncreasePercentage);
                            if (newValueAngle1 > maxValue) { newValueAngle1 = maxValue; }
                            ChangeAngleAxisTolerance(keypoint, newValueAngle1, axisIndex);
                        }
                    }
                    else if (axisIndex == 2)
                    {
                        float newValueAngle2 = keypoint.angleToleranceAxis2;
                        if (newValueAngle2 < maxValue)
                        {
                            newValueAngle2 *= (1 + toleranceIncreasePercentage);
                            if (newValueAngle2 > maxValue) { newValueAngle2 = maxValue; }
                            ChangeAngleAxisTolerance(keypoint, newValueAngle2, axisIndex);
                        }
                    }

                }

            }
            else
            {
                Debug.LogWarning("ChangeToleranceOverTime keypoint param is null");
            }
        }

        /// <summary>
        /// Axis indexes other than 1 or 2 leave the keypoint unchanged.
        /// </summary>
        void ChangeAngleAxisTolerance(XdeAsbKeypoint keypoint, float newToleranceAxis, int axisIndex)
        {
            // Repeats the KeypointTransform test, so this only writes for keypoints that can carry
            // angle tolerances.
            if (keypoint != null && keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.KeypointTransform)
            {
                if (axisIndex == 1)
                {
                    keypoint.angleToleranceAxis1 = newToleranceAxis;
                }
                else if (axisIndex == 2)
                {
                    keypoint.angleToleranceAxis2 = newToleranceAxis;
                }
            }
        }
    }

}
