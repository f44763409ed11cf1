using System;
using System.IO;
using GARTATRO.RuntimeEditor;
using RalmeTor.Studio;
using UnityEngine;
using XRTwin;
using XRTwin.AppLogic;

/// <summary>
/// Records the simulation into the current project's replays folder, on the top bar's record toggle
/// ("startrecording", offered when the licence grants SAVE_RECORD, and "stoprecording"), and holds the metadata
/// kept with a record (replay) file: its duration, last modification time, description, and the activities and
/// notes edited on its timeline.
/// </summary>
public class RecordController : MonoBehaviour, ICommandHandler
{
    private const string START_RECORDING_CMD = "startrecording";
    private const string STOP_RECORDING_CMD = "stoprecording";

    [SerializeField]
    private XRApplication m_application;
    [SerializeField]
    private XRTwinProjectManager m_project;
    [SerializeField]
    private SceneRecorder m_sceneRecorder;

    public struct MetaDataRecord
    {
        public string duration;
        public string lastModifiedTime;
        public string description;
        public RecordActivityNotes recordActivityNotes;
    }

    public string[] Commands
    {
        get => new string[] { START_RECORDING_CMD, STOP_RECORDING_CMD };
    }

    void OnEnable()
    {
        m_application.RegisterHandler(this);
    }

    void OnDisable()
    {
        m_application.UnregisterHandler(this);
    }

    public bool Validate(MenuItemValidationArgs p_args)
    {
        if (p_args.Command == START_RECORDING_CMD)
            return m_application.FeatureRegistry.IsFeatureAvailable(FeatureRegistry.Feature.SAVE_RECORD) && !m_sceneRecorder.IsOperating;
        return m_sceneRecorder.IsRecording;
    }

    /// <summary>
    /// A record is named by the time it starts, e.g. "2026-03-01_14-05-09.xrreplay".
    /// </summary>
    public void Execute(string p_cmd)
    {
        if (p_cmd == START_RECORDING_CMD)
        {
            // the top bar's toggle runs the command without validating it: the licence is asked here too
            if (!m_application.ValidateCommand(START_RECORDING_CMD))
                return;
            m_sceneRecorder.recordPath = Path.Combine(m_project.CurrentProject.ReplaysPath, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "." + m_project.ReplayExtension);
            m_sceneRecorder.RecordScene();
        }
        else
        {
            // the record's date and duration go into its metadata as it ends, as the record panels show them (the record
            // time as mm:ss:cc, the date as yyyy/MM/dd HH:mm:ss): the replay list shows them
            MetaDataRecord l_meta = new MetaDataRecord { duration = RecordPanel.TimeString(m_sceneRecorder.RecordTime), lastModifiedTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") };
            m_sceneRecorder.StopCurrentOperation();
            m_project.WriteElementRecordMeta(m_sceneRecorder.recordPath, l_meta);
        }
    }
}
