using System;
using System.Collections.Generic;
using System.Linq;
using Calnelix.SDK.Projects;
using System.IO;
using Calnelix.SDK.Projects.Importers;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Configurations;
using System.ComponentModel;
using Calnelix.SDK.Projects.Tools.hashing;
using Calnelix.SDK.Projects.Tools.compression;
using Calnelix.SDK.Projects.Tools;
using Calnelix.SDK.Projects.Configurations.Data.Actions;
using Calnelix.SDK.Projects.Tools.io;
using Calnelix.SDK.Projects.Configurations.Data.Tracking;
using Calnelix.SDK.Projects.Tools.bindings;
using Calnelix.SDK.Projects.Tools.csv;
using Calnelix.SDK.Projects.CAD;
using Calnelix.SDK.Projects.Helpers;
using Calnelix.SDK.Projects.Markers;
using Calnelix.SDK.Projects.Conformity;
using Calnelix.SDK.Projects.Configurations.Data.Controls;
using static Calnelix.SDK.Projects.Configurations.Data.TypesXML;

namespace Calnelix.SDK.CalnelixProject
{
    /// <summary>
    /// Facade over one Project. Every generator built in the constructor works on the Project
    /// passed in, and config edits are written only by Save.
    /// </summary>
    public class CalnelixProject
    {
        // Private attributes
        Project _project;
        TrackingGenerator _trackingGenerator = null;
        JobCardGenerator _jobCardGenerator = null;
        DisplayConfigGenerator _displayConfigGenerator = null;
        ProjectorConfigGenerator _projectorConfigGenerator = null;
        HelpersGenerator _helpersGenerator = null;
        AddonsGenerator _addonsGenerator = null;
        /// <summary>
        /// Static, so it is shared by every instance. Each CreateCalnelixProject call replaces it,
        /// and Save on any instance disposes whichever handler was created last.
        /// </summary>
        static TemporaryFilesHandler _tmpHandler = null;

        public CalnelixProject(Project project)
        {
            Attach(project);
        }

        private void Attach(Project project)
        {
            _project = project;
            // All generators get the same Project instance, so their changes land in one shared
            // set of config files.
            _trackingGenerator = new TrackingGenerator(_project);
            _jobCardGenerator = new JobCardGenerator(_project) ;
            _displayConfigGenerator = new DisplayConfigGenerator(_project);
            _projectorConfigGenerator = new ProjectorConfigGenerator(_project);
            _helpersGenerator = new HelpersGenerator(_project);
            _addonsGenerator = new AddonsGenerator(_project);
        }

        /**
         * @brief   return project infos
         */
        public ProjectInfos GetInfos()
        {
            return _project.Infos;
        }

        public string GetCalnelixProjectWorkingDirectoryPath()
        {
            return _project.DirectoryProjectPath;
        }

        /* PROJECT TOOLS */
        /**
         * @brief   Creates a Calnelix project in a temporary directory
         * 
         * param projectName    : name of the Calnelix project
         * param targetPath     : not used, the project is created in a temporary directory
         * param checkEmptyDir  : function ptr to check if the project directory is empty
         * 
         */
        public static CalnelixProject CreateCalnelixProject(string projectName, string targetPath = null, string projectDescription = null, Func<bool> checkEmptyDir = null)
        {
            // A new temporary-files handler is created for every new project. Save disposes it
            // once the project has been written to its target folder.
            _tmpHandler = new TemporaryFilesHandler();
            string projectDirectoryPath;
            // Only the bare name is kept, so a path or extension in projectName is dropped. For
            // example, "C:\work\Assembly.zvx" becomes "Assembly".
            string calnelixProjectName = Path.GetFileNameWithoutExtension(projectName);
            // targetPath is ignored here. The working copy always lives in the temporary directory
            // until Save is called with a target.
            projectDirectoryPath = _tmpHandler.GetDirectoryPath ("diotaplayerExport");
            // checkEmptyDir is passed through unchanged to decide how a non-empty project
            // directory is treated.
            Project project = ProjectsManager.CreateProject(calnelixProjectName, projectDirectoryPath, checkEmptyDir);
            project.Infos.Name = calnelixProjectName;
            // An empty or null description leaves the default description in place.
            if (! string.IsNullOrEmpty(projectDescription))
                project.Infos.Description = projectDescription;
            // A first save to the working directory writes the initial project files, so later
            // generator calls find them on disk.
            project.Save(null);      
            return new CalnelixProject(project);
        }

