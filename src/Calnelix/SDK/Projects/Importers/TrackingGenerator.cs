/*
 * Adds, updates and removes tracking objects in the project's ModuleTrackingConfigFile and writes
 * their mesh and edgelet files under the module's Resources folder. Each add or update loads the
 * source model into a TrackingModelImporter, which holds the working copy. The importer then
 * cleans and optionally decimates that copy into the module's .stl and generates edgelets from it.
 * The config entry is saved only after edgelets are generated. The importer shares this object's
 * config file and keeps a temporary directory until Dispose.
 */
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Configurations.Data.Tracking;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.VideoSources;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.SensorSources;

using Calnelix.SDK.Projects.Tools;

using Calnelix.SDK.Projects.Tools.Extensions;

using System;

using System.Collections.Generic;

using System.IO;
using System.Linq;

namespace Calnelix.SDK.Projects.Importers
{
    public class TrackingGenerator : IDisposable
    {
        private Project _project;

        private TrackingModelImporter _importer;

        private ModuleTrackingConfigFile _trackingConfigFile;

        /// <summary>
        /// Missing video and IMU source sections are filled with new empty configurations before
        /// the importer is built.
        /// </summary>
        public TrackingGenerator(Project proj)
        {
            _project = proj;

            _trackingConfigFile = _project.GetConfigFor<ModuleTrackingConfigFile>(true);

            if (_trackingConfigFile.VideoSource == null)
                _trackingConfigFile.VideoSource = new VideoSourceConfiguration();

            if (_trackingConfigFile.IMUSource == null)
                _trackingConfigFile.IMUSource = new IMUSourceConfiguration();

            _importer = new TrackingModelImporter(_project, _trackingConfigFile);
        }
        /// <summary>
        /// Returns the config file's own list, so changes made to it change the in-memory
        /// configuration.
        /// </summary>
        public List<TrackingObject> GetTrackingModelsInfo()
        {
            return _trackingConfigFile.Tracking.Objects;
        }

        /// <summary>
        /// Caller supplies the id; dynamic edgelets are always passed as false.
        /// </summary>
        public bool AddTrackingObject(string absolutePath, string name, Guid trackingModelGuid, bool activateDecimation = true, int triangleCount = 50000, Tools.CancelationOperation cancel = null)
        {
            return AddTrackingObjectWithGuid(absolutePath, name, trackingModelGuid, activateDecimation, triangleCount, false, cancel);
        }

        public bool AddTrackingObject(string absolutePath, string name, bool activateDecimation = true, int triangleCount = 50000, CancelationOperation cancel = null)
        {
            return AddTrackingObjectWithGuid(absolutePath, name, Guid.NewGuid(), activateDecimation, triangleCount, false, cancel);
        }
        /// <summary>
        /// For name "Valve" the entry gets ObjectPath "Resources/Valve.stl" and EdgeletPath
        /// "Resources/Valve.stl.txt", relative to the module directory.
        /// </summary>
        public bool AddTrackingObjectWithGuid(string absolutePath, string name, Guid id, bool activateDecimation = true, int triangleCount = 50000,bool dynamicEdgelets = false, CancelationOperation cancel = null, bool useOldVersion=false)
        {
            string portableStlPath = System.IO.Path.Combine("Resources", name + ".stl");
            string portableEdgeletsPath = portableStlPath + ".txt";

            TrackingObject trackingObject = new TrackingObject()
            {
                Id = id,
                ObjectPath = portableStlPath,
                EdgeletPath = portableEdgeletsPath,
                LearningPaths = new List<string>()
            };

            // The object is added before processing. If edgelet generation fails it is removed
            // from the in-memory list, and nothing is saved.
            _trackingConfigFile.Tracking.Objects.Add(trackingObject);

            // Load must run before simplify because simplify reads the importer's temporary file.
            // If either call throws, the entry stays in the in-memory list, since only the edgelet
            // failure path removes it.
            _importer.LoadTrackingModel(absolutePath, cancel);
            _importer.SimplifyTrackingObject(triangleCount, trackingObject, activateDecimation, cancel);
            if (!_importer.GenerateEdgelets(trackingObject, cancel))
            {
                _trackingConfigFile.Tracking.Objects.Remove(trackingObject);
                return false;
            }

            Save();
            return true;
        }


