/*
 * Wraps a CadExporterCadEx for one export at a time. Export asks for a target file through a save
 * dialog, gives the exporter the entity's scene part and the chosen path, then starts it. The
 * exporter's start, progress and end events are relayed as this class's own events, and a failed
 * end becomes a ResourceError. Dispose detaches those three handlers.
 */
using System;
using System.Windows.Forms;

namespace XRTwin.Data
{
    /// <summary>
    /// Exports an entity's 3D model to a CAD file the user picks, through the CAD Exchanger
    /// (<see cref="CadExporterCadEx"/>), and reports like a resource loader.
    /// </summary>
    public class CadExporter : IDisposable
    {
        private readonly CadExporterCadEx m_exporter;

        public event Action<CadExporter> ExportStarted;
        public event Action<float> ProgressUpdated;
        public event Action ExportSucceed;
        public event Action<ResourceError> ExportFailed;

        public string Header => "3D Model Export";
        public string Title => "Exporting 3D model";
        public Action CancelAction => m_exporter.CancelExport;

        /// <summary>
        /// The handlers attached here stay attached until Dispose removes them.
        /// </summary>
        public CadExporter()
        {
            m_exporter = new CadExporterCadEx();
            m_exporter.ExportCadStarted += OnExportStarted;
            m_exporter.ProgressUpdated += OnProgressUpdated;
            m_exporter.ExportCadEnded += OnExportEnded;
        }

        /// <summary>
        /// Asks where to write the model, then exports the entity's scene part there.
        /// </summary>
        public void Export(SceneEntity p_entity)
        {
            using (var l_dialog = new SaveFileDialog())
            {
                l_dialog.RestoreDirectory = true;
                l_dialog.Title = "Export 3D Model";
                l_dialog.Filter = string.Join("|", m_exporter.Filter);
                l_dialog.FileName = p_entity.Name;
                // If the dialog is cancelled or closed, the exporter's target and path stay
                // unchanged and no export starts.
                if (l_dialog.ShowDialog() != DialogResult.OK) return;

                m_exporter.GameObjectToExport = p_entity.ScenePart;
                m_exporter.ExportPath = l_dialog.FileName;
            }
            // ExportCad runs after the dialog's using block has ended, and only on the path where
            // both the target and the path were set.
            m_exporter.ExportCad();
        }

        public void Dispose()
        {
            m_exporter.ExportCadStarted -= OnExportStarted;
            m_exporter.ProgressUpdated -= OnProgressUpdated;
            m_exporter.ExportCadEnded -= OnExportEnded;
        }

        private void OnExportStarted() => ExportStarted?.Invoke(this);

        private void OnProgressUpdated(float p_progress) => ProgressUpdated?.Invoke(p_progress);

        private void OnExportEnded(bool p_success)
        {
            if (p_success)
            {
                ExportSucceed?.Invoke();
                return;
            }
            // If the exporter holds no exception, a fixed message is used. The contents field
            // carries the path that was tried.
            ExportFailed?.Invoke(new ResourceError
            {
                title = "Export failed",
                message = m_exporter.ExceptionHolder?.Message ?? "The 3D model could not be exported.",
                contents = m_exporter.ExportPath
            });
        }
    }
}
