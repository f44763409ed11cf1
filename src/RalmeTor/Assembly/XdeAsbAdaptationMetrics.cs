using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using Xde = RalmeTor.Core;

/// <summary>
/// Class for adaptation metrics/measures
/// @cond
/// </summary>
namespace RalmeTor.Assembly
{
    /// <summary>
    /// Computes per-frame metrics for the operator's current assembly step: time spent on it,
    /// whether its parts are visible or grasped, and how far and how twisted the grasped part is
    /// from the closest keypoint.
    /// </summary>
    public class XdeAsbAdaptationMetrics
    {
        /// <summary>
        /// Each instance keeps its own state, so UpdateMetrics is meant to be called once per frame
        /// on the same instance for the timing to mean anything.
        /// </summary>
        public XdeAsbScenario scenario;
        public XdeAsbOperatorGraspManipulator graspManipulator;

        // time counter for the relative task
        private float startTime;
        /// <summary>
        /// endTime is only written by StopTaskTiming, and only to compute the stored duration of
        /// the step just left.
        /// </summary>
        private float endTime;

        // dictionary of elapsed time by task
        public float taskElapsedTime;
        /// <summary>
        /// Stays false until the first step change is seen, so the very first step starts timing
        /// without recording a duration.
        /// </summary>
        private bool isTiming = false;

        public XdeAsbStep currentStep;
        public List<XdeAsbStep> currentSteps = new List<XdeAsbStep>();

        /// <summary>
        /// Keyed by step name, so two steps sharing a name overwrite each other's recorded time.
        /// </summary>
        public Dictionary<string, float> tasksElapsedTime = new Dictionary<string, float>();
        /// <summary>
        /// Grows by one entry at every step change and is never cleared; only its last entry is
        /// compared against the selected step.
        /// </summary>
        private List<XdeAsbStep> previousSteps = new List<XdeAsbStep>();

        // Part and Camera Position Monitoring
        public Camera head;
        /// <summary>
        /// Recomputed just before each visibility test, so it always matches the head camera pose
        /// of that frame.
        /// </summary>
        private Plane[] cameraFrustum;
        public bool IsPartVisible;
        public bool isGraspingCurrentStepPart = false;
        public XdeAsbPart graspedPartCurrentStep;
        public bool isGraspedPart;
        public XdeAsbPart graspedPart;
        public bool twoGraspedParts;
        public XdeAsbPart secondGraspedPart;

        // Keypoint, part tolerance
        public XdeAsbKeypoint theClosestKeypoint;
        /// <summary>
        /// A large starting value so no part counts as near a keypoint before the first
        /// measurement; after that it becomes Mathf.Infinity when no part or keypoint is available.
        /// </summary>
        public float distancePartKeyPoint = 10000f;
        public float angAxis1Diff;
        public float angAxis2Diff;
        /// <summary>
        /// Starts with three entries but GetMainAxisAngTolerance returns two, so only indices 0 and
        /// 1 are read by UpdateMetrics.
        /// </summary>
        public List<float> angleDiff = new List<float> { 0, 0, 0 };

        /// <summary>
        /// Both lists are cached from the current step only when both are non-null; otherwise they
        /// keep the values of the last valid step.
        /// </summary>
        public List<XdeAsbPart> currentStepParts;
        public List<XdeAsbKeypoint> currentStepKeyPoints;

        // interaction by spaceMouse or other manipulator
        public bool isUsingSpaceMouse;
        /// <summary>
        /// Only read when isUsingSpaceMouse is true; its attached rigid body decides the grasped
        /// part instead of the hand manipulators.
        /// </summary>
        public Xde.XdeVelocityBasedManipulator spaceMouseManipulator;


        /// <summary>
        /// Initializes a new instance of the <see cref="XdeAsbAdaptationMetrics"/> class with the specified scenario, head camera and grasp manipulator.
        /// </summary>
        /// <param name="scenario">The XdeAsbScenario object representing the scenario.</param>
        /// <param name="head">The Camera object representing the operator's head.</param>
        /// <param name="graspManipulator">The grasp manipulator of the operator.</param>
        public XdeAsbAdaptationMetrics(XdeAsbScenario scenario, Camera head, XdeAsbOperatorGraspManipulator graspManipulator)
        {
            this.scenario = scenario;
            this.head = head;
            this.graspManipulator = graspManipulator;
        }