        /// <summary>
        /// Reuses the entry whose Id matches, or adds a new one, then either copies ready-made
        /// files or reprocesses the model before generating edgelets.
        /// </summary>
        public bool AddOrUppdateTrackingObjectWithGuid(string absolutePath, string name, Guid id, bool activateDecimation = true, int triangleCount = 50000, CancelationOperation cancel = null, bool isImported = false)
        {
            string portableStlPath = System.IO.Path.Combine("Resources", name + ".stl");
            string portableEdgeletsPath = portableStlPath + ".txt";
            string portablePlyPath = System.IO.Path.Combine("Resources", name + ".ply");

            TrackingObject trackingObject;
            bool added = false;
            // An existing entry keeps its Id but its paths are reset to the names derived from
            // name, and all its learnings are dropped.
            if (_trackingConfigFile.Tracking.Objects.Exists(tm => tm.Id == id))
            {
                trackingObject = _trackingConfigFile.Tracking.Objects.Find(tm => tm.Id == id);
                trackingObject.ObjectPath = portableStlPath;
                trackingObject.EdgeletPath = portableEdgeletsPath;
                // Each learning path is a base without extension, so the five sidecar files are
                // found by appending their extensions to the resolved module path.
                trackingObject.LearningPaths.ForEach(p => { p = _trackingConfigFile.GetModuleDirectory(p); SDK.Projects.Tools.io.PathExtensions.TryDeleteFile(p + ".nebdl"); SDK.Projects.Tools.io.PathExtensions.TryDeleteFile(p + ".struct"); SDK.Projects.Tools.io.PathExtensions.TryDeleteFile(p + ".tree"); SDK.Projects.Tools.io.PathExtensions.TryDeleteFile(p + ".ebdl"); SDK.Projects.Tools.io.PathExtensions.TryDeleteFile(p + ".bdd");  });
                trackingObject.LearningPaths = new List<string>();
            }
            else
            {
                trackingObject = new TrackingObject()
                {
                    Id = id,
                    ObjectPath = portableStlPath,
                    EdgeletPath = portableEdgeletsPath,
                    LearningPaths = new List<string>()
                };
                _trackingConfigFile.Tracking.Objects.Add(trackingObject);
                added = true;
            }

            // The ready-made branch is taken only when the caller marks the file as imported and
            // an edgelet file sits next to it as path plus ".txt".
            if (isImported && System.IO.File.Exists(absolutePath + ".txt"))
            {
                // Returning here leaves an entry added by this call in the list, unsaved.
                if (!System.IO.File.Exists(absolutePath))
                    return false;

                // For "C:/in/part.stl" the companion looked for is "C:/in/part.ply", and it is
                // copied to Resources/name.ply only if present.
                string plyFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(absolutePath), System.IO.Path.GetFileNameWithoutExtension(absolutePath) + ".ply");
                if (System.IO.File.Exists(plyFile))
                    System.IO.File.Copy(plyFile, _trackingConfigFile.GetModuleDirectory(portablePlyPath), true);

                var absouluteSTLFile = _trackingConfigFile.GetModuleDirectory(portablePlyPath);

                // Copies overwrite existing module files.
                System.IO.File.Copy(absolutePath, _trackingConfigFile.GetModuleDirectory(portableStlPath), true);
                System.IO.File.Copy(absolutePath + ".txt", _trackingConfigFile.GetModuleDirectory(portableEdgeletsPath), true);
            }
            else
            {
  
                // The non-imported path rebuilds the module .stl from the source through the
                // importer.
                _importer.LoadTrackingModel(absolutePath, cancel);
                _importer.SimplifyTrackingObject(triangleCount, trackingObject, activateDecimation, cancel);
            }

