using System;
using System.Collections;
using RalmeTor.Assembly;
using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Holds the Studio scene's objects (under <see cref="sceneObjects"/>) and its selection: the
    /// current target, a secondary target picked in SECONDARY mode, and the manipulation mode.
    /// Tilting a target makes it blink for a moment so the user can find it in the scene.
    /// </summary>
    public class ObjectManager : MonoBehaviour
    {
        public enum SelectionMode { MAIN, SECONDARY, OBJECT, TREE, Normal = MAIN }
        public enum ManipulationMode { NONE, TRANSLATION, ROTATION, SCALE, TELEPORT, MEASURE }

        private const int TILT_BLINKS = 3;
        private const float TILT_PERIOD = 0.15f;

        public GameObject sceneObjects;
        public string selectionFilterTag = "Selectable";
        public string manipulationFilterTag = "Manipulable";
        [SerializeField] private Color m_secondaryTargetColor = Color.cyan;

        private SelectionMode m_selectMode = SelectionMode.MAIN;
        private ManipulationMode m_manipMode = ManipulationMode.NONE;
        private ManipulationMode m_manipModeBeforeSimulation = ManipulationMode.NONE;
        private Coroutine m_tilt;

        public Transform CurrentTarget { get; private set; }
        public Transform SecondaryTarget { get; private set; }
        public SelectionMode SelectMode => m_selectMode;
        public Color SecondaryTargetColor => m_secondaryTargetColor;

        public ManipulationMode ManipMode
        {
            get => m_manipMode;
            set
            {
                if (m_manipMode == value) return;
                m_manipMode = value;
                ManipulationModeChanged?.Invoke();
            }
        }

        public event Action TargetChanged;
        public event Action SelectionModeChanged;
        public event Action ManipulationModeChanged;
        public event Action TargetDuplicated;
        public event Action TargetDeleted;
        public event Action AllTargetDeleted;

        private void Awake()
        {
            if (sceneObjects == null)
            {
                sceneObjects = new GameObject("SceneObjects");
            }
        }

        /// <summary>
        /// In SECONDARY mode the target becomes the secondary one; otherwise it becomes the current
        /// target and the secondary one is dropped.
        /// </summary>
        public void SelectTarget(Transform p_target)
        {
            if (m_selectMode == SelectionMode.SECONDARY)
            {
                SecondaryTarget = p_target;
            }
            else
            {
                CurrentTarget = p_target;
                SecondaryTarget = null;
            }
            TargetChanged?.Invoke();
        }

        public void UnselectTarget()
        {
            CurrentTarget = null;
            SecondaryTarget = null;
            TargetChanged?.Invoke();
        }

        public void SwitchSelectionMode(SelectionMode p_mode)
        {
            m_selectMode = p_mode;
            SelectionModeChanged?.Invoke();
        }

        public void TiltTarget(Transform p_target) => TiltTarget(p_target, Color.white);

        public void TiltTarget(Transform p_target, Color p_color)
        {
            if (p_target == null) return;
            if (m_tilt != null) StopCoroutine(m_tilt);
            m_tilt = StartCoroutine(Blink(p_target));
        }

        public void TiltAssemblyStep(XdeAsbStep p_step) => TiltTarget(p_step != null ? p_step.transform : null);

        public void TiltAssemblyScenario(XdeAsbScenario p_scenario) => TiltAssemblyStep(p_scenario);

        /// <summary>
        /// Objects are not manipulated while physics runs: the selection is dropped and the
        /// manipulation mode comes back when the simulation stops.
        /// </summary>
        public void StartSimulation()
        {
            m_manipModeBeforeSimulation = m_manipMode;
            ManipMode = ManipulationMode.NONE;
            UnselectTarget();
        }

        public void StopSimulation()
        {
            ManipMode = m_manipModeBeforeSimulation;
        }

        public void DeleteAllObjects()
        {
            foreach (Transform l_child in sceneObjects.transform)
            {
                Destroy(l_child.gameObject);
            }
            CurrentTarget = null;
            SecondaryTarget = null;
            AllTargetDeleted?.Invoke();
            TargetChanged?.Invoke();
        }

        private IEnumerator Blink(Transform p_target)
        {
            Renderer[] l_renderers = p_target.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < TILT_BLINKS * 2; i++)
            {
                foreach (Renderer l_renderer in l_renderers)
                {
                    if (l_renderer != null) l_renderer.enabled = !l_renderer.enabled;
                }
                yield return new WaitForSeconds(TILT_PERIOD);
            }
            m_tilt = null;
        }
    }
}
