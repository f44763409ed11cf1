/*
 * Upgrades a project saved by a player older than 2.4 to the 2.4 layout by moving per-job data out
 * of the project's old module XML files into a newly created item folder. Upgrade runs the steps
 * in a fixed order that the shared state depends on. UpdateProjectInfos creates the item held in
 * _item, which every later step writes into. UpdateJobCards fills _snapsJcDic with
 * snapshot-to-job-card links that UpdateSnapshots reads back. UpdateReporting then adds its
 * comments to the comment list that UpdateJobCards built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calnelix.SDK.Log;
using Calnelix.SDK.Serialisation;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.ConfigurationItem;
using Calnelix.SDK.Projects.ConfigurationItem.Data;
using Calnelix.SDK.Projects.Configurations.Data.References;
using System.IO;
using System.Xml.Linq;
using Calnelix.SDK.Projects.Tools.io;
using Calnelix.SDK.Maths;
using Calnelix.SDK.Projects.Requests;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Tools.Extensions;
using System.Globalization;
using Calnelix.SDK.Projects.ConfigurationItem.Data.Controls;
using Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
    public class UpgradeFrom2_3To2_4 : BaseUpgrade
    {
        /// <summary>
        /// Folder path of the new item, chosen in UpdateProjectInfos and passed to the Item
        /// constructor.
        /// </summary>
        private string _itemPath;
        /// <summary>
        /// Item created by UpdateProjectInfos; the later steps dereference it, so they must run
        /// after it.
        /// </summary>
        private Item _item;
        /// <summary>
        /// XML Schema instance namespace, used to read the "type" attributes that tell which
        /// constraint or reference class an old element stands for.
        /// </summary>
        private XNamespace _ns = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Maps each snapshot ID to the ID of the job card that listed it; filled in UpdateJobCards
        /// and read in UpdateSnapshots to build job card references.
        /// </summary>
        private Dictionary<Guid, Guid> _snapsJcDic = new Dictionary<Guid, Guid>();

        public override int Priority
        {
            get { return 2; }
        }

        public override bool CheckUpgrade()
        {
            // A project without a project-info file is not upgraded by this rule.
            string projectInfosPath = _project.GetConfigFileFor<ProjectInfos>();
            if(!File.Exists(projectInfosPath))
            {
                return false;
            }
            XElement projectinfosXML = XDocument.Load(projectInfosPath).Root;
            // The root is renamed only in the loaded copy; the file on disk is not rewritten here.
            projectinfosXML.Name = "Project";
            Version diotaplayerVersion = new Version(projectinfosXML.CheckIfNullAttribute("CalnelixPlayerVersion", "0.0.0.0").Value);
            Version version2_4_0 = new Version("2.4.0.0");
            if (diotaplayerVersion < version2_4_0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The order matters: the item must exist before the data steps write into it, job cards
        /// must be read before snapshots to know their owners, and reporting appends to the
        /// comments job cards produced.
        /// </summary>
        public override void Upgrade()
        {
            UpdateProjectInfos();
            UpdateJobCards();
            UpdatePoses();
            UpdateSnapshots();
            UpdateReporting();
            UpdateTrackingStates();
        }


        private void UpdateProjectInfos()
        {
            var projectInfos = _project.GetConfigFor<ProjectInfos>(true);
            // The project gets a fresh ID and the new item's ProjectID is set to it below, linking
            // the two.
            projectInfos.ID = Guid.NewGuid();
            projectInfos.CalnelixPlayerVersion = new Version("2.4.0.0");
            _project.SaveConfig<ProjectInfos>();

            bool isValidPath = false;
            string itemFileName = "";
            // Tries the names "<project>_Job_0" to "<project>_Job_999" and takes the first one
            // with no existing item folder. For example, if _Job_0 and _Job_1 exist, the item becomes
            // "<project>_Job_2".
            for (short i = 0; i < 1000; i++)
            {
                itemFileName = projectInfos.Name + "_Job_" + i;
                string path = Path.Combine(CalnelixPaths.GetFolder(CalnelixFolders.Items),itemFileName);
                if(!Directory.Exists(path))
                {
                    _itemPath = path;
                    isValidPath = true;
                    break;
                }
            }

            // All thousand numbered names are taken, so a GUID suffix makes the folder name unique
            // instead.
            if(!isValidPath)
            {
                itemFileName = projectInfos.Name + "_Job_" + Guid.NewGuid();
                _itemPath = Path.Combine(CalnelixPaths.GetFolder(CalnelixFolders.Items), itemFileName);
            }

            _item = new Item(Repository.RepositoryType.FOLDER, _itemPath);
            // The item is saved before its infos config is requested and filled in.
            _item.Save(null);
            var itemInfos = _item.GetConfigFor<ItemInfos>(true);
            itemInfos.ID = Guid.NewGuid();
            itemInfos.ProjectID = projectInfos.ID;
            itemInfos.Name = itemFileName;
            itemInfos.IsFavorite = false;
            _item.SaveConfig<ItemInfos>();
        }

        private void UpdateJobCards()
        {
            // Reading the path through the project config also loads that config, which is saved
            // again at the end of this method.
            string path = _project.GetConfigFor<ModuleJobCardsConfigFile>(true).GetConfigFilePath();
            if (!File.Exists(path))
            {
                return;
            }

            var jobCardConfig = _item.GetConfigFor<JobCardsItemXML>(true);
            var conformitiesConfig = _item.GetConfigFor<ConformitiesItemXML>(true);
            var commentsConfig = _item.GetConfigFor<CommentsItemXML>(true);

            // The job card and conformity lists start empty, so the item holds only what is
            // converted from the old file.
            jobCardConfig.JobCards = new List<JobCardItemXML>();
            conformitiesConfig.Conformities = new ConformitiesData();

            List<ControlValue> controls = new List<ControlValue>();
            commentsConfig.Comments = new List<CommentXML>();

            XElement jobCardXml = XDocument.Load(path).Root.Element("jobCard");
            XElement jobCardsViews = null;
            List<XElement> jobCards = new List<XElement>();
            // Each level is read only when present and non-empty; a missing jobCard or views
            // element leaves jobCards empty and nothing is converted.
            if (jobCardXml != null && !jobCardXml.Elements().IsNullOrEmpty())
            {
                jobCardsViews = jobCardXml.Element("views");
            }
            if(jobCardsViews != null && !jobCardsViews.Elements().IsNullOrEmpty())
            {
                jobCards = jobCardsViews.Elements().ToList();
            }

            if (jobCardXml?.Attribute("lastIndexCardViewed") != null)
            {
                jobCardConfig.JobCardCurrentIndex = int.Parse(jobCardXml.Attribute("lastIndexCardViewed").Value);
            }

            if (jobCardXml?.Attribute("globalOcclusion") != null)
            {
                jobCardConfig.EnableGlobalTrackingOcclusion = bool.Parse(jobCardXml.Attribute("globalOcclusion")?.Value);
            }

            foreach (var jobcard in jobCards)
            {
                JobCardItemXML newJC = new JobCardItemXML(); 
                jobCardConfig.JobCards.Add(newJC);
                // The old id is kept as the job card ID so that snapshot links and comment
                // references point at the same card; a card without one gets a new ID.
                if (jobcard.Attribute("id") != null)
                {
                    newJC.ID = new Guid(jobcard.Attribute("id").Value.ToLower());
                }
                else
                {
                    newJC.ID = Guid.NewGuid();
                }

                if(jobcard.Attribute("IsOccluded") != null)
                {
                    newJC.EnableTrackingOcclusion = bool.Parse(jobcard.Attribute("IsOccluded").Value);
                }

                if (jobcard.Attribute("WorkingTime") != null)
                {
                    newJC.WorkingTime = uint.Parse(jobcard.Attribute("WorkingTime").Value);
                }

                //snapshots
                XElement snaps = jobcard.Element("snapshotsId"); ;
                List<XElement> snapshots = new List<XElement>();
                if (snaps != null && !snaps.Elements().IsNullOrEmpty())
                {
                    snapshots = snaps.Elements().ToList();
                }
                foreach (var snap in snapshots)
                {
                    // Dictionary.Add throws if the same snapshot ID appears twice, whether within
                    // one card or across cards.
                    _snapsJcDic.Add(new Guid(snap.Value),newJC.ID);
                }

                //conformities
                XElement actions = jobcard.Element("actions");
                List<XElement> actionList = new List<XElement>();
                if (actions != null && !actions.Elements().IsNullOrEmpty())
                {
                    actionList = actions.Elements().ToList();
                }
                // Every part of every action becomes one ControlValue holding the part ID, an
                // optional integer value and its constraint values.
                foreach (var action in actionList)
                {
                    XElement parts = action.Element("parts");
                    List<XElement> partList = new List<XElement>();
                    if (parts != null && !parts.Elements().IsNullOrEmpty())
                    {
                        partList = parts.Elements().ToList();
                    }
                    foreach (var part in partList)
                    {
                        ControlValue c = new ControlValue();
                        c.PartId = part.Attribute("ID").Value;
                        if(part.Attribute("Value") != null)
                        {
                            c.Value = Int32.Parse(part.Attribute("Value").Value);
                        }
                        c.ConstraintsValues = new List<ConstraintValue>();

                        XElement constraintsXML = part.Element("ConstraintValues");
                        List<XElement> constraints = new List<XElement>();
                        if (constraintsXML != null && !constraintsXML.Elements().IsNullOrEmpty())
                        {
                            constraints = constraintsXML.Elements().ToList();
                        }

                        foreach (var constraint in constraints)
                        {
                            ConstraintValue cv = null;
                            // The xsi:type attribute picks the constraint class; only
                            // "EnumConstraintValue" and "RangeConstraintValue" are recognised by
                            // the switch below.
                            string type = constraint.Attribute(_ns + "type").Value;
                            string id = constraint.Attribute("ConstraintId").Value;
                            string value = constraint.Attribute("Value").Value;
                            switch(type)
                            {
                                case "EnumConstraintValue":
                                    cv = new EnumConstraintValue(Int32.Parse(id), value);
                                    break;
                                case "RangeConstraintValue":
                                    // Range values are parsed with the invariant culture, so
                                    // "0.75" reads as three quarters whatever the machine's
                                    // culture.
                                    cv = new RangeConstraintValue(Int32.Parse(id),Double.Parse(value, CultureInfo.InvariantCulture));
                                    break;
                            }
                            c.ConstraintsValues.Add(cv);
                        }

                        controls.Add(c);
                    }
                }
                // The controls list is shared by all job cards and the array is rebuilt after each
                // card, so after the loop Controls holds the parts of every card in order; with no
                // job cards Controls is not set here.
                conformitiesConfig.Conformities.Controls = controls.ToArray();

                //comments
                XElement comments = jobcard.Element("comments");
                List<XElement> cmts = new List<XElement>();
                if (comments != null && !comments.Elements().IsNullOrEmpty())
                {
                    cmts = comments.Elements().ToList();
                }

                // Each old comment gets a new ID and a reference to its job card, and is added to
                // the item's single comment list.
                foreach (var cmt in cmts)
                {
                    CommentXML newCmt = new CommentXML();
                    newCmt.ID = Guid.NewGuid();
                    newCmt.Date = DateTime.Parse(cmt.Attribute("date").Value);
                    newCmt.Content = cmt.Attribute("comment").Value;
                    newCmt.Reference = new JobCardReference() { ID = newJC.ID.ToString() };
                    commentsConfig.Comments.Add(newCmt);
                }
            }

            // The three item configs are saved even when no job cards were found, which writes
            // them with empty lists.
            _item.SaveConfig<JobCardsItemXML>();
            _item.SaveConfig<ConformitiesItemXML>();
            _item.SaveConfig<CommentsItemXML>();
            _project.SaveConfig<ModuleJobCardsConfigFile>();
        }

        private void UpdatePoses()
        {
            var jcConfig = _project.GetConfigFor<ModuleJobCardsConfigFile>(true);
            var moduleDir = jcConfig.GetModuleDirectory(null);
            // Poses are read from a poses.xml file in the job card module folder; without it the
            // method returns before touching the poses config.
            string path = Path.Combine(moduleDir, "poses.xml");
            if (!File.Exists(path))
            {
                return;
            }

            var posesConfig = _project.GetConfigFor<PosesXML>(true);
            // Converted poses replace any existing list in the project's poses config.
            posesConfig.Poses = new List<PoseXML>();

            XElement posesXml = XDocument.Load(path).Root;

            XElement posesGroup = posesXml.Element("PosesGroup");
            List<XElement> posesGroups = new List<XElement>();
            if (posesGroup != null && !posesGroup.Elements().IsNullOrEmpty())
            {
                posesGroups = posesGroup.Elements().ToList();
            }

            // Tolerances and the add-pose flag are required elements here; a missing one throws
            // when its Value is read.
            posesConfig.DegreesTolerance = float.Parse(posesXml.Element("degresTolerance").Value, CultureInfo.InvariantCulture);
            posesConfig.DistanceTolerance = float.Parse(posesXml.Element("distanceTolerance").Value, CultureInfo.InvariantCulture);
            posesConfig.EnableAddPose = bool.Parse(posesXml.Element("enableAddPose").Value);


            foreach (var poseGroup in posesGroups)
            {
                XElement posesXML = poseGroup.Element("Poses");
                List<XElement> poses = new List<XElement>();
                if (posesXML != null && !posesXML.Elements().IsNullOrEmpty())
                {
                    poses = posesXML.Elements().ToList();
                }

                // Each pose group carries one reference, part or job card, chosen by its xsi:type;
                // that reference object is then shared by all poses of the group.
                XElement refXml = poseGroup.Element("Reference");
                string type = refXml.Attribute(_ns + "type").Value;
                string id = refXml.Attribute("ID").Value;
                ItemReference r = null;
                switch (type)
                {
                    case "PartReference":
                        r = new PartReference();
                        break;
                    case "JobCardReference":
                        r = new JobCardReference();
                        break;
                }
                r.ID = id;

                foreach (var pose in poses)
                {
                    // Pose elements with no children are skipped; the others need Position and
                    // Rotation with all their attributes.
                    if (pose.HasElements)
                    {
                        PoseXML newPose = new PoseXML();

                        XElement posXML = pose.Element("Position");
                        XElement rotXML = pose.Element("Rotation");
                        // Position takes x, y, z and rotation takes x, y, z, w as a quaternion,
                        // all parsed with the invariant culture.
                        Vector3XML pos = new Vector3XML(float.Parse(posXML.Attribute("x").Value, CultureInfo.InvariantCulture), float.Parse(posXML.Attribute("y").Value, CultureInfo.InvariantCulture), float.Parse(posXML.Attribute("z").Value, CultureInfo.InvariantCulture));
                        QuaternionXML rot = new QuaternionXML(float.Parse(rotXML.Attribute("x").Value, CultureInfo.InvariantCulture), float.Parse(rotXML.Attribute("y").Value, CultureInfo.InvariantCulture), float.Parse(rotXML.Attribute("z").Value, CultureInfo.InvariantCulture), float.Parse(rotXML.Attribute("w").Value, CultureInfo.InvariantCulture));
                        newPose.Transform = new TransformXML(pos, rot);
                        newPose.ID = Guid.NewGuid();

                        newPose.Reference = r;
                        posesConfig.Poses.Add(newPose);
                    }
                }
            }

            _project.SaveConfig<PosesXML>();
        }


        private void UpdateSnapshots()
        {
            // The snapshot list is emptied and saved before the old file is checked, so the item
            // gets an empty snapshots config even when there is nothing to convert.
            var item = _item.GetConfigFor<SnapshotsItemXML>(true);
            item.Snapshots = new List<SnapshotXML>();
            _item.SaveConfig<SnapshotsItemXML>();

            string actualScreens = PathExtensions.CombinePaths(_item.DirectoryProjectPath, item.GetRelativeModulePath(), "Screenshots");
            string actualVid = PathExtensions.CombinePaths(_item.DirectoryProjectPath, item.GetRelativeModulePath(), "VideoTexture");
            
            // The first tracking object's ID is given to every converted snapshot; this needs a
            // tracking config with at least one object.
            Guid trackingId = _project.GetConfigFor<ModuleTrackingConfigFile>(true).Tracking.Objects[0].Id;

            var snapshotsConfig = _project.GetConfigFor<ModuleSnapshotsConfigFile>(true);
            string path = snapshotsConfig.GetConfigFilePath();
            string moduleDir = snapshotsConfig.GetModuleDirectory(null);
            if (!File.Exists(path))
            {
                return;
            }
            XElement xml = XDocument.Load(path).Root.Element("snapshots");

            List<XElement> snapshots = new List<XElement>();
            if (xml != null && !xml.Elements().IsNullOrEmpty())
            {
                snapshots = xml.Elements().ToList();
            }

            foreach (var snapshot in snapshots)
            {
                SnapshotXML snap = new SnapshotXML();
                // An old snapshotType of "SNAPSHOT_3D" makes a Snapshot3DXML; any other value
                // keeps the plain snapshot.
                if(snapshot.Element("snapshotType").Value == "SNAPSHOT_3D")
                {
                    snap = new Snapshot3DXML();
                }

                item.Snapshots.Add(snap);
                // The old id attribute is kept as the snapshot ID, which is the key that
                // UpdateJobCards stored in _snapsJcDic.
                snap.ID = new Guid(snapshot.Attribute("id").Value);
                snap.TrackingID = trackingId;
                ItemReference reference = null;
                // Snapshots not listed under any job card keep a null reference.
                if(_snapsJcDic.ContainsKey(snap.ID))
                {
                    reference = new JobCardReference() { ID = _snapsJcDic[snap.ID].ToString()};
                }
                snap.Reference = reference;

                XElement Ttm = snapshot.Element("xTransform");
                XElement posXML = Ttm.Element("position");
                XElement rotXML = Ttm.Element("rotation");
                Vector3XML pos = new Vector3XML(float.Parse(posXML.Attribute("x").Value, CultureInfo.InvariantCulture), float.Parse(posXML.Attribute("y").Value, CultureInfo.InvariantCulture), float.Parse(posXML.Attribute("z").Value, CultureInfo.InvariantCulture));
                QuaternionXML rot = new QuaternionXML(float.Parse(rotXML.Attribute("x").Value, CultureInfo.InvariantCulture), float.Parse(rotXML.Attribute("y").Value, CultureInfo.InvariantCulture), float.Parse(rotXML.Attribute("z").Value, CultureInfo.InvariantCulture), float.Parse(rotXML.Attribute("w").Value, CultureInfo.InvariantCulture));
                snap.Transform = new TransformXML(pos, rot);

                // Texture paths
                string texturePath = snapshot.Element("texture2D").Element("Path").Attribute("path").Value;
                // Only the file name after the last backslash is kept; for example "a\b\shot1.png"
                // becomes "shot1.png", and a path without backslashes stays whole.
                string[] splittedPath = texturePath.Split('\\');
                texturePath = splittedPath[splittedPath.Length - 1];

                string texturePathVT = snapshot.Element("videoTexture2D").Element("Path").Attribute("path").Value;
                string[] splittedPathVT = texturePathVT.Split('\\');
                texturePathVT = splittedPathVT[splittedPathVT.Length - 1];

                // The saved paths are relative to the item's snapshot module folder, matching the
                // folders the old directories are moved to below.
                snap.ScreenshotPathWith3D = Path.Combine("Screenshots", texturePath);
                snap.ScreenshotPathWithout3D = Path.Combine("Screenshots", texturePathVT);

                string dateString = snapshot.Element("texture2D").Element("date").Value;
                snap.Date = DateTime.Parse(dateString);

                // Only 3D snapshots carry a video texture file, which gets the same file-name
                // trimming and a path under "VideoTexture".
                if (snap is Snapshot3DXML)
                {
                    string videoTextureFilePath = snapshot.Element("videoTextureFilePath").Attribute("path").Value;
                    string[] split = videoTextureFilePath.Split('\\');
                    videoTextureFilePath = split[split.Length - 1];
                    ((Snapshot3DXML)snap).VideoTextureFilePath = Path.Combine("VideoTexture", videoTextureFilePath);
                }
            }
            // The old folders are looked up in the project's snapshot module directory and moved
            // into the item's snapshot module folder.
            string oldScreens = Path.Combine(moduleDir, "screenshots");
            string oldVid = Path.Combine(moduleDir, "VideoTexture");

            if (Directory.Exists(oldScreens))
            {
                // A failed move is ignored, so the old folder stays where it was and the upgrade
                // carries on.
                try
                {
                    Directory.Move(oldScreens+"\\", actualScreens + "\\");
                }
                catch(Exception) { }
            }

            if (Directory.Exists(oldVid))
            {
                try
                {
                    Directory.Move(oldVid + "\\", actualVid + "\\");
                }
                catch (Exception) { }
            }

            // Saved again because the list was filled after the first, empty save above.
            _item.SaveConfig<SnapshotsItemXML>();
            _project.SaveConfig<ModuleSnapshotsConfigFile>();
        }

        private void UpdateReporting()
        {
            var reportConfig = _project.GetConfigFor<ModuleReportingConfigFile>(true);
            string path = reportConfig.GetConfigFilePath();

            if (!File.Exists(path))
            {
                return;
            }

            var commentsConfig = _item.GetConfigFor<CommentsItemXML>(true);
            var markersConfig = _item.GetConfigFor<MarkersItemXML>(true);
            var miscConfig = _item.GetConfigFor<MiscContentItemXML>(true);

            // Comments already added by UpdateJobCards are kept and the reporting comments are
            // appended; a new list is made only when there are none.
            if (commentsConfig.Comments.IsNullOrEmpty())
            {
                commentsConfig.Comments = new List<CommentXML>();
            }

            // Markers always start from an empty list.
            markersConfig.Markers = new List<MarkerXML>();

            XElement xml = XDocument.Load(path).Root;

            
            // Non-empty ProjectData text is carried over as the item's scan data.
            XElement genComments = xml.CheckIfNull("ProjectData","");
            if (genComments != null && genComments.Value != "")
            {
                miscConfig.ScanData = genComments.Value;
            }

            // comments
            XElement comments = xml.Element("GeneralComments");
            List<XElement> cmts = new List<XElement>();
            if (comments != null && !comments.Elements().IsNullOrEmpty())
            {
                cmts = comments.Elements().ToList();
            }

            // General comments get no reference, which sets them apart from the job card and
            // snapshot comments.
            foreach (var cmt in cmts)
            {
                CommentXML newCmt = new CommentXML();
                newCmt.ID = Guid.NewGuid();
                newCmt.Date = DateTime.Parse(cmt.Attribute("date").Value);
                newCmt.Content = cmt.Attribute("comment").Value;
                commentsConfig.Comments.Add(newCmt);
            }

            // Marker and SnapshotComments
            IEnumerable<XElement> contents = xml.Elements("Content");
            if (contents != null)
            {
                foreach (var content in contents)
                {
                    string refSnap = content.Attribute("ID").Value;
                    IEnumerable<XElement> markers = content.Elements("Marker");
                    IEnumerable<XElement> comts = content.Elements("Comment");

                    // -- MARKERS --
                    if (markers != null)
                    {
                        foreach (var marker in markers)
                        {
                            MarkerXML Mx = new MarkerXML();
                            Mx.ID = Guid.NewGuid();
                            // The shape text must match a MarkerShape name exactly, or Enum.Parse
                            // throws.
                            Mx.Shape = (MarkerShape)Enum.Parse(typeof(MarkerShape), marker.Attribute("Shape").Value);
                            Mx.Size = float.Parse(marker.Attribute("Size").Value, CultureInfo.InvariantCulture);
                            XElement pos = marker.Element("Position");
                            Vector2XML v2 = new Vector2XML(float.Parse(pos.Attribute("x").Value, CultureInfo.InvariantCulture), float.Parse(pos.Attribute("y").Value, CultureInfo.InvariantCulture));
                            
                            string colorString = marker.Attribute("HexaColor").Value;

                            // The marker is tied to a point on the snapshot given by the old 2D
                            // Position.
                            Mx.Reference = new SnapshotPositionReference() { ID = refSnap, Position = v2 };
                            Mx.Color = HexToColor(colorString);

                            markersConfig.Markers.Add(Mx);
                        }
                    }

                    // -- SnapshotsComments --
                    if (comts != null)
                    {
                        foreach (var comment in comts)
                        {
                            // The position sits on the outer element, while the date and text come
                            // from its nested Comment child.
                            XElement pos = comment.Element("Position");
                            Vector2XML v2 = new Vector2XML(float.Parse(pos.Attribute("x").Value, CultureInfo.InvariantCulture), float.Parse(pos.Attribute("y").Value, CultureInfo.InvariantCulture));
                            XElement cmt = comment.Element("Comment");
                            CommentXML c = new CommentXML();
                            c.ID = Guid.NewGuid();
                            c.Date = DateTime.Parse(cmt.Attribute("date").Value);
                            c.Content = cmt.Attribute("comment").Value;
                            c.Reference = new SnapshotPositionReference() { ID = refSnap, Position = v2 };
                            commentsConfig.Comments.Add(c);
                        }
                    }
                }
            }

            // Only item configs are saved; the old reporting file is left as it was.
            _item.SaveConfig<CommentsItemXML>();
            _item.SaveConfig<MiscContentItemXML>();
            _item.SaveConfig<MarkersItemXML>();
        }


        private void UpdateTrackingStates()
        {
            // Any failure while renaming the log is ignored so the upgrade is not stopped by it.
            try
            {
                string tsPath = _project.GetConfigFor<ModuleTrackingConfigFile>(true).GetModuleDirectory("TrackingStatesTrackerLog.txt");
                if (File.Exists(tsPath))
                {
                    // The log is copied to a .bak file and then deleted; File.Copy does not
                    // overwrite, so if the .bak already exists it throws, the catch swallows it
                    // and the original log stays.
                    File.Copy(tsPath, Path.Combine(Path.GetDirectoryName(tsPath),"TrackingStatesTrackerLog.txt.bak"));
                    File.Delete(tsPath);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Turns a hex colour string into channel values between 0 and 1.
        /// </summary>
        private ColorUI HexToColor(string hex)
        {
            // A leading or embedded '#' is removed, so "#FF8000FF" and "FF8000FF" are read the
            // same way.
            if (hex.IndexOf('#') != -1)
                hex = hex.Replace("#", "");

            // These values are kept when the string is not exactly eight digits, giving black with
            // alpha 1/255, about 0.004.
            int r = 0, g = 0, b = 0, a = 1;

            // Eight digits are read as RRGGBBAA; for example "FF8000FF" gives 255, 128, 0 and 255.
            if (hex.Length == 8)
            {
                r = int.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                g = int.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                b = int.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                a = int.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }

            // Each channel is divided by 255, so the example above becomes R 1, G about 0.502, B 0
            // and A 1.
            return new ColorUI() { R = r / 255.0f, G = g / 255.0f, B = b / 255.0f, A = a / 255.0f};
        }
    }
}