        /**
         * @brief   Load an existing Calnelix project
         * 
         * param projectName    : name or absolute path of the project
         * param checkEmptyDir  : function ptr to check if the project directory is empty
         * 
         */
        public static CalnelixProject LoadCalnelixProject(string projectName, Func<bool> checkEmptyDir = null)
        {
            // No temporary handler is involved here. The project is used in place at the location
            // it was loaded from.
            return new CalnelixProject(ProjectsManager.LoadProject(projectName, checkEmptyDir));
        }

        /**
         * @brief   Write the Calnelix project to targetPath
         *          its repository should contain its equivalent in the project folder
         * 
         * This function allows any user to load the new inserted infos
         * 
         * param projectName : name used to load project
         */
        public void Save(string projectName, string targetPath)
        {
            // A null or empty targetPath makes Save do nothing at all, and nothing is written.
            if (!string.IsNullOrEmpty(targetPath))
            {
                // Only the file-name part of projectName is used. For example, projectName
                // "C:\a\Plant.zvx" with targetPath "D:\out" saves to "D:\out\Plant.zvx".
                _project.Save(Path.Combine(targetPath, Path.GetFileName(projectName)));
                // The order matters: save first, then dispose the temporary files, then reload.
                // Disposing before the save would remove the working files that are being copied.
                if (_tmpHandler != null)
                    { _tmpHandler.Dispose(); _tmpHandler = null; }
                // The project is reloaded from the target, so later calls on this instance refer
                // to the saved copy instead of the disposed temporary directory.
                Attach(Project.Load(Path.Combine(targetPath, Path.GetFileName(projectName))));
            }
        }

        /**
         * @brief   Returns the config corresponding to T
         */
        public T GetConfigFor<T>() where T : class, IConfigFile
        {
            return _project.GetConfigFor<T>();
        }

        /* TRACKING */
        /**
         * @brief   Add a tracking object to project (also convert it to ptc and copy it)
         * 
         * param absolutePath   : path of the model to convert
         * param name           : name of the ptc file output
         * param activateDecimation : activate decimation for ptc input
         * param triangleCount  : number of triangle of the decimated model
         */
        public void AddTrackingObject(string absolutePath, string name, bool activateDecimation = true, int triangleCount = 50000, CancelationOperation cancel = null)
        {
            // Defaults decimate the model to 50000 triangles before the ptc conversion. A
            // CancelationOperation, if given, is passed on unchanged.
            _trackingGenerator.AddTrackingObject(absolutePath, name, activateDecimation, triangleCount, cancel);
        }

        /**
         * @brief   Add a tracking object to project (also convert it to ptc and copy it)
         * 
         * param absolutePath       : path of the model to convert
         * param name               : name of the ptc file output
         * param activateDecimation : activate decimation for ptc input
         * param triangleCount      : number of triangle of the decimated model
         */
        public void AddTrackingObjectWithGuid(string absolutePath, string name, Guid guid, bool activateDecimation = true, int triangleCount = 50000, bool dynamicEdgelets = false, CancelationOperation cancel = null)
        {
            // The caller chooses the Guid, so the same value can be used later as trackingGuid for
            // job cards. The trailing false is a fixed option of the generator that this method
            // does not expose.
            _trackingGenerator.AddTrackingObjectWithGuid(absolutePath, name, guid, activateDecimation, triangleCount, dynamicEdgelets, cancel, false);
        }

        /**
         * @brief   Get a list of all existing tracking object with metadata (name/path/guid/etc.)
         */
        public List<TrackingObject> GetTrackingModelsInfos()
        {
            return _trackingGenerator.GetTrackingModelsInfo();
        }

        /**
         * @brief : Retrieve the config file containing the list of the tracking objects
         */ 
        public ModuleTrackingConfigFile GetModuleTrackingConfig( )
        {
            return _project.GetConfigFor<ModuleTrackingConfigFile>();
        }
        /* JobCards */
        public JobCardViewXML AddJobCardWithCADImport(List<string> cadFileNames, Guid trackingGuid, string name, bool isOccluded = false, string description = "", string infoAbsolutePath = null, string previewAbsolutePath = null)
        {
            // isOccluded is passed before name here, so the argument order differs from this
            // method's own parameter list.
            return _jobCardGenerator.AddJobCardWithCADImport(cadFileNames, trackingGuid, isOccluded, name, description, infoAbsolutePath, previewAbsolutePath);
        }

