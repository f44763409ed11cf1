/*
 * Keeps session metadata, the current scene path and name, and the report and image paths taken
 * from the record file, in step with the scene loader and the replay recorder. Start subscribes to
 * Unity scene loads, the loader's load and save events, the object manager's delete-all event and
 * the recorder's replay event, then reads session_data.xml into the public fields; OnDestroy
 * removes the same handlers. In REPORTING mode a loaded replay clears the objects and reloads the
 * scene at m_scenePath. When the loader reports that load, the path, name and title text are
 * refreshed. SerializeSessionData writes the fields back to the XML file.
 */
using System.IO;
using System.Xml;
using Battlehub.RTCommon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using RalmeTor.Studio;

namespace XRTwin
{
    public class CustomSessionData : MonoBehaviour
    {
        public bool IsDirty { get; set; }
        public string m_recordName;
        public string m_imagesPath;
        public string m_reportPath;
        public string m_date;
        public string m_site;
        public string m_author;
        public string m_workstation;
        public string m_description;
        public string m_sessionName;
        public string m_directory;
        public string m_scenePath;
        public string m_sceneName;
        public float m_playerHeight;
        public float m_playerMass;
        public SceneRecorder m_sceneRecorder;

        [SerializeField] private SceneLoader m_sceneLoader = null;
        [SerializeField] private KeysComponent m_keysComponent;
        [SerializeField] private ObjectManager m_objectManager;

        [SerializeField] public LSPopup m_lsPopup;
        [SerializeField] private EnvironmentManager m_environmentManager;
        private LSPopup m_loadingPop;
        
        /// <summary>
        /// Only InitXML sets these two fields, and SerializeSessionData and the create and exists
        /// helpers combine them, so InitXML must run before any of those.
        /// </summary>
        private string m_sessionPath;
        private string m_sessionFile;

        /// <summary>
        /// One document is reused for every read and write of the session file; each Load or
        /// LoadXml replaces its whole content.
        /// </summary>
        private XmlDocument m_sessionDoc;
        private Session m_session;

        /// <summary>
        /// Both anonymous handlers are stored in fields because removing an event handler needs the
        /// same delegate instance; OnDestroy unsubscribes with these.
        /// </summary>
        private SceneSerializer.LoadingEndedHandler m_loadingEndedHandler;
        private SceneRecorder.ReplayLoadedHandler m_replayLoadedHandler;


        private void Start()
        {
            // Register to the SceneManager events
            SceneManager.sceneLoaded += OnSceneLoaded;
            
            m_objectManager.AllTargetDeleted += ResetSceneName;

            // Register to the Scene serializer events
            m_sceneLoader.PostLoadingEnded += OnSceneFileLoaded;
            m_sceneLoader.SavingEnded += OnSceneFileSaved;
            // Ends whatever operation the loader still has running after each scene-file load;
            // p_sucess is not read, so this also runs after a failed load.
            m_loadingEndedHandler = delegate (bool p_sucess) {
                m_sceneLoader.StopCurrentOperation();
            };
            m_sceneLoader.LoadingEnded += m_loadingEndedHandler;
            // Record name, report and image paths derive from the record path as any replay loads (the
            // application loads it from the launcher, before it enters the REPORTING mode). The
            // rest of the replay setup runs only in REPORTING mode: the environment is switched,
            // the scene is reloaded, and only then is the timeline initialised.
            m_replayLoadedHandler = delegate {
                // The record name is the file part of the record path with its extension, e.g.
                // "C:/rec/run1.dat" gives "run1.dat"; GetDirectories reads it, so it must be set
                // first.
                m_recordName = Path.GetFileName(m_sceneRecorder.recordPath);
                GetDirectories();
                if(ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.REPORTING)
                {
                    m_environmentManager.SwitchEnvironmentType(0);
                    LoadScene();
                    InitTimeLine();
                    // The popup appears only when a scene path was recorded but no file exists
                    // there; an empty path counts as no scene and shows nothing.
                    if(ApplicationManager.CurrentMode != ApplicationManager.ApplicationMode.SIMULATION && m_scenePath != "" && !File.Exists(m_scenePath))
                    {
                       OpenMissingFilesPopup();
                    }
                }
            };
            m_sceneRecorder.ReplayLoaded += m_replayLoadedHandler;
            // InitXML runs after every subscription is in place; it reads session_data.xml at once
            // and creates it first if it is absent.
            InitXML();

        }

