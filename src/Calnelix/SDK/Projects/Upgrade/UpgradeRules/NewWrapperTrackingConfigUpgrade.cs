/*
 * Migrates an older tracking configuration file to the xmlVersion 4 layout by editing its XML
 * directly. Upgrade renames the root and reads the old flat settings, most of them through
 * CheckIfNull with a default string. It then appends grouped Learning, Pyramidal,
 * PerformanceMonitoring, Slam, Matching, VideoSource, Markers and Tracking sections built from
 * those values. One tracking object GUID is created and written both into the new Tracking section
 * and into every job card of the job-cards config, which ties them together. The job cards are
 * saved first, then the rewritten XML; last, the typed tracking config is loaded and saved again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using log4net;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.VideoSources;
using Calnelix.SDK.Projects.Tools.Extensions;
using Calnelix.SDK.Projects.Tools.io;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
	class NewWrapperTrackingConfigUpgrade : BaseUpgrade
	{
	    protected static ILog _log = LogManager.GetLogger(typeof(NewWrapperTrackingConfigUpgrade));

	    public override int Priority
	    {
	        get { return 1; }
	    }

	    public override bool CheckUpgrade()
	    {
            return false;
        }

		public override void Upgrade()
		{
		    // Fixes the thread culture to en-US so culture-sensitive parsing and formatting in
		    // this method, such as int.Parse of xmlVersion, follows en-US rules; the setting stays
		    // on the thread after the method returns.
		    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // The configuration database is only used further down, to map an old calibration file
            // name to the calibration path of a known camera entry.
            var devAddOnConfiguration = IOXmlFiles.ReadFromFile<ConfigurationDatabase>(CalnelixPaths.GetFile(CalnelixFile.ConfigurationDatabase));

            // The file is loaded as raw XML rather than through the typed config, so the old
            // element names can still be read and rewritten in place.
            var wrapperTrackingConfigPath = _project.GetConfigFileFor<ModuleTrackingConfigFile>();

		    XDocument wrapperTrackingConfigXml = XDocument.Load(wrapperTrackingConfigPath);
            //update rootname
		    var rootNode =  wrapperTrackingConfigXml.Root;
            // The root takes the name of the ModuleTrackingConfigFile type, which is loaded from
            // this same file at the end of the method.
            rootNode.Name = "ModuleTrackingConfigFile";
		    
            //add learning settings
		    var online = rootNode.Element("enableOnlineLearning");
            // Unlike most settings below, these two are read without a default, so both
            // enableOnlineLearning and confianceThreshold must exist or building the Learning
            // element throws.
            var confiance = rootNode.Element("confianceThreshold");
		    rootNode.Add(new XElement("Learning",
		                              new XAttribute("OnlineLearning", online.Value),
		                              new XAttribute("ConfianceThreshold", confiance.Value)));

            //add pyramidal settings
		    if (int.Parse(rootNode.Element("xmlVersion").Value) <= 2)
		    {
		        // Files at xmlVersion 2 or lower get fixed pyramid defaults: two levels numbered 0
		        // and 1 with downscaling off; the parse above throws if xmlVersion is absent or
		        // not an integer.
		        rootNode.Add(new XElement("Pyramidal",
		                                  new XAttribute("DefaultLevels", 2),
		                                  new XAttribute("DownScale", false),
		                                  new XAttribute("OneLevelDownScale", false),
		                                  new XElement("Levels",
		                                               new XElement("int", 0),
		                                               new XElement("int", 1))));
		    }
            else
		    {
		        // Newer files carry their own pyramid settings, with 2 levels and no downscaling
		        // as the fallbacks.
		        var nbPyramidal = rootNode.CheckIfNull("nbPyramidLevel", "2");
                var downScale = rootNode.CheckIfNull("useDownScale", "false");
                var oneLevelDownScale = rootNode.CheckIfNull("useOneLevelDownScale", "false");
                var pyramidLevelArray = rootNode.Element("pyramidLevelArray");
                var contourLevelArray = rootNode.Element("contourLevelArray");
                var levels = new XElement("Levels");
                var contours = new XElement("Contours");
                // Existing level entries are copied over; because LINQ to XML clones elements that
                // already have a parent, the old pyramidLevelArray stays untouched.
                if (pyramidLevelArray != null && !pyramidLevelArray.Elements().IsNullOrEmpty())
                {
                    levels.Add(pyramidLevelArray.Elements());
                }
                else
                {
                    // Without stored levels, the same two default levels 0 and 1 as in the version
                    // 2 path are used.
                    levels.Add(new XElement("int", 0));
                    levels.Add(new XElement("int", 1));
                }

                // With no contour array, Contours is written as an empty element rather than left
                // out.
                if (contourLevelArray != null && !contourLevelArray.Elements().IsNullOrEmpty())
                {
                    contours.Add(contourLevelArray.Elements());
                }

                // Contours is placed before Levels inside the new Pyramidal element.
                rootNode.Add(new XElement("Pyramidal",
                                          new XAttribute("DefaultLevels", nbPyramidal.Value),
                                          new XAttribute("DownScale", downScale.Value),
                                          new XAttribute("OneLevelDownScale", oneLevelDownScale.Value),
                                          contours,
                                          levels));
            }

            //add performance monitoring settings
            var profiler = rootNode.CheckIfNull("enableProfiler", "false");
            // SlamLog has no older counterpart, so it always starts as false.
            rootNode.Add(new XElement("PerformanceMonitoring",
                                      new XAttribute("Profiler", profiler.Value),
                                      new XAttribute("SlamLog",  false)));

            //add slam settings
            var modelBasedChecking = rootNode.CheckIfNull("enableInvokeModelBasedChecking", "true");
		    var slamParano = rootNode.CheckIfNull("enableSlamParano", "false");
            var timeInterval = rootNode.CheckIfNull("timeInterval", "3");
            var treshCheckRefineModelBased = rootNode.CheckIfNull("threshCheckRefineModelBased", "0.0185");
            var samplingResolution = rootNode.CheckIfNull("samplingResolution", "7");
            var edgeletInlierDistanceThreshold = rootNode.CheckIfNull("edgeletInlierDistanceThreshold", "6");
            var minimalEdgeletInlierRatio = rootNode.CheckIfNull("minimalEdgeletInlierRatio", "0.35");
            var remove3Dpoints = rootNode.CheckIfNull("iRemove3DPointOutOfObject", "false");
            var filterLearningUsingBB = rootNode.CheckIfNull("iFilterLearningUsingBB", "false");
            // Thresholds become child elements while the two flags and the Environment options
            // become attributes.
            rootNode.Add(new XElement("Slam",
                                 new XAttribute("ModelBasedChecking", modelBasedChecking.Value),
                                 new XAttribute("SlamParano", slamParano.Value),
                                 new XElement("TimeInterval", timeInterval.Value),
                                 new XElement("ThreshCheckRefineModelBased", treshCheckRefineModelBased.Value),
                                 new XElement("SamplingResolution", samplingResolution.Value),
                                 new XElement("EdgeletInlierDistanceThreshold", edgeletInlierDistanceThreshold.Value),
                                 new XElement("MinimalEdgeletInlierRatio", minimalEdgeletInlierRatio.Value), 
                                 new XElement("Environment",
                                              new XAttribute("Remove3DPointOutOfObject", remove3Dpoints.Value),
                                              new XAttribute("FilterLearningUsingBB", filterLearningUsingBB.Value))  ));

            //add matching settings
            var isClaheUsed = rootNode.CheckIfNull("isClaheUsed", "true");
		    var edgeSearchSize = rootNode.CheckIfNull("edgeSearchSize", "20");
            var edgeSearchSizeStart = rootNode.CheckIfNull("edgeSearchSizeStart", "25");
            var lowCannyThreshold = rootNode.CheckIfNull("lowCannyThreshold", "45");
            var highCannyThreshold = rootNode.CheckIfNull("highCannyThreshold", "90");
            var matchingSearchAreaX = rootNode.CheckIfNull("matchingSearchArea_X", "80");
            var matchingSearchAreaY = rootNode.CheckIfNull("matchingSearchArea_Y", "50");
            var use3DMatching = rootNode.CheckIfNull("use3dMatchingVersion", "true");
            rootNode.CheckIfNull("enable3DMatching", "true");
            var enableDoubleMatching = rootNode.CheckIfNull("enableDoubleMatching", "true");
            
            // Enable3DMatching takes its value from the old use3dMatchingVersion setting.
            rootNode.Add(new XElement("Matching",
                                      new XAttribute("ClaheUsed", isClaheUsed.Value),
                                      new XElement("Enable3DMatching", use3DMatching.Value),
                                      new XElement("EnableDoubleMatching", enableDoubleMatching.Value),
                                      new XElement("EdgeSearchSize", edgeSearchSize.Value),
                                      new XElement("EdgeSearchSizeStart", edgeSearchSizeStart.Value),
                                      new XElement("CannyThreshold",
                                                   new XAttribute("Low", lowCannyThreshold.Value),
                                                   new XAttribute("High", highCannyThreshold.Value)),
                                      new XElement("MatchingSearchArea",
                                                   new XAttribute("X", matchingSearchAreaX.Value),
                                                   new XAttribute("Y", matchingSearchAreaY.Value))));
            //add video settings
            var videoFirstImage = rootNode.CheckIfNull("videoFirstImage", "0");
            var videoFramesPerSeconds = rootNode.CheckIfNull("videoFramesPerSeconds", "50");
            // The model and edgelet paths are kept as plain strings because they go into the
            // TrackingObject further down.
            var trackedModelFilePath = rootNode.CheckIfNull("trackedModelFilePath", "TrackingObject.stl").Value;
            var edgeletConfigurationFilePath = rootNode.CheckIfNull("edgeletConfigurationFilePath", "Resources/TrackingObject.stl.txt").Value;
            var availableLearnings = rootNode.Element("fileNameEBDLArray");
            // Only the first child of fileNameEBDLArray counts; if the array is missing or its
            // first node is not an element, the learning name stays "database.ebdl".
            var evaluatedLearning = availableLearnings?.FirstNode as XElement;
            var currentLearning = "database.ebdl";
            if (evaluatedLearning != null) currentLearning = evaluatedLearning.Value;
            
            XElement videoTarget = null;
            IEnumerable<XElement> videoSources = null;
            XElement videoVideo = null;
		    // Finds the video-file entry among the old video sources, whose videoSource text
		    // equals the SLTC_VIDEO_FILE name.
		    videoTarget = rootNode.Element("videoSourceList");
            if (videoTarget != null)
		    {
		        videoSources = videoTarget.Elements("VideoSourceConfig");
                if (videoSources != null)
		        {
		            // SingleOrDefault throws if more than one entry is a video file, and every
		            // VideoSourceConfig needs a videoSource child for the comparison.
		            videoVideo = videoSources.SingleOrDefault
                        (v => v.Element("videoSource").Value == FenranexVideoSource.SLTC_VIDEO_FILE.ToString());
		        }
		    }

		    var flipVideo = rootNode.CheckIfNull("flipVideo", "true");
            // An empty VideoSource is written when there is no usable video-file entry or when
            // videoFilePath is empty; otherwise videoFilePath must exist or this check throws.
            if (videoVideo == null || videoVideo.IsEmpty || rootNode.Element("videoFilePath").IsEmpty)
		    {
		        rootNode.Add(new XElement("VideoSource"));
		    }
            else
		    {
		        // Only the file name of the old calibration path is kept, since the camera is
		        // recognised by the model number inside it.
		        var calibPath = Path.GetFileName(videoVideo.Element("calibrationCameraFilePath").Value);
		        // The old relative video path is moved under FenranexVideoData, for example
		        // "clip.avi" becomes "FenranexVideoData\clip.avi" on Windows.
		        var oldFilePath = Path.Combine("FenranexVideoData", rootNode.Element("videoFilePath").Value);
		        
                // Tests run in this order and the first hit wins, so a name containing both "3240"
                // and "1920" maps to the 3240 camera; a name with no known marker keeps its bare
                // file name, and a known marker with no matching database entry makes
                // FirstOrDefault return null and the property access throw.
                if (calibPath.Contains("3240"))
                {
                    calibPath = devAddOnConfiguration.VideoSources.FirstOrDefault
                        (t => t.Source == FenranexVideoSource.SLTC_UEYE_3240_CAMERA).CalibrationFilePath;
                }
                else if (calibPath.Contains("3060"))
                {
                    calibPath = devAddOnConfiguration.VideoSources.FirstOrDefault
                        (t => t.Source == FenranexVideoSource.SLTC_UEYE_3060_CAMERA).CalibrationFilePath;
                }
                else if (calibPath.Contains("3070"))
                {
                    calibPath = devAddOnConfiguration.VideoSources.FirstOrDefault
                        (t => t.Source == FenranexVideoSource.SLTC_UEYE_3070_CAMERA).CalibrationFilePath;
                }
                else if (calibPath.Contains("1920"))
                {
                    calibPath = devAddOnConfiguration.VideoSources.FirstOrDefault
                        (t => t.Source == FenranexVideoSource.SLTC_BASLER_1920_CAMERA).CalibrationFilePath;
                }
                else if (calibPath.Contains("2040"))
                {
                    calibPath = devAddOnConfiguration.VideoSources.FirstOrDefault
                        (t => t.Source == FenranexVideoSource.SLTC_BASLER_2040_CAMERA).CalibrationFilePath;
                }
                else if (calibPath.Contains("SP4") || calibPath.Contains("Surface Pro 4"))
                {
                    // Surface Pro 4 is matched by entry ID rather than by source type.
                    calibPath = devAddOnConfiguration.VideoSources.FirstOrDefault
                        (t => t.ID.Contains("Surface Pro 4")).CalibrationFilePath;
                }
                
                // For "FenranexVideoData\clip.avi" this gives Name "clip.avi" and an ID of "clip_"
                // followed by a fresh GUID, so each run produces a different ID.
                rootNode.Add(new XElement("VideoSource",
                    new XElement("VideoSourceVideoFiles",
                        new XElement("VideoSourceVideoFileConfiguration",
                                     new XAttribute("Name", Path.GetFileName(oldFilePath)),
                                     new XAttribute("ID", $"{Path.GetFileNameWithoutExtension(oldFilePath)}_{Guid.NewGuid().ToString()}"),
                                     new XAttribute("Source", FenranexVideoSource.SLTC_VIDEO_FILE.ToString()),
                                     new XAttribute("FPS", videoFramesPerSeconds.Value),
                                     new XAttribute("FirstImage", videoFirstImage.Value),
                                     new XElement("CalibrationFilePath",  calibPath),
                                     new XElement("FlipVideo",  flipVideo.Value),
                                     new XElement("VideoFilePath",  oldFilePath)))));
            }

            //markers and tracking objects settings
            var nbDynamicThresholdTarget = rootNode.CheckIfNull("nbDynamicThresholdTarget", "5");
            // A missing marker path falls back to an empty string, which selects the marker-less
            // branch below.
            var targetFilePath = rootNode.CheckIfNull("markerFilePath", "").Value;
            // The tracking ID is created once because the same value must appear in the tracking
            // object and in every job card.
            var trackingId = Guid.NewGuid();
            if (!targetFilePath.IsNullOrEmpty())
            {
                // The same marker GUID goes into the marker definition and into the tracking
                // object's Marker reference, which links the two.
                var markerID = Guid.NewGuid();
                rootNode.Add(new XElement("Markers", 
                                          new XAttribute("NbDynamicThresholdTarget", nbDynamicThresholdTarget.Value),
                                          new XElement("MarkerDefinitions", 
                                                       new XElement("Marker",
                                                                    new XAttribute("ID", markerID),
                                                                    new XAttribute("Path", targetFilePath)))));

                // The learning name loses its extension in both places, so "database.ebdl" is
                // stored as "database".
                rootNode.Add(new XElement("Tracking", new XElement("Objects", 
                    new XElement("TrackingObject",
                                 new XAttribute("Id", trackingId),
                                 new XAttribute("LastUsedLearning", Path.ChangeExtension(currentLearning, null)),
                                 new XElement("ObjectPath", trackedModelFilePath),
                                 new XElement("EdgeletPath", edgeletConfigurationFilePath),
                                 new XElement("Marker", new XAttribute("Id", markerID)),
                                 new XElement("Learnings", new XElement("Path", Path.ChangeExtension(currentLearning, null))  )))));

            }
            else
            {
                // Without a marker file, Markers keeps only the threshold count and the tracking
                // object carries no Marker reference.
                rootNode.Add(new XElement("Markers", new XAttribute("NbDynamicThresholdTarget", nbDynamicThresholdTarget.Value)));
                rootNode.Add(new XElement("Tracking", new XElement("Objects",
                    new XElement("TrackingObject",
                        new XAttribute("Id", trackingId),
                        new XAttribute("LastUsedLearning", Path.ChangeExtension(currentLearning, null)),
                        new XElement("ObjectPath", trackedModelFilePath),
                        new XElement("EdgeletPath", edgeletConfigurationFilePath),
                        new XElement("Learnings", new XElement("Path", Path.ChangeExtension(currentLearning, null))))))); 
            }

            // The old flat elements are not removed; only the version number marks the file as
            // migrated.
            rootNode.Element("xmlVersion").Value = "4";

            // Every job card is pointed at the new tracking object, then the job-cards config is
            // saved and unloaded.
            var jobCardConfig = _project.GetConfigFor<ModuleJobCardsConfigFile>(true);
            foreach (var view in jobCardConfig.JobCardConfig.JobCards)
            {
                view.Tracking = new IdAttribute<Guid>(trackingId);
            }
            jobCardConfig.Save();
            _project.UnLoadConfig<ModuleJobCardsConfigFile>();

            // The XML must be on disk before the typed tracking config is loaded below, or that
            // load would read the pre-upgrade file.
            wrapperTrackingConfigXml.Save(wrapperTrackingConfigPath);

            _project.GetConfigFor<ModuleTrackingConfigFile>(true).Save();
        }
	}
}
