/*
 * Keeps a velocity-based manipulator attached to one unplaced part of the scenario's active
 * placing steps, and lets the user move that choice. At runtime SetScenario listens to the
 * scenario's activation event. That event hooks UpdateTarget to every step's activation,
 * deactivation and update events. UpdateTarget lists the eligible parts, picks one by targetId,
 * walks targetHierarchyId levels through the part tree, and reattaches the manipulator. The
 * Manipulate methods shift those two indices and call UpdateTarget directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using RalmeTor.Core;

namespace RalmeTor.Assembly
{
    public class XdeAsbManipulatorTargetAccordingScenario : MonoBehaviour
    {
        public XdeVelocityBasedManipulator manipulator;

        [SerializeField, HideInInspector]
        protected XdeAsbScenario scenario;
        /// <summary>
        /// Position of the chosen part in the list UpdateTarget builds; targetsCount is that list's
        /// size from the last pass.
        /// </summary>
        private int targetId = 0;
        private int targetsCount;
        /// <summary>
        /// Negative values step down through first children, positive ones up through parents, and
        /// zero keeps the listed part.
        /// </summary>
        private int targetHierarchyId = 0;

        /// <summary>
        /// Placing steps that supplied parts on the last pass, used to tell whether a step event
        /// concerns the current list.
        /// </summary>
        private List<XdeAsbPlacing> updatedPlacings= new List<XdeAsbPlacing>();
        
        public XdeAsbScenario Scenario
        {
            get => scenario;
            set
            {
                SetScenario(value);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            SetScenario(scenario);
        }

        private void OnDestroy()
        {
            if (scenario != null)
            {
                RemoveScenarioListeners();
                scenario.activationEvent.RemoveListener(UpdateScenarioListeners);
            }
        }

        public void SetScenario(XdeAsbScenario s)
        {
            // Outside play mode only the reference is stored and no listeners are attached.
            if (Application.isPlaying)
            {
                if (scenario != null && scenario != s)
                {
                    RemoveScenarioListeners();
                    scenario.activationEvent.RemoveListener(UpdateScenarioListeners);
                }
                scenario = s;
                if (scenario != null)
                {
                    scenario.activationEvent.AddListener(UpdateScenarioListeners);
                    // An already active scenario sends no activation event, so its steps are
                    // hooked and the target chosen here.
                    if (scenario.IsActive)
                    {
                        UpdateScenarioListeners(scenario);
                        for (int i = 0; i < scenario.ActiveStepsCount; i++)
                        {
                            UpdateTarget(scenario.GetActiveStep(i));
                        }
                    }
                }
            }
            else
            {
                scenario = s;
            }
        }

        /// <summary>
        /// Resets the selection and rehooks every step, creating missing events first; removing
        /// each listener before adding it keeps one subscription per event across repeated calls.
        /// </summary>
        protected void UpdateScenarioListeners(XdeAsbStep updatescenario)
        {
            targetId = 0;
            targetHierarchyId = 0;
            foreach (var step in scenario.steps)
            {
                if (step.activationEvent == null) step.activationEvent = new XdeAsbStep.StepEvent();
                if (step.deactivationEvent == null) step.deactivationEvent = new XdeAsbStep.StepEvent();
                if (step.updateEvent == null) step.updateEvent = new XdeAsbStep.StepEvent();
                step.activationEvent.RemoveListener(UpdateTarget);
                step.deactivationEvent.RemoveListener(UpdateTarget);
                step.updateEvent.RemoveListener(UpdateTarget);
                step.activationEvent.AddListener(UpdateTarget);
                step.deactivationEvent.AddListener(UpdateTarget);
                step.updateEvent.AddListener(UpdateTarget);
            }
        }
        protected void RemoveScenarioListeners()
        {
            foreach (var step in scenario.steps)
            {
                if (step.activationEvent != null) step.activationEvent.RemoveListener(UpdateTarget);
                if (step.deactivationEvent != null) step.deactivationEvent.RemoveListener(UpdateTarget);
                if (step.updateEvent != null) step.updateEvent.RemoveListener(UpdateTarget);
            }
        }

        private void UpdateTarget(XdeAsbStep updatestep)
        {
            if(manipulator == null || scenario == null) { return; }
            // A non-null step missing from the last list, which includes any non-placing step,
            // restarts at the first part and the listed level; the Manipulate methods pass null
            // and keep the indices.
            if (updatestep != null && !updatedPlacings.Contains(updatestep as XdeAsbPlacing))
            {
                targetId = 0;
                targetHierarchyId = 0;
            }

            targetsCount = 0;
            int unplacedCount = 0;
            XdeAsbPart nextPart = null, preferredPart = null;
            updatedPlacings.Clear();
            for (int i=0;i<scenario.ActiveStepsCount;i++)
            {
                var placing = scenario.GetActiveStep(i) as XdeAsbPlacing;
                // Eligible parts are unplaced ones with a rigid body, in incomplete placing steps
                // that have keypoints, ordered by step and then by part.
                if (placing != null && !placing.IsCompleted && placing.keypoints.Count>0)
                {
                    updatedPlacings.Add(placing);
                    for (int j = 0; j < placing.Parts.Count; j++)
                    {
                        var part = placing.Parts[j];
                        if (!part.isPlaced && part.RigidBody != null)
                        {
                            // preferredPart is the one at position targetId; nextPart is the first
                            // one when targetId is not zero. With parts A, B, C, targetId 1 picks
                            // B; targetId 5 finds none, so A is used and targetId returns to 0.
                            if (unplacedCount == targetId)
                            {
                                preferredPart = part;
                            } else if(unplacedCount == 0)
                            {
                                nextPart = part;
                            }
                            unplacedCount++;
                        }
                    }
                }
            }
            targetsCount = unplacedCount;
            if (preferredPart != null || nextPart != null)
            {
                XdeAsbPart partTarget = null;
                if (preferredPart != null)
                {
                    partTarget = preferredPart;
                } else
                {
                    partTarget = nextPart;
                    targetId = 0;
                }
                if (partTarget != null)
                {
                    // When the tree runs out, targetHierarchyId is clamped to the depth reached so
                    // further presses don't pile up. Example: -3 on a part with one child level
                    // moves to the child, finds it childless at i = 1 and sets -1.
                    if (targetHierarchyId < 0)
                    {
                        for (int i = 0; i < Mathf.Abs(targetHierarchyId); i++)
                        {
                            if (partTarget.childrenParts.Count > 0)
                            {
                                partTarget = partTarget.childrenParts[0];
                            } else
                            {
                                targetHierarchyId = -i;
                                break;
                            }
                        }
                    }
                    else if (targetHierarchyId > 0)
                    {
                        for (int i = 0; i < targetHierarchyId; i++)
                        {
                            if (partTarget.GetParentPart() != null)
                            {
                                partTarget = partTarget.GetParentPart();
                            }
                            else
                            {
                                targetHierarchyId = i;
                                break;
                            }
                        }
                    }

                    ChangeManipulatorAttachAsync(partTarget);
                }
            }
        }

        /// <summary>
        /// Being async void, this returns to UpdateTarget before detach, retarget and attach
        /// finish; those run in order, each awaited, and are skipped when the manipulator already
        /// targets this body.
        /// </summary>
        private async void ChangeManipulatorAttachAsync(XdeAsbPart part)
        {
            if (part != null)
            {
                if (manipulator.TargetRigidBody != part.RigidBody)
                {
                    // The manipulator leaves the previous part's list and is added once to the new
                    // part's list.
                    var prevPart = manipulator.AttachedRigidBody?.GetComponent<XdeAsbPart>();
                    if (prevPart != null)
                    {
                        prevPart.manipulators.Remove(manipulator);
                    }
                    await manipulator.DetachAsync();
                    await manipulator.SetTargetRigidBodyAsync(part.RigidBody);
                    await manipulator.AttachAsync();
                    if (!part.manipulators.Contains(manipulator))
                    {
                        part.manipulators.Add(manipulator);
                    }
                }
            }
        }

        public void ManipulateNextTarget()
        {
            // Wraps past the end: with three targets, 2 becomes 3 and then 0.
            targetId++;
            if(targetId>=targetsCount)
            {
                targetId = 0;
            }
            UpdateTarget(null);
        }

        public void ManipulatePreviousTarget()
        {
            targetId--;
            if (targetId < 0)
            {
                targetId = targetsCount - 1;
            }
            UpdateTarget(null);
        }

        public void ManipulateTargetChild()
        {
            // Moves one level toward children; UpdateTarget clamps it when no deeper child exists.
            targetHierarchyId--;
            UpdateTarget(null);
        }

        public void ManipulateTargetParent()
        {
            targetHierarchyId++;
            UpdateTarget(null);
        }
    }
}
