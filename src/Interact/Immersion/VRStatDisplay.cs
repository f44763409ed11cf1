/*
 * Shows a smoothed frame rate as text and draws a scrolling bar graph of recent rates with GL
 * lines after the attached camera renders. Start caches the camera and the graph's background
 * color, then a coroutine waits one frame, reads the graph rect, fills a history queue with one
 * zero per pixel column and sets m_canStart. Update and OnPostRender do nothing until that flag is
 * set. Each Update drops the oldest height and appends a new one, so the queue length stays equal
 * to the graph width.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Serialization;


namespace Interact.Immersion
{
    /// <summary>
    /// Display VR stats
    /// </summary>
    public class VRStatDisplay : MonoBehaviour
    {
        [FormerlySerializedAs("mytext")]
        public Text m_mytext;

        // Graph attributes

        private const float FPS_NORMAL = 60.0f;
        /// <summary>
        /// Frame rate that maps to the full graph height; faster rates draw bars taller than the
        /// graph.
        /// </summary>
        private const float FPS_MAX = 120.0f;

        [FormerlySerializedAs("graph")]
        public RectTransform m_graph;

        [FormerlySerializedAs("mat")]
        public Material m_mat;

        [FormerlySerializedAs("fpsGraphColor")]

        public Color m_fpsGraphColor = Color.green;

        /// <summary>
        /// Read from the graph's Image in Start and used to paint the empty part of each column.
        /// </summary>
        Color m_backgroundColor = Color.white;

        [Tooltip("Normal value is considered to be 60fps")]
        public Color m_fpsNormalLineIndicatorColor = Color.red;

        Camera m_renderCamera;

        float m_deltaTime = 0.0f;

        bool m_canStart = false;

        Vector2 m_graphPos = new Vector2(0, 0);

        int m_graphWidth = 100;

        float m_graphHeigth = 100.0f;

        Queue<float> m_heightsQueue;

        string m_fpsString = "";

        public void Start()
        {
            m_renderCamera = GetComponent<Camera>();

            m_backgroundColor = m_graph.GetComponent<Image>().color;

            StartCoroutine("InitializationRoutine");
        }

        public IEnumerator InitializationRoutine()
        {
            // Yielding once means the rect read below is taken after the first frame rather than
            // during Start.
            yield return null;

            // HUD in screen space, rendered to camera, so need the widths of the GUI text and canvas
            Rect textRect = m_graph.rect;

            // Truncating to int gives one bar per pixel column, so a rect 150.7 wide gives 150
            // bars.
            m_graphWidth = (int)textRect.width;
            m_graphHeigth = textRect.height;

            // Integer division: with a 1920x1080 camera and a width of 150, this gives (960 - 75,
            // 540) = (885, 540).
            m_graph.anchoredPosition = new Vector2(m_renderCamera.pixelWidth / 2 - m_graphWidth / 2, m_renderCamera.pixelHeight / 2f);

            // The lower-left offset becomes the pixel origin that both drawing methods build on.
            m_graphPos = m_graph.offsetMin;

            InitHeightsQueue();

            m_canStart = true;
        }

        private void InitHeightsQueue()
        {
            m_heightsQueue = new Queue<float>();

            for(int i = 0; i < m_graphWidth; i++)
            {
                m_heightsQueue.Enqueue(0.0f);
            }
        }

        public void Update()
        {
            if(m_canStart)
            {
                // Exponential moving average with factor 0.1: a 0.016 s average followed by a
                // 0.026 s frame becomes 0.017 s.
                m_deltaTime += (Time.deltaTime - m_deltaTime) * 0.1f;

                float milliseconds = m_deltaTime * 1000.0f;
                float fps = 1.0f / m_deltaTime;

                m_fpsString = string.Format("{0:0.} fps ({1:0.0} ms)", fps, milliseconds);

                if(m_mytext != null)
                {
                    m_mytext.text = m_fpsString;
                }

                // no spiking boolean used here: way lighter alternative to RingBuffer 
                m_heightsQueue.Dequeue();

                // With a graph height of 100, a rate of 60 fps gives 50 and 120 fps gives 100.
                float height = m_graphHeigth * fps / FPS_MAX;

                m_heightsQueue.Enqueue(height);
            }
        }

        public void OnPostRender()
        {
            if(m_canStart)
            {
                DrawGraph();
                DrawNormalFpsLineIndicator();
            }
        }

        private void DrawGraph()
        {
            float cursor = 0;

            GL.PushMatrix();
            // Binds the material's first pass so the GL lines below are drawn with its shader.
            m_mat.SetPass(0);

            // Vertex coordinates are now screen pixels with the origin at the bottom left.
            GL.LoadPixelMatrix();

            // The queue yields the oldest value first, so the newest bar is the rightmost. Each
            // column draws its bar in the graph color and the rest of the column, up to full
            // height, in the background color.
            foreach(float height in m_heightsQueue)
            {
                float barXPos = m_graphPos.x + cursor;
                float barYPos = m_graphPos.y;

                GL.Begin(GL.LINES);

                GL.Color(m_fpsGraphColor);

                GL.Vertex3(barXPos, barYPos, 0);
                GL.Vertex3(barXPos, barYPos + height, 0);

                GL.End();

                GL.Begin(GL.LINES);

                GL.Color(m_backgroundColor);

                GL.Vertex3(barXPos, barYPos + height, 0);
                GL.Vertex3(barXPos, barYPos + m_graphHeigth, 0);

                GL.End();

                cursor++;
            }

            GL.PopMatrix();
        }

        // Indicating normal fps with a red line
        private void DrawNormalFpsLineIndicator()
        {
            GL.PushMatrix();
            m_mat.SetPass(0);

            GL.LoadPixelMatrix();

            GL.Begin(GL.LINES);
            GL.Color(m_fpsNormalLineIndicatorColor);

            // The reference line sits at 60 of 120 fps, which is half the graph height.
            GL.Vertex3(m_graphPos.x, m_graphPos.y + m_graphHeigth * FPS_NORMAL / FPS_MAX, 0);
            GL.Vertex3(m_graphPos.x + m_graphWidth, m_graphPos.y + m_graphHeigth * FPS_NORMAL / FPS_MAX, 0);

            GL.End();

            GL.PopMatrix();
        }
    }
}
