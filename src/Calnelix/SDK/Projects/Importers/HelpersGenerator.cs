using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Configurations.Data.CAE;
using Calnelix.SDK.Projects.Configurations.Data.Tracking;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.VideoSources;
using Calnelix.SDK.Projects.Tools.Extensions;
using Calnelix.SDK.Projects.Tools.io;
using System;
using System.IO;

namespace Calnelix.SDK.Projects.Importers
{
    /// <summary>
    /// This class is used to centralize all helpers usefull to the creation of a project
    /// </summary>
    public class HelpersGenerator
    {
        Project _project;
        ModuleTrackingConfigFile _trackingConfig;
        ModuleJobCardsConfigFile _jobCardsConfig;
        ModuleCADImportConfigFile _cadConfig;
        CAEsDefinition _caeConfig;

        string _caeConfigPath;

        public HelpersGenerator(Project proj)
        {
            _project = proj;

            //Load all the useful config files for project
            _trackingConfig = _project.GetConfigFor<ModuleTrackingConfigFile>(true);
            _jobCardsConfig = _project.GetConfigFor<ModuleJobCardsConfigFile>(true);
            _cadConfig = _project.GetConfigFor<ModuleCADImportConfigFile>(true);

            // The CAE list is kept in a file in the job cards module directory. It is loaded once
            // here and starts empty when the file is absent.
            _caeConfigPath = _jobCardsConfig.GetModuleDirectory("CAEConfig.xml");
            if (File.Exists(_caeConfigPath))
            {
                _caeConfig = IOXmlFiles.ReadFromFile<CAEsDefinition>(_caeConfigPath);
            }
            else
            {
                _caeConfig = new CAEsDefinition();
            }
        }

        /// <summary>
        /// Methods used to simplify the setup for video file in the video source file
        /// Allows the force the source to the video file when using it.
        /// Copy the file to the project folder
        /// </summary>
        /// <param name="absolutePath"></param>
        /// <param name="defaultCalibration"></param>
        /// <param name="changeVideoSource"></param>
        public void AddVideoFile(string absolutePath, string defaultCalibration, bool changeVideoSource = false)
        {
            string fileName = Path.GetFileNameWithoutExtension(absolutePath);
            string fileNameWithExt = Path.GetFileName(absolutePath);

            // The copy goes to FenranexVideoData in the tracking module, while the config stores
            // the matching relative path.
            string destPath = Path.Combine(_trackingConfig.GetModuleDirectory("FenranexVideoData\\"), fileNameWithExt);

            if (_trackingConfig.VideoSource == null)
            {
                _trackingConfig.VideoSource = new VideoSourceConfiguration();
            }

            if(_trackingConfig.VideoSource.VideoSourceVideoFiles == null)
            {
                _trackingConfig.VideoSource.VideoSourceVideoFiles = new System.Collections.Generic.List<VideoSourceVideoFileConfiguration>();
            }

            var videoFileConfig = new VideoSourceVideoFileConfiguration()
            {
                CalibrationFilePath = defaultCalibration,
                ID = fileName + "_" + Guid.NewGuid().ToString(),
                Name = fileNameWithExt,
                Source = FenranexVideoSource.SLTC_VIDEO_FILE,
                VideoFilePath = Path.Combine("FenranexVideoData", fileNameWithExt)
            };

            _trackingConfig.VideoSource.VideoSourceVideoFiles.Add(videoFileConfig);

            if (changeVideoSource)
            {
                _trackingConfig.VideoSource.ForceSource = videoFileConfig.ID;
            }
            
            // A missing source file is skipped without error, and the entry is still registered
            // and saved.
            if (File.Exists(absolutePath))
            {
                // Copy file to destination 
                File.Copy(absolutePath, destPath, true);
            }

            _trackingConfig.Save();
        }

