/*
 * Builds and tears down a measurement visual. Create makes a "Measure" GameObject under the given
 * parent, attaches this component to it, and adds three child objects: StartOffset, Offset and
 * EndOffset. Each child holds a black, two-point, world-space LineRenderer 0.001 wide; all three
 * share one GUI/Text Shader material and start inactive. SetActive shows or hides them, and the
 * start and end lines follow only when m_isOffset is set. Destroy removes all four objects once,
 * and OnDestroy sends Unity's teardown through the same guarded path.
 */
using Interact.Geometry;
using System;
using UnityEngine;

namespace Interact.Immersion.Tools
{
    /// <summary>
    /// Has no members here, so its only effect is being present as a component type on a
    /// GameObject.
    /// </summary>
    internal class RulerLabelTag : MonoBehaviour { }

    [Serializable]
    internal class OffsetMeasure : MonoBehaviour
    {
        public Snap.SnapPoint m_start;
        public Snap.SnapPoint m_end;

        public GameObject m_container;
        public GameObject m_startOffset;
        public GameObject m_endOffset;

        public GameObject m_offset;

        public LineRenderer m_startOffsetLine;
        public LineRenderer m_endOffsetLine;
        public LineRenderer m_offsetLine;

        /// <summary>
        /// When false, SetActive toggles only the Offset object and leaves StartOffset and
        /// EndOffset in whatever state they already have.
        /// </summary>
        public bool m_isOffset;

        private bool m_isDestroyed = false;

        /// <summary>
        /// Unity calls this on the main thread when the component is destroyed, for example on scene unload.
        /// </summary>
        private void OnDestroy()
        {
            Destroy();
        }

        /// <summary>
        /// When Create built this component, it sits on m_container, so destroying the container
        /// destroys the component too. Unity then runs OnDestroy, which calls back in, and
        /// m_isDestroyed makes that second call return at once. The fields are nulled so that later
        /// access finds no objects.
        /// </summary>
        public void Destroy()
        {
            if (m_isDestroyed) return;

            Destroy(m_startOffset);
            Destroy(m_endOffset);
            Destroy(m_offset);
            Destroy(m_container);

            m_container = null;
            m_startOffset = null;
            m_endOffset = null;
            m_offset = null;

            m_isDestroyed = true;
        }

        public static OffsetMeasure Create(Transform p_parent)
        {
            GameObject l_container = new GameObject
            {
                name = "Measure",
                transform = { parent = p_parent }
            };

            // This single material instance is shared by StartOffset, Offset and, through the
            // clone, EndOffset, so changing its properties changes all three lines.
            Material l_offsetMaterial = new Material(Shader.Find("GUI/Text Shader"))
            {
                name = "DesktopMeasureToolMaterial"
            };

            OffsetMeasure measure = l_container.AddComponent<OffsetMeasure>();

            measure.m_container = l_container;

            // Init all offsets
            measure.m_startOffset = new GameObject
            {
                name = "StartOffset",
                transform = { parent = l_container.transform }
            };

            measure.m_startOffsetLine = measure.m_startOffset.AddComponent<LineRenderer>();
            measure.m_startOffsetLine.positionCount = 2;
            measure.m_startOffsetLine.startWidth = 0.001f;
            measure.m_startOffsetLine.endWidth = 0.001f;
            measure.m_startOffsetLine.useWorldSpace = true;
            measure.m_startOffsetLine.gameObject.SetActive(false);
            measure.m_startOffsetLine.startColor = Color.black;
            measure.m_startOffsetLine.endColor = Color.black;
            measure.m_startOffsetLine.material = l_offsetMaterial;

            measure.m_startOffset.SetActive(false);

            measure.m_offset = new GameObject
            {
                name = "Offset",
                transform = { parent = l_container.transform }
            };

            measure.m_offset.name = "Offset";
            measure.m_offsetLine = measure.m_offset.AddComponent<LineRenderer>();
            measure.m_offsetLine.positionCount = 2;
            measure.m_offsetLine.startWidth = 0.001f;
            measure.m_offsetLine.endWidth = 0.001f;
            measure.m_offsetLine.useWorldSpace = true;
            measure.m_offsetLine.gameObject.SetActive(false);
            measure.m_offsetLine.startColor = Color.black;
            measure.m_offsetLine.endColor = Color.black;
            measure.m_offsetLine.material = l_offsetMaterial;

            // The clone is made only after StartOffset is fully configured and deactivated, so
            // EndOffset inherits its width, color, material and inactive state. GetComponent then
            // returns the clone's own LineRenderer, not the original.
            measure.m_endOffset = Instantiate(measure.m_startOffset, l_container.transform);
            measure.m_endOffset.name = "EndOffset";
            measure.m_endOffsetLine = measure.m_endOffset.GetComponent<LineRenderer>();

            measure.m_endOffset.SetActive(false);

            return measure;
        }

        public void SetActive(bool p_active)
        {
            if (m_isOffset)
            {
                m_startOffset.SetActive(p_active);
                m_endOffset.SetActive(p_active);
            }
            m_offset.SetActive(p_active);
        }
    }
}
