/*
 * Wraps a CAD model exporter so that a Unity GameObject can be written to a CAD or mesh file,
 * reporting start, progress and end through C# events. The constructor captures the current
 * synchronization context with AsyncOperationManager. Exporter callbacks are posted back to that
 * context before any event is raised, so handlers run there rather than on whatever thread the
 * exporter reports from. Callers set GameObjectToExport and ExportPath, call ExportCad, and may
 * call CancelExport while the export runs. ModelExchangeSettings, declared at the end, is also
 * used by ModelImporter.
 */
using System;
using System.ComponentModel;
using Battlehub.RTEditor;
using GARTATRO.CadEx.Exception;
using UnityEngine;
using EventArgs = System.EventArgs;
using AsyncOperation = System.ComponentModel.AsyncOperation;
using GARTATRO.CadEx;
using GARTATRO.CadEx.Data;
using cadex;

namespace XRTwin
{
    /// <summary>
    /// Class to export unity game objects (GameObject) to cad files.
    /// </summary>
    public class CadExporterCadEx
    {
        public event Action ExportCadStarted;
        public event Action<bool> ExportCadEnded;
        public event Action<float> ProgressUpdated;

        public GameObject GameObjectToExport { get; set; }
        public string ExportPath { get; set; }

        public ModelExchangeSettings ModelExchangeSettings { get; set; }
        public ExceptionResponse ExceptionHolder { get; private set; }

        public string[] Filter { get; }

        private readonly GARTATRO.CadExchanger.ModelExporter m_cadExporter;
        private bool m_exportSuccessFlag;
        private readonly AsyncOperation m_operation;

        public CadExporterCadEx()
        {
            // Created with a null user state; it captures the SynchronizationContext of the
            // constructing thread, so the object should be built on the thread that must receive
            // the events.
            m_operation = AsyncOperationManager.CreateOperation(null);
            m_cadExporter = new GARTATRO.CadExchanger.ModelExporter();
            ModelExchangeSettings = new ModelExchangeSettings();
            ModelExchangeSettings.ScaleFactor = m_cadExporter.ScaleFactor;
            // Handedness is stored inverted: an exporter that adapts to right-handed output gives
            // IsLeftHanded false.
            ModelExchangeSettings.IsLeftHanded = !m_cadExporter.AdaptToRightHanded;
            // Success and failure both go through two posts: the first records the result, and the
            // second, queued by NotifyEndExport, raises ExportCadEnded with that result.
            m_cadExporter.ExportSucceed += (ModelData_Model p_model) =>
            {
                m_operation.Post(state =>
                {
                    m_exportSuccessFlag = true;
                    NotifyEndExport();
                }, EventArgs.Empty);
            };

            m_cadExporter.ExportFailed += (ExceptionResponse p_error) =>
            {
                m_operation.Post(state =>
                {
                    m_exportSuccessFlag = false;
                    // The failure details stay in ExceptionHolder so that handlers of
                    // ExportCadEnded can read them.
                    ExceptionHolder = p_error;
                    NotifyEndExport();
                }, EventArgs.Empty);
            };

            // The exporter reports percent, and dividing by 100 gives a value from 0 to 1, so 45
            // becomes 0.45.
            m_cadExporter.TrackProgress((float p_progress) => { OnProgressUpdated(p_progress / 100f); });

            // Entries use the 'Label|*.ext;*.ext' form of file dialog filters, one entry per
            // format.
            Filter = new[]
            {
                "3D PDF|*.pdf",
                "ACIS|*.sat;*.sab",
                "Collada|*.dae",
                "DXF|*.dxf",
                "FBX|*.fbx",
                "GlTF|*.glTF",
                "IFC|*.ifc",
                "IGES|*.igs;*.iges",
                "JT|*.jt",
                "OBJ|*.obj",
                "PARASOLID|*.x_t;*.x_b;*.xmt_txt;*.xmp_bin;*.xmp_bin",
                "RHINO|*.3dm",
                "STEP|*.stp;*.step",
                "STL|*.stl",
                "U3D|*.u3d",
                "USD|*.usd;*.usda;*.usdc;*.usdz",
                "VRML|*.wrl",
                "X3D|*.x3d"
            };
        }

        /// <summary>
        /// Cancel cad export operation.
        /// </summary>
        public void CancelExport()
        {
            m_cadExporter.CancelExport();
        }

        void NotifyEndExport()
        {
            // Progress tracking is cleared before the end event is queued.
            m_cadExporter.ClearProgress();
            m_operation.Post(state => { ExportCadEnded?.Invoke(m_exportSuccessFlag); }, EventArgs.Empty);
        }

        /// <summary>
        /// Start cad export operation.
        /// </summary>
        public void ExportCad()
        {
            // ExportCadStarted runs synchronously on the calling thread, before the export begins.
            ExportCadStarted?.Invoke();
            m_cadExporter.Export(GameObjectToExport, ExportPath);
        }

        void OnProgressUpdated(float p_value)
        {
            m_operation.Post(state => { ProgressUpdated?.Invoke(p_value); }, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Options for model exchange. ModelImporter copies them onto the active importer before each
    /// import; there, Quality is an index into its quality list (0 Poor, 1 Normal, 2 High).
    /// </summary>
    public class ModelExchangeSettings
    {
        public bool UseAlternativeLoader { get; set; }
        public float ScaleFactor { get; set; }
        public bool IsZUp { get; set; }
        public bool IsLeftHanded { get; set; }
        public bool MergeVertices { get; set; }
        public bool MergeTriangleSets { get; set; }
        public bool UsePolyRepresentation { get; set; }
        public int Quality { get; set; }
        public bool ReadProperties { get; set; }
    }
}