        /// <summary>
        /// Updates the metrics.
        /// </summary>
        public void UpdateMetrics()
        {
            // get the current step
            if (GetCurrentStep() != null)
                currentStep = GetCurrentStep();

            // execut the methods only if the current step and related manipulated parts and keypoints are not null
            if (GetCurrentStepKeyPoints() != null && GetCurrentStepParts() != null)
            {
                // GetCurrentStep is called twice above and assigns currentSteps each time, so
                // these getters see the step selected in this same call.
                currentStepParts = GetCurrentStepParts();
                currentStepKeyPoints = GetCurrentStepKeyPoints();

                // get the task elapsed time
                TasksElapsedTime(currentStep);

                // check if at least one of the relative parts to the current step is/are visible to the operator
                if (IsPartsVisible())
                    IsPartVisible = true;
                else
                    IsPartVisible = false;

                // In the case the grasp and use are decorrelated
                if (isUsingSpaceMouse)
                {
                    // With a space mouse, grasping is assumed always true so the distance and
                    // angle metrics still run without hand attachment.
                    isGraspedPart = true;
                    isGraspingCurrentStepPart = true;

                    // If the attached body has no XdeAsbPart, graspedPartCurrentStep keeps
                    // whatever part was set before.
                    if (spaceMouseManipulator != null
                        && spaceMouseManipulator.AttachedRigidBody?.GetComponent<XdeAsbPart>() != null)
                        graspedPartCurrentStep = spaceMouseManipulator.AttachedRigidBody.GetComponent<XdeAsbPart>();


                }
                else
                {
                    // Check if some part is grasped
                    isGraspedPart = IsGraspedPart();

                    // check if the grasped part is also the current step relevant part
                    if (IsGraspedCurrentStepPart())
                        isGraspingCurrentStepPart = true;
                    else
                        isGraspingCurrentStepPart = false;
                }

                // execute the following if the grasped part is also the current step relevant part
                if (isGraspingCurrentStepPart)
                {
                    // get the keypoint and part transforms, and compute the distance difference between keypoint and part
                    distancePartKeyPoint = FindClosestKeypoint(graspedPartCurrentStep?.transform, currentStepKeyPoints).Item1;

                    // select the closest keypoint
                    theClosestKeypoint = FindClosestKeypoint(graspedPartCurrentStep?.transform, currentStepKeyPoints).Item2;

                    // compute angle difference among axis according to the main axis alignment of the keypoint
                    if (graspedPartCurrentStep != null && theClosestKeypoint != null)
                        angleDiff = GetMainAxisAngTolerance(graspedPartCurrentStep, theClosestKeypoint);

                    // Keeps the previous angles when no part or keypoint was found, because
                    // angleDiff is only replaced inside the guarded call above.
                    angAxis1Diff = angleDiff[0];
                    angAxis2Diff = angleDiff[1];
                }

            }
            else
                currentStep = null;
        }

        /// <summary>
        /// Starts the task timing.
        /// </summary>
        private void StartTaskTiming()
        {
            // Time.time is the scene time at the start of this frame, so durations are in seconds
            // and pause while the time scale is zero.
            isTiming = true;
            startTime = Time.time;
        }

        /// <summary>
        /// Stops the task timing and calculates the elapsed time for the specified step name.
        /// </summary>
        /// <param name="stepName">The name of the step to stop timing for.</param>
        private void StopTaskTiming(string stepName)
        {
            // Resets the live counter so the new step starts reporting from zero.
            isTiming = false;
            endTime = Time.time;
            taskElapsedTime = 0;
            // The duration is stored under the given step name, the step that just ended.
            tasksElapsedTime[stepName] = endTime - startTime;
        }

        /// <summary>
        /// Calculates the elapsed time for each step in the task.
        /// </summary>
        /// <param name="selectedStep">The selected step.</param>
        private void TasksElapsedTime(XdeAsbStep selectedStep)
        {
            if (selectedStep != null)
            {
                // First non-null step seen: it is recorded and timing starts.
                if (previousSteps.Count <= 0)
                {
                    // Any step different from the last recorded one counts as a change, so
                    // returning to an earlier step restarts its timing.
                    currentStep = selectedStep;
                    previousSteps.Add(currentStep);
                    if (isTiming == true)
                    {
                        StopTaskTiming(selectedStep.name);
                        StartTaskTiming();
                        return;
                    }
                    else
                        StartTaskTiming();
                }
                else if (previousSteps[previousSteps.Count - 1] != selectedStep)
                {
                    // A change of step stops the running timer and starts a new one in the same
                    // frame.
                    currentStep = selectedStep;
                    previousSteps.Add(currentStep);
                    if (isTiming == true)
                    {
                        StopTaskTiming(previousSteps[previousSteps.Count - 2].name);
                        StartTaskTiming();
                        return;
                    }
                    else
                        StartTaskTiming();
                }
                else
                    taskElapsedTime = Time.time - startTime;

            }
            else
                Debug.LogWarning("The current step is null !!");
        }


