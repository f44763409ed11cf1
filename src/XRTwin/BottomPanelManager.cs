/*
 * Finds the replay panel's timeline control, timeline pointer, keys component, play toggle and
 * frame buttons in the scene and caches them in static fields, so every instance and any static
 * caller share one set of references. Start looks up the application manager and scene recorder
 * for this instance. InitFromLayout starts a coroutine that waits 0.01 seconds and then calls the
 * static Init. Init looks up each reference only while it is still unset, so repeated calls keep
 * what was already found.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Studio;


namespace XRTwin
{
    public class BottomPanelManager : MonoBehaviour
    {
        static private SceneRecorder s_sceneRecorder;
        private GARTATRO.RuntimeEditor.LSRuntimeAnimation m_runtimeAnimation;
        private ApplicationManager   m_applicationManager;
        
        static private IReportingController s_timelineController;

        static private Toggle s_replayToggle;

        static private Button s_firstFrameButton;
        static private Button s_lastFrameButton;
        static private Button s_nextFrameButton;
        static private Button s_prevFrameButton;

        static private GARTATRO.RuntimeEditor.TimelinePointer s_timelinePointer;

        static private GARTATRO.RuntimeEditor.LSTimelineControl s_lStimelineControl;

        static private KeysComponent s_keysComponent;


        // Start is called before the first frame update
        void Start()
        {
            m_applicationManager = GameObject.FindObjectOfType<RalmeTor.Studio.ApplicationManager>();
            s_sceneRecorder = GameObject.FindObjectOfType<SceneRecorder>();
        }

       

        public void InitFromLayout()
        {
            StartCoroutine(CoroutineInitFromLayout());
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so Init runs on a later frame rather than inside the
        /// InitFromLayout call; with Time.timeScale at zero the wait never ends.
        /// </summary>
        IEnumerator CoroutineInitFromLayout()
        {
            yield return new WaitForSeconds(0.01f);
            Init();
        }


        public static void Init()
        {

            // Both the == null and the ! checks treat a destroyed Unity object as missing, so a
            // destroyed reference is looked up again.
            if (s_lStimelineControl == null)
            {
                s_lStimelineControl = GameObject.FindObjectOfType<GARTATRO.RuntimeEditor.LSTimelineControl>();
            }

            // GameObject.Find matches only active objects with exactly this name; when none
            // matches it returns null and GetComponent throws a NullReferenceException.
            if (s_replayToggle == null)
            { s_replayToggle = GameObject.Find("PlayToggle").GetComponent<Toggle>(); }

            if (s_firstFrameButton == null)
            { s_firstFrameButton = GameObject.Find("FirstFrameButton").GetComponent<Button>(); }
            if (s_lastFrameButton == null)
            { s_lastFrameButton = GameObject.Find("LastFrameButton").GetComponent<Button>(); }
            if (!s_nextFrameButton)
            { s_nextFrameButton = GameObject.Find("NextFrameButton").GetComponent<Button>(); }
            if (!s_prevFrameButton)
            { s_prevFrameButton = GameObject.Find("PrevFrameButton").GetComponent<Button>(); }

            if (!s_lStimelineControl)
            {
                s_lStimelineControl = GameObject.FindObjectOfType<GARTATRO.RuntimeEditor.LSTimelineControl>();
            }

            if (!s_timelinePointer)
            {
                s_timelinePointer = GameObject.FindObjectOfType<GARTATRO.RuntimeEditor.TimelinePointer>();
            }

            if (!s_keysComponent)
            {
                s_keysComponent = GameObject.FindObjectOfType<KeysComponent>();
            }
        }
    }

}
