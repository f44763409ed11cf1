/*
 * Measures straight distances in world space. BeginMeasure stores a start point and creates a live
 * line, UpdateCurrentMeasure stretches that line to the current point and rewrites its labels, and
 * EndMeasure creates a separate finished line, keeps it in m_lines and destroys the live one. Each
 * line is a GameObject with a two-point LineRenderer and a child "Value" that holds an
 * "AbsoluteValue" text and a "DecomposedValue" group. Later code finds these children by path, so
 * the names set in CreateLine must stay in step with it. Lengths are shown in millimetres, with
 * one world unit taken as one metre.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

namespace Interact.RuntimeTools
{
    /// <summary>
    /// This component can be attached to an object to measure points and distance in world space.
    /// </summary>
    public class Ruler : MonoBehaviour
    {
        #region Private Members

        /// <summary>
        /// Holds finished measures only; the live measure is held in m_currentLine.
        /// </summary>
        List<GameObject> m_lines;

        GameObject m_currentLine;

        [SerializeField]
        internal GameObject m_transformGizmoPrefab;

        /// <summary>
        /// Multiplied by the camera distance clamped to 1..10, so 0.005 at 4 units away gives a
        /// width of 0.02.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        float m_lineSize = 0.005f;

        [SerializeField]
        [Min(0f)]
        float m_textSize = 0.004f;

        /// <summary>
        /// Null means that no measure is in progress; DeleteCurrentMeasure clears both points.
        /// </summary>
        Vector3? m_startPos;

        Vector3? m_endPos;

        #endregion

        #region Unity Callbacks

        void Awake()
        {
            m_lines = new List<GameObject>();
        }

        void OnDestroy()
        {
            // CreateLine makes root GameObjects, not children of this object, so they must be
            // destroyed explicitly here.
            DeleteAllMeasures();
        }

        #endregion

        #region Public Functions
        /// <summary>
        /// Begin the measure by creating initial point.
        /// </summary>
        /// <param name="p_startingPoint">The measure's starting point.</param>
        public void BeginMeasure(Vector3 p_startingPoint)
        {
            // If no starting point is given, we can't proceed with the measure.
            if (p_startingPoint.Equals(Vector3.negativeInfinity)) return;
            
            // Vector3.negativeInfinity serves as the "no point" value, and such a call is ignored.
            m_startPos = p_startingPoint;
            // The live line starts with zero length, so CreateLine adds no gizmo and colours its
            // X/Y/Z labels clear; UpdateCurrentMeasure later overwrites the 0.0025 width.
            m_currentLine =  CreateLine((Vector3)m_startPos, (Vector3)m_startPos, 0.0025f, new Color32(189, 150, 26, 255));
        }

        /// <summary>
        /// End the measure by replacing current measure and computing all elements for UI.
        /// </summary>
        /// <param name="p_endingPoint">The measure's ending point.</param>
        public void EndMeasure(Vector3 p_endingPoint)
        {
            // If no ending point is given, we can't proceed with the measure.
            if (p_endingPoint.Equals(Vector3.negativeInfinity)) return;
            // m_endPos is set before the check, so only a missing start point can stop the measure
            // here.
            m_endPos = p_endingPoint;

            // If starting point or ending point don't have a value, we can't proceed with the measure.
            if (!m_startPos.HasValue || !m_endPos.HasValue) return;
            
            // Avoid multiple "end" calls by deactivating the current measure GO (Mrtk triggers "end" multiple times)
            m_lines.Add(CreateLine((Vector3)m_startPos, (Vector3)m_endPos, 0.0025f, new Color32(41, 139, 203 , 255)));
            // Clearing m_startPos here makes a repeated EndMeasure return at the HasValue check,
            // so a second finished line is not added.
            DeleteCurrentMeasure();
            // Once this is null, UpdateCurrentMeasure returns early until BeginMeasure runs again.
            m_currentLine = null;
        }

        /// <summary>
        /// Updates all measures line and texts.
        /// </summary>
        public void UpdateAllMeasures()
        {
            // Only orientation and sizes are refreshed; the label texts keep the values written in
            // CreateLine.
            foreach (GameObject line in m_lines)
            {
                Transform value = line.transform.Find("Value").transform;

                if (Camera.main != null)
                {
                    // LookAt points local +Z at the camera, and the 180° turn then brings the
                    // readable side of the text round to face the camera.
                    value.LookAt(Camera.main.transform); 
                    value.Rotate(new Vector3(0, 180, 0));
                }

                Vector3 pos = value.position;  
                var absoluteValueText = line.transform.Find("Value/AbsoluteValue").GetComponentInChildren<TextMesh>();
                absoluteValueText.characterSize = GetSizeFromDistance(pos) * m_textSize;

                var decomposedValueTextX = line.transform.Find("Value/DecomposedValue/X").GetComponent<TextMesh>();
                var decomposedValueTextY = line.transform.Find("Value/DecomposedValue/Y").GetComponent<TextMesh>();
                var decomposedValueTextZ = line.transform.Find("Value/DecomposedValue/Z").GetComponent<TextMesh>();

                // With m_textSize 0.004 at distance 2, characterSize is 0.008. X then sits 0.08
                // below Value, and Y and Z follow in steps of 0.04 (at 0.12 and 0.16).
                Vector3 absolutValueTextYOffset = new Vector3(0, -absoluteValueText.characterSize * 10, 0);

                float decomposedValueCharacterSize = absoluteValueText.characterSize / 2;
                Vector3 decomposedValueYOffset = new Vector3(0, -decomposedValueCharacterSize * 10, 0);

                UpdateDecomposedValueText(decomposedValueTextX, absolutValueTextYOffset, pos);
                UpdateDecomposedValueText(decomposedValueTextY, absolutValueTextYOffset + decomposedValueYOffset, pos);
                UpdateDecomposedValueText(decomposedValueTextZ, absolutValueTextYOffset + (2 * decomposedValueYOffset), pos);

                LineRenderer lr = line.GetComponent<LineRenderer>();
                // Each end width is the clamped distance from the camera to that point times
                // m_lineSize.
                lr.startWidth = GetSizeFromDistance(lr.GetPosition(0)) * m_lineSize;
                lr.endWidth = GetSizeFromDistance(lr.GetPosition(1)) * m_lineSize;
            }
        }
        
        /// <summary>
        /// This generates a line and the 3D UI from live datas (used for togglable gizmo).
        /// </summary>
        /// <param name="p_endingPoint">Where we are in world from the camera (middle point in stereo).</param>
        public void UpdateCurrentMeasure(Vector3 p_endingPoint)
        {
            // If ending point is infinitly far away, skip this step.
            if (float.IsPositiveInfinity(p_endingPoint.sqrMagnitude)) return;

            // If current line is deleted, do not process next step.
            if (m_currentLine == null) return;

            Vector3 currentPos = p_endingPoint;
            LineRenderer lr = m_currentLine.GetComponent<LineRenderer>();
            // Only the end point moves; index 0 keeps the start point set in BeginMeasure.
            lr.SetPosition(1, currentPos);
            lr.startWidth = GetSizeFromDistance(lr.GetPosition(0)) * m_lineSize; 
            lr.endWidth = GetSizeFromDistance(lr.GetPosition(1)) * m_lineSize;
               
            // Midpoint of the two ends, where the labels are anchored.
            Vector3 origin = new Vector3((lr.GetPosition(0).x + lr.GetPosition(1).x) / 2f,
                                       (lr.GetPosition(0).y + lr.GetPosition(1).y) / 2f,
                                       (lr.GetPosition(0).z + lr.GetPosition(1).z) / 2f);

            Transform value = m_currentLine.transform.Find("Value")?.transform;

            if (Camera.main != null && value != null)
            {
                value.LookAt(Camera.main.transform);
                value.Rotate(new Vector3(0, 180, 0));
                value.position = origin;
            }

            if (m_startPos.HasValue)
            {
                // The per-axis difference in millimetres: from (0,0,0) to (0.1234,0,-0.05) this
                // gives X 123 and Z -50, and the absolute text below reads 133 mm.
                Vector3 distance = (currentPos - ((Vector3)m_startPos)) * 1000;
                var absoluteValueText = m_currentLine.transform.Find("Value/AbsoluteValue").GetComponentInChildren<TextMesh>();
                // The DecomposedValue group has no TextMesh of its own, so this finds its first
                // child text (the X label), and the combined X/Y/Z line is written into it.
                var decomposedValueText = m_currentLine.transform.Find("Value/DecomposedValue").GetComponentInChildren<TextMesh>();

                absoluteValueText.text = 
                    Mathf.Round(Vector3.Distance((Vector3)m_startPos, currentPos) * 1000) 
                    .ToString(CultureInfo.InvariantCulture) + " mm";

                decomposedValueText.text = "X = " + Mathf.Round(distance.x).ToString() +
                                         "mm,  Y = " + Mathf.Round(distance.y).ToString() +
                                         "mm, Z = " + Mathf.Round(distance.z).ToString() + "mm";

                absoluteValueText.characterSize = GetSizeFromDistance(origin) * m_textSize;
                decomposedValueText.characterSize = (GetSizeFromDistance(origin) * m_textSize) / 2;
                // The decomposed text is placed one absolute characterSize times 10 below the
                // absolute text.
                decomposedValueText.transform.localPosition = new Vector3(0, -absoluteValueText.characterSize * 10, 0); ;
            }
        }

        /// <summary>
        /// Delete all measure lines and reset measure points reference.
        /// </summary>
        public void DeleteAllMeasures()
        {
            // Unity's bool conversion is false for both null and destroyed objects.
            if (m_currentLine) DeleteCurrentMeasure();
            
            foreach(var l in m_lines)
            {
                Destroy(l);
            }

            // Destroy takes effect later in the frame, but the references are dropped right away.
            m_lines.Clear();
        }

        /// <summary>
        /// Delete current measure line and tries to reset measure points reference.
        /// </summary>
        public void DeleteCurrentMeasure()
        {
            Destroy(m_currentLine);
            // Resetting both points makes EndMeasure ignore calls until the next BeginMeasure.
            m_startPos = null;
            m_endPos = null;
        }

        #endregion

        #region Private functions

        GameObject CreateLine(Vector3 p_start, Vector3 p_end, float p_lineSize, Color32 p_color)
        {
            var lineGO = new GameObject();
            LineRenderer line = lineGO.AddComponent<LineRenderer>();

            GameObject origin = new GameObject();
            GameObject valueMeshMain = new GameObject();
            GameObject decomposedValueMeshMain = new GameObject();

            // The name uses the current count, so the live line and the finished line that follows
            // it share an index.
            line.name = "Measure_" + m_lines.Count;
            // Reading material gives this renderer its own copy, so the colour does not spread to
            // other lines.
            line.material.color = p_color;

            // With useWorldSpace off, the points are local to lineGO, which is created at the
            // origin with no rotation, so at creation they equal the world points.
            line.useWorldSpace = false;
            line.startWidth = p_lineSize;
            line.endWidth = p_lineSize;
            line.SetPosition(0, p_start);
            line.SetPosition(1, p_end);

            origin.transform.parent = lineGO.transform;
            origin.name = "Value";
            origin.transform.position = new Vector3((line.GetPosition(0).x + line.GetPosition(1).x) / 2f,
                                                   (line.GetPosition(0).y + line.GetPosition(1).y) / 2f,
                                                   (line.GetPosition(0).z + line.GetPosition(1).z) / 2f);

            valueMeshMain.transform.parent = origin.transform;
            decomposedValueMeshMain.transform.parent = origin.transform;
            valueMeshMain.transform.localPosition = Vector3.zero;

            //Absolute value text
            valueMeshMain.name = "AbsoluteValue";
            decomposedValueMeshMain.name = "DecomposedValue";

            TextMesh valueText = valueMeshMain.AddComponent<TextMesh>();
            valueText.anchor = TextAnchor.MiddleCenter;
            valueText.text = Mathf.Round(Vector3.Distance(p_start, p_end) * 1000)
                                 .ToString(CultureInfo.InvariantCulture) + " mm";
            valueText.color = Color.black;
            valueText.fontSize = 100;
            valueText.characterSize = 0.005f;

            Vector3 decomposedDistance = (p_end - p_start) * 1000;

            float length = Vector3.Distance(p_start, p_end);
            // A zero-length measure gets no gizmo, and its component labels are drawn in the clear
            // colour.
            bool length_isNotZero = !Mathf.Approximately(length, 0);

            if (length_isNotZero) ShowTransform(p_start, line.gameObject, length);

            // characterSize 0.005 puts X 0.05 below Value, with Y and Z following in steps of
            // 0.025.
            Vector3 valueTextYOffset = new Vector3(0, -valueText.characterSize * 10, 0);

            float decomposedValueCharacterSize = valueText.characterSize / 2;
            Vector3 decomposedValueYOffset = new Vector3(0, -decomposedValueCharacterSize * 10, 0);

            // Decomposed value text
            Color altColor = Color.clear;
            CreateDecomposedValueText(decomposedValueMeshMain, "X", Mathf.Round(decomposedDistance.x).ToString(), decomposedValueCharacterSize,
                                                                                        valueTextYOffset,
                                                                                        length_isNotZero ? Color.red : altColor);
            CreateDecomposedValueText(decomposedValueMeshMain, "Y", Mathf.Round(decomposedDistance.y).ToString(), decomposedValueCharacterSize,
                                                                                        valueTextYOffset + decomposedValueYOffset,
                                                                                        length_isNotZero ? Color.green : altColor);
            CreateDecomposedValueText(decomposedValueMeshMain, "Z", Mathf.Round(decomposedDistance.z).ToString(), decomposedValueCharacterSize,
                                                                                        valueTextYOffset + (2 * decomposedValueYOffset),
                                                                                        length_isNotZero ? Color.blue : altColor);
            decomposedValueMeshMain.transform.localPosition = Vector3.zero;

            if (Camera.main != null)
            {
                origin.transform.LookAt(Camera.main.transform);
            }

            // The turn is applied even without a main camera; it only aligns the text with the
            // camera after the LookAt.
            origin.transform.Rotate(new Vector3(0, 180, 0));
            return lineGO;
        }

        void ShowTransform(Vector3 p_position, GameObject p_parent, float p_measuredDistance)
        {
            // The gizmo sits at the start point, and SetParent with true keeps that world
            // position.
            GameObject go = Instantiate(m_transformGizmoPrefab);
            go.name = "MeasureCoordinateSystem";
            
            go.transform.position = p_position;
            go.transform.SetParent(p_parent.transform, true);

            Vector3 scale = new Vector3(1, 1, 1);
            // Below 0.98 units the gizmo shrinks in proportion: a 0.49 measure gives a scale of
            // 0.5, and anything over 0.98 keeps full size.
            go.transform.localScale = p_measuredDistance > scale.x - 0.02f ? scale : scale * p_measuredDistance / (scale.x - 0.02f);
        }

        static float GetSizeFromDistance(Vector3 p_pos)
        {
            // Defaults to 1 without a main camera; the clamp then maps 0.3 to 1 and 25 to 10.
            float distance = 1;

            if (Camera.main != null)
            {
                distance = Vector3.Distance(Camera.main.transform.position, p_pos);
            }

            if (distance < 1) distance = 1;
            if (distance > 10) distance = 10;

            return distance;
        }

        void UpdateDecomposedValueText(TextMesh p_decomposedValueText, Vector3? p_positionOffset, Vector3 p_pos)
        {
            p_positionOffset = p_positionOffset ?? Vector3.zero;
            // Decomposed labels are always half the size of the absolute text at the same
            // distance.
            p_decomposedValueText.characterSize = GetSizeFromDistance(p_pos) * m_textSize / 2;
            p_decomposedValueText.transform.localPosition = p_positionOffset.Value;
        }

        internal static TextMesh CreateDecomposedValueText(GameObject p_go, string p_key, string p_keyValueAsString,
                                                        float p_characterSize, Vector3? p_positionOffset = null, Color? p_textColor = null)
        {
            // The object initializer sets the parent through the transform property as the object
            // is created.
            GameObject valueMeshSub = new GameObject(p_key)
            {
                transform = { parent = p_go.transform }
            };

            // A null offset falls back to zero, and a null colour falls back to black.
            p_positionOffset = p_positionOffset ?? Vector3.zero;
            p_textColor = p_textColor ?? Color.black;
            valueMeshSub.transform.position = p_positionOffset.Value;
            
            TextMesh decomposedValueText = valueMeshSub.AddComponent<TextMesh>();
            decomposedValueText.anchor = TextAnchor.MiddleCenter;
            decomposedValueText.text = p_key + " = " + p_keyValueAsString + " mm";
            decomposedValueText.color = p_textColor.Value;
            decomposedValueText.fontSize = 100;
            decomposedValueText.characterSize = p_characterSize;

            return decomposedValueText;
        }
        #endregion
    }
}
