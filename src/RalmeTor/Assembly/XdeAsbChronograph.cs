/*
 * Shows an hours : minutes : seconds stopwatch on a task-list panel during an assembly. The first
 * UpdateVisualGuide call either reuses the generator of an XdeAsbTaskList on the same object or
 * spawns the TaskList prefab, and then starts timing. While running, Update recomputes the elapsed
 * time from the recorded start every frame and sends the formatted text to the generator.
 * AssemblyEnd, Clear and StopChrono freeze the count and leave the last value on screen.
 */
using UnityEngine;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Guide/Chronograph")]
    public class XdeAsbChronograph : XdeAsbVisualGuide
    {
        /// <summary>
        /// Null until InstantiateTaskListGenerator runs, and Update does nothing while it is null,
        /// so nothing is counted or shown before then.
        /// </summary>
        [HideInInspector] public XdeAsbTaskListGenerator taskListGenerator;
        [HideInInspector] public float timeElapsed;
        public Transform referential;
        public Color color = defaultVisualGuideColor;

        /// <summary>
        /// Time.time at the latest start; a stop followed by a start measures again from zero
        /// rather than resuming.
        /// </summary>
        float start;
        bool launched;

        public void InstantiateTaskListGenerator()
        {
            // Acts only once, so later calls keep the existing generator and leave the timer
            // untouched.
            if (taskListGenerator == null)
            {
                // Starting here also records the start time, so Update counts from this moment.
                launched = true;
                start = Time.time;
                timeElapsed = 0;
                XdeAsbTaskList taskList = GetComponent<XdeAsbTaskList>();
                if (taskList == null || taskList.taskListGenerator == null)
                {
                    GameObject ins = Instantiate(Resources.Load("Prefabs/TaskList") as GameObject);
                    taskListGenerator = ins.GetComponent<XdeAsbTaskListGenerator>();
                    if (taskListGenerator == null)
                    {
                        taskListGenerator = ins.AddComponent<XdeAsbTaskListGenerator>();
                    }
                    // A task list without a generator gets the full panel with the clock added;
                    // with no task list the panel is cut down to a clock-only one.
                    if(taskList != null)
                    {
                        taskListGenerator.DisplayChrono(true);
                        ins.name = "Task List";
                    }
                    else
                    {
                        taskListGenerator.DisplayChronoOnly(true);
                        ins.name = "Chronograph";
                        taskListGenerator.SetTitle("Chronograph");
                        taskListGenerator.RemoveStep(0);
                        taskListGenerator.Reshape();
                    }
                    taskListGenerator.SecondaryColor = color;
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
                }
                else
                {
                    taskListGenerator = taskList.taskListGenerator;
                    taskListGenerator.DisplayChrono(true);
                }
            }
        }

        void Update()
        {
            if (taskListGenerator != null)
            {
                if (launched)
                {
                    timeElapsed = Time.time - start;
                }

                // Example: 3725.4 s truncates to 3725, giving 5 seconds, 62 minutes and 1 hour;
                // minutes then wrap to 2, so the text reads 01 : 02 : 05.
                int seconds = (int)timeElapsed % 60;
                int minutes = ((int)timeElapsed / 60);
                int hours = (minutes / 60);

                minutes %= 60;

                string timeElapsedString = hours.ToString("D2") + " : " + minutes.ToString("D2") + " : " + seconds.ToString("D2");
                taskListGenerator.SetChronoText(timeElapsedString);
            }
        }

        public override void UpdateVisualGuide(XdeAsbStep step)
        {
            InstantiateTaskListGenerator();
            // On later steps this restarts the timer only if it was stopped, because StartChrono
            // ignores calls while launched.
            StartChrono();
        }

        public override void AssemblyEnd()
        {
            StopChrono();
        }

        public override void Clear()
        {
            StopChrono();
        }

        public void StartStopChrono()
        {
            if (!launched)
            {
                StartChrono();
            }
            else
            {
                StopChrono();
            }
        }

        public void StartChrono()
        {
            if (!launched)
            {
                start = Time.time;
                launched = true;
            }
        }

        public void StopChrono()
        {
            launched = false;
        }

        public bool IsStarted()
        {
            return launched;
        }

        public void ResetChrono()
        {
            timeElapsed = 0;
        }
    }
}
