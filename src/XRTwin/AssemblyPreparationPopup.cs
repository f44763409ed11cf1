/*
 * Drives the assembly scenario editing panel. It picks one scenario from the ScenarioManager's
 * relevant scenarios and one serie (an ordered step list) inside that scenario. It shows two
 * scrolling windows of m_numSteps rows: one over the serie's steps and one over the steps returned
 * by GetSceneUnusedSteps. Each UI callback changes ScenarioManager or ObjectManager state and then
 * calls RefreshScenarioPanel, which rebuilds everything and reads the serie from the freshly
 * chosen scenario. Row callbacks get a row index and add the current scroll offset to it, so they
 * rely on the lists captured by the last refresh. A dropdown selects which kind of special step
 * OnCreateSpecialStep creates.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Studio;
using RalmeTor.Studio.UI;
using RalmeTor.Assembly;

namespace XRTwin
{
    public class AssemblyPreparationPopup : Popup
    {

        /// <summary>
        /// Raised with the stored sound path when an audio special step is created. What is done
        /// with the path is up to subscribers.
        /// </summary>
        public event Action<string> SoundLoaded;

        /// <summary>
        /// Raised after a scenario has been added and the panel refreshed.
        /// </summary>
        public event Action ScenarioAddClicked;

        RalmeTor.Studio.ObjectManager m_objectManager;
        ScenarioManager m_scenarioManager;

        // Scenario Panel

        XdeAsbScenario m_scenario;
        
        /// <summary>
        /// Every serie of the current scenario, each an ordered list of steps, as returned by
        /// ScenarioManager.GetScenarioSeries.
        /// </summary>
        List<List<XdeAsbStep>> m_scenarioSeries;

        /// <summary>
        /// The serie at m_serieId, or an empty list when m_serieId points one past the last serie.
        /// </summary>
        List<XdeAsbStep> m_scenarioSerie;

        /// <summary>
        /// Steps returned by m_scenarioManager.GetSceneUnusedSteps(). The unused-step row callbacks
        /// index into this list.
        /// </summary>
        List<XdeAsbStep> m_unusedSceneSteps;

        /// <summary>
        /// Row objects for the serie window. This list and the id and name text lists must each
        /// hold at least m_numSteps entries, because refresh indexes them from 0 to m_numSteps - 1.
        /// </summary>
        [SerializeField] List<GameObject> m_assemblySteps;

        [SerializeField] List<GameObject> m_unusedSteps;

        [SerializeField] List<Text> m_assemblyStepsIds;

        [SerializeField] List<Text> m_assemblyStepsNames;

        [SerializeField] List<Text> m_unusedStepsIds;

        [SerializeField] List<Text> m_unusedStepsNames;

        /// <summary>
        /// Index in m_scenarioSerie of the step shown in the first row. Refresh and scrolling keep
        /// it between 0 and the last index.
        /// </summary>
        [SerializeField] int m_assemblyInitStep = 0;

        [SerializeField] int m_unusedInitStep = 0;

        [SerializeField] GameObject m_scenarioPanel;

        [SerializeField] GameObject m_scenarioNonePanel;

        [SerializeField] GameObject m_scenarioValidPanel;
        
        [SerializeField] GameObject m_availableStepsPanel;

        [SerializeField] GameObject m_specialStepsPanel;

        [SerializeField] GameObject m_specialStepsTempoPanel;

        [SerializeField] GameObject m_specialStepsAudio;

        [SerializeField] GameObject m_specialStepsScenarioPanel;

        [SerializeField] Text m_scenarioIdTxt;

        /// <summary>
        /// Zero-based index of the shown scenario. It may equal the scenario count, which selects
        /// no scenario and shows the none panel.
        /// </summary>
        int m_scenarioId = 0;

        [SerializeField] Text m_scenarioCountTxt;

        [SerializeField] InputField m_scenarioName;

        [SerializeField] Button m_create;

        [SerializeField] Toggle m_scenarioLoopToggle;

        [SerializeField] Toggle m_scenarioActivateAtStartToggle;

        [SerializeField] Toggle m_scenarioShowTaskListToggle;

        [SerializeField] Toggle m_scenarioShowAssistanceToggle;

        // Serie Panel

        [SerializeField] GameObject m_serieTitlePanel;

        [SerializeField] GameObject m_serieTitleValidPanel;

        [SerializeField] GameObject m_serieTitleNewPanel;

        [SerializeField] Text m_serieIdTxt;

        /// <summary>
        /// Zero-based index of the shown serie. A value equal to the serie count stands for a new
        /// serie that does not exist yet.
        /// </summary>
        int m_serieId = 0;

        [SerializeField] Text m_serieCountTxt;

        // Special step panel

        [SerializeField] Dropdown m_specialStepsDropdown;

        [SerializeField] InputField m_specialStepsTempoValue;

        InputField m_specialStepsScenarioIdValue;

        /// <summary>
        /// Set by OnChangeSound and passed on through SoundLoaded when an audio step is created.
        /// </summary>
        string m_soundPath;

        /// <summary>
        /// Parsing uses the invariant culture, so tempo and scenario id text reads the same on
        /// every machine locale; for example, "1.5" is one and a half.
        /// </summary>
        private NumberStyles m_numberStyle = NumberStyles.Number;
        private CultureInfo m_cultureInfo = CultureInfo.InvariantCulture;

        /// <summary>
        /// Number of visible rows in each step window.
        /// </summary>
        int m_numSteps = 5;

        /// <summary>
        /// Awake later replaces m_scenarioManager with the ScenarioManager found in the scene.
        /// </summary>
        public AssemblyPreparationPopup(ScenarioManager p_scenarioManager)
        {
            m_scenarioManager = p_scenarioManager;
        }

        /// <summary>
        /// Finds the managers once. OnEnable needs m_objectManager, and Unity runs Awake before the
        /// first OnEnable.
        /// </summary>
        void Awake()
        {
            m_objectManager = FindObjectOfType<RalmeTor.Studio.ObjectManager>();
            m_scenarioManager = FindObjectOfType<RalmeTor.Studio.ScenarioManager>();

            m_scenarioSeries = new List<List<XdeAsbStep>>();
            m_scenarioSerie = new List<XdeAsbStep>();
            m_unusedSceneSteps = new List<XdeAsbStep>();
        }

        /// <summary>
        /// Rebuilds the panel whenever targets are duplicated or deleted. OnDisable removes the
        /// same three handlers.
        /// </summary>
        void OnEnable()
        {
            m_objectManager.TargetDuplicated += RefreshScenarioPanel;
            m_objectManager.TargetDeleted += RefreshScenarioPanel;
            m_objectManager.AllTargetDeleted += RefreshScenarioPanel;
            RefreshScenarioPanel();
        }

        void OnDisable()
        {
            m_objectManager.TargetDuplicated -= RefreshScenarioPanel;
            m_objectManager.TargetDeleted -= RefreshScenarioPanel;
            m_objectManager.AllTargetDeleted -= RefreshScenarioPanel;
        }

        /// <summary>
        /// The order matters: RefreshScenario sets m_scenario, and RefreshAssemblySteps reads it to
        /// get the series.
        /// </summary>
        void RefreshScenarioPanel()
        {
            RefreshScenario();
            RefreshAssemblySteps();
            RefreshAvailableSteps();
            RefreshSpecialStepsParameters();
        }

        void RefreshScenario()
        {
            var scenarios = m_scenarioManager.GetRelevantScenarios();
            var scenarioCount = scenarios.Count;
            // Clamped to scenarioCount, not count - 1. With 3 scenarios an id of 5 becomes 3,
            // m_scenario becomes null, the labels read 4 and 3, and the none panel is shown.
            m_scenarioId = Mathf.Min(m_scenarioId, scenarioCount);
            m_scenario = (m_scenarioId < scenarioCount) ? scenarios[m_scenarioId] : null;
            m_scenarioIdTxt.text = (m_scenarioId + 1).ToString();
            m_scenarioCountTxt.text = scenarioCount.ToString();
            m_scenarioName.text = ScenarioManager.GetAssemblyScenarioName(m_scenario);
            m_scenarioValidPanel.SetActive(m_scenario != null);
            m_scenarioNonePanel.SetActive(m_scenario == null);
            m_scenarioLoopToggle.isOn = ScenarioManager.GetAssemblyScenarioLoop(m_scenario);
            m_scenarioActivateAtStartToggle.isOn = ScenarioManager.GetAssemblyScenarioActivateAtStart(m_scenario);
            m_scenarioShowAssistanceToggle.isOn = ScenarioManager.GetShowScenarioAssistance(m_scenario);
            m_scenarioShowTaskListToggle.isOn = ScenarioManager.GetScenarioTaskListEnable(m_scenario);
        }

        void RefreshAssemblySteps()
        {
            m_scenarioSeries = ScenarioManager.GetScenarioSeries(m_scenario);

            var serieCount = m_scenarioSeries.Count;
            // Same clamp as the scenario id. Index serieCount stands for a new serie; it gets an
            // empty step list and the new-serie title panel.
            m_serieId = Mathf.Min(m_serieId, serieCount);

            m_scenarioSerie = (m_serieId < serieCount) ? m_scenarioSeries[m_serieId] : new List<XdeAsbStep>();

            m_serieTitleValidPanel.SetActive(m_serieId < serieCount);
            m_serieTitleNewPanel.SetActive(m_serieId == serieCount);
            m_serieIdTxt.text = (m_serieId + 1).ToString();
            m_serieCountTxt.text = serieCount.ToString();

            // If the serie shrank below the scroll offset, the window jumps back to its last step.
            // For example, offset 4 with 3 steps becomes 2, so only row 0 shows, as step 3. An
            // empty serie gives offset 0.
            if (m_assemblyInitStep >= m_scenarioSerie.Count)
            {
                m_assemblyInitStep = Math.Max(0, m_scenarioSerie.Count - 1);
            }
            // Rows past the end of the list are hidden. The numbers shown are one-based positions
            // in the whole serie, not in the window.
            for (int i = 0; i < m_numSteps; i++)
            {
                if (m_assemblyInitStep + i < m_scenarioSerie.Count)
                {
                    m_assemblySteps[i].SetActive(true);
                    m_assemblyStepsIds[i].text = (m_assemblyInitStep + i + 1).ToString() + ". ";
                    m_assemblyStepsNames[i].text = m_scenarioSerie[m_assemblyInitStep + i].name;
                }
                else
                {
                    m_assemblySteps[i].SetActive(false);
                }
            }
        }

        void RefreshAvailableSteps()
        {
            m_unusedSceneSteps = m_scenarioManager.GetSceneUnusedSteps();
            // Same clamp as the serie window: a shrunken list pulls the offset back to its last
            // entry, or to 0 when the list is empty.
            if (m_unusedInitStep >= m_unusedSceneSteps.Count)
            {
                m_unusedInitStep = Math.Max(0, m_unusedSceneSteps.Count - 1);
            }
            for (int i = 0; i < m_numSteps; i++)
            {
                if (m_unusedInitStep + i < m_unusedSceneSteps.Count)
                {
                    m_unusedSteps[i].SetActive(true);
                    m_unusedStepsIds[i].text = (m_unusedInitStep + i + 1).ToString() + ". ";
                    m_unusedStepsNames[i].text = m_unusedSceneSteps[m_unusedInitStep + i].name;
                }
                else
                {
                    m_unusedSteps[i].SetActive(false);
                }
            }
        }

        void RefreshSpecialStepsParameters()
        {
            // Dropdown values outside 0 to 4 match no case and leave the panels and the create
            // button as they were.
            switch (m_specialStepsDropdown.value)
            {
                case 0: // Start : tempo
                    m_specialStepsTempoPanel.SetActive(true);
                    m_specialStepsAudio.SetActive(false);
                    m_specialStepsScenarioPanel.SetActive(false);
                    m_create.interactable = true;
                    break;
                case 1: // Audio
                    m_specialStepsAudio.SetActive(true);
                    m_specialStepsTempoPanel.SetActive(false);
                    m_specialStepsScenarioPanel.SetActive(false);
                    m_create.interactable = true;
                    break;
                // Activate and deactivate both show the scenario id panel, which
                // OnCreateSpecialStep reads to pick the target scenario.
                case 2: // Activate
                case 4: // Desactivate
                    m_specialStepsTempoPanel.SetActive(false);
                    m_specialStepsAudio.SetActive(false);
                    m_specialStepsScenarioPanel.SetActive(true);
                    m_create.interactable = true;
                    break;
                // Break hides every parameter panel.
                case 3: // Break
                    m_specialStepsTempoPanel.SetActive(false);
                    m_specialStepsScenarioPanel.SetActive(false);
                    m_specialStepsAudio.SetActive(false);
                    m_create.interactable = true;
                    break;
            }
        }

        /// <summary>
        /// p_stepId is a row index; adding m_unusedInitStep turns it into an index in
        /// m_unusedSceneSteps, so row 1 at offset 4 picks entry 5. Add and insert differ only in
        /// the last argument passed to AddAssemblyStep.
        /// </summary>
        public void OnAddAssemblyStep(int p_stepId)
        {
            ScenarioManager.AddAssemblyStep(m_scenario, m_serieId, m_unusedSceneSteps[m_unusedInitStep + p_stepId], false);
            RefreshScenarioPanel();
        }

        public void OnInsertAssemblyStep(int p_stepId)
        {
            ScenarioManager.AddAssemblyStep(m_scenario, m_serieId, m_unusedSceneSteps[m_unusedInitStep + p_stepId], true);
            RefreshScenarioPanel();
        }

        /// <summary>
        /// Remove acts on a step of the current serie, while delete below acts on an entry of the
        /// unused list.
        /// </summary>
        public void OnRemoveAssemblyStep(int p_stepId)
        {
            ScenarioManager.RemoveAssemblyStep(m_scenarioSerie[m_assemblyInitStep + p_stepId]);
            RefreshScenarioPanel();
        }

        public void OnDeleteAssemblyStep(int p_stepId)
        {
            ScenarioManager.DeleteAssemblyStep(m_unusedSceneSteps[m_unusedInitStep + p_stepId]);
            RefreshScenarioPanel();
        }

        /// <summary>
        /// Tilt calls leave the lists unchanged, so no refresh follows them.
        /// </summary>
        public void OnTiltAssemblyStep(int p_stepId)
        {
            m_objectManager.TiltAssemblyStep(m_scenarioSerie[m_assemblyInitStep + p_stepId]);
        }

        public void OnTiltAssemblyUnusedStep(int p_stepId)
        {
            m_objectManager.TiltAssemblyStep(m_unusedSceneSteps[m_unusedInitStep + p_stepId]);
        }

        /// <summary>
        /// Scrolls only while a step lies beyond the last visible row. With 7 steps and 5 rows the
        /// offset can reach 2.
        /// </summary>
        public void OnScrollDownAssemblySteps()
        {
            if (m_assemblyInitStep + m_numSteps < m_scenarioSerie.Count)
            {
                ++m_assemblyInitStep;
                RefreshScenarioPanel(); ;
            }
        }

        public void OnScrollUpAssemblySteps()
        {
            if (m_assemblyInitStep > 0)
            {
                --m_assemblyInitStep;
                RefreshScenarioPanel(); ;
            }
        }

        public void OnScrollDownUnusedSteps()
        {
            if (m_unusedInitStep + m_numSteps < m_unusedSceneSteps.Count)
            {
                ++m_unusedInitStep;
                RefreshScenarioPanel(); ;
            }
        }

        public void OnScrollUpUnusedSteps()
        {
            if (m_unusedInitStep > 0)
            {
                --m_unusedInitStep;
                RefreshScenarioPanel(); ;
            }
        }

        /// <summary>
        /// Lets m_serieId reach m_scenarioSeries.Count, the slot for a new serie.
        /// </summary>
        public void OnScrollSerieIdUp()
        {
            if (m_serieId + 1 <= m_scenarioSeries.Count)
            {
                ++m_serieId;
                m_serieIdTxt.text = (m_serieId+1).ToString();
                RefreshScenarioPanel();
            }
        }

        public void OnScrollSerieIdDown()
        {
            if (m_serieId > 0)
            {
                --m_serieId;
                m_serieIdTxt.text = (m_serieId+1).ToString();
                RefreshScenarioPanel();
            }
        }

        public void OnRemoveSerie()
        {
            ScenarioManager.RemoveAssemblySerie(m_scenario, m_serieId);
            RefreshScenarioPanel();
        }

        public void OnAddScenario()
        {
            // If sceneObjects is null, the null-conditional passes a null transform.
            ScenarioManager.AddAssemblyScenario(m_objectManager.sceneObjects?.transform);
            RefreshScenarioPanel();
            OnScenarioAddClicked();
        }

        public void OnRemoveScenario()
        {
            ScenarioManager.RemoveAssemblyScenario(m_scenario);
            RefreshScenarioPanel();
        }

        public void OnRenameScenario()
        {
            ScenarioManager.SetAssemblyScenarioName(m_scenario, m_scenarioName.text);
            RefreshScenarioPanel();
        }

        public void OnTiltScenario()
        {
            m_objectManager.TiltAssemblyScenario(m_scenario);
        }

        /// <summary>
        /// Counts the scenarios afresh and, like the serie scroll, lets the id reach the count so
        /// the none panel can be shown.
        /// </summary>
        public void OnScrollScenarioIdUp()
        {
            var scenarioCount = m_scenarioManager.GetRelevantScenarios().Count;
            if (m_scenarioId + 1 <= scenarioCount)
            {
                ++m_scenarioId;
                m_scenarioIdTxt.text = (m_scenarioId + 1).ToString();
                RefreshScenarioPanel();
            }
        }

        public void OnScrollScenarioIdDown()
        {
            if (m_scenarioId > 0)
            {
                --m_scenarioId;
                m_scenarioIdTxt.text = (m_scenarioId + 1).ToString();
                RefreshScenarioPanel();
            }
        }

        public void OnTiltAssemblyScenario()
        {
            m_objectManager.TiltAssemblyScenario(m_scenario);
        }

        public void OnLoopAssemblyScenarioLoop()
        {
            ScenarioManager.SetAssemblyScenarioLoop(m_scenario, m_scenarioLoopToggle.isOn);
        }

        public void OnAssemblyScenarioActivateAtStart()
        {
            ScenarioManager.SetAssemblyScenarioActivateAtStart(m_scenario, m_scenarioActivateAtStartToggle.isOn);
        }

        public void OnRefreshSpecialStepsParameters()
        {
            RefreshSpecialStepsParameters();
        }

        /// <summary>
        /// The scenario id text is parsed as a one-based number for every step type, though only
        /// cases 2 to 5 use the result. "2" selects scenarios[1]; 0, negative numbers, values past
        /// the count or unparsable text give null.
        /// </summary>
        public void OnCreateSpecialStep()
        {
            XdeAsbScenario scenario = null;
            int stepScenarioId;
            if(int.TryParse(m_specialStepsScenarioIdValue.text, m_numberStyle, m_cultureInfo, out stepScenarioId))
            {
                var scenarios = m_scenarioManager.GetRelevantScenarios();
                scenario = stepScenarioId - 1 >= 0 && stepScenarioId - 1 < scenarios.Count ? scenarios[stepScenarioId - 1] : null;
            }
            // Case 5 has no branch in RefreshSpecialStepsParameters, so choosing it keeps whatever
            // panels were shown before.
            switch(m_specialStepsDropdown.value)
            {
                case 0: // Start : tempo
                    // A tempo step is created only when the text parses as a float. Otherwise
                    // nothing is created, but the panel is still refreshed.
                    if (float.TryParse(m_specialStepsTempoValue.text, m_numberStyle, m_cultureInfo, out float stepStartTempo))
                    {
                        m_scenarioManager.CreateTempo(stepStartTempo);
                    }
                    break;
                // No step is created here. A non-empty stored path is only forwarded to
                // SoundLoaded subscribers.
                case 1: // Audio
                    if (!string.IsNullOrEmpty(m_soundPath))
                        OnSoundLoaded(m_soundPath);
                    break;
                case 2: // Activate
                    m_scenarioManager.CreateManagementStep(XdeAsbActionStep.XdeAsbActionType.ACTIVATE, scenario);
                    break;
                case 3: // Break
                    m_scenarioManager.CreateManagementStep(XdeAsbActionStep.XdeAsbActionType.RESET_ALL, scenario);
                    break;
                case 4: // Desactivate
                    m_scenarioManager.CreateManagementStep(XdeAsbActionStep.XdeAsbActionType.DEACTIVATE, scenario);
                    break;
                case 5: // Validate step
                    m_scenarioManager.CreateManagementStep(XdeAsbActionStep.XdeAsbActionType.RESET, scenario);
                    break;
            }
            RefreshScenarioPanel();
        }

        public void OnAssemblyShowAssistance(bool p_show)
        {
            m_scenarioManager.ShowScenarioAssistance(m_scenario, p_show);
        }

        /// <summary>
        /// Turning the task list on is skipped when it is already enabled, so the selection and
        /// camera are reset only on a real change. When shown, the task list's referential is
        /// selected and the camera recentred. The null-conditional chain yields null when there is
        /// no scenario or no XdeAsbTaskList component.
        /// </summary>
        public void OnAssemblyShowTaskList(bool p_show)
        {
            if (p_show && ScenarioManager.GetScenarioTaskListEnable(m_scenario)) return;
            m_scenarioManager.ShowTaskList(m_scenario, p_show);
            if (p_show)
            {
                var referential = m_scenario?.GetComponent<XdeAsbTaskList>()?.referential;
                m_objectManager.SelectTarget(referential);
                FindObjectOfType<MouseManager>()?.RecenterCamera();
            }
        }

        /// <summary>
        /// Only stores the path. The sound is passed on later, when an audio step is created.
        /// </summary>
        private void OnChangeSound(string p_soundPath)
        {
            m_soundPath = p_soundPath;
        }

        /// <summary>
        /// Derived classes can override these raisers to change how the events are fired.
        /// </summary>
        protected virtual void OnSoundLoaded(string p_path)
        {
            SoundLoaded?.Invoke(p_path);
        }

        protected virtual void OnScenarioAddClicked()
        {
            ScenarioAddClicked?.Invoke();
        }
    }
}
