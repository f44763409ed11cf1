using Zenject;
using UnityEngine;
using UnityEngine.UI;
using XdeNetwork;
using System.Collections.Generic;

namespace RalmeTor.Core.Utils
{
    /** \brief XdeMultiCustomExporter class is a helper script that can record or replay multiple XdeCustomExporter 
    */
    public class XdeMultiCustomExporter : MonoBehaviour
    {
        public delegate void RecordStartedHandler();
        public delegate void RecordEndedHandler();
        public delegate void ReplayStartedHandler();
        public delegate void ReplayEndedHandler();
        public delegate void ReplayPausedHandler();
        public delegate void ReplayResumedHandler();

        /**
      Xde client configuration. **/
        [Inject]
        private XdeNetwork.ClientConfig xdeClient;

        /**
      XdeMultiCustomExporter record event delegate. It is called once when the record starts. **/
        public event RecordStartedHandler RecordStarted;
        /**
      XdeMultiCustomExporter record event delegate. It is called once when the record stops. **/
        public event RecordEndedHandler RecordEnded;
        /**
      XdeMultiCustomExporter replay event delegate. It is called once when the replay starts. **/
        public event ReplayStartedHandler ReplayStarted;
        /**
  XdeMultiCustomExporter replay event delegate. It is called once when the replay ends. **/
        public event ReplayEndedHandler ReplayEnded;
        /**
              XdeMultiCustomExporter replay event delegate. It is called once when the replay pauses. **/
        public event ReplayPausedHandler ReplayPaused;
        /**
              XdeMultiCustomExporter replay event delegate. It is called once when the replay resumes. **/
        public event ReplayResumedHandler ReplayResumed;

        public List<XdeCustomExporter> exporters = new List<XdeCustomExporter>();

        [HideInInspector]
        [SerializeField]
        private string exportFolder = "";	// default folder
        /// <summary>
        /// Exporters get their files set only through SetExportFolder, which writes recordFile;
        /// changing the exporter list later needs another call.
        /// </summary>
        public string ExportFolder { get { return exportFolder; } }
        public void SetExportFolder(string newFolder)
        {
            exportFolder = newFolder;

            // set exporters files with base path + exporter name
            for (int i = 0; i < exporters.Count; ++i)
            {
                // Inactive or null exporters keep their old path and are skipped by every
                // operation below.
                if (exporters[i] != null && exporters[i].isActiveAndEnabled)
                {
                    // Each file is named after its GameObject, so two exporters on objects with
                    // the same name write to the same file.
                    exporters[i].recordFile =  exportFolder + "/" + exporters[i].name + ".csv";
                }
            }
        }

/////////// GETTERS ///////////
/**
		      Returns if the exporter' operation (record or replay) is paused. **/
		public bool IsPaused
        {
            get {
                // All of these state properties report only the first exporter, which is taken as
                // the reference for the whole group.
                return exporters.Count > 0 && exporters[0] != null && exporters[0].IsPaused;
            }
        }

		/**
		      Returns if the exporter is recording or replaying its custom values. **/
		public bool IsOperating
        {
            get {
                return exporters.Count > 0 && exporters[0] != null && exporters[0].IsOperating;
            }
        }

        /**
              Returns if the exporter is recording its custom values. **/
        public bool IsRecording
        {
            get {
                return exporters.Count > 0 && exporters[0] != null && exporters[0].IsRecording;
            }
        }

        /**
              Returns if the exporter is replaying its custom values. **/
        public bool IsReplaying
        {
            get
            {
                return exporters.Count > 0 && exporters[0] != null && exporters[0].IsReplaying;
            }
        }

        /**
              Returns the current recording time. **/
        public float RecordTime
        {
            get {
                return exporters.Count > 0 && exporters[0] != null ? exporters[0].RecordTime : 0.0f;
            }
        }

        /**
              Returns the current replay time. **/
        public float ReplayTime
        {
            get {
                return exporters.Count > 0 && exporters[0] != null ? exporters[0].ReplayTime : 0.0f;
            }
        }

        [Inject]
        void PostInject()
        {
            // Events are wired once injection is done, because RegisterEvents needs xdeClient.
            RegisterEvents();
        }

        // Use this for initialization
        void Start()
        {
            SetExportFolder(exportFolder);
        }

        void OnDestroy()
        {
            UnregisterEvents();
        }

