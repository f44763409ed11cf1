/*
 * Shows a splash screen while a scene loads additively, then hands over to the loaded content.
 * Start schedules Display after a delay, hides the object to be revealed and starts loading. Hide
 * runs either when an async load completes or after the minimum duration, and it leads through
 * Reveal to UnloadSplashScene; when fading is on, each of these steps waits for the shared fader's
 * FadeEnded. Each fading step calls Fade once, which moves the fader to its next state. An async
 * load is held back from activation until Close has been called and the minimum duration has
 * passed.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using UnityEngine.SceneManagement;

namespace GARTATRO.Tools
{
    public class SplashScreen : MonoBehaviour
    {
        public float MinimumDuration { 
            get => m_minimumDuration;
            set => m_minimumDuration = value;
        }

        public UnityEvent DisplayFade { 
            get => m_displayFade;
        }
        
        public UnityEvent HideFade { 
            get => m_hideFade; 
        }

        public UnityEvent RevealFade { 
            get => m_revealFade; 
        }

        /// <summary>
        /// Close sets this flag and Hide clears it. While it is true and the minimum duration has
        /// passed, Update starts releasing the held async load.
        /// </summary>
        public bool CanBeClosed { get; set; }

        [Header( "Splash Screen configuration" )]

        [SerializeField]
        Transform m_content;
        [SerializeField]
        RawImageFader m_fader;
        [SerializeField]
        float m_minimumDuration;
        [SerializeField]
        bool m_useFading;
        [SerializeField]
        bool m_useAsyncLoading;
        /// <summary>
        /// The number of seconds before Display runs; Awake replaces zero with one.
        /// </summary>
        [SerializeField, Range (0.2f, 10)]
        float m_displayDelay;

        [Header ( "Application reveal" )]
        [SerializeField]
        int m_sceneIndex;
        [SerializeField]
        string m_sceneName;
        [SerializeField]
        GameObject m_gameObject;
        [SerializeField]
        CloseAction m_onCloseAction;

        [Header ( "Events" )]
        [SerializeField]
        UnityEvent m_displayFade;
        [SerializeField]
        UnityEvent m_hideFade;
        [SerializeField]
        UnityEvent m_revealFade;

        float m_time;
        AsyncOperation m_asyncLoad;

        public enum CloseAction
        {
            NOTHING,
            UNLOAD_SCENE,
            DESTROY_GAMEOBJECT
        }

        void Awake ()
        {
            if ( m_displayDelay == 0 )
                m_displayDelay = 1;

            // After this step, index 0 counts as unset: LoadScene loads by index only above zero,
            // so build index 0 can only be loaded by name.
            if ( m_sceneIndex == 0 )
                m_sceneIndex = -1;
        }

        void Start ()
        {
            m_time = 0;
            CanBeClosed = false;

            // Display is invoked by its name as a string, so renaming the method breaks this call
            // without any compiler error.
            Invoke ( "Display", m_displayDelay );

            if ( m_gameObject != null )
                m_gameObject.SetActive (false);

            LoadScene ();
        }

        void Update ()
        {
            m_time += Time.deltaTime;

            if (CanBeClosed && m_time > m_minimumDuration)
                StartCoroutine ( OnLoadingScene () );
        }

        /// <summary>
        /// Close matters only for the async path: without it the load stays held before activation
        /// and Hide never runs. For synchronous loading, or when no scene is set, Hide runs on its
        /// timer regardless.
        /// </summary>
        public void Close ()
        {
            CanBeClosed = true;
        }

        void LoadScene ()
        {
            m_asyncLoad = null;

            if ( m_sceneIndex > 0 )
            {
                if ( m_useAsyncLoading )
                {
                    m_asyncLoad = SceneManager.LoadSceneAsync ( m_sceneIndex, LoadSceneMode.Additive );
                }
                else
                {
                    SceneManager.LoadScene ( m_sceneIndex, LoadSceneMode.Additive );
                }
            }
            else if ( string.IsNullOrEmpty ( m_sceneName ) == false )
            {
                if ( m_useAsyncLoading )
                {
                    m_asyncLoad = SceneManager.LoadSceneAsync ( m_sceneName, LoadSceneMode.Additive );
                }
                else
                {
                    SceneManager.LoadScene ( m_sceneName, LoadSceneMode.Additive );
                }
            }

            if ( m_asyncLoad != null )
            {
                // Holding activation keeps the operation from finishing, so completed, and through
                // it Hide, fires only after OnLoadingScene allows activation.
                m_asyncLoad.allowSceneActivation = false;
                m_asyncLoad.completed += OnSceneLoaded;
            }
            else
            {
                // Simulate async loading
                Invoke ( "Hide", m_minimumDuration );
            }
        }

        IEnumerator OnLoadingScene ()
        {
            yield return null;
            
            if ( m_asyncLoad != null )
            {
                while ( ! m_asyncLoad.isDone )
                {
                    // Unity reports progress 0.9 once loading is done and only activation remains.
                    if ( m_asyncLoad.progress >= 0.9f )
                    {
                        m_asyncLoad.allowSceneActivation = true;
                    }
                    yield return null;
                }
            }
        }

        void Display ()
        {
            m_displayFade.Invoke ();
            if ( m_useFading )
            {
                m_fader.Fade ();
            }
            else
            {
                // Without fading, the fader jumps straight to state index 1.
                m_fader.SetState ( 1 );
            }
        }

        void Hide ()
        {
            // Clearing the flag stops Update from starting OnLoadingScene again once the handover
            // has begun.
            CanBeClosed = false;
            m_hideFade.Invoke ();
            if ( m_useFading )
            {
                // Reveal runs when this fade ends and unsubscribes itself, so it fires once per
                // Hide.
                m_fader.FadeEnded += Reveal;
                m_fader.Fade ();
            }
            else
            {
                Reveal();
            }
        }

        void Reveal ()
        {
            m_revealFade.Invoke ();

            m_fader.FadeEnded -= Reveal;
            // The splash content is hidden before the revealed object is shown.
            m_content.gameObject.SetActive ( false );

            if ( m_gameObject != null )
                m_gameObject.SetActive ( true );

            if ( m_useFading )
            {
                // This is the second fade of the handover; UnloadSplashScene unsubscribes itself
                // in the same way as Reveal.
                m_fader.FadeEnded += UnloadSplashScene;
                m_fader.Fade ();
            }
            else
            {
                UnloadSplashScene ();
            }
        }

        void UnloadSplashScene ()
        {
            m_fader.FadeEnded -= UnloadSplashScene;
            switch ( m_onCloseAction )
            {
                case CloseAction.NOTHING:
                    break;
                case CloseAction.UNLOAD_SCENE:
                    // This unloads the scene that holds this splash object, not the scene loaded
                    // additively.
                    SceneManager.UnloadSceneAsync ( this.gameObject.scene );
                    break;
                case CloseAction.DESTROY_GAMEOBJECT:
                    Destroy ( this.gameObject );
                    break;
                default:
                    break;
            }
        }

        void OnSceneLoaded (AsyncOperation p_operation)
        {
            p_operation.completed -= OnSceneLoaded;
            Hide ();
        }
    }
}