        /// <summary>
        /// Methods used to simplify the setup for video file in the video source file
        /// Allows the force the source to the video file when using it.
        /// Copy the file to the project folder
        /// </summary>
        /// <param name="absolutePath"></param>
        /// <param name="changeVideoSource"></param>
        public void AddVideoFile(string absolutePath, bool changeVideoSource = false)
        {
            AddVideoFile(absolutePath, string.Empty, changeVideoSource);
        }


        /// <summary>
        /// Add a video file path without copy the file into the project resources folder
        /// </summary>
        /// <param name="absolutePath"></param>
        /// <param name="changeVideoSource"></param>
        public void AddVideoFileAbsolutePathWithoutCopy(string absolutePath,  bool changeVideoSource = false)
        {
            AddVideoFileAbsolutePathWithoutCopy(absolutePath, string.Empty, changeVideoSource);
        }


        /// <summary>
        /// Add a video file path without copy the file into the project resources folder
        /// </summary>
        /// <param name="absolutePath"></param>
        /// <param name="defaultCalibration"></param>
        /// <param name="changeVideoSource"></param>
        public void AddVideoFileAbsolutePathWithoutCopy(string absolutePath, string defaultCalibration, bool changeVideoSource = false)
        {
            if (_trackingConfig.VideoSource == null)
            {
                _trackingConfig.VideoSource = new VideoSourceConfiguration();
            }

            if (_trackingConfig.VideoSource.VideoSourceVideoFiles == null)
            {
                _trackingConfig.VideoSource.VideoSourceVideoFiles = new System.Collections.Generic.List<VideoSourceVideoFileConfiguration>();
            }

            var videoFileConfig = new VideoSourceVideoFileConfiguration()
            {
                CalibrationFilePath = defaultCalibration,
                ID = Path.GetFileName(absolutePath) + "_" + Guid.NewGuid().ToString(),
                Name = Path.GetFileName(absolutePath),
                Source = FenranexVideoSource.SLTC_VIDEO_FILE,
                VideoFilePath = absolutePath
            };

            _trackingConfig.VideoSource.VideoSourceVideoFiles.Add(videoFileConfig);

            if (changeVideoSource)
            {
                _trackingConfig.VideoSource.ForceSource = videoFileConfig.ID;
            }

            _trackingConfig.Save();
        }

        /// <summary>
        /// Allows the user to add a CAE to a specific node. This methods also copy the file into the correct folder of the project and make a correct link to it.
        /// </summary>
        /// <param name="nodeGuid"></param>
        /// <param name="caeName"></param>
        /// <param name="caeFilePath"></param>
        public void AddCAE(string nodeGuid, string caeName, string caeFilePath)
        {
            // The source must exist; this throws an IOException before the config is changed.
            if (File.Exists(caeFilePath) == false)
            {
                throw new IOException(string.Format("File {0} does not exist", caeFilePath));
            }

            if (_caeConfig.CAEs.IsNullOrEmpty())
            {
                _caeConfig.CAEs = new System.Collections.Generic.List<CAE>();
            }

            var newCAE = new CAE();
            newCAE.Name = caeName;
            newCAE.NodeGuid = nodeGuid;
            string filename = Path.GetFileName(caeFilePath);
            string destPath = Path.Combine(_cadConfig.GetModuleDirectory(null), @"CAE\");

            if (Directory.Exists(destPath) == false)
            {
                Directory.CreateDirectory(destPath);
            }

            // No overwrite flag, so this throws IOException if a file with that name is already in
            // CAE; the list is left unchanged in that case.
            File.Copy(caeFilePath, Path.Combine(destPath, filename));

            var calnelixPath = new CalnelixPath(CalnelixPath.Type.LOCAL_PATH,
                Path.Combine(@"..\CADImport\CAE\", filename),
                _jobCardsConfig);

            newCAE.CaeFilePath = calnelixPath;

            _caeConfig.CAEs.Add(newCAE);

            IOXmlFiles.WriteTofile(_caeConfig, _caeConfigPath, false);

            // The file is read back so the held copy matches what was written.
            _caeConfig = IOXmlFiles.ReadFromFile<CAEsDefinition>(_caeConfigPath);
        }
    }
}
