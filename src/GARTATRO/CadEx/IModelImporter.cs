/*
 * Declares what an importer offers its callers: settings to set before an import, a progress
 * handler and a cancel call, and Import. The outcome is published through ImportSucceed, carrying
 * the objects made, or ImportFailed, carrying an ExceptionResponse.
 */
using System;
using System.Collections.Generic;
using GARTATRO.CadEx.Data;
using GARTATRO.CadEx.Exception;
using UnityEngine;

namespace GARTATRO.CadEx
{
    /// <summary>
    /// A model importer: settings, the import with its progress and cancellation, and its result events.
    /// </summary>
    public interface IModelImporter
    {
        event Action<ImportResult> ImportSucceed;
        event Action<ExceptionResponse> ImportFailed;

        bool SubprocessMode { get; set; }
        bool IsZup { get; set; }
        Shader ModelShader { get; set; }
        float ScaleFactor { get; set; }
        bool MergeVertices { get; set; }
        bool MergeTriangleSets { get; set; }
        bool CreateLODs { get; set; }
        bool UsePolyRepresentation { get; set; }
        MeshQuality MeshQuality { get; set; }
        bool ReadProperties { get; set; }
        Dictionary<int, PropertiesData> Properties { get; }

        void TrackProgress(Action<float> p_progressHandler);
        void CancelImport();
        /// <summary>
        /// p_importData is a flag set, so a combination such as MeshAndPMI asks for the model and
        /// the drawing together.
        /// </summary>
        void Import(string p_filePath, ImportData p_importData);
    }
}
