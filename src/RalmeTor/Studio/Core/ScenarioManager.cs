using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using RalmeTor.Assembly;
using Object = UnityEngine.Object;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Edits and drives the assembly scenarios of the Studio scene. A scenario owns the steps that
    /// stand under it; its steps form series: a serie starts with a step that depends on no other
    /// step of the scenario, and each following step depends on the one before, so the series of a
    /// scenario run side by side and the steps of one serie one after the other. Steps in the scene
    /// that no scenario owns are the unused steps. Objects under an <see cref="AssemblyCuller"/> take
    /// no part.
    /// </summary>
    public class ScenarioManager : MonoBehaviour
    {
        [SerializeField] private Transform m_sceneObjects;

        #region scene queries
        static bool IsCulled(Component p_component)
        {
            return p_component == null || p_component.GetComponentInParent<AssemblyCuller>() != null;
        }

        static List<T> FindInScene<T>() where T : Component
        {
            return Object.FindObjectsOfType<T>(true).Where(p_item => !IsCulled(p_item)).ToList();
        }

        public List<XdeAsbScenario> GetRelevantScenarios()
        {
            return FindInScene<XdeAsbScenario>();
        }

        public List<XdeAsbPlacing> GetScenePlacings()
        {
            return FindInScene<XdeAsbPlacing>();
        }

        public List<XdeAsbStep> GetSceneUnusedSteps()
        {
            return FindInScene<XdeAsbStep>().Where(p_step => !(p_step is XdeAsbScenario) && GetScenario(p_step) == null).ToList();
        }

        /// <summary>The scenario that owns the step: the nearest one above it, or null.</summary>
        public static XdeAsbScenario GetScenario(XdeAsbStep p_step)
        {
            if (p_step == null) return null;
            Transform l_parent = p_step.transform.parent;
            return l_parent != null ? l_parent.GetComponentInParent<XdeAsbScenario>() : null;
        }

        static List<XdeAsbStep> GetScenarioSteps(XdeAsbScenario p_scenario)
        {
            var l_steps = new List<XdeAsbStep>();
            if (p_scenario == null) return l_steps;
            p_scenario.GetComponentsInChildren(true, l_steps);
            l_steps.RemoveAll(p_step => p_step == p_scenario || GetScenario(p_step) != p_scenario);
            return l_steps;
        }

        /// <summary>The series of the scenario, each in running order; none for a null scenario.</summary>
        public static List<List<XdeAsbStep>> GetScenarioSeries(XdeAsbScenario p_scenario)
        {
            var l_series = new List<List<XdeAsbStep>>();
            var l_steps = GetScenarioSteps(p_scenario);
            var l_left = new List<XdeAsbStep>(l_steps);
            foreach (var l_first in l_steps.Where(p_step => !p_step.dependencies.Any(p_dep => p_dep != null && l_steps.Contains(p_dep))))
            {
                var l_serie = new List<XdeAsbStep>();
                for (var l_step = l_first; l_step != null && l_left.Remove(l_step);)
                {
                    l_serie.Add(l_step);
                    var l_current = l_step;
                    l_step = l_left.FirstOrDefault(p_next => p_next.dependencies.Contains(l_current));
                }
                l_series.Add(l_serie);
            }
            return l_series;
        }
        #endregion

        #region scenario edition
        public static XdeAsbScenario AddAssemblyScenario(GameObject p_gameObject)
        {
            if (p_gameObject == null) return null;
            return CreateComponent(p_gameObject, typeof(XdeAsbScenario)) as XdeAsbScenario;
        }

        /// <summary>Creates a new scenario object under the parent.</summary>
        public static XdeAsbScenario AddAssemblyScenario(Transform p_parent)
        {
            var l_scenario = new GameObject("Scenario");
            l_scenario.transform.SetParent(p_parent, false);
            return AddAssemblyScenario(l_scenario);
        }

        /// <summary>Its steps stay in the scene as unused steps; the scenario is destroyed.</summary>
        public static void RemoveAssemblyScenario(XdeAsbScenario p_scenario)
        {
            if (p_scenario == null) return;
            foreach (var l_step in GetScenarioSteps(p_scenario))
            {
                RemoveAssemblyStep(l_step);
            }
            DestroyStep(p_scenario);
        }

        /// <summary>
        /// Puts the step in the scenario: at the end of the serie, or at its start when inserting; an
        /// index past the last serie starts a new serie.
        /// </summary>
        public static void AddAssemblyStep(XdeAsbScenario p_scenario, int p_serieIndex, XdeAsbStep p_step, bool p_insert)
        {
            if (p_scenario == null || p_step == null || p_step == p_scenario) return;
            Unlink(p_step);
            var l_series = GetScenarioSeries(p_scenario).Where(p_serie => p_serie[0] != p_step).ToList();
            p_step.transform.SetParent(p_scenario.transform, true);
            if (p_serieIndex < 0 || p_serieIndex >= l_series.Count)
            {
                return;
            }
            var l_serie = l_series[p_serieIndex];
            if (p_insert)
            {
                var l_first = l_serie[0];
                p_step.dependencies.AddRange(l_first.dependencies);
                l_first.dependencies.Clear();
                l_first.dependencies.Add(p_step);
                p_step.transform.SetSiblingIndex(l_first.transform.GetSiblingIndex());
            }
            else
            {
                var l_last = l_serie[l_serie.Count - 1];
                p_step.dependencies.Add(l_last);
                p_step.transform.SetSiblingIndex(l_last.transform.GetSiblingIndex() + 1);
            }
        }

        /// <summary>Takes the step out of its scenario: it becomes an unused step of the scene.</summary>
        public static void RemoveAssemblyStep(XdeAsbStep p_step)
        {
            var l_scenario = GetScenario(p_step);
            if (l_scenario == null) return;
            Unlink(p_step);
            p_step.transform.SetParent(l_scenario.transform.parent, true);
        }

        public static void DeleteAssemblyStep(XdeAsbStep p_step)
        {
            if (p_step == null) return;
            Unlink(p_step);
            DestroyStep(p_step);
        }

        public static void RemoveAssemblySerie(XdeAsbScenario p_scenario, int p_serieIndex)
        {
            var l_series = GetScenarioSeries(p_scenario);
            if (p_serieIndex < 0 || p_serieIndex >= l_series.Count) return;
            foreach (var l_step in l_series[p_serieIndex])
            {
                RemoveAssemblyStep(l_step);
            }
        }

        /// <summary>Deletes every step (scenarios aside) on the object and under it.</summary>
        public static void RemoveAllAssemblySteps(Transform p_root)
        {
            if (p_root == null) return;
            foreach (var l_step in p_root.GetComponentsInChildren<XdeAsbStep>(true).Where(p_step => !(p_step is XdeAsbScenario)))
            {
                DeleteAssemblyStep(l_step);
            }
        }

        /// <summary>The steps that waited for this one wait for what it waited for.</summary>
        static void Unlink(XdeAsbStep p_step)
        {
            foreach (var l_next in Object.FindObjectsOfType<XdeAsbStep>(true).Where(p_next => p_next.dependencies.Contains(p_step)))
            {
                int l_index = l_next.dependencies.IndexOf(p_step);
                l_next.dependencies.RemoveAt(l_index);
                l_next.dependencies.InsertRange(l_index, p_step.dependencies.Where(p_dep => p_dep != null && !l_next.dependencies.Contains(p_dep)));
            }
            p_step.dependencies.Clear();
        }

        /// <summary>A step alone on its object takes the object with it; otherwise only the component goes.</summary>
        static void DestroyStep(XdeAsbStep p_step)
        {
            if (p_step.transform.childCount == 0 && p_step.GetComponents<Component>().Length <= 2)
                DestroyImmediate(p_step.gameObject);
            else
                DestroyImmediate(p_step);
        }

        public XdeAsbTempo CreateTempo(float p_tempo)
        {
            var l_tempo = CreateStep<XdeAsbTempo>($"Wait for {p_tempo} sec");
            l_tempo.tempo = p_tempo;
            return l_tempo;
        }

        public XdeAsbActionStep CreateManagementStep(XdeAsbActionStep.XdeAsbActionType p_type, XdeAsbScenario p_scenario)
        {
            var l_step = CreateStep<XdeAsbActionStep>(p_scenario != null ? $"{p_type} {p_scenario.name}" : p_type.ToString());
            l_step.type = p_type;
            l_step.scenario = p_scenario;
            return l_step;
        }

        T CreateStep<T>(string p_name) where T : XdeAsbStep
        {
            var l_object = new GameObject(p_name);
            l_object.transform.SetParent(m_sceneObjects, false);
            return (T)CreateComponent(l_object, typeof(T));
        }
        #endregion

        #region scenario settings
        public static string GetAssemblyScenarioName(XdeAsbScenario p_scenario) => p_scenario != null ? p_scenario.name : string.Empty;

        public static void SetAssemblyScenarioName(XdeAsbScenario p_scenario, string p_name)
        {
            if (p_scenario != null) p_scenario.name = p_name;
        }

        public static bool GetAssemblyScenarioLoop(XdeAsbScenario p_scenario) => p_scenario != null && p_scenario.loop;

        public static void SetAssemblyScenarioLoop(XdeAsbScenario p_scenario, bool p_loop)
        {
            if (p_scenario != null) p_scenario.loop = p_loop;
        }

        public static bool GetAssemblyScenarioActivateAtStart(XdeAsbScenario p_scenario) => p_scenario != null && p_scenario.activateAfterReset;

        public static void SetAssemblyScenarioActivateAtStart(XdeAsbScenario p_scenario, bool p_activate)
        {
            if (p_scenario != null) p_scenario.activateAfterReset = p_activate;
        }

        /// <summary>The assistance is the scenario's visual guides, its task list aside.</summary>
        static IEnumerable<XdeAsbVisualGuide> GetAssistances(XdeAsbScenario p_scenario)
        {
            return p_scenario != null ? p_scenario.GetComponents<XdeAsbVisualGuide>().Where(p_guide => !(p_guide is XdeAsbTaskList)) : Enumerable.Empty<XdeAsbVisualGuide>();
        }

        public static bool GetShowScenarioAssistance(XdeAsbScenario p_scenario) => GetAssistances(p_scenario).Any(p_guide => p_guide.enabled);

        /// <summary>Showing gives a scenario without guides an outline of the parts to place.</summary>
        public void ShowScenarioAssistance(XdeAsbScenario p_scenario, bool p_show)
        {
            if (p_scenario == null) return;
            if (p_show && !GetAssistances(p_scenario).Any())
                CreateComponent(p_scenario.gameObject, typeof(XdeAsbOutline));
            foreach (var l_guide in GetAssistances(p_scenario))
                l_guide.enabled = p_show;
            p_scenario.InitialiseVisualHelpers();
        }

        public static bool GetScenarioTaskListEnable(XdeAsbScenario p_scenario)
        {
            var l_taskList = p_scenario != null ? p_scenario.GetComponent<XdeAsbTaskList>() : null;
            return l_taskList != null && l_taskList.enabled;
        }

        public void ShowTaskList(XdeAsbScenario p_scenario, bool p_show)
        {
            if (p_scenario == null) return;
            var l_taskList = p_scenario.GetComponent<XdeAsbTaskList>();
            if (l_taskList == null)
            {
                if (!p_show) return;
                l_taskList = (XdeAsbTaskList)CreateComponent(p_scenario.gameObject, typeof(XdeAsbTaskList));
            }
            l_taskList.enabled = p_show;
            if (p_show)
                l_taskList.InstantiateTaskListGenerator();
            if (l_taskList.taskListGenerator != null)
                l_taskList.taskListGenerator.gameObject.SetActive(p_show);
            p_scenario.InitialiseVisualHelpers();
        }

        /// <summary>Shows again the task lists of the scenarios that have theirs enabled.</summary>
        public void ShowScenarioTaskLists()
        {
            foreach (var l_scenario in GetRelevantScenarios().Where(GetScenarioTaskListEnable))
            {
                ShowTaskList(l_scenario, true);
            }
        }
        #endregion

        #region components
        /// <summary>The component of that type on the object, else a new one, injected by the scene's container.</summary>
        public static Component CreateComponent(GameObject p_gameObject, Type p_type)
        {
            var l_component = p_gameObject.GetComponent(p_type);
            if (l_component != null) return l_component;
            var l_context = FindObjectOfType<SceneContext>();
            return l_context != null && l_context.Container != null
                ? l_context.Container.InstantiateComponent(p_type, p_gameObject)
                : p_gameObject.AddComponent(p_type);
        }

        public static void RemoveComponent(GameObject p_gameObject, Type p_type)
        {
            var l_component = p_gameObject != null ? p_gameObject.GetComponent(p_type) : null;
            if (l_component != null) DestroyImmediate(l_component);
        }
        #endregion

        #region robots and keypoints
        /// <summary>
        /// Gives the part a cartesian coupling that pulls its body toward a reference frame: the
        /// robot that a robot move drives from keypoint to keypoint. The coupling waits for the step.
        /// </summary>
        public static void AddRobotToTarget(Transform p_target)
        {
            if (p_target == null || p_target.GetComponentInChildren<XdeCartesianPDcoupling>() != null) return;
            var l_reference = new GameObject(p_target.name + "_Reference").transform;
            l_reference.SetParent(p_target.parent, false);
            l_reference.SetPositionAndRotation(p_target.position, p_target.rotation);
            var l_coupling = (XdeCartesianPDcoupling)CreateComponent(p_target.gameObject, typeof(XdeCartesianPDcoupling));
            l_coupling.targetRigidBody = p_target.GetComponent<XdeRigidBody>();
            l_coupling.H_ref = l_reference;
            l_coupling.enableOnStart = false;
        }

        public static void RemoveRobotKeypoint(XdeAsbRobotMove p_robotMove)
        {
            if (p_robotMove == null) return;
            foreach (var l_keypoint in p_robotMove.keypoints.Where(p_keypoint => p_keypoint != null).ToArray())
                DestroyImmediate(l_keypoint);
            p_robotMove.keypoints.Clear();
        }

        public static void RemoveTargetKeypoint(XdeAsbPlacing p_placing)
        {
            if (p_placing == null) return;
            foreach (var l_keypoint in p_placing.keypoints.Where(p_keypoint => p_keypoint != null).ToArray())
                DestroyImmediate(l_keypoint);
            p_placing.keypoints.Clear();
        }

        /// <summary>Each keypoint that follows the hierarchy finds again the body it belongs to.</summary>
        public static void CheckKeypointParents()
        {
            foreach (var l_keypoint in FindInScene<XdeAsbKeypoint>().Where(p_keypoint => p_keypoint.setParentFromHierarchy))
                l_keypoint.SetParentFromHierarchy();
        }

        /// <summary>Each interest point that follows the hierarchy finds again its part.</summary>
        public static void CheckInterestPoints()
        {
            foreach (var l_point in FindInScene<XdeAsbInterestPoint>().Where(p_point => p_point.setPartFromHierarchy))
                l_point.SetPart(l_point.transform);
        }
        #endregion

        #region simulation
        /// <summary>Before a run, each separator gives the assembly bodies groups of their own.</summary>
        public static void SeparateAssemblyLayers()
        {
            foreach (var l_separator in FindObjectsOfType<XdeAsbGroupSeparator>())
                l_separator.SeparateGroups();
#pragma warning disable CS0618
            foreach (var l_separator in FindObjectsOfType<XdeAsbLayerSepartor>())
                l_separator.SeparateLayers();
        }

        public static void CleanAssemblyLayers()
        {
            foreach (var l_separator in FindObjectsOfType<XdeAsbGroupSeparator>())
                l_separator.CleanGroups();
            foreach (var l_separator in FindObjectsOfType<XdeAsbLayerSepartor>())
                l_separator.CleanLayers();
#pragma warning restore CS0618
        }

        public void InitAllAssemblyScenarios()
        {
            foreach (var l_scenario in GetRelevantScenarios())
                l_scenario.Initialise();
        }

        /// <summary>Stops the scenarios and clears their guides.</summary>
        public static void ClearAllAssemblyScenarios()
        {
            foreach (var l_scenario in FindInScene<XdeAsbScenario>())
            {
                if (l_scenario.IsActive)
                    l_scenario.Deactivate();
                l_scenario.ClearVisualHelpers();
            }
        }

        public async Task ResetAllAssemblyScenarios()
        {
            foreach (var l_scenario in GetRelevantScenarios())
                await l_scenario.ReinitialiseAsync();
        }

        public void ResetAssemblyScenario(XdeAsbScenario p_scenario)
        {
            if (p_scenario != null) p_scenario.Reinitialise();
        }

        public void GoToNextAssemblyStep(XdeAsbScenario p_scenario)
        {
            if (p_scenario != null) p_scenario.GoToNextStep();
        }

        /// <summary>The parts take where they stand as the state that a reset brings them back to.</summary>
        public async Task SetCurrentStateAsInitStateAsync()
        {
            foreach (var l_part in FindInScene<XdeAsbPart>())
                await l_part.SetCurrentStateAsInitStateAsync();
        }
        #endregion
    }
}
