/*
 * Drives an FBX import in two stages. First a native Sdk loader reads the file, then an Importer
 * builds Unity GameObjects from the loaded data, and the outcome is reported through ImportSucceed
 * or ImportFailed. Import checks the extension and calls StartImport, which configures the loader,
 * subscribes OnImporterProgress and OnImporterEnd, and starts loading. The loader callbacks post
 * to the synchronization context captured at start, where CreateObjects runs the async creation
 * stage and Cleanup then disposes the loader. Progress handlers receive one 0–100 value: the
 * loader fills 0–20 and object creation fills 20–100.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using GARTATRO.CadEx.Data;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace GARTATRO.CadEx
{
    /// <summary>
    /// The class tracks one import at a time. m_importer, m_objectCreator, m_result and the
    /// stopwatches are replaced by each StartImport and released or reset in Cleanup.
    /// </summary>
    public class FbxModelImporter : IModelImporter
    {
        #region Private Constant

        // The range of progression during the data retrieval
        private const int LOADER_RANGE = 20;

        // The range of progression for the final object creation
        private const int CREATION_RANGE = 80;
        #endregion

        #region Fields

        /// <summary>
        /// Native loader for the current import. It is created in StartImport and disposed and set
        /// to null in Cleanup, so it is null between imports.
        /// </summary>
        private GARTATRO.FbxImporter.Sdk m_importer;
        // import queue and status
        private bool m_isImporting;
        #endregion

        #region Fields - Configurations

        /// <summary>
        /// Passed to the native loader as its Y-up flag. IsZup reads and writes its inverse, so the
        /// default false makes IsZup true.
        /// </summary>
        private bool m_isYUp;
        /// <summary>
        /// Kept as double for the native SetScaleFactor call. ScaleFactor exposes it as float, and
        /// it defaults to 1.
        /// </summary>
        private double m_scaleFactor;
        /// <summary>
        /// Passed to OptimizeMeshWeldVertices when loading starts. The constructor sets it to true.
        /// </summary>
        private bool m_mergeVertice;
        #endregion

        // a list of supported fileExtension (ex : *.fbx) by this importer
        private string[] m_supportedFormat;

        // result of import process
        private ImportResult m_result;

        #region Threading
        // reference to ui-thread synchronization context
        SynchronizationContext m_mainThreadContext;
        // -- performance
        Stopwatch m_cppStopwatch;
        /// <summary>
        /// Measures load time up to OnImporterEnd. CreateObjects then resumes it rather than
        /// resetting it, so the final log shows load plus creation time.
        /// </summary>
        Stopwatch m_globalStopwatch;
        #endregion

        /// <summary>
        /// Overall progress in 0–100, written by both progress callbacks and reset to 0 in Cleanup.
        /// </summary>
        private float m_progress;
        /// <summary>
        /// Object builder for the creation stage. It exists only from a successful load until
        /// Cleanup, which is why CancelImport targets it only once the loader is no longer loading.
        /// </summary>
        private GARTATRO.FbxImporter.Importer m_objectCreator;
        /// <summary>
        /// Multicast delegate built by TrackProgress and UnTrackProgress and invoked with the
        /// overall 0–100 value.
        /// </summary>
        private Action<float> m_progressHandler;


        // alert if import is a success or is a failure
        public event Action<ImportResult> ImportSucceed;
        public event Action<Exception.ExceptionResponse> ImportFailed;

        public Dictionary<int, PropertiesData> Properties { get; }

        public string[] SupportedFormats { get => m_supportedFormat; }
        public bool IsImporting => m_isImporting;
        public bool MergeVertices { get => m_mergeVertice; set => m_mergeVertice = value; }
        public float ScaleFactor { get => (float)m_scaleFactor; set => m_scaleFactor = value; }
        /// <summary>
        /// Setting IsZup to true stores false in m_isYUp, and that value is what SetYUpAxis
        /// receives.
        /// </summary>
        public bool IsZup { get => !m_isYUp; set => m_isYUp = !value; }
        public UnityEngine.Shader ModelShader { get; set; }
        public bool SubprocessMode { get; set; }
        public bool UseSimplifier { get; set; }

        // #01 - Log verbosity
        public bool IsVerbose { get; set; }
        public bool ImportInformation
        {
            get; set;
             
        }
        public bool MergeTriangleSets { get; set; }
        public bool CreateLODs { get; set; }
        public bool UsePolyRepresentation
        {
            get; set;
             
        }
        public MeshQuality MeshQuality { get; set; }
        // #04 - Surface deflection parameters
        public double AngularDeflection { get; set; }
        public double ChordalDeflection { get; set; }


        // #? - Metadata / Properties
        public bool ReadProperties { get; set; }

        /// <summary>
        /// Defaults are weld vertices on, Z-up axis and scale 1. The "*.fbx" pattern is the only
        /// entry in SupportedFormats.
        /// </summary>
        public FbxModelImporter()
        {
            m_isImporting = false;
            m_mergeVertice = true;

            m_isYUp = false;
            m_scaleFactor = 1;

            m_supportedFormat = new[] { "*.fbx"};
        }

        #region Configuration
        /// <summary>
        /// Handlers are combined into one multicast delegate, so adding the same handler twice
        /// makes it run twice per update. Null handlers are ignored.
        /// </summary>
        public void TrackProgress(Action<float> p_progressHandler)
        {
            if (p_progressHandler != null)
                m_progressHandler += p_progressHandler;
        }

        /// <summary>
        /// Delegate removal takes out one matching registration. Removing a handler that was never
        /// added leaves the list unchanged.
        /// </summary>
        public void UnTrackProgress(Action<float> p_progressHandler)
        {
            if (p_progressHandler != null)
                m_progressHandler -= p_progressHandler;
        }

        #endregion

        #region Import

        /// <summary>
        /// Does nothing unless an import is running. While the native loader is still loading, the
        /// loader is cancelled, which ends with a CANCELED result and ImportFailed. Otherwise the
        /// creation stage is cancelled, its Import returns null, and ImportFailed reports an
        /// aborted creation.
        /// </summary>
        public void CancelImport()
        {
            if (!m_isImporting)
                return;

            if (m_importer.IsLoading)
                m_importer.Cancel();
            else
                m_objectCreator.Cancel();
        }

        /// <summary>
        /// The extension check ignores case, so "model.FBX" is accepted, while "model.obj" throws
        /// before any import state changes. m_result is recreated on every call and later carries
        /// the created model to ImportSucceed.
        /// </summary>
        public void Import(string p_filePath, ImportData p_importData = ImportData.Feature)
        {
            if (!new FileInfo(p_filePath).Extension.ToLower().Equals(".fbx", StringComparison.OrdinalIgnoreCase))
            {
                throw new System.Exception("FileFormatException - You are trying to open a file that is not a FBX : $" + p_filePath + " ");
            }

            m_result = new GARTATRO.CadEx.Data.ImportResult(p_importData);
            StartImport(p_filePath);
        }
        #endregion



        #region Load
        /// <summary>
        /// Precondition: the calling thread must have a SynchronizationContext, such as Unity's
        /// main thread, because OnImporterProgress and OnImporterEnd post their work through the
        /// context captured here.
        /// </summary>
        private void StartImport(string p_filePath)
        {
            // This flag is cleared only at the end of CreateObjects, after the result events have
            // fired, so handlers of those events still see IsImporting as true.
            m_isImporting = true;

            // store synchronize context to post msg in ui thread (unity api)
            m_mainThreadContext = SynchronizationContext.Current;

            // path global or local -- in persistant path do not load a fbx extension file 
            m_importer = new GARTATRO.FbxImporter.Sdk(GARTATRO.FbxImporter.Sdk.Format.FBX, p_filePath);

            // Native Loader settings
            m_importer.SetScaleFactor(this.m_scaleFactor);
            m_importer.SetYUpAxis(this.m_isYUp);
            m_importer.OptimizeMeshMergeMaterials(true);
            m_importer.OptimizeMeshWeldVertices(this.m_mergeVertice);

            // register native callback
            m_importer.OnProgress += OnImporterProgress;
            // Both handlers are removed again in Cleanup before the loader is disposed.
            m_importer.OnEnd += OnImporterEnd;

            #region Profiling
            // init performance evaluation
            m_globalStopwatch = new Stopwatch();
            m_globalStopwatch.Start();

            // init profiler
            m_cppStopwatch = new Stopwatch(); // cpp msg interval
            // Restarted on every progress message, so each log entry shows the time since the
            // previous message, or since load start for the first one.
            m_cppStopwatch.Start();
            #endregion

            m_importer.Load();
        }

        private void OnImporterProgress(float p_progress)
        {
            // Posting keeps Debug.Log and the user's progress handlers on the captured thread,
            // whatever thread raises the loader callback.
            m_mainThreadContext.Post((p_ctx) =>
            {
                UnityEngine.Debug.Log(string.Format("[{0}] Loading progress received progress {1} (step took {2})", this.GetType().Name, p_progress, m_cppStopwatch.Elapsed.ToString()));

                // performance check
                m_cppStopwatch.Restart();

                // Loader progress 0–100 is scaled into the first 20 points. For example, 50
                // becomes 50 * 20 / 100 = 10.
                m_progress = p_progress * LOADER_RANGE / 100;
                if (m_progressHandler != null)
                    m_progressHandler.Invoke(m_progress);

            }, null);
        }

        /// <summary>
        /// Stops both timers when the callback arrives, then hands the result to CreateObjects on
        /// the captured thread, where Unity objects can be created.
        /// </summary>
        private void OnImporterEnd(GARTATRO.FbxImporter.SdkResult p_loadResult)
        {
            #region Profiling
            // init performance evaluation
            m_cppStopwatch.Stop();

            // init profiler
            m_globalStopwatch.Stop();
            #endregion

            // parse result
            m_mainThreadContext.Post((p_ctx) =>
            {
                CreateObjects(p_loadResult);
            }, null);
        }
        #endregion
        #region Create
        /// <summary>
        /// async void: exceptions thrown during creation, such as the render pipeline case, are
        /// caught here and raise ImportFailed.
        /// </summary>
        private async void CreateObjects(GARTATRO.FbxImporter.SdkResult p_loadResult)
        {
            // Only SUCCEED builds objects. FAILED and CANCELED report the status name through
            // ImportFailed. In every case the import state is reset and the loader disposed after
            // the switch.
            switch (p_loadResult)
            {
                case GARTATRO.FbxImporter.SdkResult.SUCCEED:
                    // parse the fbx data loaded

                    #region Profiling
                    // registering profiler
                    UnityEngine.Debug.Log("OnImporterEnd : Parsing ended in " + m_globalStopwatch.Elapsed.ToString());
                    // continue profiling
                    m_globalStopwatch.Start();
                    #endregion

                    // Created on the captured thread, so System.Progress posts each report back to
                    // that context before OnObjectCreatorProgress runs.
                    var l_creationProgress = new System.Progress<float>();
                    l_creationProgress.ProgressChanged += OnObjectCreatorProgress;

                    // The object builder reads from the loaded native Sdk. Cleanup disposes
                    // m_importer only after the await below has finished, so the builder never
                    // reads a disposed loader.
                    m_objectCreator = new GARTATRO.FbxImporter.Importer(m_importer);
                    m_objectCreator.ModelShader = this.ModelShader;

                    // Null means creation was cancelled, failed or produced no root object.
                    try
                    {
                        m_result.model = await m_objectCreator.Import(l_creationProgress);
                    }
                    catch (System.Exception l_exception)
                    {
                        UnityEngine.Debug.LogException(l_exception);
                        m_result.model = null;
                    }

                    // stop local progress listener
                    l_creationProgress.ProgressChanged -= OnObjectCreatorProgress;

                    #region Profiling
                    // Log performance to console
                    m_globalStopwatch.Stop();
                    UnityEngine.Debug.Log("UnityObjectCreationEnded : Creation ended in " + m_globalStopwatch.Elapsed.ToString());
                    #endregion

                    // handle null result (abort operation stream + exception case)
                    if (m_result.model == null)
                    {
                        // The message is fixed text, so the exception logged above is the only
                        // record of what was thrown.
                        if (ImportFailed != null)
                            ImportFailed(new Exception.ExceptionResponse("Object creation aborted"));
                    }
                    else
                    {
                        if (ImportSucceed != null)
                            ImportSucceed(m_result);
                    }
                    break;
                case GARTATRO.FbxImporter.SdkResult.FAILED:
                case GARTATRO.FbxImporter.SdkResult.CANCELED:
                    // parse the loading failure
                    UnityEngine.Debug.Log(string.Format("OnImporterEnd : {0}", p_loadResult));

                    // load parsed failure result to exception message handler

                    if (ImportFailed != null)
                        ImportFailed(new Exception.ExceptionResponse(string.Format("{0}", p_loadResult)));
                    break;
            }

            // update state
            m_isImporting = false;
            // Runs after the events have fired. Afterwards m_importer and m_objectCreator are null
            // until the next Import.
            Cleanup();
        }

        private void OnObjectCreatorProgress(object p_ctx, float p_progress)
        {
            // Creation progress 0–100 is mapped onto 20–100. For example, 50 becomes 20 + 50 * 80
            // / 100 = 60, and 100 becomes 100.
            m_progress = LOADER_RANGE + p_progress * CREATION_RANGE / 100;

            if (m_progressHandler != null)
                m_progressHandler.Invoke(m_progress);
        }
        #endregion
        #region Cleanup

        /// <summary>
        /// Cleanup content (native + dynamic part)
        /// </summary>
        private void Cleanup()
        {
            // Resets the shared progress so the next import starts from 0. The handlers are
            // removed before Dispose so no further loader callback reaches this instance.
            m_progress = 0f;

            // Cleanup FBX loader
            m_importer.OnProgress -= OnImporterProgress;
            m_importer.OnEnd -= OnImporterEnd;
            m_importer.Dispose();
            m_importer = null;
            m_objectCreator = null;
        }
        #endregion
        private static Version GetVersion(string version)
        {
            return new Version(version);
        }
    }
}