        public void AddToJobCardWithCADImport(JobCardViewXML targetJobCard, List<string> cadFileNames)
        {
            _jobCardGenerator.AddToJobCardWithCADImport(targetJobCard, cadFileNames);
        }

        public void RemoveAllJobCards()
        {
            _jobCardGenerator.EraseComplete();
        }

        /**
         * @brief   Add a job card to project (also convert the model and its tracking to ptc and copy it)
         * 
         * param absolutePath   : list of paths of the model to convert
         * param trackingGuid   : guid of the tracking
         * param name           : name of the job card output
         * param isOccluded     : is the tracking object created for occlusion or not
         * param description    : description of the job card
         */
        public JobCardViewXML AddJobCard(List<string> absolutePaths, Guid trackingGuid, string name, bool isOccluded, string description = "", string infoAbsolutePath = null, string previewAbsolutePath = null)
        {
            // The argument order is reordered for the generator in the same way as in
            // AddJobCardWithCADImport.
            return _jobCardGenerator.AddJobCard(absolutePaths, trackingGuid, isOccluded, name, description, infoAbsolutePath, previewAbsolutePath);
        }

        /**
         * @brief   Add a CAD Import action to the jobcard set as reference.
         *          This function must not be called after AddJobCard() or AddActionConformityCheckWithCADImportToJobCard().
         */
        public void AddActionConformityCheckWithCADImportToJobCard(JobCardViewXML targetJobCard, string cadFileName, List<string> conformityIDs)
        {
            _jobCardGenerator.AddActionConformityCheckWithCADImportToJobCard(targetJobCard, cadFileName, conformityIDs);
        }
        
        public JobCardViewXML AddJobCardWithConformity(List<string> absolutePaths, Dictionary<string, List<string>> conformityIds, Guid trackingGuid, bool isOccluded = false,
            string name = "", string description = "", string infoAbsolutePath = null, string previewAbsolutePath = null, Dictionary<string ,string> ccIdToccDisplayName = null)
        {
            // The display-name map is passed third, ahead of the tracking Guid, in the generator's
            // argument order.
            return _jobCardGenerator.AddJobCardWithConformity(absolutePaths, conformityIds, ccIdToccDisplayName, trackingGuid, isOccluded, name, description, infoAbsolutePath, previewAbsolutePath);
        }

        public JobCardViewXML AddJobCardWithUniqueConformityID(List<string> absolutePaths, Dictionary<string, List<string>> conformityIds, Guid trackingGuid, bool isOccluded = false,
            string name = "", string description = "", string infoAbsolutePath = null, string previewAbsolutePath = null, Dictionary<string, string> ccIdToccDisplayName = null, int ConformityId = 0)
        {
            // ConformityId defaults to 0 and goes last to the generator.
            return _jobCardGenerator.AddJobCardWithUniqueConformityID(absolutePaths, conformityIds, ccIdToccDisplayName, trackingGuid, isOccluded, name, description, infoAbsolutePath, previewAbsolutePath, ConformityId);
        }

        
        /**
         * @brief  Returns a set of key defined by (guid and name) and all items contained into infoXML
         */
        public Dictionary<string, string> GetJobCardsList()
        {
            return _jobCardGenerator.GetJobCardsList();
        }

        /**
         * @brief   Return the config file corresponding to ModuleJobCards.xml
         */
        public ModuleJobCardsConfigFile GetModuleJobCardsConfigFile()
        {
            return _jobCardGenerator.GetModuleJobCardsConfigFile();
        }

        /**
         * @brief   Write project user version into Calnelix project
         * 
         * param userVersion : user version
         */
        public void AddUserVersion(string userVersion)
        {
            // This sets the value in memory only. It reaches disk with the next project save.
            _project.Infos.UserVersionVW = userVersion;
        }

        public void AddToJobCard(JobCardViewXML targetJobCard, List<string> absolutePaths)
        {
            _jobCardGenerator.AddToJobCard(targetJobCard, absolutePaths);
        }
        
