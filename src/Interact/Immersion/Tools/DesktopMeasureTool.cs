/*
 * Drives desktop measuring from the mouse by casting a ray from the parent camera through the
 * cursor each frame and handing the hit to whichever measuring tool is selected. Awake fetches the
 * camera and the sibling ruler and protractor components that the attributes require, and Start
 * then selects the protractor. Every frame, Update sends the hit to the tool's preview. A
 * left-button release commits a measurement, and the Cancel button aborts the current one.
 */
using UnityEngine;

namespace Interact.Immersion.Tools
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RulerTool))]
    [RequireComponent(typeof(ProtractorTool))]
    public class DesktopMeasureTool : MonoBehaviour
    {
        /// <summary>
        /// Min(0) keeps both inspector values non-negative; they are exposed read-only below.
        /// </summary>
        [SerializeField, Min(0)] private float m_lineSize = .004f;
        [SerializeField, Min(0)] private int m_textSize = 30;

        public float LineSize => m_lineSize;

        public int TextSize => m_textSize;

        /// <summary>
        /// Forwards to the static Snap.Threshold, so a value set through any instance is the one
        /// every Snap caller reads.
        /// </summary>
        public float SnapThreshold
        {
            get => Snap.Threshold;
            set => Snap.Threshold = value;
        }

        private enum MeasureMode
        {
            NONE,
            RULER,
            PROTRACTOR
        }

        private IMeasureTool m_currentTool;

        /// <summary>
        /// Write-only selector: RULER and PROTRACTOR pick the matching sibling component, while
        /// NONE clears the tool so each ?. call in Update does nothing.
        /// </summary>
        private MeasureMode CurrentMeasureMode
        {
            set
            {
                switch (value)
                {
                    case MeasureMode.RULER:
                        m_currentTool = m_rulerTool;
                        break;
                    case MeasureMode.PROTRACTOR:
                        m_currentTool = m_protractorTool;
                        break;
                    case MeasureMode.NONE:
                        m_currentTool = null;
                        break;
                }
            }
        }

        private Camera m_camera;
        private RulerTool m_rulerTool;
        private LineRenderer m_outlineRenderer;
        private ProtractorTool m_protractorTool;

        void Awake()
        {
            // GetComponentInParent checks this object first, then its ancestors; Update
            // dereferences m_camera every frame.
            m_camera = GetComponentInParent<Camera>();
            m_rulerTool = GetComponent<RulerTool>();
            m_protractorTool = GetComponent<ProtractorTool>();
            SetupOutlineRenderer();
        }

        private void SetupOutlineRenderer()
        {
            // Reuses a LineRenderer already on the object rather than adding a second one.
            m_outlineRenderer = (gameObject.GetComponent<LineRenderer>()) ? gameObject.GetComponent<LineRenderer>() : gameObject.AddComponent<LineRenderer>();
            m_outlineRenderer.loop = false;
            m_outlineRenderer.startColor = new Color(0.1f, 0.1f, 0.1f, 1);
            m_outlineRenderer.endColor = new Color(0.1f, 0.1f, 0.1f, 1);
            m_outlineRenderer.startWidth = 0.01f;
            m_outlineRenderer.endWidth = 0.01f;
            m_outlineRenderer.useWorldSpace = true;
            m_outlineRenderer.material = new Material(Shader.Find("GUI/Text Shader"))
            {
                name = "Outline Shader",
                shader = Shader.Find("GUI/Text Shader"),
                color = Color.yellow
            };
            // Starts hidden; nothing shown here enables it.
            m_outlineRenderer.enabled = false;
        }

        void Start()
        {
            // Runs after Awake, so m_protractorTool has already been fetched when it is selected.
            CurrentMeasureMode = MeasureMode.PROTRACTOR;
        }

        void Update()
        {
            // The raycast's return value is not checked, so the tool receives hit whether or not
            // the ray struck anything.
            UniversalRaycast.Raycast(m_camera.ScreenPointToRay(Input.mousePosition), out UniversalRaycastHit hit, Mathf.Infinity, -5, QueryTriggerInteraction.UseGlobal);

            m_currentTool?.OnUpdatePreview(hit);

            // Preview runs before the commit, so on a release frame both calls see the same hit.
            if (Input.GetMouseButtonUp(0))
            {
                m_currentTool?.OnMeasure(hit);
            }

            if (Input.GetButtonUp("Cancel"))
            {   
                m_currentTool?.OnCancelCurrentMeasure();
            }
        }
    }
}
