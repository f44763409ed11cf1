using System;
using System.ComponentModel;
using System.IO;
using GARTATRO.CadEx.Exception;
using UnityEngine;

namespace GARTATRO.CadExchanger
{
    /// <summary>
    /// Export pipeline, the importer's way back: activates the licence, turns the meshes under a
    /// GameObject into a model (on the calling thread, where the scene can be read), then writes the
    /// file on a BackgroundWorker with the writer of its extension. ExportSucceed and ExportFailed are
    /// raised on the worker's completion.
    /// </summary>
    public class ModelExporter
    {
        private readonly ProgressObserver m_observer;
        private cadex.Base_ProgressStatus m_status;

        public event Action<cadex.ModelData_Model> ExportSucceed;
        public event Action<ExceptionResponse> ExportFailed;

        /// <summary>Unity units per file unit, as the importer's: exported coordinates are divided by it.</summary>
        public float ScaleFactor { get; set; }

        /// <summary>Turns Unity's left-handed Y-up frame into the right-handed Z-up CAD one.</summary>
        public bool AdaptToRightHanded { get; set; }

        public bool IsExporting { get; private set; }

        public ModelExporter()
        {
            m_observer = new ProgressObserver();
            m_observer.SetAllNotifyingThreads();
            ScaleFactor = 1f;
            AdaptToRightHanded = true;
        }

        public void TrackProgress(Action<float> p_progressHandler)
        {
            if (p_progressHandler != null)
            {
                m_observer.ProgressUpdated += p_progressHandler;
            }
        }

        /// <summary>Forgets the finished export's progress, so the next one starts from nothing.</summary>
        public void ClearProgress()
        {
            if (m_status != null)
            {
                m_status.Unregister(m_observer);
                m_status = null;
            }
            m_observer.Reset();
        }

        public void CancelExport()
        {
            m_observer.Cancel();
            m_status?.Cancel();
        }

        public void Export(GameObject p_root, string p_path)
        {
            if (!cadex.LicenseManager.Activate(LicenseKey.Value()))
            {
                Debug.LogError("Failed to activate CAD Exchanger license.");
                ExportFailed?.Invoke(new ExceptionResponse("Failed to activate CAD Exchanger license."));
                return;
            }
            cadex.Base_Writer writer = CreateWriter(Path.GetExtension(p_path));
            if (writer == null)
            {
                ExportFailed?.Invoke(new ExceptionResponse("Unsupported export format: " + Path.GetExtension(p_path)));
                return;
            }
            cadex.ModelData_Model model = CreateModel(p_root);
            if (!writer.Transfer(model))
            {
                ExportFailed?.Invoke(new ExceptionResponse("Nothing to export: " + (p_root != null ? p_root.name : "no object") + " holds no mesh."));
                return;
            }

            ClearProgress();
            m_status = new cadex.Base_ProgressStatus();
            m_status.Register(m_observer);
            writer.SetProgressStatus(m_status);
            IsExporting = true;
            bool written = false;
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (p_sender, p_args) => written = writer.WriteFile(new cadex.Base_UTF16String(p_path));
            backgroundWorker.RunWorkerCompleted += (p_sender, p_args) =>
            {
                IsExporting = false;
                if (p_args.Error != null || !written)
                {
                    ExportFailed?.Invoke(new ExceptionResponse(p_args.Error != null ? p_args.Error.Message : "Failed to write " + p_path));
                }
                else
                {
                    ExportSucceed?.Invoke(model);
                }
            };
            backgroundWorker.RunWorkerAsync();
        }

        private static cadex.Base_Writer CreateWriter(string p_extension)
        {
            switch (p_extension.ToLowerInvariant())
            {
                case ".stl": return new cadex.STL_Writer();
                case ".obj": return new cadex.OBJ_Writer();
                default: return null;
            }
        }

        /// <summary>
        /// One assembly named after the root, with a part for each mesh under it, in the root's frame:
        /// its triangles (the winding turned back when the frame is mirrored) and its material's colour.
        /// </summary>
        private cadex.ModelData_Model CreateModel(GameObject p_root)
        {
            var model = new cadex.ModelData_Model();
            if (p_root == null) return model;
            var assembly = new cadex.ModelData_Assembly(new cadex.Base_UTF16String(p_root.name));
            Matrix4x4 toRoot = p_root.transform.worldToLocalMatrix;
            foreach (MeshFilter filter in p_root.GetComponentsInChildren<MeshFilter>())
            {
                Mesh mesh = filter.sharedMesh;
                if (mesh == null) continue;
                Matrix4x4 toFile = toRoot * filter.transform.localToWorldMatrix;
                var set = new cadex.ModelData_IndexedTriangleSet();
                foreach (Vector3 vertex in mesh.vertices)
                {
                    Vector3 p = toFile.MultiplyPoint(vertex) / ScaleFactor;
                    set.Coordinates.AddRange(AdaptToRightHanded ? new[] { p.x, p.z, p.y } : new[] { p.x, p.y, p.z });
                }
                int[] triangles = mesh.triangles;
                bool mirrored = AdaptToRightHanded ^ (toFile.determinant < 0);
                for (int t = 0; t + 2 < triangles.Length; t += 3)
                {
                    set.Indices.Add(triangles[t]);
                    set.Indices.Add(mirrored ? triangles[t + 2] : triangles[t + 1]);
                    set.Indices.Add(mirrored ? triangles[t + 1] : triangles[t + 2]);
                }
                var poly = new cadex.ModelData_PolyRepresentation();
                poly.Get().Append(set);
                var part = new cadex.ModelData_Part(new cadex.Base_UTF16String(filter.name));
                part.AddRepresentation(poly);
                MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
                if (renderer != null && renderer.sharedMaterial != null)
                {
                    Color c = renderer.sharedMaterial.color;
                    part.SetAppearance(new cadex.ModelData_Appearance(new cadex.ModelData_Color(c.r, c.g, c.b, c.a)));
                }
                assembly.AddInstance(new cadex.ModelData_Instance(part));
            }
            model.AddRoot(assembly);
            return model;
        }
    }
}