        /// <summary>
        /// Retrieves the current step in the assembly scenario.
        /// </summary>
        /// <returns>The current step in the assembly scenario.</returns>
        private XdeAsbStep GetCurrentStep()
        {
            // Get the current steps
            currentSteps = GetCurrentSteps();

            // A single open step is taken as the current one with no further checks.
            if (currentSteps.Count == 1)
            {

                return currentSteps[0];
            }
            else if (currentSteps.Count > 1)
            {
                // With several open steps, the placing step that holds the grasped part wins;
                // IsGraspedPart also refreshes graspedPart and twoGraspedParts before they are
                // read below.
                if (IsGraspedPart())
                {
                    for (int i = 0; i < currentSteps.Count; i++)
                    {
                        // With one hand holding a part, only graspedPart is matched; with both
                        // hands either part can select the step, the first match in list order
                        // winning.
                        if (twoGraspedParts != true)
                        {
                            if (currentSteps[i].GetComponent<XdeAsbPlacing>() != null
                            && (currentSteps[i] as XdeAsbPlacing).Parts != null
                            && (currentSteps[i] as XdeAsbPlacing).Parts.Contains(graspedPart))
                                return currentSteps[i];
                        }
                        else
                        {
                            if (currentSteps[i].GetComponent<XdeAsbPlacing>() != null
                            && (currentSteps[i] as XdeAsbPlacing).Parts != null
                            && ((currentSteps[i] as XdeAsbPlacing).Parts.Contains(graspedPart)
                            || (currentSteps[i] as XdeAsbPlacing).Parts.Contains(secondGraspedPart)))
                                return currentSteps[i];
                        }
                    }
                }

                // Without a matching grasp, the first placing step in scenario order is used.
                foreach (XdeAsbStep s in currentSteps)
                {
                    if (s.GetComponent<XdeAsbPlacing>() != null)
                        return s;
                }
            }

            // Also reached when no step is open, or when none of several open steps has an
            // XdeAsbPlacing component.
            return null;
        }

        /// <summary>
        /// Retrieves the current steps in the assembly scenario that are not completed and not already added to the list.
        /// </summary>
        /// <returns>A list of current steps that are not completed.</returns>
        private List<XdeAsbStep> GetCurrentSteps()
        {
            // Built fresh each call so completed steps drop out; the Contains check keeps a step
            // listed once even if the scenario reports it at two indices.
            List<XdeAsbStep> tempCurrStepList = new List<XdeAsbStep>();

            for (int i = 0; i < scenario.ActiveStepsCount; i++)
            {
                if (scenario.GetActiveStep(i).IsCompleted == false && !tempCurrStepList.Contains(scenario.GetActiveStep(i)))
                    tempCurrStepList.Add(scenario.GetActiveStep(i));
            }

            return tempCurrStepList;
        }

        /// <summary>
        /// Retrieves a list of XdeAsbPart objects that are part of the current step in the assembly scenario.
        /// </summary>
        /// <returns>A list of XdeAsbPart objects representing the parts in the current step.</returns>
        private List<XdeAsbPart> GetCurrentStepParts()
        {
            // A current step that is not an XdeAsbPlacing yields null, which makes UpdateMetrics
            // clear currentStep.
            if (currentStep != null)
                return (currentStep as XdeAsbPlacing)?.Parts;
            else
                return null;
        }

        /// <summary>
        /// Retrieves a list of XdeAsbKeypoint objects that are part of the current step in the assembly scenario.
        /// </summary>
        /// <returns>A list of XdeAsbKeypoint objects representing the keypoints in the current step.</returns>
        private List<XdeAsbKeypoint> GetCurrentStepKeyPoints()
        {
            if (currentStep != null)
                return (currentStep as XdeAsbPlacing)?.keypoints;
            else
                return null;
        }