        public string GetJobCardsDirectory()
        {
            return _jobCardGenerator.GetJobCardsDirectory();
        }

        public string GetJobCardsRelativeDirectory()
        {
            return _jobCardGenerator.GetJobCardsRelativeDirectory();
        }

        
        public string GetCADsDirectory()
        {
            return _jobCardGenerator.GetCADsDirectory();
        }


        /* CONFIG */
        /**
         * @brief   Enable / disable multi displays
         * This parameter will be set to ModuleDisplay.xml (the config file used to manage displays)
         * 
         * If set to false, then we can't use multi-screens
         */
        public void EnableMultiDisplay(bool enable)
        {
            // Display settings are stored on the generator and written to ModuleDisplay.xml by it.
            _displayConfigGenerator.MultipleDisplay = enable;
        }

        /**
         * @brief   Screen resolution 
         * This parameter will be set to ModuleDisplay.xml (the config file used to manage displays)
         */
        public void SetScreenResolution(Vector2XML resolution)
        {
            _displayConfigGenerator.ScreenResolution = resolution;
        }

        /**
         * @brief   Enable / Disable the radar system. 
         * This parameter will be set to ModuleDisplay.xml (the config file used to manage displays)
         */
        public void EnableRadar(bool enable)
        {
            _displayConfigGenerator.Radar = enable;
        }

        /**
         * @brief   Enable / Diasble the stationnary manager and set its parameters.
         * The stationnary manager is used to stop the projector if problems occur with the UI.
         * Set the threshold to an high values if you want to desactivate the feature. To desactivate completly the 
         * stationnary manager you should set enable = false.
         * 
         * param enableStationnary  : disable or disable the stationnary manager
         * param threshold          : set the threshold of the stationnary manager (degrees/s)
         * param delay              : set the delay of the stationnary manager (seconds)
         * param distance           : set the initialization distance of the tracking (mm). This is not the tracking distance
         */
        public void SetStationnaryManagerParameters(bool enableStationnary, float threshold = 30, float delay = 0.3f, float distance = 2000)
        {
            // Defaults: 30 degrees/s threshold, 0.3 s delay, 2000 mm initialization distance.
            _projectorConfigGenerator.SetStationnaryManager(enableStationnary, threshold, delay, distance);
        }

        /**
         * @brief   Enable / Diasble the occlusion and set its epsilon
         * This Calnelix feature enables the display of jobcard occulted elements, such as hidden wires or parts.
         * Set this parameter to false if you don't want to see jobcard occulted elements.
         * 
         * param enableOccultationTest       : disable or disable the occlusion
         * param occultationEpsilon          : set the epsilon of the occlusion (mm)
         */
        public void SetOccultationTestParameters(bool enableOccultationTest, float occultationEpsilon = 50)
        {
            // The default epsilon is 50 mm.
            _projectorConfigGenerator.SetOccultationTestParameters(enableOccultationTest, occultationEpsilon);
        }

        /**
         * @brief   Enable / Diasble the distance test and set the min and max values user can move the projector
         * Projectors must be used at a certain distance of the workspace. When the user moves the projectors
         * to far or too close to the workspace then warnings are displayed to the user or the UI is blocked.
         * Set the parameter to false if you want to disable the distance test.
         *
         * param enableDistanceTest     : disable or disable the distance test
         * param projectorMinDist       : minimum distance of the projector (mm)
         * param projectorMaxDist       : maximum distance of the projector (mm)
         */
        public void SetDistanceTestParameters(bool enableDistanceTest, float projectorMinDist = 1000, float projectorMaxDist = 2500)
        {
            // Defaults: 1000 mm minimum and 2500 mm maximum. The values are passed through without
            // checking that the minimum is below the maximum.
            _projectorConfigGenerator.SetDistanceTestParameters(enableDistanceTest, projectorMinDist, projectorMaxDist);
        }

        /**
         * @brief   Enable / Diasble the frame around the UI of the project 
         * param enableFrame          : enable or disable the frame
         */
        public void EnableFrame(bool enableFrame)
        {
            _projectorConfigGenerator.Frame = enableFrame;
        }

        /**
         * @brief   Add the video recording addon
         */
        public void AddVideoRecording()
        {
            _addonsGenerator.AddVideoRecording();
        }

