/*
 * Writes posture data to a CSV file named after the current time, at a fixed sampling period,
 * through an injected exporter component. BeginExport builds the file path, hands it to the
 * component and starts it. While exporting, Update calls ExportPosture whenever more than
 * samplingPeriod seconds have passed since the last write, and EndExport stops the component.
 * Every action is skipped unless the injected client configuration marks this client as primary.
 */
using System.IO;
using System.Threading.Tasks;
using System.Text;
using Zenject;

using UnityEngine;

using RalmeTor.Core;
using RalmeTor.Core.Component;
using XdeNetwork;
using RalmeTor.Ergo.Component;

namespace RalmeTor.Ergo
{
    [AddComponentMenu("XDE/Ergo/Xde Posture Exporter")]
    public class XdePostureExporter : XdeBehaviour
    {
        /* Component dependency */
        [Inject]
        UCPostureExporter m_component;
        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }
        public UCPostureExporter Component { get { return m_component; } }
        /// <summary>
        /// Zenject runs injection methods after injecting fields, so the component exists when this
        /// runs; it is registered only if this behaviour is enabled in the hierarchy.
        /// </summary>
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }

        [Inject]
        private ClientConfig m_config;

        public string exportFolder = @"C:\";
        /// <summary>
        /// Seconds between writes, compared against Time.time, so the interval follows the game
        /// time scale.
        /// </summary>
        public double samplingPeriod = 0.5;

        public XdePosture posture = null;

        private bool isExporting = false;
        public bool IsExporting
        {
            get{ return isExporting; }
        }

        private double prevExportTime;

        private double newExportTime;
        public double NewExportTime
        {
            get{ return newExportTime; }
        }

        public void Reset()
        {
            posture = GetComponent<XdePosture>();
        }

        // Use this for initialization
        void Start()
        {
            // Creates the folder up front so that the file made in BeginExportAsync has a parent
            // directory.
            if (!Directory.Exists(exportFolder))
            {
                Directory.CreateDirectory(exportFolder);
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (!m_config.isPrimary || m_component == null) return;
            if (!isExporting) return;
            newExportTime = Time.time;
            // The test is strictly greater than. With a 0.5 period and the last write at 10.0, a
            // frame at 10.4 is skipped, while a frame at 10.52 writes and becomes the new
            // reference. Gaps are therefore at least one period and follow frame timing.
            if ((newExportTime - prevExportTime) > samplingPeriod)
            {
                ExportPosture();
                prevExportTime = newExportTime;
            }
        }

        public void ExportPosture()
        {
            if (m_config == null || !m_config.isPrimary || m_component == null) return;
            m_component.Write();
        }

        public async void BeginExport()
        {
            await BeginExportAsync();
        }

        public async Task BeginExportAsync()
        {
            if (m_config == null || !m_config.isPrimary || m_component == null) return;
            // Date and time parts are not zero padded and are joined to the folder with a
            // backslash, so hour 9, minute 5 and second 7 end the name with --9h5min7s.csv. Two
            // starts within the same second share one name.
            string exportFile = new StringBuilder().Append(exportFolder)
                                                    .Append(@"\")
                                                    .Append(System.DateTime.Now.Year.ToString())
                                                    .Append("-")
                                                    .Append(System.DateTime.Now.Month.ToString())
                                                    .Append("-")
                                                    .Append(System.DateTime.Now.Day.ToString())
                                                    .Append("--")
                                                    .Append(System.DateTime.Now.Hour.ToString())
                                                    .Append("h")
                                                    .Append(System.DateTime.Now.Minute.ToString())
                                                    .Append("min")
                                                    .Append(System.DateTime.Now.Second.ToString())
                                                    .Append("s")
                                                    .Append(".csv")
                                                    .ToString();
            // Appending an empty string creates the file if it is absent and leaves any existing
            // content as it is.
            File.AppendAllText(exportFile, "");
            await m_component.SetExportFile(exportFile);
            // The exporting flag takes whatever the component reports, so a refused start leaves
            // Update idle.
            isExporting = await m_component.BeginExport();
        }

        public async void EndExport()
        {
            await EndExportAsync();
        }

        public async Task EndExportAsync()
        {
            if (m_config == null || !m_config.isPrimary || m_component == null) return;
            await m_component.EndExport();
            isExporting = false;
        }
    }

}
