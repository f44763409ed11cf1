/*
 * Keeps a task list panel in step with the assembly scenario found on the same GameObject. It
 * creates its own task list panel or shares the chronograph's. Each UpdateVisualGuide call adds
 * newly seen steps of displayed types at the top, refreshes each row's text, current marker and
 * check, and then drops rows. The steps list mirrors the panel rows by index, so each insertion or
 * removal in steps is paired with the same call on the generator. The title is rebuilt from the
 * scenario's placing-step counts after these changes, and InstantiateTaskListGenerator has to run
 * before the other members can use steps or scenario.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Task List")]
    public class XdeAsbTaskList : XdeAsbVisualGuide
    {
        /// <summary>
        /// Looked up on the same GameObject the first time InstantiateTaskListGenerator runs; the
        /// title methods read its name, completion and placing-step counts.
        /// </summary>
        XdeAsbScenario scenario;
        [HideInInspector] public XdeAsbTaskListGenerator taskListGenerator;
        public Transform referential;
        /// <summary>
        /// Only completed steps at an index of this value or more are dropped, so uncompleted steps
        /// can push the row count past it. With 10, a completed step at row 12 is removed, but an
        /// active uncompleted one at row 12 stays.
        /// </summary>
        public int maxNbStepsDisplayed = 10;
        public Color color = defaultVisualGuideColor;

        /// <summary>
        /// Holds full type names that are compared exactly against step.GetType().FullName, so a
        /// subclass is shown only if its own name is listed.
        /// </summary>
        [HideInInspector] [SerializeField] public List<string> displayedTypes;
        [HideInInspector] [SerializeField] public bool foldoutDisplayedTypes = false;

        private List<XdeAsbStep> steps;

        void Start()
        {
            // Only supplies the default when nothing was serialized, so inspector choices survive.
            SetDefaultDisplayedTypes();
        }

        public XdeAsbTaskListGenerator InstantiateTaskListGenerator()
        {
            if (taskListGenerator == null)
            {
                // steps is only created together with the first scenario lookup, so without a
                // scenario the Capacity check below throws.
                if (scenario == null)
                {
                    scenario = GetComponent<XdeAsbScenario>();
                    steps = new List<XdeAsbStep>();
                }

                if (scenario != null)
                {
                    XdeAsbChronograph chrono = GetComponent<XdeAsbChronograph>();
                    // Reuses the chronograph's panel when it has one, so both guides draw into one
                    // panel.
                    if (chrono == null || chrono.taskListGenerator == null)
                    {
                        GameObject ins = Instantiate(Resources.Load("Prefabs/TaskList") as GameObject);
                        ins.name = "Task List";
                        if (referential == null)
                        {
                            ins.transform.SetParent(gameObject.transform);
                        }
                        else
                        {
                            ins.transform.SetParent(referential);
                        }
                        ins.transform.localPosition = Vector3.zero;
                        ins.transform.localRotation = Quaternion.identity;

                        taskListGenerator = ins.GetComponent<XdeAsbTaskListGenerator>();
                        if (taskListGenerator == null)
                        {
                            taskListGenerator = ins.AddComponent<XdeAsbTaskListGenerator>();
                        }
                        taskListGenerator.SecondaryColor = color;
                    }
                    else
                    {
                        taskListGenerator = chrono.taskListGenerator;
                    }
                    UpdateTaskListTitle();
                    // Row 0 is removed before any step is added, and Reshape then lays the panel
                    // out again for the new row count.
                    taskListGenerator.RemoveStep(0);
                    taskListGenerator.Reshape();
                }
                // A fresh list has zero capacity; a used list is cleared so an existing panel
                // starts empty.
                if (steps.Capacity > 0)
                {
                    Clear();
                }
            }
            else if(referential != null && referential != taskListGenerator.transform.parent)
            {
                // An existing panel follows a changed referential and gets its local pose reset,
                // so the referential can be swapped at runtime.
                taskListGenerator.transform.parent = referential;
                taskListGenerator.transform.localPosition = Vector3.zero;
                taskListGenerator.transform.localRotation = Quaternion.identity;
            }
            return taskListGenerator;
        }

        public override void UpdateVisualGuide(XdeAsbStep step)
        {
            InstantiateTaskListGenerator();
            if (taskListGenerator)
            {
                // The frame is shown again because Clear() hides it.
                taskListGenerator.frame.gameObject.SetActive(true);

                // Only step types listed in displayedTypes are shown; by default that is
                // XdeAsbPlacing.
                if (displayedTypes != null && displayedTypes.Contains(step.GetType().FullName) && !step.hideInTaskList)
                {
                    // The Contains check stops a step that is updated again from getting a second
                    // row.
                    if (!steps.Contains(step))
                    {
                        // New steps go at index 0, so row i always matches steps[i] and the newest
                        // step is at the top.
                        steps.Insert(0, step);

                        // New task added
                        taskListGenerator.AddStep();
                    }
                }

                //Update steps in taskList
                for (int i = 0; i < steps.Count; i++)
                {
                    taskListGenerator.SetStepText(i, steps[i].name);
                    if (steps[i].IsActive && !steps[i].IsCompleted)
                    {
                        taskListGenerator.SetStepCurrent(i, true);
                    }
                    else
                    {
                        taskListGenerator.SetStepCurrent(i, false);
                    }
                    taskListGenerator.SetStepCheck(i, steps[i].IsCompleted);
                }
                //Remove steps from taskList
                for (int i = steps.Count - 1; i >= 0; i--)
                {
                    // Iterating from the end keeps the indices below i valid after RemoveAt. An
                    // inactive step is removed whatever its index, while a completed one is
                    // removed only past maxNbStepsDisplayed.
                    if ((i >= maxNbStepsDisplayed && steps[i].IsCompleted) || !steps[i].IsActive)
                    {
                        steps.RemoveAt(i);
                        taskListGenerator.RemoveStep(i);
                    }
                }
                // Removes panel rows beyond the step count so the row count matches steps.
                for (int i = taskListGenerator.GetStepCount() - 1; i >= steps.Count; i--)
                {
                    taskListGenerator.RemoveStep(i);
                }

                // The title is refreshed here because the active and completed placing steps may
                // have changed.
                UpdateTaskListTitle();

                taskListGenerator.Reshape();
            }
        }

        public override void Clear(XdeAsbStep step)
        {
            if (taskListGenerator)
            {
                // A completed step stays listed with its check set; only an inactive, uncompleted
                // step is removed.
                if (step.IsCompleted)
                {
                    for (int i = 0; i < steps.Count; i++)
                    {
                        // Steps are matched by reference, and GetStepCheck skips rows that are
                        // already checked so they are not set twice.
                        if (steps[i] == step)
                        {
                            if (!taskListGenerator.GetStepCheck(i))
                            {
                                taskListGenerator.SetStepCheck(i, true);
                                taskListGenerator.SetStepCurrent(i, false);
                            }
                        }
                    }
                }
                else if (!step.IsActive)
                {
                    for (int i = 0; i < steps.Count; i++)
                    {
                        if (steps[i] == step)
                        {
                            // The step is removed from steps and from the panel at the same index
                            // so row i keeps matching steps[i].
                            steps.RemoveAt(i);
                            taskListGenerator.RemoveStep(i);
                        }
                    }
                }
                UpdateTaskListTitle();
            }
        }

        public override void Clear()
        {
            if (taskListGenerator && steps != null)
            {
                // The generator and its GameObject are kept, so the next
                // InstantiateTaskListGenerator returns the same panel instead of loading the
                // prefab again.
                taskListGenerator.frame.gameObject.SetActive(false);
                taskListGenerator.RemoveAll();
                steps.Clear();
                UpdateTaskListTitle();
            }
        }

        public override void AssemblyEnd()
        {
            if (taskListGenerator)
            {
                // Sets the completed title without checking scenario.IsCompleted, unlike
                // UpdateTaskListTitle.
                taskListGenerator.SetTitle(scenario.name + " Completed");
            }
        }

        public void UpdateTaskListTitle()
        {
            if (taskListGenerator)
            {
                // The title shows "name - Task current / total" while in progress, e.g. "Engine -
                // Task 3 / 12".
                if (scenario.IsCompleted)
                {
                    taskListGenerator.SetTitle(scenario.name + " Completed");
                }
                else
                {
                    int currentPlacingStep, nbPlacingStep;
                    // Fills the current placing-step number and the total number of placing steps
                    // for the scenario, which the title then shows.
                    scenario.GetPlacingStepCount(out currentPlacingStep, out nbPlacingStep);
                    taskListGenerator.SetTitle(scenario.name + " - Task " + currentPlacingStep.ToString() + " / " + nbPlacingStep.ToString());
                }
            }
        }

        /// <summary>
        /// Only fills the list when it is null, so a serialized list, even an empty one, is kept.
        /// </summary>
        public void SetDefaultDisplayedTypes()
        {
            if (displayedTypes == null)
            {
                // XdeAsbPlacing is the only type shown by default.
                displayedTypes = new List<string>();
                displayedTypes.Add(typeof(XdeAsbPlacing).FullName);
            }
        }
    }
}