            // Edgelets are regenerated even for imported files, which overwrites the copied
            // ".txt". If that fails, an entry added by this call is removed from the list.
            if (!_importer.GenerateEdgelets(trackingObject, cancel))
            {
                // An existing entry is kept on failure, with its reset paths and cleared
                // learnings, but unsaved.
                if (added)
                    _trackingConfigFile.Tracking.Objects.Remove(trackingObject);
                return false;
            }


            Save();
            return true;
        }
        /// <summary>
        /// For name "L1" and paths ["a.ebdl", "a.bdd"], the files become Resources/L1.ebdl and
        /// Resources/L1.bdd, and "Resources/L1" is recorded as the learning base. Copy does not
        /// overwrite, so a name that is already used throws. Save runs even when no object has the
        /// given id.
        /// </summary>
        public void AddNewLearning(string name, List<string> paths, Guid tmGuid)
        {
            if (_trackingConfigFile.Tracking.Objects.Exists(tm => tm.Id == tmGuid))
            {
                var trackingObject = _trackingConfigFile.Tracking.Objects.Find(tm => tm.Id == tmGuid);
                string directory = _trackingConfigFile.GetModuleDirectory(System.IO.Path.Combine("Resources", name));
                foreach (var p in paths)
                {
                    string dest = directory + System.IO.Path.GetExtension(p);
                    System.IO.File.Copy(p, dest);
                }
                trackingObject.LearningPaths.Add(System.IO.Path.Combine("Resources", name));
            }

            Save();
        }

        /// <summary>
        /// Records the learning base path only; no check is made that it is one of the object's
        /// LearningPaths. Save runs even when the id is unknown.
        /// </summary>
        public void SetSelectedLearning(string name, Guid tmGuid)
        {
            if (_trackingConfigFile.Tracking.Objects.Exists(tm => tm.Id == tmGuid))
            {
                var trackingObject = _trackingConfigFile.Tracking.Objects.Find(tm => tm.Id == tmGuid);
                trackingObject.LastUsedLearning = System.IO.Path.Combine("Resources", name);
            }

            Save();
        }

        public void RemoveTrackingObject(Guid id)
        {
            // SingleOrDefault throws if two entries share the id.
            var to = _trackingConfigFile.Tracking.Objects.SingleOrDefault(t => t.Id == id);
            if (to != null)
            {
                _trackingConfigFile.Tracking.Objects.Remove(to);
                // The .stl, edgelet file and sibling .ply are deleted without existence checks,
                // while learning sidecars are checked first. This method does not call Save.
                System.IO.File.Delete(_trackingConfigFile.getModulePath(to.ObjectPath));
                System.IO.File.Delete(_trackingConfigFile.getModulePath(to.EdgeletPath));
                System.IO.File.Delete(_trackingConfigFile.getModulePath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(to.ObjectPath), System.IO.Path.GetFileNameWithoutExtension(to.ObjectPath)) + ".ply"));
                if (!to.LearningPaths.IsNullOrEmpty())
                    to.LearningPaths.ForEach(p =>
                    {
                        p = _trackingConfigFile.getModulePath(p);
                        if (System.IO.File.Exists(p + ".ebdl"))
                            System.IO.File.Delete(p + ".ebdl");
                        if (System.IO.File.Exists(p + ".bdd"))
                            System.IO.File.Delete(p + ".bdd");
                        if (System.IO.File.Exists(p + ".nebdl"))
                            System.IO.File.Delete(p + ".nebdl");
                        if (System.IO.File.Exists(p + ".struct"))
                            System.IO.File.Delete(p + ".struct");
                        if (System.IO.File.Exists(p + ".tree"))
                            System.IO.File.Delete(p + ".tree");
                    });
            }
        }

        public void GetTrackingObject(string targetPath) { }

        private void Save()
        {
            _trackingConfigFile.Save();
        }
        /// <summary>
        /// Exposes the importer's working file path, which stays null until a model has been
        /// loaded.
        /// </summary>
        public string ObjFile
        {
            get
            {
                if (_importer.ObjFile != null)
                    return _importer.ObjFile;
                else
                    return null;
            }
        }

        /// <summary>
        /// Disposing the importer releases its temporary-file handler.
        /// </summary>
        public void Dispose()
        {
            _importer.Dispose();
        }
    }
}
