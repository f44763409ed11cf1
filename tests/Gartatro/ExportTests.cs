/*
 * ExportFailed and ExportSucceed are the exporter's only outcome signals, so both are captured
 * into locals before Export is called. The GUID-named temporary path means no earlier file can
 * satisfy or spoil the File.Exists check.
 */
using System.IO;
using GARTATRO.CadEx.Exception;
using GARTATRO.CadExchanger;
using UnityEngine;
using Xunit;

namespace Tests.Gartatro
{
    public class ExportTests
    {
        /// <summary>The CAD export activates the CAD Exchanger licence first: refused, it fails and writes nothing.</summary>
        [Fact]
        public void ExportStopsAtTheLicenceRefusal()
        {
            GameObject root = GameObject.CreatePrimitive(PrimitiveType.Cube);
            string path = Path.Combine(Path.GetTempPath(), "export-" + System.Guid.NewGuid().ToString("N") + ".stl");
            ExceptionResponse failure = null;
            bool succeeded = false;
            var exporter = new ModelExporter();
            exporter.ExportFailed += p_error => failure = p_error;
            exporter.ExportSucceed += p_model => succeeded = true;

            // The outcome is checked as soon as Export returns, so the refusal must be reported
            // before the call ends.
            exporter.Export(root, path);

            Assert.False(succeeded);
            Assert.Contains("license", failure.Message);
            Assert.False(File.Exists(path));
            Object.DestroyImmediate(root);
        }
    }
}