        /// <summary>
        /// Checks if a part is currently grasped by the operator.
        /// </summary>
        /// <returns>True if a part is grasped, false otherwise.</returns>
        private bool IsGraspedPart()
        {
            // Both hand manipulators must exist; with only one, no grasp is ever reported.
            if (graspManipulator?.manipulatorRight != null)
            {
                if (graspManipulator?.manipulatorLeft != null)
                {
                    // right hand mapped part is not null and left hand mapped part is null
                    if (graspManipulator.AttachedPartRight != null && graspManipulator.AttachedPartLeft == null)
                    {
                        twoGraspedParts = false;
                        graspedPart = graspManipulator.AttachedPartRight;
                        return true;
                    }
                    // right hand mapped part is null and left hand mapped part is not null
                    else if (graspManipulator.AttachedPartLeft != null && graspManipulator.AttachedPartRight == null)
                    {
                        twoGraspedParts = false;
                        graspedPart = graspManipulator.AttachedPartLeft;
                        return true;
                    }
                    // right hand mapped part is not null and left hand mapped part is not null
                    else if (graspManipulator.AttachedPartLeft != null && graspManipulator.AttachedPartRight != null)
                    {
                        // When both hands hold a part, the right-hand part is treated as the
                        // primary one.
                        twoGraspedParts = true;
                        graspedPart = graspManipulator.AttachedPartRight;
                        secondGraspedPart = graspManipulator.AttachedPartLeft;
                        return true;
                    }
                    else
                        return false;
                }
            }

            // When nothing is held, graspedPart and secondGraspedPart keep their last values, so
            // read them only after a true result.
            return false;
        }

        /// <summary>
        /// Checks if a part belongs to the current step.
        /// </summary>
        /// <param name="partToCheck">The part to check.</param>
        /// <returns>True if the part belongs to the current step, false otherwise.</returns>
        public bool CheckPart(XdeAsbPart partToCheck)
        {
            // Compares by reference, so a copy of a listed part does not match.
            if (GetCurrentStepParts() != null)
            {
                foreach (var part in GetCurrentStepParts())
                {
                    if (partToCheck == part)
                    {
                        return true;
                    }
                }

                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Checks if the grasped part is a relevant part for the current step.
        /// </summary>
        /// <returns>True if the grasped part is a relevant part for the current step, false otherwise.</returns>
        private bool IsGraspedCurrentStepPart()
        {
            // Sets graspedPartCurrentStep as a side effect; on a false result it keeps its
            // previous value.
            if (GetCurrentStepParts() != null)
            {
                // if one grasped part
                if (isGraspedPart && twoGraspedParts != true)
                {
                    if (GetCurrentStepParts().Contains(graspedPart))
                    {
                        graspedPartCurrentStep = graspedPart;
                        return true;
                    }
                }
                // if two grasped parts
                else if (isGraspedPart && twoGraspedParts == true)
                {
                    // The right-hand part is tested first, so if both grasped parts belong to the
                    // step the right one is chosen.
                    if (GetCurrentStepParts().Contains(graspedPart))
                    {
                        graspedPartCurrentStep = graspedPart;
                        return true;
                    }
                    else if (GetCurrentStepParts().Contains(secondGraspedPart))
                    {
                        graspedPartCurrentStep = secondGraspedPart;
                        return true;
                    }
                }

                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Finds the closest keypoint to the given part transform among a list of keypoints.
        /// </summary>
        /// <param name="partTransform">The transform of the part to compare against the keypoints.</param>
        /// <param name="keypoints">The list of keypoints to compare against the part transform.</param>
        /// <returns>A tuple containing the distance to the closest keypoint and the closest keypoint itself.</returns>
        private Tuple<float, XdeAsbKeypoint> FindClosestKeypoint(Transform partTransform, List<XdeAsbKeypoint> keypoints)
        {
            // Mathf.Infinity with a null keypoint is returned when the list is empty or an input
            // is null.
            float distance = Mathf.Infinity;
            XdeAsbKeypoint closestKeypoint = null;

            if (partTransform != null && keypoints != null)
            {
                // Iterate through the list of keypoints
                foreach (XdeAsbKeypoint keypointObject in keypoints)
                {
                    // Calculate the distance between the part transform and the keypoint
                    float d = Vector3.Distance(partTransform.position, keypointObject.GetComponent<Transform>().position);

                    // If the distance is less than the current closest distance, update the closest distance and keypoint
                    if (d < distance)
                    {
                        distance = d;
                        closestKeypoint = keypointObject;
                    }
                }

                return new Tuple<float, XdeAsbKeypoint>(distance, closestKeypoint);
            }
            else
            {
                Debug.LogWarning("Keypoint or/and part is/are null");
                return new Tuple<float, XdeAsbKeypoint>(distance, closestKeypoint);
            }
        }
        /// <summary>
        /// Compares all three axes; each angle is in degrees in [0, 180]. Returns zeros unless the
        /// keypoint validates part tolerance.
        /// </summary>
        private List<float> GetAngleDifference(XdeAsbPart part, XdeAsbKeypoint keypoint)
        {
            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.KeypointTransform)
                return 
                    new List<float> { Vector3.Angle(part.transform.forward, keypoint.transform.forward),
                    Vector3.Angle(part.transform.up, keypoint.transform.up), 
                    Vector3.Angle(part.transform.right, keypoint.transform.right) };
            else
                return new List<float> { 0, 0, 0 };

        }

        /// <summary>
        /// Compares only the two axes named by the keypoint's mainAxis, in that order; for example
        /// RightAndForward gives [right angle, forward angle].
        /// </summary>
        private List<float> GetMainAxisAngTolerance(XdeAsbPart part, XdeAsbKeypoint keypoint)
        {
            if (keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.KeypointTransform)
            {

                if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.ForwardAndUp)
                {
                    return new List<float>
                    {
                        Vector3.Angle(part.transform.forward, keypoint.transform.forward),
                        Vector3.Angle(part.transform.up, keypoint.transform.up),
                    };

                }
                else if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.RightAndForward)
                {
                    return new List<float>
                    {
                        Vector3.Angle(part.transform.right, keypoint.transform.right),
                        Vector3.Angle(part.transform.forward, keypoint.transform.forward),
                    };
                }
                else if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.UpAndRight)
                {
                    return new List<float>
                    {
                        Vector3.Angle(part.transform.up, keypoint.transform.up),
                        Vector3.Angle(part.transform.right, keypoint.transform.right),
                    };
                }
            }
            // Returned for keypoints that do not validate part tolerance or have another main
            // axis, so a zero here does not mean aligned.
            return new List<float> { 0, 0 };
        }