        /**
         * @brief   Add the pose server addon
         */
        public void AddPoseServer()
        {
            _addonsGenerator.AddPoseServer();
        }

        /**
         * @brief   Add the reporting addon
         */
        public void AddReporting()
        {
            _addonsGenerator.AddReporting();
        }

        /**
         * @brief   Add the cadviews addon
         */
        public void AddCADViews()
        {
            _addonsGenerator.AddCADViews();
        }

        public void AddAddons(List<Type> addons)
        {
            // The given types are handed to the generator as they are.
            _addonsGenerator.AddAddons(addons);
        }

        /**
         * @brief   Remove all the addons from the project
         */
        public void RemoveAddons()
        {
            _addonsGenerator.RemoveAddons();
        }

        /* AUXILIARY VIDEOS */
        /**
         * @brief   Add a video file to the project
         * 
         * param absolutePath    : longname path of the file
         * param defaultCalibration  : path of pattern to be used on video file
         * param changeVideoSource   : If true, then the project will be launched automatically with "VideoFile" source, if false "Camera" source
         */
        public void AddVideoFile(string absolutePath, string defaultCalibration, bool changeVideoSource = false)
        {
            _helpersGenerator.AddVideoFile(absolutePath, defaultCalibration, changeVideoSource);
        }

        /**
         * @brief   Add a video file to the project
         * 
         * param absolutePath    : path of the file
         */
        public void AddVideoFile(string absolutePath, bool changeVideoSource = false)
        {
            _helpersGenerator.AddVideoFile(absolutePath, changeVideoSource);
        }

        /**
         * @brief   Add a CAE document to the project
         * 
         * param nodeGuid    : guid of the node
         * param caeName     : name of the CAE document
         * param caeFilePath : path of the file
         */
        public void AddCAE(string nodeGuid, string caeName, string caeFilePath )
        {
            // nodeGuid is passed as a string, not a Guid, so its format is not checked here.
            _helpersGenerator.AddCAE(nodeGuid, caeName, caeFilePath );
        }

        /**
         * @brief   Write markers files for the given tracking model
         */
        public void WriteMarkersFiles(Guid trackingModelGuid, List<MarkerXML> listOfMarkersXML)
        {
            // 1 - Open markers files
            using (WriteMarkersFiles writeMarkers = new WriteMarkersFiles(_project, trackingModelGuid, ".db"))
            {
                // 2 - Write all the markers
                writeMarkers.WriteAllMarkers(trackingModelGuid, listOfMarkersXML);
            }         
        }
        /* CONTROLS MANAGEMENT */
        public void AddDefaultControlClass()
        {
            _jobCardGenerator.AddDefaultControlClass();
        }

        /// <summary>
        /// Returns each control class used by any part of any action of the job card. Each class
        /// appears once, in order of first use.
        /// </summary>
        public List<ControlClass> GetLinkedControlClasses(JobCardViewXML jc)
        {
            List<ControlClass> returnValue = new List<ControlClass>();
            // A list keeps first-seen order. Contains makes this quadratic, which is fine for the
            // small part counts expected.
            List<int> ids = new List<int>();
            // Classes are looked up in the project's current ModuleJobCards config, not in the job
            // card itself.
            ModuleJobCardsConfigFile jobCards = _project.GetConfigFor<ModuleJobCardsConfigFile>();

            foreach (ActionBaseXML action in jc.Actions)
            {
                foreach (var cc in action.Parts)
                {
                    // Skipping ids already collected means a class referenced by many parts is
                    // returned only once.
                    if ( ! ids.Contains(cc.ControlClassId) )
                    {
                        ids.Add(cc.ControlClassId);
                    }
                }
            }

            foreach (int id in ids)
            {
                // Ids that have no definition in ControlsDefinition are silently skipped. An empty
                // job card gives an empty list.
                ControlClass i = jobCards.ControlsDefinition.ControlsClass.Find(cc => cc.Id == id);
                if (i != null)
                    returnValue.Add(i);
            }

            return returnValue;
        }

        public ModuleAutoControlConfigFile GetModuleAutoControlConfigFile()
        {
            return _project.GetConfigFor<ModuleAutoControlConfigFile>();
        }
    }
}
