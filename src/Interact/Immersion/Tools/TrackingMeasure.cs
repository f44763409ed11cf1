/*
 * Draws a lasting measurement between two anchor objects as a green line with a label showing the
 * length in millimetres, and raises an event when the length changes. With ExecuteInEditMode,
 * Awake, Start and Update also run in the editor. Each frame, Update moves the label to the
 * anchors' midpoint, compares the length with the last one, redraws the line and rewrites the
 * label. The line needs both objects and both anchors, while the label and length tracking need
 * only the anchors.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace Interact.Immersion.Tools
{
    /// <summary>
    /// Component that updates the visualisation of a persistent measure based on
    /// the TrackingObjects of start and end objects.
    /// </summary>
    [ExecuteInEditMode, RequireComponent(typeof(LineRenderer))]
    [RequireComponent(typeof(TextMesh))]
    public class TrackingMeasure : MonoBehaviour
    {
        //The start and end values of the measure, created based on the snap point
        [SerializeField]
        private GameObject m_startObject;
        [SerializeField]
        private GameObject m_endObject;

        //The tracking visualisation of the start and end anchor
        [SerializeField]
        private GameObject m_startAnchor;
        [SerializeField]
        private GameObject m_endAnchor;

        public Quaternion m_defaultRotation = Quaternion.identity;
        public string m_name = "";

        public GameObject StartAnchor
        {
            get
            {
                return m_startAnchor;
            }
            set
            {
                // The previous anchor object is destroyed at once, also outside play mode.
                if (m_startAnchor)
                {
                    DestroyImmediate(m_startAnchor);
                }
                m_startAnchor = value;
            }
        }

        public GameObject EndAnchor
        {
            get
            {
                return m_endAnchor;
            }
            set
            {
                if (m_endAnchor)
                {
                    DestroyImmediate(m_endAnchor);
                }
                m_endAnchor = value;
            }
        }


        [SerializeField]
        private bool m_lookAtCamera;
        [SerializeField]
        private GameObject m_measureValue;

        public bool LookAtCamera
        {
            get
            {
                return m_lookAtCamera;
            }

            // Saves this object's rotation when look-at is turned on and restores it when turned
            // off. Setting the current value leaves the rotation untouched.
            set
            {
                if (value != m_lookAtCamera)
                {
                    if (value)
                    {
                        m_defaultRotation = transform.rotation;
                    }
                    else
                    {
                        transform.rotation = m_defaultRotation;
                    }
                }

                m_lookAtCamera = value;
            }
        }

        public GameObject StartObject
        {
            get
            {
                return m_startObject;
            }

            set
            {
                // Clearing the start object also destroys its anchor, which hides the line and
                // empties the label.
                if (value == null)
                {
                    StartAnchor = null;
                }

                m_startObject = value;
                UpdateLine();
            }
        }

        public GameObject EndObject
        {
            get
            {
                return m_endObject;
            }

            set
            {
                if (value == null)
                {
                    EndAnchor = null;
                }

                m_endObject = value;
                UpdateLine();
            }
        }

        /// <summary>
        /// Length at the last change event or from Start, otherwise 0.
        /// </summary>
        private float m_prevLength;

        public UnityEvent m_onLengthChanged;

        public TextMesh m_textMesh;

        private LineRenderer m_lineRenderer;

        private Camera m_camera;

        private void Awake()
        {
            m_lineRenderer = GetComponent<LineRenderer>();
            // Each Awake creates a new material, looking up its shader by name.
            m_lineRenderer.material = new Material(Shader.Find("GUI/Text Shader"))
            {
                name = "Persistent Measure Material"
            };

            m_lineRenderer.startWidth = 0.01f;
            m_lineRenderer.endWidth = 0.01f;

            m_lineRenderer.startColor = Color.green;
            m_lineRenderer.endColor = Color.green;

            m_lineRenderer.positionCount = 0;

            // Cached once; without a main camera, turning the label toward the camera is skipped.
            m_camera = Camera.main;
        }

        private void Start()
        {
            if (m_startAnchor && m_endAnchor)
            {
                // Seeding the length here keeps the first Update from raising a change event for
                // anchors that already exist.
                float distance = Vector3.Distance(m_startAnchor.transform.position, m_endAnchor.transform.position);
                m_prevLength = distance;
            }
        }

        private void UpdateLine()
        {
            if (m_startObject && m_startAnchor && m_endObject && m_endAnchor)
            {
                m_lineRenderer.positionCount = 2;
                m_lineRenderer.SetPosition(0, m_startAnchor.transform.position);
                m_lineRenderer.SetPosition(1, m_endAnchor.transform.position);
            }
            else
            {
                m_lineRenderer.positionCount = 0;
            }
        }

        private void Update()
        {
            if (m_startAnchor && m_endAnchor && m_textMesh)
            {
                m_textMesh.transform.position = (m_endAnchor.transform.position + m_startAnchor.transform.position) / 2;
            }
            CheckLengthChanged();
            UpdateLine();
            UpdateTextMesh();
        }

        private void CheckLengthChanged()
        {
            if (!m_startAnchor
                || !m_endAnchor)
            {
                return;
            }

            float updatedLength = Vector3.Distance(m_startAnchor.transform.position, m_endAnchor.transform.position);

            // float.Epsilon is the smallest positive float, so almost any length change raises the
            // event and becomes the new reference.
            if (Math.Abs(updatedLength - m_prevLength) > float.Epsilon)
            {
                m_onLengthChanged.Invoke();
                m_prevLength = updatedLength;
            }
        }

        private void UpdateTextMesh()
        {
            if (!m_startAnchor || !m_endAnchor)
            {
                if (m_textMesh)
                {
                    m_textMesh.text = "";
                }
                return;
            }

            // With no label object, a child named Value with its own TextMesh is created, and it
            // replaces m_textMesh.
            if (!m_measureValue)
            {
                m_measureValue = new GameObject("Value")
                {
                    transform = { parent = transform },
                };
                m_textMesh = m_measureValue.AddComponent<TextMesh>();
                m_textMesh.text = "";
                m_textMesh.anchor = TextAnchor.UpperCenter;
                m_textMesh.characterSize = 0.01f;
                m_textMesh.fontSize = 100;
            }

            if (m_name.Length > 0)
            {
                m_textMesh.text =  m_name + ": ";
            }
            else
            {
                m_textMesh.text = "";
            }

            // Distance is taken as metres and floored to whole millimetres in invariant culture.
            // Example: 1.2345 shows as 1234 mm.
            m_textMesh.text += Mathf.FloorToInt(Vector3.Distance(m_startAnchor.transform.position,m_endAnchor.transform.position) * 1000).ToString(CultureInfo.InvariantCulture)+ " mm";

            if (LookAtCamera && m_camera)
            {
                // Aims the label at the camera's position mirrored through the label, so its
                // forward axis points straight away from the camera.
                m_textMesh.transform.LookAt(2 * m_textMesh.transform.position - m_camera.transform.position);
            }
        }
    }
}