        public virtual void RegisterEvents()
        {
            // Only the primary client passes on events; other clients subscribe to nothing.
            if (!xdeClient.desc.isPrimary)
                return;

            if (exporters.Count > 0)
            {
                // Only the first exporter's events are passed on, so listeners get one event per
                // operation, not one per exporter.
                exporters[0].RecordStarted += () =>
                {
                    if (RecordStarted != null)
                        RecordStarted();
                };

                exporters[0].RecordEnded += () =>
                {
                    if (RecordEnded != null)
                        RecordEnded();
                };

                exporters[0].ReplayStarted += () =>
                {
                    if (ReplayStarted != null)
                        ReplayStarted();
                };

                exporters[0].ReplayEnded += () =>
                {
                    if (ReplayEnded != null)
                        ReplayEnded();
                };

                exporters[0].ReplayPaused += () =>
                {
                    if (ReplayPaused != null)
                        ReplayPaused();
                };

                exporters[0].ReplayResumed += () =>
                {
                    if (ReplayResumed != null)
                        ReplayResumed();
                };
            }
        }

        public virtual void UnregisterEvents()
        {
            if (!xdeClient.desc.isPrimary)
                return;

            if (exporters.Count > 0)
            {
                // Each lambda here is a new delegate that was never subscribed, so these removals
                // detach nothing.
                exporters[0].RecordStarted -= () =>
                {
                    if (RecordStarted != null)
                        RecordStarted();
                };

                exporters[0].RecordEnded -= () =>
                {
                    if (RecordEnded != null)
                        RecordEnded();
                };

                exporters[0].ReplayStarted -= () =>
                {
                    if (ReplayStarted != null)
                        ReplayStarted();
                };

                exporters[0].ReplayEnded -= () =>
                {
                    if (ReplayEnded != null)
                        ReplayEnded();
                };

                exporters[0].ReplayPaused -= () =>
                {
                    if (ReplayPaused != null)
                        ReplayPaused();
                };

                exporters[0].ReplayResumed -= () =>
                {
                    if (ReplayResumed != null)
                        ReplayResumed();
                };
            }
        }


    /////////// TOGGLE METHODS ///////////
    // Start the recording of all custom exporters, once all of them are ready
    public virtual void StartRecording()
    {
            for (int i = 0; i < exporters.Count; ++i)
            {
                // Every active exporter is checked first, so either all of them start recording or
                // none do.
                if (exporters[i] != null && exporters[i].isActiveAndEnabled && !exporters[i].CheckExporter(false))
                    return;

            }
            for (int i = 0; i < exporters.Count; ++i)
        {
            if (exporters[i] != null && exporters[i].isActiveAndEnabled)
            {
                    exporters[i].StartRecording();
            }
        }
    }

    public void StopRecording()
    {
        for (int i = 0; i < exporters.Count; ++i)
        {
            if (exporters[i] != null && exporters[i].isActiveAndEnabled)
            {
                    exporters[i].StopRecording();
            }
        }
    }

    // Start to replay positions from the beginning of the simulation
    public void StartReplaying()
    {
        // Replays are not checked ahead of time; an exporter whose file is missing logs a message
        // and is skipped while the others still start.
        for (int i = 0; i < exporters.Count; ++i)
        {
            if (exporters[i] != null && exporters[i].isActiveAndEnabled)
            {
                    exporters[i].StartReplaying();
            }
        }
    }

    public void StopReplaying()
    {
        for (int i = 0; i < exporters.Count; ++i)
        {
            if (exporters[i] != null && exporters[i].isActiveAndEnabled)
            {
                    exporters[i].StopReplaying();
            }
        }
    }

    // Stop the current operation
    public void StopCurrentOperation()
    {  
        for (int i = 0; i < exporters.Count; ++i)
        {
            if (exporters[i] != null && exporters[i].isActiveAndEnabled)
            {
                    exporters[i].StopCurrentOperation();
            }
        }
    }

    // Pause the current operation
    public void PauseCurrentOperation()
    {
        for (int i = 0; i < exporters.Count; ++i)
        {
            if (exporters[i] != null && exporters[i].isActiveAndEnabled)
            {
                    exporters[i].PauseCurrentOperation();
            }
        }
    }

    // Resume the current operation
    public void ResumeCurrentOperation()
    {
        for (int i = 0; i < exporters.Count; ++i)
        {
            if (exporters[i] != null && exporters[i].isActiveAndEnabled)
            {
                    exporters[i].ResumeCurrentOperation();
            }
        }
    }
    }
}
