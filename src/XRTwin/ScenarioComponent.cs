/*
 * Inspector panel for scenario entities. On activation it takes the scenario handler of the first
 * entity, binds three boolean editors to its properties, shows its step count and wires the edit,
 * next-step and reset buttons. Which of these controls are visible depends on the application
 * mode; this is refreshed on activation and on each ApplyMode call. It also subscribes to the
 * scenario controller resolved from the IOC container, so adding or deleting actions refreshes the
 * step count. OnDestroy removes those subscriptions and the button listeners, while deactivation
 * only switches the component behaviour to the soft theme.
 */
using Battlehub.RTCommon;
using Battlehub.Utils;
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using XRTwin.Data;
using XRTwin.Physics.UI;
using XRTwin.UI.Inspector;
using XRTwin.UI.Inspector.PropertyEditors;

namespace XRTwin
{
    public class ScenarioComponent : InspectorEditor
    {
        // Commands
        private const string SCENARIO_CMD = "scenario";

        // Serialized
        [SerializeField]
        private XRApplication m_application;

        // Serialized (Scenario part)
        [SerializeField]
        private TextMeshProUGUI m_stepsCount;
        [SerializeField]
        private BoolEditor m_showAssistance;
        [SerializeField]
        private BoolEditor m_showTaskList;
        [SerializeField]
        private BoolEditor m_loopAfterCompletion;

        // Serialized (Buttons part)
        [SerializeField]
        private Button m_nextAction;
        [SerializeField]
        private Button m_resetScenario;
        [SerializeField]
        private Button m_editScenario;

        /// <summary>
        /// Holds the handler of the first activated entity. An activation with no entities does not
        /// replace it, so the previous handler stays.
        /// </summary>
        private ScenarioHandler m_scenarioHandler;
        /// <summary>
        /// Set during each non-empty activation. OnDestroy unsubscribes through it.
        /// </summary>
        private ScenarioController m_scenarioController;

        [SerializeField]
        private ComponentBehaviour m_componentBehaviour;

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            // Reuses the sequence when it is already an array, so the input is enumerated only
            // once.
            var entities = p_entities as SceneEntity[] ?? p_entities.ToArray();
            if (entities.Length != 0)
            {
                // Cast throws when an entity is not a ScenarioEntity. Only the first handler is
                // kept, so any further selected entities are ignored.
                var scenarioEntities = entities.Cast<ScenarioEntity>().ToArray();
                m_scenarioHandler = scenarioEntities.Select(p_scenarioEntity => p_scenarioEntity.ScenarioHandler).FirstOrDefault();
                m_showAssistance.Init(m_scenarioHandler, Strong.MemberInfo<ScenarioHandler, bool>(p_scenario => p_scenario.ShowAssistance));
                m_showTaskList.Init(m_scenarioHandler, Strong.MemberInfo<ScenarioHandler, bool>(p_scenario => p_scenario.ShowTaskList));
                m_loopAfterCompletion.Init(m_scenarioHandler, Strong.MemberInfo<ScenarioHandler, bool>(p_scenario => p_scenario.LoopAfterCompletion));
                m_stepsCount.text = m_scenarioHandler.StepCount().ToString();
            }

            // Listeners are cleared before the empty check, so an empty activation leaves all
            // three buttons with no click handlers.
            m_editScenario.onClick.RemoveAllListeners();
            m_nextAction.onClick.RemoveAllListeners();
            m_resetScenario.onClick.RemoveAllListeners();

            // With no entities there is no handler to bind, so nothing below is set up.
            if (entities.Length == 0)
            {
                return;
            }

            UpdateUI(m_application.CurrentMode);

            m_editScenario.onClick.AddListener(OpenScenarioBuilder);
            m_nextAction.onClick.AddListener(m_scenarioHandler.GoToNextAssemblyStep);
            m_resetScenario.onClick.AddListener(m_scenarioHandler.ResetScenario);
            m_componentBehaviour.SetMode(true, Theme.GOOD);

            // Any earlier subscription is dropped first so each activation keeps only one handler;
            // OnDestroy removes it.
            m_scenarioController = IOC.Resolve<ScenarioController>();
            m_scenarioController.ActionAdded -= UpdateStep;
            m_scenarioController.ActionDeleted -= UpdateStep;
            m_scenarioController.ActionAdded += UpdateStep;
            m_scenarioController.ActionDeleted += UpdateStep;
        }

        private void OnDestroy()
        {
            m_editScenario.onClick.RemoveAllListeners();
            m_nextAction.onClick.RemoveAllListeners();
            m_resetScenario.onClick.RemoveAllListeners();

            m_scenarioController.ActionAdded -= UpdateStep;
            m_scenarioController.ActionDeleted -= UpdateStep;
        }

        private void UpdateUI(XRApplicationMode p_mode)
        {
            // Simulation with zero steps falls through to the last branch, which hides every
            // button and toggle. The simulation branch leaves the assistance toggle's visibility
            // as it was.
            if (p_mode == XRApplicationMode.SIMULATION && m_scenarioHandler.StepCount() >= 1)
            {
                m_editScenario.gameObject.SetActive(false);
                m_nextAction.gameObject.SetActive(true);
                m_resetScenario.gameObject.SetActive(true);
                // Each toggle is hidden through its parent object, so the whole parent row is
                // hidden rather than only the editor.
                m_loopAfterCompletion.transform.parent.gameObject.SetActive(false);
                m_showTaskList.transform.parent.gameObject.SetActive(false);
            }
            else if (p_mode == XRApplicationMode.DESIGN)
            {
                m_editScenario.gameObject.SetActive(true);
                m_nextAction.gameObject.SetActive(false);
                m_resetScenario.gameObject.SetActive(false);
                m_loopAfterCompletion.transform.parent.gameObject.SetActive(true);
                m_showAssistance.transform.parent.gameObject.SetActive(true);
                m_showTaskList.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                m_editScenario.gameObject.SetActive(false);
                m_nextAction.gameObject.SetActive(false);
                m_resetScenario.gameObject.SetActive(false);
                m_loopAfterCompletion.transform.parent.gameObject.SetActive(false);
                m_showAssistance.transform.parent.gameObject.SetActive(false);
                m_showTaskList.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Refreshes the controls before the base class applies the mode. This reads
        /// m_scenarioHandler, so it relies on an earlier non-empty activation.
        /// </summary>
        public override void ApplyMode(XRApplicationMode p_mode)
        {
            UpdateUI(p_mode);

            base.ApplyMode(p_mode);
        }
        /// <summary>
        /// Runs on both ActionAdded and ActionDeleted, so the count shown follows the handler's
        /// current StepCount.
        /// </summary>
        private void UpdateStep()
        {
            m_stepsCount.text = m_scenarioHandler.StepCount().ToString();
        }

        private void OpenScenarioBuilder()
        {
            m_application.OnExecuteCommand(SCENARIO_CMD);
        }

        /// <summary>
        /// Leaves the button listeners and controller subscriptions in place; only OnDestroy and
        /// the next activation clear them.
        /// </summary>
        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.Soft);
        }
    }
}
