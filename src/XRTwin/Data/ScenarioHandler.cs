/*
 * Drives one assembly scenario through the shared ScenarioManager, which is resolved from the IOC
 * container when the handler is built. Assistance, task list, loop, stepping and reset calls all
 * pass along the scenario given to the constructor, while StepCount reads the scenario itself.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Studio;
using RalmeTor.Assembly;
using XRTwin;
using Battlehub.RTCommon;
using TMPro;

namespace XRTwin.Data
{
    public class ScenarioHandler
    {
        #region Attributes
        private readonly ScenarioManager m_scenarioManager;
        private XdeAsbScenario m_scenario;
        #endregion

        #region Properties
        public ScenarioManager ScenarioManager { get => m_scenarioManager; }
        #endregion

        #region Constructor
        public ScenarioHandler(XdeAsbScenario p_xdeAsbScenario)
        {
            m_scenarioManager = IOC.Resolve<ScenarioManager>();
            m_scenario = p_xdeAsbScenario;
        }
        #endregion

        #region Methods
        #region Assistance
        public bool ShowAssistance
        {
            get => ScenarioManager.GetShowScenarioAssistance(m_scenario);
            set => ScenarioManager.ShowScenarioAssistance(m_scenario, value);
        }
        #endregion

        #region Tasklist
        public bool ShowTaskList
        {
            get => ScenarioManager.GetScenarioTaskListEnable(m_scenario);
            // Turning the list on also configures and places the scene's task list. Turning it off
            // only tells the manager and leaves the list where it was put.
            set
            {
                ScenarioManager.ShowTaskList(m_scenario, value);
                if (value)
                {
                    // Expects an XdeAsbTaskList in the scene. The default display types are
                    // applied first, then audio, video, image, tempo and robot move steps are
                    // added by full type name.
                    XdeAsbTaskList l_tasklist = GameObject.FindObjectOfType<XdeAsbTaskList>();
                    l_tasklist.SetDefaultDisplayedTypes();
                    l_tasklist.displayedTypes.Add(typeof(AsbAudio).FullName);
                    l_tasklist.displayedTypes.Add(typeof(AsbVideo).FullName);
                    l_tasklist.displayedTypes.Add(typeof(AsbImage).FullName);
                    l_tasklist.displayedTypes.Add(typeof(XdeAsbTempo).FullName);
                    l_tasklist.displayedTypes.Add(typeof(XdeAsbRobotMove).FullName);
                    GameObject l_taskListGo = l_tasklist.taskListGenerator.gameObject;
                    // The generator's parent is moved under the scenario and placed 0.1 units up
                    // its local Y axis with no rotation, so the list moves with the scenario.
                    l_taskListGo.transform.parent.SetParent(m_scenario.transform);
                    l_taskListGo.transform.parent.localPosition = new Vector3(0, 0.1f, 0);
                    l_taskListGo.transform.parent.localRotation = Quaternion.identity;
                    // Only direct children move to layer 0, Unity's Default layer; deeper
                    // descendants keep theirs.
                    foreach (Transform l_child in l_taskListGo.transform)
                    {
                        l_child.gameObject.layer = 0;
                    }
                }
            }
        }
        #endregion

        #region Loop
        public bool LoopAfterCompletion
        {
            get => ScenarioManager.GetAssemblyScenarioLoop(m_scenario);
            set => ScenarioManager.SetAssemblyScenarioLoop(m_scenario, value);
        }
        #endregion

        #region ManualScenario
        public void GoToNextAssemblyStep()
        {
            m_scenarioManager.GoToNextAssemblyStep(m_scenario);
        }

        public void ResetScenario()
        {
            m_scenarioManager.ResetAssemblyScenario(m_scenario);
        }

        public int StepCount()
        {
            return m_scenario.steps.Count;
        }
        #endregion
        #endregion
    }
}