        private void OnDestroy()
        {
            m_sceneLoader.PostLoadingEnded -= OnSceneFileLoaded;
            m_objectManager.AllTargetDeleted -= ResetSceneName;
            m_sceneLoader.SavingEnded -= OnSceneFileSaved;

            m_sceneLoader.LoadingEnded -= m_loadingEndedHandler;
            m_sceneRecorder.ReplayLoaded -= m_replayLoadedHandler;
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        /// <summary>
        /// In every mode except SIMULATION this sets up the bottom panel and turns on key sync; in
        /// SIMULATION it does nothing.
        /// </summary>
        private void InitTimeLine()
        {
            if(ApplicationManager.CurrentMode != ApplicationManager.ApplicationMode.SIMULATION)
            {
                BottomPanelManager.Init();
                m_keysComponent.IsSynch = true;
            }
        }

        /// <summary>
        /// Runs on every Unity scene load, whatever the scene or load mode, and only rewrites the
        /// title text from m_sceneName.
        /// </summary>
        private void OnSceneLoaded(Scene p_arg0, LoadSceneMode p_arg1)
        {
            SetSceneName();
        }

        /// <summary>
        /// Handles the object manager's all-deleted event. In CAPTURE mode it also empties the
        /// loader's scene path; in every mode it blanks the text of the object tagged "SceneName",
        /// if such an object exists.
        /// </summary>
        private void ResetSceneName()
        {
            if (ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.CAPTURE)
            {
                m_sceneLoader.scenePath = string.Empty;
            }
            GameObject titleText = GameObject.FindWithTag("SceneName");
            if (titleText != null)
            {
                titleText.GetComponentInChildren<Text>().text = string.Empty;
            }
        }

        private void GetDirectories()
        {
            // Example: recordPath "C:/rec/run1.dat" with m_recordName "run1.dat" gives the report
            // "C:/rec/run1.xlsx" and the images folder "C:/rec/Picture_run1", both next to the
            // record file.
            m_reportPath = Path.Combine(Path.GetDirectoryName(m_sceneRecorder.recordPath), Path.GetFileNameWithoutExtension(m_recordName) + ".xlsx");
            m_imagesPath = Path.Combine(Path.GetDirectoryName(m_sceneRecorder.recordPath), "Picture_" + Path.GetFileNameWithoutExtension(m_recordName));
            m_keysComponent.CheckDirectory(m_imagesPath);
        }

        private void OpenMissingFilesPopup()
        {
            // Each call creates a new popup from the prefab.
            LSPopup popup = Instantiate(m_lsPopup);
            
            popup.m_popupTitle.text = "MISSING FILES";
            popup.m_popupMessage.text = "Some files are missing: ";
            // The file name is set in bold and colour with rich-text tags. The condition repeats
            // the caller's check, so with an empty path or an existing file the message keeps only
            // its fixed text.
            popup.m_popupMessage.text += ((m_scenePath != "" && !File.Exists(m_scenePath))? "<b><color=#7AB829>" + Path.GetFileName(m_scenePath) + "</color></b>" : "");
            popup.m_popupMessage.text += ((m_scenePath != "" && !File.Exists(m_scenePath))? "\nLoading will continue normally.\n would you like to browse the Scene file?" : "\nLoading will continue normally.");

            // A missing scene file gives Browse and Skip buttons; otherwise a single Close button
            // is shown.
            if (m_scenePath != "" && !File.Exists(m_scenePath))
            {
                popup.m_applyText.text = "Browse";
                popup.m_cancelText.text = "Skip";
                popup.m_popupEvent.AddListener(delegate
                {
                    // On a true result the loader's scenePath is copied into m_scenePath; on false
                    // the earlier path stays, and LoadScene then runs whenever m_scenePath is
                    // non-empty.
                    if (AppLogic.Scene.LibrarySerializationController.BrowseFile(m_sceneLoader, "Load Scene", out _, "xrscene", "xbf"))
                    {
                        m_scenePath = m_sceneLoader.scenePath;
                    }
                    if(m_scenePath != "")
                    {
                        LoadScene();
                    }
                    else
                    {
                        Debug.LogWarning("CustomSessionData.Start(). no scene name found, removing all objects.");
                    }
                });
            }
            else
            {
                popup.m_cancelButton.gameObject.SetActive(false);
                popup.m_applyText.text = "Close";
            }
        }

        #region INITXML
        /// <summary>
        /// Points the session file at a "setup" folder under Application.dataPath, creates the file
        /// if it is missing, loads it, and copies each of six elements into both m_session and the
        /// matching public field. Each lookup takes the first element with that exact,
        /// case-sensitive tag name. The XmlNodeList indexer returns null when nothing matches, so a
        /// missing tag leaves its field unchanged. A newly created file has no child elements, so
        /// on a first run no field changes.
        /// </summary>
        public void InitXML()
        {
            m_sessionPath = Path.Combine(Application.dataPath, "setup");
            m_sessionFile = "session_data.xml";
            m_session = new Session();
            m_sessionDoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file may
            // reference.
            m_sessionDoc.XmlResolver = null;

            if (IsSessionFileExist() == false)
            {
               CreateSessionDirectory();
            }

            // A malformed file makes Load throw here, and none of the fields below are read.
            m_sessionDoc.Load(Path.Combine(m_sessionPath, m_sessionFile));
            XmlNode sessionNode;

            ////////////////////////SITE///////////////////////
            sessionNode = m_sessionDoc.GetElementsByTagName("SITE")[0];
            if (sessionNode != null)
            {
                m_session.site = sessionNode.InnerText;
                m_site = m_session.site;
            }
            ////////////////////////AUTHOR///////////////////////
            sessionNode = m_sessionDoc.GetElementsByTagName("Author")[0];
            if (sessionNode != null)
            {
                m_session.author = sessionNode.InnerText;
                m_author = m_session.author;
            }
            ////////////////////////WORKSTATION///////////////////////
            sessionNode = m_sessionDoc.GetElementsByTagName("WORKSTATION")[0];
            if (sessionNode != null)
            {
                m_session.workstation = sessionNode.InnerText;
                m_workstation = m_session.workstation;
            }
            ////////////////////////DESCRIPTION///////////////////////
            sessionNode = m_sessionDoc.GetElementsByTagName("DESCRIPTION")[0];
            if (sessionNode != null)
            {
                m_session.description = sessionNode.InnerText;
                m_description = m_session.description;
            }
            ////////////////////////SESSION_NAME///////////////////////
            sessionNode = m_sessionDoc.GetElementsByTagName("SESSION_NAME")[0];
            if (sessionNode != null)
            {
                m_session.sessionName = sessionNode.InnerText;
                m_sessionName = m_session.sessionName;
            }
            ////////////////////////DIRECTORY///////////////////////
            sessionNode = m_sessionDoc.GetElementsByTagName("DIRECTORY")[0];
            if (sessionNode != null)
            {
                m_session.directory = sessionNode.InnerText;
                m_directory = m_session.directory;
            }
        }

        /// <summary>
        /// Copies the six public fields into m_session and overwrites session_data.xml with its
        /// serialized form. The first Load needs the file to exist and the path to be set by
        /// InitXML. LoadXml then replaces that content, so elements of the file that Session lacks
        /// are not kept. Null fields are left out of the output, and empty strings are written as
        /// empty elements.
        /// </summary>
        public void SerializeSessionData()
        {
            m_sessionDoc.Load(Path.Combine(m_sessionPath, m_sessionFile));
            m_session.site = m_site;
            m_session.author = m_author;
            m_session.workstation = m_workstation;
            m_session.description = m_description;
            m_session.sessionName = m_sessionName;
            m_session.directory = m_directory;
            // The string carries an ISO-8859-1 declaration from StringWriterANSI, and Save uses
            // that declaration when it writes the file.
            m_sessionDoc.LoadXml(XMLSerializer.Serialise<Session>(m_session));
            m_sessionDoc.Save(Path.Combine(m_sessionPath, m_sessionFile));
        }

        /// <summary>
        /// Creates the setup folder if needed and writes a Session whose fields are all null, which
        /// serializes as an empty SESSION root.
        /// </summary>
        private void CreateSessionDirectory()
        {
            Session newSessionFile = new Session();
            if (!Directory.Exists(m_sessionPath))
            {
                Directory.CreateDirectory(m_sessionPath);
            }
            m_sessionDoc.LoadXml(XMLSerializer.Serialise<Session>(newSessionFile));
            m_sessionDoc.Save(Path.Combine(m_sessionPath, m_sessionFile));
        }

        /// <summary>
        /// True only when both the folder and the file exist.
        /// </summary>
        private bool IsSessionFileExist()
        {
            if (Directory.Exists(m_sessionPath) && File.Exists(Path.Combine(m_sessionPath, m_sessionFile)))
            {
                return true;
            }
            return false;
        }
        #endregion
        
        /// <summary>
        /// Stops any running loader operation, deletes all scene objects, then loads m_scenePath.
        /// Clearing comes first so the new objects do not mix with the old ones. With no loader
        /// assigned, only an error is logged and nothing is cleared.
        /// </summary>
        private void LoadScene()
        {
            if(m_sceneLoader)
            {
                m_sceneLoader.StopCurrentOperation();
                m_objectManager.DeleteAllObjects();
                OnReplayFileLoad();
                
            }
            else
            {
                Debug.LogError("CustomSessionData.LoadXRScene(). cannot find sceneloader.");
            }
        }

        /// <summary>
        /// Load the scene
        /// </summary>
        private void OnReplayFileLoad()
        {
            // The path is assigned before LoadSceneObjects so that the load uses m_scenePath.
            m_sceneLoader.scenePath = m_scenePath;
            m_sceneLoader.LoadSceneObjects();
        }

        public void SetSceneName()
        {
            // Looks up the object tagged "SceneName" on each call and does nothing if none exists;
            // otherwise it resets the font style to normal and shows m_sceneName.
            GameObject textZone = GameObject.FindWithTag("SceneName");
            if(textZone != null)
            {
                textZone.GetComponentInChildren<Text>().fontStyle = FontStyle.Normal;
                textZone.GetComponentInChildren<Text>().text = m_sceneName != "" ? m_sceneName : "";
            }
        }

        /// <summary>
        /// Handles the loader's PostLoadingEnded. It takes the path the loader actually loaded and
        /// drops the extension for the name, e.g. "D:/scenes/plant.xrscene" gives "plant". It then
        /// reinitialises the recorder with its deserialized version and updates the title.
        /// </summary>
        private void OnSceneFileLoaded()
        {
            m_scenePath = m_sceneLoader.scenePath;
            m_sceneName = Path.GetFileNameWithoutExtension(m_scenePath);
            m_sceneRecorder.InitRecorder(m_sceneRecorder.DeserializedVersion, false);
            Debug.Log($"CustomSessionData.OnSceneFileSaved(). Loaded {m_scenePath}.");
            SetSceneName();

            if (ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.REPORTING)
            {
                // GetComponentsInChildren returns sceneObjects itself and its active descendants;
                // inactive children are not included.
                var children = m_sceneLoader.sceneObjects.GetComponentsInChildren<Transform>();
                foreach (var child in children)
                {
                    // Objects with either tag get no added ExposeToEditor.
                    if (child.CompareTag("cardboard_unselect") || child.CompareTag("cardboard_unmanip")) continue;

                    var exposeToEditor = child.gameObject.GetComponent<ExposeToEditor>();
                    // Objects that already have ExposeToEditor keep their own settings; only a
                    // newly added one has every editing permission and collider creation turned
                    // off.
                    if (exposeToEditor == null)
                    {
                        exposeToEditor = child.gameObject.AddComponent<ExposeToEditor>();
                        exposeToEditor.CanTransform = false; 
                        exposeToEditor.CanInspect = false;
                        exposeToEditor.CanDuplicate = false;
                        exposeToEditor.CanDelete = false;
                        exposeToEditor.CanRename = false;
                        exposeToEditor.CanCreatePrefab = false;
                        exposeToEditor.AddColliders = false;
                    }
                }
            }
        }

        /// <summary>
        /// After a successful save the loader's path is copied into m_scenePath, so later reloads
        /// use the saved location; after a failed save only an error is logged and m_scenePath
        /// stays as it was.
        /// </summary>
        private void OnSceneFileSaved(bool p_success)
        {
            if (p_success)
            {
                m_scenePath = m_sceneLoader.scenePath;
                Debug.Log($"CustomSessionData.OnSceneFileSaved(). Saved {m_scenePath}.");
            }
            else
            {
                Debug.LogError($"CustomSessionData.OnSceneFileSaved(). Cannot save: {m_scenePath} scene file.");
            }
        }

        private void OnNewSceneCreated()
        {
            m_scenePath = "";
            Debug.Log($"CustomSessionData.OnNewSceneCreated(). Created {m_scenePath}.");
        }

        public void UpdateSessionData()
        {
            m_sceneRecorder.UpdateRecordFile();
        }

        public void ResetAll()
        {

        }
    }

    /// <summary>
    /// Reports ISO-8859-1 as its encoding, so XmlSerializer writes that name into the XML
    /// declaration; the text itself stays a .NET string until a consumer such as XmlDocument.Save
    /// encodes it.
    /// </summary>
    internal class StringWriterANSI : System.IO.StringWriter
    {
        public override System.Text.Encoding Encoding
        {
            get
            {
                return System.Text.Encoding.GetEncoding("ISO-8859-1");
            }
        }
    }
}
