using Calnelix.SDK.Mesh.Components;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Configurations.Data.ConformityCheck;
using Calnelix.SDK.Projects.Configurations.Data.Snapshots;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.Learning;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.VideoSources;
using Calnelix.SDK.Projects.Tools.Extensions;
using Calnelix.SDK.Projects.Tools.io;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
    public class UpgradeTo2_3 : BaseUpgrade
    {
        /// <summary>
        /// The XML Schema instance namespace. Combined with "type", it addresses the xsi:type
        /// attributes that name the serialized class of each addon and each job-card action.
        /// </summary>
        private XNamespace _ns = "http://www.w3.org/2001/XMLSchema-instance";

        #region Constructor
        public UpgradeTo2_3()
        {
        }
        #endregion

        #region Public Methods - Overrided
        /// <summary>
        /// Fixed at 1 for this rule. Its meaning depends on how BaseUpgrade and its callers order
        /// rules.
        /// </summary>
        public override int Priority
        {
            get { return 1; }
        }

        public override bool CheckUpgrade()
        {
            string projectInfoPath = _project.GetConfigFileFor<ProjectInfos>();
            if (!File.Exists(projectInfoPath))
                return false;

            var projectInfoDocument = XDocument.Load(projectInfoPath);
            XElement projectInfoElem = projectInfoDocument.Root;
            // This rename changes only the in-memory copy loaded here. That copy is never saved.
            projectInfoElem.Name = "Project";
            Version projectInfoBuildVersion = new Version(projectInfoElem.CheckIfNullAttribute("CalnelixPlayerVersion", "0.0.0.0").Value);
            Version currentProjectInfoBuildVersion = new Version("2.3.2.0");

            if (projectInfoBuildVersion < currentProjectInfoBuildVersion)
                return true;
            else
                return false;
        }

        public override void Upgrade()
        {
            // The version is stamped last, so a failure in an earlier step leaves the project
            // unmarked and the rule can run again.
            UpdateAddons();
            UpdateDisplayMode();
            UpdateTracking();
            UpdateSnapshots();
            UpdatePaths();
            UpdateJobCardsTypes();
            UpdateConformityTypes();
            UpdateConformityCheck();
            UpdateProjectInfos();
        }
        #endregion

        #region Private Methods
        private void UpdateProjectInfos()
        {
            string projectInfoPath = _project.GetConfigFileFor<ProjectInfos>();

            var projectInfoDocument = XDocument.Load(projectInfoPath);
            XElement projectInfoElem = projectInfoDocument.Root;
            var projectInfoBuildVersion = projectInfoElem.CheckIfNullAttribute("CalnelixPlayerVersion", "0.0.0.0"); ;
            projectInfoBuildVersion.Value = "2.3.2.0";

            projectInfoDocument.Save(projectInfoPath);
        }

        /// <summary>
        /// Reads the AddonBase entries under addonList in the addon config file, adds one Addon per
        /// entry to the typed configuration and saves it. Type comes from the entry's xsi:type
        /// attribute. HideMenu is true only when hideAddonMenuButton is exactly "true", so "True"
        /// or a missing attribute gives false. Any exception inside the try block is caught and
        /// ignored. A file without addonList, or an entry without xsi:type, therefore leaves the
        /// addon configuration as it was, and the upgrade continues with the next step.
        /// </summary>
        private void UpdateAddons()
        {
            try
            {
                string addonConfigFilePath = _project.GetConfigFileFor<AddonConfigFile>();

                if (!File.Exists(addonConfigFilePath))
                    return;

                var fenranexAddons = XDocument.Load(addonConfigFilePath).Root;
                // The typed configuration is loaded from the same file that was just read as raw
                // XML. New Addon objects are appended to its Addons list.
                var addonConfigFile = _project.GetConfigFor<AddonConfigFile>(true);

                if (fenranexAddons.Element("addonList").HasElements)
                {
                    foreach (var assemblyName in fenranexAddons.Element("addonList").Elements("AddonBase"))
                    {
                        bool hideMenu = false;
                        if (assemblyName.Attribute("hideAddonMenuButton") != null && assemblyName.Attribute("hideAddonMenuButton").Value == "true")
                        {
                            hideMenu = true;
                        }

                        addonConfigFile.Addons.Add(new Addon() { Type = assemblyName.Attribute(_ns + "type").Value, HideMenu = hideMenu });
                    }

                    // Saved only when addonList has child elements, so an empty list leaves the
                    // file unchanged.
                    addonConfigFile.Save();
                }
            }
            catch { }
        }

        /// <summary>
        /// Converts the single defaultDisplayMode value into the three elements multipleDisplays,
        /// mainDisplay and secondaryDisplay. It then sets the root Version attribute to 2, so a
        /// file already at version 2 or higher is left alone on a later run.
        /// </summary>
        private void UpdateDisplayMode()
        {
            string xmlDocPath = _project.GetConfigFileFor<ModuleDisplayModeConfigFile>();

            if (!File.Exists(xmlDocPath))
                return;

            var xmlDoc = XDocument.Load(xmlDocPath);
            XElement displayModeElem = xmlDoc.Root;
            XAttribute displayModeVersion = displayModeElem.Attribute("Version");
            // A root without a Version attribute counts as version 0 and is migrated. A value that
            // is not an integer makes int.Parse throw.
            int version = 0;
            if (displayModeVersion != null)
            {
                version = int.Parse(displayModeVersion.Value);
            }
            if (version < 2)
            {
                var displayModeElement = displayModeElem.Element("defaultDisplayMode");

                if (displayModeElement != null)
                {
                    string stringDefaultDisplayMode = displayModeElement.Value;

                    // Only "DESKTOP_AND_PROJECTOR" produces two displays: multipleDisplays "true",
                    // main DESKTOP and secondary PROJECTOR. The four listed desktop or glasses
                    // values, and any unrecognised value, all produce a single DESKTOP display
                    // with multipleDisplays "false".
                    switch (stringDefaultDisplayMode)
                    {
                        case "DESKTOP":
                        case "DESKTOP_AND_GLASSES_OPTICAL_SEE_THROUGH":
                        case "DESKTOP_AND_GLASSES_OPTICAL_VIDEO_SEE_THROUGH":
                        case "PROJECTOR_ONLY":
                            //Desktop display
                            displayModeElem.SetElementValue("multipleDisplays", false);
                            displayModeElem.SetElementValue("mainDisplay", "DESKTOP");
                            displayModeElem.SetElementValue("secondaryDisplay", "DESKTOP");
                            break;
                        case "DESKTOP_AND_PROJECTOR":
                            //Projector display
                            displayModeElem.SetElementValue("multipleDisplays", true);
                            displayModeElem.SetElementValue("mainDisplay", "DESKTOP");
                            displayModeElem.SetElementValue("secondaryDisplay", "PROJECTOR");
                            break;
                        default:
                            //Desktop display
                            displayModeElem.SetElementValue("multipleDisplays", false);
                            displayModeElem.SetElementValue("mainDisplay", "DESKTOP");
                            displayModeElem.SetElementValue("secondaryDisplay", "DESKTOP");
                            break;
                    }
                }

                // The version is stamped even when defaultDisplayMode is missing, so such a file
                // is marked as migrated without gaining the new display elements.
                displayModeElem.SetAttributeValue("Version", "2");
                xmlDoc.Save(xmlDocPath);
            }
        }
        
        /// <summary>
        /// Adds a ControlsDefinition section with one "Standard Control" class holding four values.
        /// Every PartXML is linked to that class and to its UNCHECKED value. An existing
        /// ControlsDefinition element marks the file as already converted, and in that case nothing
        /// is written.
        /// </summary>
        private void UpdateConformityCheck()
        {
            string jobCardsConfigPath = _project.GetConfigFileFor<ModuleJobCardsConfigFile>();

            if (File.Exists(jobCardsConfigPath))
            {
                var jobsCardXml = XDocument.Load(jobCardsConfigPath);
                XElement jobCardsConfig = jobsCardXml.Root;

                if (jobCardsConfig.Element("ControlsDefinition") == null)
                {
                    //Update controls
                    foreach (XElement partConfigElem in jobCardsConfig.Descendants("PartXML"))
                    {
                        partConfigElem.MovePropertyToAttribute("gameObjectName", "Name");
                        // Each PartXML must carry a partName attribute. Its value becomes the
                        // part's ID.
                        partConfigElem.SetAttributeValue("ID", partConfigElem.Attribute("partName").Value);
                        // ControlClassId 0 and Value 0 point at the control class created below
                        // (Id 0) and at its value Id 0, UNCHECKED.
                        partConfigElem.SetAttributeValue("ControlClassId", 0);
                        partConfigElem.SetAttributeValue("Value", 0);
                    }

                    //Add controls definitions
                    XElement controlsDefinitionElem = new XElement("ControlsDefinition");
                    {
                        XElement controlClassListElem = new XElement("ControlClassList");
                        {
                            XElement controlClassElem = new XElement("ControlClass");
                            controlClassElem.SetAttributeValue("Id", 0);
                            controlClassElem.SetAttributeValue("Name", "Standard Control");
                            // The three ids refer to the ClassValues added below. The default is 0
                            // (UNCHECKED), a valid check gives 3 (VALID) and an invalid one gives
                            // 2 (MISTAKE).
                            controlClassElem.SetAttributeValue("DefaultValueId", 0);
                            controlClassElem.SetAttributeValue("ValidValueId", 3);
                            controlClassElem.SetAttributeValue("InvalidValueId", 2);
                            controlClassElem.SetAttributeValue("AutoControlClass", "");
                            {
                                XElement classValuesElem = new XElement("ClassValues");
                                classValuesElem.Add(CreateDefaultControlClassValue("0", "UNCHECKED", "#ffffffff"));
                                classValuesElem.Add(CreateDefaultControlClassValue("1", "MISSING", "#36acefff"));
                                classValuesElem.Add(CreateDefaultControlClassValue("2", "MISTAKE", "#ef6236ff"));
                                classValuesElem.Add(CreateDefaultControlClassValue("3", "VALID", "#b4ef36ff"));

                                controlClassElem.Add(classValuesElem);
                                controlClassListElem.Add(controlClassElem);
                                controlsDefinitionElem.Add(controlClassListElem);
                                
                                jobCardsConfig.Add(controlsDefinitionElem);

                                // Saved only inside this branch, so an already converted file is
                                // never rewritten by this step.
                                jobsCardXml.Save(jobCardsConfigPath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renames the xsi:type of every ActionBaseXML from ActionCatiaComposerLoadingXML to
        /// ActionDIFLoadingXML. Every ActionBaseXML in the job-cards file must have an xsi:type
        /// attribute, because the filter reads its Value directly.
        /// </summary>
        private void UpdateJobCardsTypes()
        {

            string oldActionAssetBundleLoading = "ActionCatiaComposerLoadingXML";
            string newActionAssetBundleLoading = "ActionDIFLoadingXML";

            //Process all actions within Jobcards
            string jobCardsConfigPath = _project.GetConfigFileFor<ModuleJobCardsConfigFile>();
            if (File.Exists(jobCardsConfigPath))
            {
                var jobsCardXml = XDocument.Load(jobCardsConfigPath);
                XElement jobCardsConfig = jobsCardXml.Root;

                // The Where query is lazy. IsNullOrEmpty and the foreach each enumerate it, and
                // changing an attribute value leaves the set of descendants the same.
                var actionStepsElems = jobCardsConfig.Descendants("ActionBaseXML").Where(d => d.Attribute(_ns + "type").Value == oldActionAssetBundleLoading);
                if (!actionStepsElems.IsNullOrEmpty())
                {
                    foreach (var actionElem in actionStepsElems)
                    {
                        actionElem.SetAttributeValue(_ns + "type", newActionAssetBundleLoading);
                    }
                }
                // The file is saved even when no action matched, so it is rewritten on every run.
                jobsCardXml.Save(jobCardsConfigPath);
            }
        }

        /// <summary>
        /// Runs after UpdateJobCardsTypes on the freshly saved job-cards file. Actions of type
        /// ActionConformityCheckXML become ActionAssetBundleLoadingXML, and
        /// isConformityCheckAction="true" is added, so the flag now records what the old type name
        /// recorded.
        /// </summary>
        private void UpdateConformityTypes()
        {
            string oldActionAssetBundleLoading = "ActionConformityCheckXML";
            string newActionAssetBundleLoading = "ActionAssetBundleLoadingXML";

            //Process all actions within Jobcards
            string jobCardsConfigPath = _project.GetConfigFileFor<ModuleJobCardsConfigFile>();
            if (File.Exists(jobCardsConfigPath))
            {
                var jobsCardXml = XDocument.Load(jobCardsConfigPath);
                XElement jobCardsConfig = jobsCardXml.Root;

                var actionStepsElems = jobCardsConfig.Descendants("ActionBaseXML").Where(d => d.Attribute(_ns + "type").Value == oldActionAssetBundleLoading);
                if (!actionStepsElems.IsNullOrEmpty())
                {
                    foreach (var actionElem in actionStepsElems)
                    {
                        actionElem.SetAttributeValue(_ns + "type", newActionAssetBundleLoading);
                        actionElem.SetAttributeValue("isConformityCheckAction", "true");
                    }
                }
                jobsCardXml.Save(jobCardsConfigPath);
            }
        }

        /// <summary>
        /// Renames path elements on every ActionBaseXML to cadPath. For example, an action with one
        /// assetBundlePath and one catiaViewPath ends with two cadPath elements. An action with
        /// only a catiaViewPath keeps it unchanged.
        /// </summary>
        private void UpdatePaths()
        {
            //Process all actions within Jobcards
            string jobCardsConfigPath = _project.GetConfigFileFor<ModuleJobCardsConfigFile>();
            if (File.Exists(jobCardsConfigPath))
            {
                var jobsCardXml = XDocument.Load(jobCardsConfigPath);
                XElement jobCardsConfig = jobsCardXml.Root;

                var actionStepsElems = jobCardsConfig.Descendants("ActionBaseXML");
                if (!actionStepsElems.IsNullOrEmpty())
                {
                    foreach (var actionElem in actionStepsElems)
                    {
                        // ToList takes a snapshot before any renaming. Renaming an element while
                        // its lazy Elements query is still being enumerated would change which
                        // elements the query yields.
                        var catiaPathElem = actionElem.Elements("assetBundlePath").ToList();
                        if (!catiaPathElem.IsNullOrEmpty())
                            catiaPathElem.AddRange(actionElem.Elements("catiaViewPath"));

                        // The assetBundlePath elements, and with them any catiaViewPath elements, are renamed to cadPath.
                        if (!catiaPathElem.IsNullOrEmpty())
                            foreach (var item in catiaPathElem)
                                item.Name = "cadPath";
                    }
                }
                jobsCardXml.Save(jobCardsConfigPath);
            }
        }

        /// <summary>
        /// Returns true only when path resolves to something strictly below folder. A separator is
        /// appended to the folder, so a sibling with the same prefix does not count. For example,
        /// with folder "/p/VideoTexture", "/p/VideoTexture/abc" gives true, "/p/VideoTextureX/abc"
        /// gives false, and "/p/VideoTexture" itself gives false because of the length check. The
        /// comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase) && fullPath.Length > fullFolder.Length;
        }

        /// <summary>
        /// Builds one Value element with Id, Name and HexaColor attributes. UpdateConformityCheck
        /// uses it to fill the ClassValues list of the standard control class.
        /// </summary>
        private XElement CreateDefaultControlClassValue(string id, string name, string color)
        {
            XElement valueElem = new XElement("Value");
            valueElem.SetAttributeValue("Id", id);
            valueElem.SetAttributeValue("Name", name);
            valueElem.SetAttributeValue("HexaColor", color);

            return valueElem;
        }

        /// <summary>
        /// Restructures the flat tracking settings into grouped sections: Learning, Pyramidal,
        /// PerformanceMonitoring, Slam, Matching, VideoSource, Markers and Tracking. It also points
        /// every job card at the one tracking object it creates. The code here only adds sections,
        /// and no old element is removed.
        /// </summary>
        private void UpdateTracking()
        {
            // This changes the culture of the current thread for all code that runs on it
            // afterwards, not only for this method.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // The global configuration database is read before the tracking file's existence is
            // checked. It supplies the calibration file paths that replace old camera calibration
            // names further down.
            var configurationDatabase = IOXmlFiles.ReadFromFile<ConfigurationDatabase>(CalnelixPaths.GetFile(CalnelixFile.ConfigurationDatabase));
            string trackingPath = _project.GetConfigFileFor<ModuleTrackingConfigFile>();

            if (!File.Exists(trackingPath))
                return;

            XDocument xmlDoc = XDocument.Load(trackingPath);
            XElement trackingElem = xmlDoc.Root;

            // Only a root still named FenranexXMLData is migrated. Renaming it marks the file as
            // done, so running the rule again adds no duplicate sections.
            if (trackingElem.Name == "FenranexXMLData")
            {
                trackingElem.Name = "ModuleTrackingConfigFile";

                #region Learning
                // Both elements are read without a null check, so a tracking file being migrated
                // must contain enableOnlineLearning and confianceThreshold.
                XElement learningElemOnlineLearning = trackingElem.Element("enableOnlineLearning");
                XElement learningElemConfianceThreshold = trackingElem.Element("confianceThreshold");

                trackingElem.Add(new XElement("Learning", new object[]{
                   new XAttribute("OnlineLearning", learningElemOnlineLearning.Value),
                   new XAttribute("ConfianceThreshold", learningElemConfianceThreshold.Value)}));
                #endregion

                #region Pyramidal
                // Files at xmlVersion 2 or below get fixed defaults: 2 levels, no down-scaling and
                // levels 0 and 1. Later files carry their own values over. xmlVersion must be
                // present and parse as an integer.
                if (int.Parse(trackingElem.Element("xmlVersion").Value) <= 2) 
                {
                    trackingElem.Add(new XElement("Pyramidal", new object[]{
                                    new XAttribute("DefaultLevels",2),
                                    new XAttribute("DownScale",false),
                                    new XAttribute("OneLevelDownScale",false),
                                new XElement("Levels", new object[]{
                                    new XElement("int",0),
                                    new XElement("int",1)})}));
                }
                else
                {
                    XElement nbPyramidLevelElem = trackingElem.CheckIfNull("nbPyramidLevel", "2");
                    XElement useDownScaleElem = trackingElem.CheckIfNull("useDownScale", "false");
                    XElement useOneLevelDownScaleElem = trackingElem.CheckIfNull("useOneLevelDownScale", "false");
                    XElement pyramidLevelArrayElem = trackingElem.Element("pyramidLevelArray");
                    XElement contourLevelArrayElem = trackingElem.Element("contourLevelArray");

                    List<XElement> levelElems = new List<XElement>();
                    List<XElement> contourElems = new List<XElement>();

                    // When pyramidLevelArray is missing or has no children, the default levels 0
                    // and 1 are used. A missing contour array gives an empty Contours element.
                    if (pyramidLevelArrayElem != null && !pyramidLevelArrayElem.Elements().IsNullOrEmpty())
                        levelElems = pyramidLevelArrayElem.Elements().ToList();
                    else
                    {
                        levelElems.Add(new XElement("int", 0));
                        levelElems.Add(new XElement("int", 1));
                    }

                    if (contourLevelArrayElem != null && !contourLevelArrayElem.Elements().IsNullOrEmpty())
                        contourElems = contourLevelArrayElem.Elements().ToList();

                    trackingElem.Add(new XElement("Pyramidal", new object[]{
                                    new XAttribute("DefaultLevels",nbPyramidLevelElem.Value),
                                    new XAttribute("DownScale",useDownScaleElem.Value),
                                    new XAttribute("OneLevelDownScale",useOneLevelDownScaleElem.Value),
                                new XElement("Contours", contourElems),
                                new XElement("Levels", levelElems)}));
                }
                #endregion

                #region PerformanceMonitoring
                // Each old setting is read through CheckIfNull with the default shown, and its
                // value is copied into the new section. SlamLog has no old counterpart and always
                // starts as false.
                XElement enableProfilerElem = trackingElem.CheckIfNull("enableProfiler", "false");
                trackingElem.Add(new XElement("PerformanceMonitoring", new object[]{
                                    new XAttribute("Profiler",enableProfilerElem.Value), 
                                    new XAttribute("SlamLog",false)}));
                #endregion

                #region Slam
                // The Slam section groups nine old flat settings. The two Environment attributes
                // come from the iRemove3DPointOutOfObject and iFilterLearningUsingBB flags.
                XElement enableInvokeModelBasedCheckingElem = trackingElem.CheckIfNull("enableInvokeModelBasedChecking", "true");
                XElement enableSlamParanoElem = trackingElem.CheckIfNull("enableSlamParano", "false");
                XElement timeIntervalElem = trackingElem.CheckIfNull("timeInterval", "3");
                XElement threshCheckRefineModelBasedElem = trackingElem.CheckIfNull("threshCheckRefineModelBased", "0.0185");
                XElement samplingResolutionElem = trackingElem.CheckIfNull("samplingResolution", "7");
                XElement edgeletInlierDistanceThresholdElem = trackingElem.CheckIfNull("edgeletInlierDistanceThreshold", "6");
                XElement minimalEdgeletInlierRatioElem = trackingElem.CheckIfNull("minimalEdgeletInlierRatio", "0.35");
                XElement iRemove3DPointOutOfObjectElem = trackingElem.CheckIfNull("iRemove3DPointOutOfObject", "false");
                XElement iFilterLearningUsingBBElem = trackingElem.CheckIfNull("iFilterLearningUsingBB", "false");

                trackingElem.Add(new XElement("Slam", new object[]{
                                    new XAttribute("ModelBasedChecking", enableInvokeModelBasedCheckingElem.Value),
                                    new XAttribute("SlamParano", enableSlamParanoElem.Value),
                                    new XElement("TimeInterval", timeIntervalElem.Value),
                                    new XElement("ThreshCheckRefineModelBased", threshCheckRefineModelBasedElem.Value),
                                    new XElement("SamplingResolution", samplingResolutionElem.Value),
                                    new XElement("EdgeletInlierDistanceThreshold", edgeletInlierDistanceThresholdElem.Value),
                                    new XElement("MinimalEdgeletInlierRatio", minimalEdgeletInlierRatioElem.Value),
                                    new XElement("Environment", new object[]{
                                    new XAttribute("Remove3DPointOutOfObject", iRemove3DPointOutOfObjectElem.Value),
                                    new XAttribute("FilterLearningUsingBB", iFilterLearningUsingBBElem.Value)})}));
                #endregion

                #region Matching
                // These values become the Matching section. Canny thresholds and the search area
                // become attribute pairs, so, for example, the defaults give CannyThreshold
                // Low="45" High="90" and MatchingSearchArea X="80" Y="50".
                XElement enableClaheUsedElem = trackingElem.CheckIfNull("isClaheUsed", "true");
                XElement edgeSearchSizeElem = trackingElem.CheckIfNull("edgeSearchSize", "20");
                XElement edgeSearchSizeStartElem = trackingElem.CheckIfNull("edgeSearchSizeStart", "25");
                XElement lowCannyThresholdElem = trackingElem.CheckIfNull("lowCannyThreshold", "45");
                XElement highCannyThresholdElem = trackingElem.CheckIfNull("highCannyThreshold", "90");
                XElement matchingSearchArea_XElem = trackingElem.CheckIfNull("matchingSearchArea_X", "80");
                XElement matchingSearchArea_YElem = trackingElem.CheckIfNull("matchingSearchArea_Y", "50");
                XElement enableUse3DMatchingVersionElem = trackingElem.CheckIfNull("use3dMatchingVersion", "true");
                XElement enableMatching3DElem = trackingElem.CheckIfNull("enable3DMatching", "true");
                XElement enableDoubleMatchingElem = trackingElem.CheckIfNull("enableDoubleMatching", "true");

                trackingElem.Add(new XElement("Matching", new object[]{
                                new XAttribute("ClaheUsed", enableClaheUsedElem.Value),
                                new XElement("Enable3DMatching", enableUse3DMatchingVersionElem.Value),
                                new XElement("EnableDoubleMatching", enableDoubleMatchingElem.Value),
                                new XElement("EdgeSearchSize", edgeSearchSizeElem.Value),
                                new XElement("EdgeSearchSizeStart", edgeSearchSizeStartElem.Value),
                                new XElement("CannyThreshold", new object[]{
                                    new XAttribute("Low", lowCannyThresholdElem.Value),
                                    new XAttribute("High", highCannyThresholdElem.Value)}),
                                new XElement("MatchingSearchArea", new object[]{
                                    new XAttribute("X", matchingSearchArea_XElem.Value),
                                    new XAttribute("Y", matchingSearchArea_YElem.Value)})}));
                #endregion
                #region VideoSource
                XElement videoFirstImageElem = trackingElem.CheckIfNull("videoFirstImage", "0");
                XElement videoFramesPerSecondsElem = trackingElem.CheckIfNull("videoFramesPerSeconds", "50");

                string trackedModelFilePath = trackingElem.CheckIfNull("trackedModelFilePath", "TrackingObject.stl").Value;
                string edgeletConfigurationFilePath = trackingElem.CheckIfNull("edgeletConfigurationFilePath", "Resources/TrackingObject.stl.txt").Value;

                XElement ebdlFile = trackingElem.Element("fileNameEBDLArray");
                // The learning file is the first child element of fileNameEBDLArray. If that array
                // is absent, or its first node is not an element, "database.ebdl" is used.
                XElement learningPath = (ebdlFile == null) ? null : ebdlFile.FirstNode as XElement;

                var learningFilePath = "database.ebdl";
                if (learningPath != null)
                    learningFilePath = learningPath.Value;

                XElement videoSourceListElem = null;
                IEnumerable<XElement> videoSources = null;
                XElement usedVideoSource = null;
                videoSourceListElem = trackingElem.Element("videoSourceList");
                if (videoSourceListElem != null)
                {
                    videoSources = videoSourceListElem.Elements("VideoSourceConfig");
                    if (videoSources != null)
                    {
                        // SingleOrDefault allows at most one VideoSourceConfig whose videoSource
                        // is SLTC_VIDEO_FILE. Two such entries make it throw, and none gives null.
                        usedVideoSource = videoSources.SingleOrDefault(v => v.Element("videoSource").Value == "SLTC_VIDEO_FILE");
                    }
                }
                XElement flipVideoElem = trackingElem.CheckIfNull("flipVideo", "true");

                // A VideoSourceVideoFiles entry is built only when a video-file source exists and
                // videoFilePath has content. Otherwise an empty VideoSource element is added.
                if ((usedVideoSource != null && !usedVideoSource.IsEmpty) && 
                    (!trackingElem.Element("videoFilePath").IsEmpty))
                {

                    string calibrationPath = Path.GetFileName(usedVideoSource.Element("calibrationCameraFilePath").Value);


                    // The stored file name is placed under FenranexVideoData. For example,
                    // "clip.avi" becomes FenranexVideoData/clip.avi, joined with the platform's
                    // separator.
                    string videoFilePath = Path.Combine("FenranexVideoData", trackingElem.Element("videoFilePath").Value);

                    //Update calibration file path to new file format
                    if (calibrationPath.Contains("3240"))
                    {
                        calibrationPath = configurationDatabase.VideoSources.FirstOrDefault(t => t.Source == FenranexVideoSource.SLTC_UEYE_3240_CAMERA).CalibrationFilePath;
                    }
                    else if (calibrationPath.Contains("3060"))
                    {
                        calibrationPath = configurationDatabase.VideoSources.FirstOrDefault(t => t.Source == FenranexVideoSource.SLTC_UEYE_3060_CAMERA).CalibrationFilePath;
                    }
                    else if (calibrationPath.Contains("3070"))
                    {
                        calibrationPath = configurationDatabase.VideoSources.FirstOrDefault(t => t.Source == FenranexVideoSource.SLTC_UEYE_3070_CAMERA).CalibrationFilePath;
                    }
                    else if (calibrationPath.Contains("1920"))
                    {
                        calibrationPath = configurationDatabase.VideoSources.FirstOrDefault(t => t.Source == FenranexVideoSource.SLTC_BASLER_1920_CAMERA).CalibrationFilePath;
                    }
                    else if (calibrationPath.Contains("2040"))
                    {
                        calibrationPath = configurationDatabase.VideoSources.FirstOrDefault(t => t.Source == FenranexVideoSource.SLTC_BASLER_2040_CAMERA).CalibrationFilePath;
                    }
                    else if (calibrationPath.Contains("SP4") || calibrationPath.Contains("Surface Pro 4"))
                    {
                        calibrationPath = configurationDatabase.VideoSources.FirstOrDefault(t => t.ID.Contains("Surface Pro 4")).CalibrationFilePath;
                    }

                    // From the earlier example, the entry gets Name "clip.avi" and ID "clip_"
                    // followed by a new GUID, so migrating two projects never gives the same ID.
                    trackingElem.Add(new XElement("VideoSource",
                        new XElement("VideoSourceVideoFiles",
                        new XElement("VideoSourceVideoFileConfiguration",
                        new XAttribute("Name", Path.GetFileName(videoFilePath)),
                        new XAttribute("ID", Path.GetFileNameWithoutExtension(videoFilePath) + "_" + Guid.NewGuid().ToString()),
                        new XAttribute("Source", "SLTC_VIDEO_FILE"),
                        new XAttribute("FPS", videoFramesPerSecondsElem.Value),
                        new XAttribute("FirstImage", videoFirstImageElem.Value),
                        new XElement("CalibrationFilePath", calibrationPath),
                        new XElement("FlipVideo", flipVideoElem.Value),
                        new XElement("VideoFilePath", videoFilePath)))));
                }
                else
                {
                    trackingElem.Add(new XElement("VideoSource"));
                }
                
                XElement markerDefinitionElem = trackingElem.CheckIfNull("nbDynamicThresholdTarget", "5");
                string markerFilePath = trackingElem.CheckIfNull("markerFilePath", "").Value;

                // This id is shared by the TrackingObject written below and by the TrackingID of
                // every job card. It is what ties the job cards to the migrated tracking object.
                Guid objectID = Guid.NewGuid();

                // With a marker file, a new marker GUID is written both as the Marker ID under
                // MarkerDefinitions and as the TrackingObject's Marker Id, which links the two.
                // Without one, Markers keeps only its threshold count and the object has no Marker
                // element.
                if (!markerFilePath.IsNullOrEmpty())
                {
                    Guid marker = Guid.NewGuid();
                    trackingElem.Add(new XElement("Markers",
                        new XAttribute("NbDynamicThresholdTarget", markerDefinitionElem.Value),
                        new XElement("MarkerDefinitions",
                        new XElement("Marker",
                        new XAttribute("ID", marker),
                        new XAttribute("Path", markerFilePath)))));

                    trackingElem.Add(new XElement("Tracking",
                        new XElement("Objects",
                        new XElement("TrackingObject",
                        new XAttribute("Id", objectID),
                        new XAttribute("LastUsedLearning", Path.ChangeExtension(learningFilePath, null)),

                        new XElement("ObjectPath", trackedModelFilePath),
                        new XElement("EdgeletPath", edgeletConfigurationFilePath),
                        new XElement("Marker", new XAttribute("Id", marker)),
                        new XElement("Learnings",
                        new XElement("Path", Path.ChangeExtension(learningFilePath, null)))))));
                }
                else
                {
                    trackingElem.Add(new XElement("Markers",
                        new XAttribute("NbDynamicThresholdTarget", markerDefinitionElem.Value)));

                    trackingElem.Add(new XElement("Tracking",
                        new XElement("Objects",
                        new XElement("TrackingObject",
                        new XAttribute("Id", objectID),
                        new XAttribute("LastUsedLearning", Path.ChangeExtension(learningFilePath, null)),

                        new XElement("ObjectPath", trackedModelFilePath),
                        new XElement("EdgeletPath", edgeletConfigurationFilePath),
                        new XElement("Learnings",
                        new XElement("Path", Path.ChangeExtension(learningFilePath, null)))))));
                }
                #endregion
                // Together with the root rename, this marks the tracking file as migrated. The new
                // value takes effect only when the file is saved at the end.
                trackingElem.Element("xmlVersion").Value = "4";
                
                string jobCardsConfigPath = _project.GetConfigFileFor<ModuleJobCardsConfigFile>();
                if (File.Exists(jobCardsConfigPath))
                {
                    var jobsCardXml = XDocument.Load(jobCardsConfigPath);
                    XElement jobCardsConfig = jobsCardXml.Root;

                    // Each JobCardViewXML gets a TrackingID element set to the new object id,
                    // replacing any existing TrackingID element.
                    IEnumerable<XElement> jobCardViews = jobCardsConfig.Descendants("JobCardViewXML");
                    if (!jobCardViews.IsNullOrEmpty())
                    {
                        foreach (var jobCard in jobCardViews)
                        {
                            jobCard.SetElementValue("TrackingID", new IdAttribute<Guid>(objectID));
                        }
                    }
                    // The job-cards file is saved before the tracking file. If the tracking save
                    // fails, the job cards already refer to an object id that was never stored.
                    jobsCardXml.Save(jobCardsConfigPath);
                }
                
                xmlDoc.Save(trackingPath);
            }
        }

        /// <summary>
        /// Converts snapshot files below version 3. Position and rotation components are moved into
        /// attributes, and the video-texture data of every 3D snapshot is written to its own binary
        /// file under the module's VideoTexture directory, which the snapshot then references.
        /// Afterwards the Version attribute is set to 3, so a later run skips the file.
        /// </summary>
        private void UpdateSnapshots()
        {
            string snapshotsPath = _project.GetConfigFileFor<ModuleSnapshotsConfigFile>();
            // The typed configuration is requested before the file check. It is used only for
            // resolving the module directory and the relative module path.
            var moduleSnapshotsConfig = _project.GetConfigFor<ModuleSnapshotsConfigFile>(true);

            if (!File.Exists(snapshotsPath))
                return;

            XDocument xmlDoc = XDocument.Load(snapshotsPath);
            XElement snapshotsElem = xmlDoc.Root;

            // A missing Version attribute counts as 0, so the file is migrated.
            XAttribute snapshotConfigVersionAttribute = snapshotsElem.Attribute("Version");
            int version = 0;
            if (snapshotConfigVersionAttribute != null)
            {
                version = int.Parse(snapshotConfigVersionAttribute.Value);
            }

            if (version < 3)
            {
                //  Snapshot position and rotation => attribute
                foreach (XElement componentPositionElem in snapshotsElem.Descendants("position"))
                {
                    componentPositionElem.MovePropertyToAttribute("x", null);
                    componentPositionElem.MovePropertyToAttribute("y", null);
                    componentPositionElem.MovePropertyToAttribute("z", null);
                }

                foreach (XElement componentRotationElem in snapshotsElem.Descendants("rotation"))
                {
                    componentRotationElem.MovePropertyToAttribute("x", null);
                    componentRotationElem.MovePropertyToAttribute("y", null);
                    componentRotationElem.MovePropertyToAttribute("z", null);
                    componentRotationElem.MovePropertyToAttribute("w", null);
                }

                if (!Directory.Exists(moduleSnapshotsConfig.GetModuleDirectory("VideoTexture")))
                {
                    Directory.CreateDirectory(moduleSnapshotsConfig.GetModuleDirectory("VideoTexture"));
                }

                foreach (XElement snapshotElem in snapshotsElem.Descendants("SnapshotXML"))
                {
                    // The id is moved to an attribute first, because the 3D branch reads it as an
                    // attribute.
                    snapshotElem.MovePropertyToAttribute("id", null);

                    if (snapshotElem.Element("snapshotType").Value == "SNAPSHOT_3D")
                    {
                        string snapshotId = snapshotElem.Attribute("id").Value;
                        string videoTextureFile = moduleSnapshotsConfig.GetModuleDirectory(Path.Combine("VideoTexture", snapshotId));
                        // A snapshot whose id would resolve outside VideoTexture, for example one
                        // containing "..", gets no texture file and no videoTextureFilePath
                        // element.
                        if (!IsInsideFolder(moduleSnapshotsConfig.GetModuleDirectory("VideoTexture"), videoTextureFile))
                            continue;

                        string uvString = snapshotElem.Element("videoTextureUVString").Value;
                        string uvString2 = snapshotElem.Element("videoTextureUV2String").Value;
                        string[] splittedUV = uvString.Split(' ');
                        string[] splittedUV2 = uvString2.Split(' ');

                        // Each child of videoTextureParams must parse as an integer, or int.Parse
                        // throws and the step stops before saving.
                        List<int> ints = snapshotElem.Element("videoTextureParams").Elements().Select(e => e.Value).Select(value => int.Parse(value)).ToList();

                        // Layout: an int32 count, then that many int32 values, then one float per
                        // space-separated token of the first UV string, then the same for the
                        // second, all little-endian. For example, three params "640", "480" and
                        // "1" with UV strings "0 1" and "0.5 0.5" give 4 + 12 + 8 + 8 = 32 bytes.
                        using (BinaryWriter writer = new BinaryWriter(File.Create(videoTextureFile)))
                        {
                            writer.Write(ints.Count);

                            foreach (int v in ints)
                                writer.Write(v);

                            foreach (string stringUvValue in splittedUV)
                                writer.Write(float.Parse(stringUvValue, NumberFormatInfo.InvariantInfo));

                            foreach (string stringUv2Value in splittedUV2)
                                writer.Write(float.Parse(stringUv2Value, NumberFormatInfo.InvariantInfo));
                        }

                        XElement videoTextureFilePath = new XElement("videoTextureFilePath");
                        videoTextureFilePath.SetAttributeValue("type", CalnelixPath.Type.PROJECT_LOCAL_PATH.ToString());
                        // The path is stored relative to the project as module
                        // path/VideoTexture/id, marked PROJECT_LOCAL_PATH, and not as the absolute
                        // file written above.
                        videoTextureFilePath.SetAttributeValue("path", PathExtensions.CombinePaths(moduleSnapshotsConfig.GetRelativeModulePath(), "VideoTexture", snapshotId));

                        snapshotElem.Add(videoTextureFilePath);
                    }
                }

                snapshotsElem.SetAttributeValue("Version", 3);

                // The typed snapshot configuration loaded at the start is unloaded before the
                // migrated XML is written back to the same file.
                _project.UnLoadConfig<ModuleSnapshotsConfigFile>();
                xmlDoc.Save(snapshotsPath);
            }
        }
        #endregion
    }
}
