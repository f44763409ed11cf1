/*
 * Places two-point distance measurements as line-and-label objects under this component's
 * transform. The first call to AddMeasurePoint creates a zero-length line and turns on measuring.
 * While measuring, UpdateCurrentMeasure moves the end of the newest line, and a second
 * AddMeasurePoint fixes that end and ends measuring. AbortCurrentMeasure drops the unfinished
 * line, and DeleteAllMeasures removes every line. Each frame, Update turns every label toward the
 * main camera and scales text and line width by the camera's distance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RalmeTor.Studio
{
    public class MeasureTool : MonoBehaviour
    {
        /// <summary>
        /// Each entry holds a LineRenderer plus a child TextMesh label; while isMeasuring is true,
        /// the last entry is the unfinished measure.
        /// </summary>
        List<GameObject> measures = new List<GameObject>();
        private bool isMeasuring = false;
        public bool IsMeasuring => isMeasuring;

        float lineSize = 0.01f;
        Color lineColor = new Color32(41, 139, 203, 255);

        private float textSize = 0.005f;
        private int textFontSize = 100;
        private float textCharacterSize = 0.005f;


        private void Update()
        {
            // Sizes follow camera distance clamped to 1–10, so text at 5 units gets character size
            // 5 × 0.005 = 0.025, and at 0.3 units the clamp gives 0.005.
            for (int i = 0; i < measures.Count; i++)
            {
                TextMesh txt = measures[i].GetComponentInChildren<TextMesh>();
                txt.transform.LookAt(Camera.main.transform);
                // LookAt aims the label's forward axis at the camera; the half-turn makes the text
                // read correctly from the camera side.
                txt.transform.Rotate(new Vector3(0, 180, 0));
                txt.characterSize = GetSizeFromDistance(txt.transform.position) * textSize;

                var line = measures[i].GetComponent<LineRenderer>();
                // Each end is scaled from its own distance, so a line receding from the camera
                // grows wider toward its far end.
                line.startWidth = GetSizeFromDistance(line.GetPosition(0)) * lineSize;
                line.endWidth = GetSizeFromDistance(line.GetPosition(1)) * lineSize;
            }
        }

        #region Measure
        public void AddMeasurePoint(Vector3 point)
        {
            if (!isMeasuring)
            {
                // Start and end coincide, so the new label reads "0 mm" until the end point moves.
                measures.Add(CreateLine(point, point));
                isMeasuring = true;
                return;
            }
            // A second point while measuring fixes the end of the newest line and completes it.
            UpdateCurrentMeasure(point);
            isMeasuring = false;
        }

        public void AbortCurrentMeasure()
        {
            if (isMeasuring)
            {
                // Only the last entry can be unfinished, so only it is destroyed.
                Destroy(measures[measures.Count - 1]);
                measures.RemoveAt(measures.Count - 1);
                isMeasuring = false;
            }
        }

        private float GetSizeFromDistance(Vector3 pos)
        {
            return Mathf.Clamp(Vector3.Distance(Camera.main.transform.position, pos), 1, 10);
        }

        private GameObject CreateLine(Vector3 startPoint, Vector3 endPoint)
        {
            GameObject go = new GameObject();
            // The count is read before the new object is added, so the first measure is named
            // "Measure0".
            go.name = "Measure" + measures.Count;
            go.transform.parent = this.transform;
            LineRenderer lineRenderer = go.AddComponent<LineRenderer>();
            lineRenderer.material.color = lineColor;
            lineRenderer.useWorldSpace = false;
            lineRenderer.startWidth = lineSize;
            lineRenderer.endWidth = lineSize;
            lineRenderer.SetPosition(0, startPoint);
            lineRenderer.SetPosition(1, endPoint);
            GameObject text = new GameObject();
            text.name = "Measure Text";
            text.transform.parent = go.transform;
            text.transform.position = (startPoint + endPoint) / 2;
            text.transform.LookAt(Camera.main.transform);
            text.transform.Rotate(new Vector3(0, 180, 0));
            TextMesh tm = text.AddComponent<TextMesh>();
            // Distances are in scene units taken as metres: 0.12345 × 1000 = 123.45, which rounds
            // to "123 mm".
            tm.text = (Mathf.Round(Vector3.Distance(startPoint, endPoint) * 1000)).ToString() + " mm";
            tm.color = Color.black;
            tm.fontSize = textFontSize;
            tm.characterSize = textCharacterSize;
            return go;
        }

        public void UpdateCurrentMeasure(Vector3 endPoint)
        {
            // Calls that arrive when no measure is in progress are ignored.
            if (measures.Count == 0 || !isMeasuring) return;
            var go = measures[measures.Count - 1];
            LineRenderer line = go.GetComponent<LineRenderer>();
            TextMesh txt = go.GetComponentInChildren<TextMesh>();
            line.SetPosition(1, endPoint);
            // The label follows the midpoint of the line as its end moves.
            txt.transform.position = (line.GetPosition(0) + endPoint) / 2;
            txt.text = (Mathf.Round(Vector3.Distance(line.GetPosition(0), endPoint) * 1000)).ToString() + " mm";

        }

        public void DeleteAllMeasures()
        {
            for (int i = 0; i < measures.Count; i++)
            {
                Destroy(measures[i]);
            }
            // Clearing the list after destroying the objects keeps later indexing and naming
            // starting from zero.
            measures.Clear();
            isMeasuring = false;
        }
        #endregion
    }
}
