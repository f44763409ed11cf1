using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using System.Text;
using System.IO;
using RalmeTor.Control.Component;
using Zenject;
using XdeNetwork;
using System.Threading.Tasks;

/**
 * \file XdeControlEffortsExporter.cs
 * \brief Implementation of the control efforts exporter component.
 */

namespace RalmeTor.Control
{
    /**
     * \class XdeControlEffortsExporter
     * \brief Component that exports the control efforts of the simulator.
     *
     * This component can be used to export the control effort values of each rigid body of a robot.
     */
    [AddComponentMenu("XDE/Control/Control Efforts Exporter")]
    public class XdeControlEffortsExporter : XdeBehaviour
    {
        /// <summary>
        /// The file name is appended to this folder with a backslash separator, so a trailing
        /// backslash yields a doubled one.
        /// </summary>
        public string exportFolder = "C:\\";  //!< The folder the file will be written in
        public double samplingPeriod = 0.5;   //!< Time between new entries in the exported csv file in seconds

        [Inject] private UCControlEffortsExporter m_component = null;
        [Inject] private ClientConfig m_config;

        public XdeControlEfforts efforts;

        private bool isExporting = false;   //!< Is it currently exporting

        /// <summary>
        /// Starts at zero, so the first sample is written once Time.time exceeds samplingPeriod.
        /// </summary>
        private double prevExportTime;      //!< Time since last frame export
        private double newExportTime;       //!< New time for frame export
        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public UCControlEffortsExporter Component
        {
            get { return m_component; }
        }

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        /**
         * \brief Checks if is exporting.
         * \return `true` if it is currently exporting, `false` otherwise.
         */
        public bool IsExporting 
        {
            get { return isExporting; }
        }

        /**
        	\brief Gets the new export time.
         	\return The new export time in seconds.
         */
        public double NewExportTime 
        {
            get { return newExportTime; }
        }

        /**
         * \brief Unity initializer.
         */
        public void Reset()
        {
            efforts = GetComponent<XdeControlEfforts>();
        }

        /**
         * \brief Unity initializer.
         */
        void Start()
        {
            // Creates the directory where the files will be written
            if (!Directory.Exists(exportFolder))
            {
                // Runs once at start; changing exportFolder later does not create the new folder.
                Directory.CreateDirectory(exportFolder);
            }
        }

        /**
         * \brief Unity frame update.
         *
         * Exports the measured control efforts in an output csv file if X seconds have passed where X is specific samplingPeriod value.
         */
        void Update()
        {
            // Only the primary client records; m_config is not null-checked here unlike the other
            // methods.
            if (!m_config.isPrimary || m_component == null)
            {
                return;
            }

            // Do not do anything when the efforts are not being exported to a file
            if (!isExporting)
            {
                return;
            }

            // Capture the new time
            newExportTime = Time.time;

            // Export only if X seconds have passed
            if ((newExportTime - prevExportTime) > samplingPeriod)
            {
                ExportPosture();
                prevExportTime = newExportTime;
            }
        }

        /**
         * \brief Writes the controls efforts in the current file.
         *
         * Writes the controls efforts intp the current file defined witht he XdeControlEffortsExporter.BeginExport method. This method requires the an output file is defined. Please refer to the XdeControlEffortsExporter.BeginExport method to see how to define all the required variables.
         */
        public void ExportPosture()
        {
            if (m_config == null || !m_config.isPrimary || m_component == null)
            {
                return;
            }

            m_component.Write();
        }

        /**
         * \brief Begins the exportation to a file.
         *
         * This method should be called in order to being the recording of the control efforts.
         */
        public async void BeginExport()
        {
            await BeginExportAsync();
        }

        public async Task BeginExportAsync()
        {
            if (m_config == null || !m_config.isPrimary || m_component == null)
            {
                return;
            }

            var sb = new StringBuilder();
            // Builds names like folder\2024-3-7--9h5min2s.csv with unpadded fields, so two exports
            // started in the same second share one file.
            sb.Append(exportFolder);
            sb.Append("\\");
            sb.Append(System.DateTime.Now.Year.ToString());
            sb.Append("-");
            sb.Append(System.DateTime.Now.Month.ToString());
            sb.Append("-");
            sb.Append(System.DateTime.Now.Day.ToString());
            sb.Append("--");
            sb.Append(System.DateTime.Now.Hour.ToString());
            sb.Append("h");
            sb.Append(System.DateTime.Now.Minute.ToString());
            sb.Append("min");
            sb.Append(System.DateTime.Now.Second.ToString());
            sb.Append("s");
            sb.Append(".csv");

            // Appending empty text creates the file if absent without truncating an existing one.
            File.AppendAllText(sb.ToString(), "");

            await m_component.SetExportFileAsync( sb.ToString() );

            // Exporting is only flagged on when the component reports the export actually began.
            isExporting =  await m_component.BeginExport();
        }

        /**
         * \brief Ends exportation to the previously defined file.
         *
         * This function returns is no output file has been set with the XdeControlEffortsExporter.BeginExport method.
         */
        public async void EndExport() 
        {
            await EndExportAsync();
        }

        public async Task EndExportAsync()
        {
            if (m_config == null || !m_config.isPrimary || m_component == null)
            {
                return;
            }

            await m_component.EndExportAsync();
            // Cleared after the component has finished ending, so Update keeps sampling until
            // then.
            isExporting = false;
        }
    }
}
