using UnityEngine;

namespace Interact.RuntimeTools
{
    /// <summary>
    /// This is used to draw lines in Unity scenes
    /// </summary>
    public class PaintingService : MonoBehaviour
    {
        #region Serialized Members

        [SerializeField] Material m_lineMaterial = null;

        #endregion

        #region Consts
        /// <summary>
        /// Ratio line width and distance.
        /// </summary>
        const float LINE_WIDTH_MULTIPLIER = 0.01f;

        /// <summary>
        /// Minimum reference distance between two points to add as a point in a line.
        /// </summary>
        const float MIN_DIST = 0.01f;

        /// <summary>
        /// Maximum reference distance between two points to add as a point in a line.
        /// </summary>
        const float MAX_DIST = 0.3f;

        #endregion

        #region Private Members

        /// <summary>
        /// Accumulates frame time, so TryAddPoint is expected to be called once per frame; it is
        /// compared against MIN_DIST as a seconds threshold.
        /// </summary>
        float m_timerPos;

        Vector3 m_pos;

        /// <summary>
        /// Count of positions in the current line; starts at 1 because CreateLine always sets one
        /// point.
        /// </summary>
        int m_size;

        int m_lineNumber;

        LineRenderer m_line;

        /// <summary>
        /// Reference to a gameObject which parents all drawn lines.
        /// Split line renderers into multiple ones with this gameObject's parenting.
        /// </summary>
        GameObject m_paintContainer;

        #endregion

        #region Properties
        public int LineSize => m_size;

        public int LineNumber => m_lineNumber;

        #endregion

        /// <summary>
        /// Start the inner timer and number of lines
        /// </summary>
        void Start()
        {
            m_lineNumber = 0;
            m_size = 1;
            // Set paint container 
            m_paintContainer = new GameObject("UserDrawings");
        }

        /// <summary>
        /// Gets a point from the last drawn line with a specific index
        /// </summary>
        /// <param name="p_index">index of the vertex point</param>
        /// <returns>the specific point position</returns>
        public Vector3 GetLinePoint(int p_index)
        {
            // Only valid between CreateLine and EndLine; m_line is null otherwise.
            return m_line.GetPosition(p_index);
        }

        /// <summary>
        /// Creates and initialise line renderer and current position at starting point
        /// </summary>
        /// <param name="p_startingPoint">starting point of the line</param>
        public void CreateLine(Vector3 p_startingPoint)
        {          
            // The container may have been destroyed externally, so it is recreated rather than
            // parenting to a dead object.
            if(m_paintContainer == null)
            {
                // Reset deleted paint container.
                m_paintContainer = new GameObject("UserDrawings");
            }

            // Set the line renderer at starting point
            GameObject go = new GameObject();
            go.transform.SetParent(m_paintContainer.transform);
            m_line = go.AddComponent<LineRenderer>();

            ApplyLineStyle(m_line);

            m_line.positionCount = 1;

            // Position of whole line will be relative to the first line.
            m_line.SetPosition(0,p_startingPoint);
            m_pos = p_startingPoint;
        }

        /// <summary>
        /// Add a new point to the line renderer.
        /// </summary>
        public bool TryAddPoint(Vector3 p_point)
        {
            // Time is accumulated even when the point is rejected, so a later call can pass the
            // time gate immediately.
            m_timerPos += Time.deltaTime;

            // A point is accepted only after more than 0.01 s since the last accepted one and at a
            // distance strictly between 0.01 and 0.3 units from it.
            if ( m_timerPos > MIN_DIST &&
                 Vector3.Distance(m_pos, p_point) > MIN_DIST && 
                 Vector3.Distance(m_pos, p_point) < MAX_DIST )
            {
                m_timerPos = 0f;
                m_size++;
                m_pos = p_point;
                m_line.positionCount = m_size;
                m_line.SetPosition(m_size - 1, p_point);
                return true;
            }
            else
            {
                // Jumps of more than 0.3 units throw instead of returning false, so callers must
                // catch this or start a new line; a distance of exactly 0.3 returns false.
                if (Vector3.Distance(m_pos, p_point) > MAX_DIST)
                    throw new System.Exception("The new point position is too far from last line point position.");
                else
                    return false;
            }
        }

        public void EndLine()
        {
            // Reset line renderer reference
            m_line = null;
            // Reset to 1, matching the single point the next CreateLine sets.
            m_size = 1;
            m_lineNumber++;
        }

        /// <summary>
        /// Updates the saved points of the current line renderer.
        /// </summary>
        /// <param name="p_points">array that contains all new line points</param>
        public void UpdatePoints(Vector3[] p_points)
        {
            // Replaces every position and keeps m_size and the last position in step, so a later
            // TryAddPoint resizes from the new count.
            m_line.positionCount = p_points.Length;
            m_size = p_points.Length;
            if (p_points.Length > 0)
                m_pos = p_points[p_points.Length - 1];
            for (int index = 0; index < p_points.Length; index++)
            {
                m_line.SetPosition(index, p_points[index]);
            }
        }
        public void DeleteAllLines()
        {
            if (m_paintContainer == null)
                return;

            // Destruction is deferred to the end of the frame, so the children are still present
            // while iterating.
            foreach (Transform child in m_paintContainer.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        void ApplyLineStyle(LineRenderer p_line)
        {
            if (m_lineMaterial != null)
            {
                p_line.material = m_lineMaterial;
            }

            p_line.widthMultiplier = LINE_WIDTH_MULTIPLIER;
        }
    }
}
