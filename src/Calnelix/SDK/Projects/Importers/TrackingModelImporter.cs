/*
 * Turns a source model into the working mesh used for tracking and writes the module files derived
 * from it. LoadTrackingModel picks a loader by extension, and every loader leaves an .obj path in
 * _temporaryFile inside a temporary directory owned by this instance. SimplifyTrackingObject
 * cleans that file in place, optionally decimates it, and converts it into the module path named
 * by the TrackingObject. GenerateEdgelets then reads that module file, so the calls must run in
 * the order load, simplify, generate. The config file supplies every module path.
 */
using System;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data.Tracking;
using System.IO;
using Calnelix.SDK.Projects.External.EdgeletsGenerator;
using Calnelix.SDK.Projects.Tools;

namespace Calnelix.SDK.Projects.Importers
{
    public class TrackingModelImporter : IDisposable
    {
        private ModuleTrackingConfigFile _trackingConfig;


        private Calnelix.SDK.Projects.Tools.io.TemporaryFilesHandler _handler;

        private string _temporaryDirectory;

        private string _temporaryFile;

        public string ObjFile
        {
            get { return _temporaryFile; }
        }
        /// <summary>
        /// The temporary directory comes from a handler created here and disposed in Dispose; it is
        /// shared by every load on this instance.
        /// </summary>
        public TrackingModelImporter(Project proj, ModuleTrackingConfigFile trackingConfig)
        {
            _trackingConfig = trackingConfig;

            _handler = new Calnelix.SDK.Projects.Tools.io.TemporaryFilesHandler();
            _temporaryDirectory = _handler.GetDirectoryPath("TemporaryTrackingFiles");
        }

        /// <summary>
        /// The extension is lowercased, so ".STL" matches; surfacic extensions are tested before
        /// .stl and .obj, and any other extension throws.
        /// </summary>
        public void LoadTrackingModel(string filePath, CancelationOperation cancel = null)
        {
            cancel?.CheckCancelation();

            var ext = Path.GetExtension(filePath).ToLower();

            if (SDK.Projects.Tools.io.PathExtensions.HasExtensions(filePath, SDK.Projects.Tools.io.CalnelixExtensions.SurfacicModels))
                LoadSurfacicTrackingModel(filePath, cancel);
            else if (ext.Equals(".stl"))
                LoadStlTrackingModel(filePath, cancel);
            else if (ext.Equals(".obj"))
                LoadObjTrackingModel(filePath, cancel);
            else
                throw new Exception("Unknown file format");

        }

        /// <summary>
        /// Merging solids rewrites the caller's source file in place before it is converted. For
        /// "C:/m/Part.stl" the working file becomes Part.obj in the temporary directory.
        /// </summary>
        private void LoadStlTrackingModel(string iInputFilePath, CancelationOperation cancel = null)
        {
            cancel?.CheckCancelation();

            StlTools.mergeAllSolids(iInputFilePath);

            var file = Path.GetFileName(iInputFilePath);
            _temporaryFile = Path.Combine(_temporaryDirectory, Path.ChangeExtension(file, ".obj"));

            SDK.Projects.Mesh.MeshPreparator.Convert(iInputFilePath, _temporaryFile, cancel);
        }

        private void LoadObjTrackingModel(string iInputFilePath, CancelationOperation cancel = null)
        {
            cancel?.CheckCancelation();
            var file = Path.GetFileName(iInputFilePath);
            _temporaryFile = Path.Combine(_temporaryDirectory, file);
            // Copy does not overwrite, so loading two .obj files with the same name into one
            // importer throws.
            File.Copy(iInputFilePath, _temporaryFile);
        }

        /// <summary>
        /// Goes through a fixed "tmp.stl" and then "tmp.obj", so a later surfacic load on the same
        /// instance reuses those names.
        /// </summary>
        private void LoadSurfacicTrackingModel(string filePath, CancelationOperation cancel = null)
        {
            cancel?.CheckCancelation();
            // Create the tmp.stl file in the Temporary
            var tmpFile = Path.Combine(_temporaryDirectory, "tmp.stl");
            SDK.Projects.Mesh.MeshPreparator.CadConverter.ConvertSurfacicToStl(tmpFile, new ImportOptions(filePath));
            var file = Path.GetFileName(tmpFile);

            // Set the tmp.obj file in the path Temporary
            _temporaryFile = Path.Combine(_temporaryDirectory, Path.ChangeExtension(file, ".obj"));
            cancel?.CheckCancelation();

            // Convert temporary stl in obj
            SDK.Projects.Mesh.MeshPreparator.Convert(tmpFile, _temporaryFile, cancel);
        }

        /// <summary>
        /// Needs a prior load, since it works on _temporaryFile. Cleanup and decimation overwrite
        /// the working file, and only the final conversion writes to the module's ObjectPath.
        /// </summary>
        public void SimplifyTrackingObject(int iTriangleCount, TrackingObject trackingObject, bool activateDecimation = true, CancelationOperation cancel = null)
        {
            SDK.Projects.Mesh.MeshPreparator.CleanUp(_temporaryFile, _temporaryFile, cancel);

            if (activateDecimation)
                SDK.Projects.Mesh.MeshPreparator.Simplify(_temporaryFile, iTriangleCount, _temporaryFile, cancel);

            SDK.Projects.Mesh.MeshPreparator.Convert(_temporaryFile, _trackingConfig.GetModuleDirectory(trackingObject.ObjectPath), cancel);
        }

        /// <summary>
        /// Same steps on a caller's file in place, always decimating, to 100000 triangles unless
        /// given.
        /// </summary>
        public static void SimplifyObject(string file, int iTriangleCount = 100000, CancelationOperation cancel = null)
        {
            SDK.Projects.Mesh.MeshPreparator.CleanUp(file, file, cancel);
            SDK.Projects.Mesh.MeshPreparator.Simplify(file, iTriangleCount, file, cancel);
            SDK.Projects.Mesh.MeshPreparator.Convert(file, file, cancel);
        }

        /// <summary>
        /// Reads the converted module mesh at ObjectPath and writes edgelets to EdgeletPath; the
        /// boolean result is passed up to the caller.
        /// </summary>
        public bool GenerateEdgelets(TrackingObject trackingObject, CancelationOperation cancel = null)
        {
            string configDir = _trackingConfig.GetConfigFilePath();
            return EdgeletsGenerator.GenerateGeometricalEdgelets(_trackingConfig.GetModuleDirectory(trackingObject.ObjectPath), _trackingConfig.GetModuleDirectory(trackingObject.EdgeletPath), true, 0.01f, false, 35, true, cancel);
        }

        public void Dispose()
        {
            _handler.Dispose();
        }
    }
}