        /// <summary>
        /// True if any part of the current step is grasped or lies at least partly inside the head
        /// camera frustum.
        /// </summary>
        private bool IsPartsVisible()
        {
            // if one part of the current step is grasped it is considered visible
            if (IsGraspedCurrentStepPart())
                return true;

            if (GetCurrentStepParts() != null)
            {
                for (int i = 0; i < GetCurrentStepParts().Count; i++)
                {
                    var part = GetCurrentStepParts()[i];

                    // A part without renderers is tested with a box centred on its position and
                    // sized by its local scale.
                    if (part.GetComponentsInChildren<Renderer>().Length == 0)
                    {
                        var bounds = new Bounds(part.transform.position, part.transform.localScale);
                        // Shrinking extents to 1% makes the test close to checking the part centre
                        // rather than its whole box.
                        bounds.extents = Vector3.Scale(bounds.extents, Vector3.one * 0.01f);

                        // Calculate the camera frustum planes
                        cameraFrustum = GeometryUtility.CalculateFrustumPlanes(head);

                        // evaluate if the part is within the frustum or not
                        if (GeometryUtility.TestPlanesAABB(cameraFrustum, bounds))
                            return true;
                    }
                    else
                    {
                        // Only the renderer with the largest bounds diagonal is tested, not every
                        // renderer of the part.
                        Renderer[] renderers = part.GetComponentsInChildren<Renderer>();
                        Renderer selectedRenderer = null;
                        float maxVolume = 0f;

                        // Find the Renderer with the maximum bounds size
                        foreach (Renderer renderer in renderers)
                        {
                            float volume = renderer.bounds.size.magnitude;
                            if (volume > maxVolume)
                            {
                                maxVolume = volume;
                                selectedRenderer = renderer;
                            }
                        }

                        // If no Renderer has a larger diagonal, use the first Renderer
                        if (selectedRenderer == null)
                        {
                            // Only reached when every renderer has zero-size bounds, since the
                            // array is known to be non-empty here.
                            selectedRenderer = renderers[0];
                        }

                        // Create a bounding box based on the selected Renderer's bounds
                        var bounds = selectedRenderer.bounds;
                        // Same 1% shrink as above, so the renderer's centre must be on screen for
                        // the part to count as visible.
                        bounds.extents = Vector3.Scale(bounds.extents, Vector3.one * 0.01f);

                        // Calculate the camera frustum planes
                        cameraFrustum = GeometryUtility.CalculateFrustumPlanes(head);

                        // Check if the part is within the frustum or not
                        if (GeometryUtility.TestPlanesAABB(cameraFrustum, bounds))
                            return true;
                    }
                }
            }
            else
                Debug.LogWarning("No parts in the current step!!");

            return false;
        }





    }
}

/// @endcond
