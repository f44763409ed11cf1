/*
 * Builds job cards in a project's job-card configuration from CAD files. The path-based Add
 * methods copy each source file into the CAD-import module directory and register an import
 * element in the CAD configuration. They then append a loading action that points back at that
 * copy, and Save writes both configurations. The constructor takes both configuration files from
 * the Project and creates any missing lists, so later calls can append without null checks.
 * GetJobCardMeshes exports a single-action DIF job card as world-space OBJ files plus one combined
 * STL, and SetJobCardMeshes reads edited OBJ files named by mesh GUID back into that DIF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Configurations.Data.Actions;
using Calnelix.SDK.Projects.Configurations.Data.CADImport;
using Calnelix.SDK.Projects;
using Calnelix.Serialization.Core;
using Calnelix.SDK.Mesh;
using Calnelix.Serialization;
using Calnelix.Serialization.Tools;
using Calnelix.SDK.Mesh.OBJFORMAT;
using Calnelix.SDK.Maths;
using Calnelix.SDK.CSharp;
using Calnelix.SDK.Projects.Tools.Extensions;
using Calnelix.SDK.Projects.Configurations.Data.Controls;

/*
 * WARNING : this class is not thread safe : it doesn't need to be, and it could harm the generated XML. 
 */
namespace Calnelix.SDK.Projects.Importers
{
    /// <summary>
    /// Holds references to the two configuration objects for its whole lifetime and changes them in
    /// memory. A change reaches disk only when a public Add method calls Save.
    /// </summary>
    public class JobCardGenerator : IDisposable
    {
        /// <summary>
        /// Read only in the constructor, to obtain the two configuration files.
        /// </summary>
        private Project _project;
        // Configuration files we work on
        private ModuleCADImportConfigFile _cadConfig;
        /// <summary>
        /// Receives every new job card. The same object is passed to PartGenerator, so control
        /// classes it creates are saved together with the cards.
        /// </summary>
        private ModuleJobCardsConfigFile _jobCardsConfig;
        private PartGenerator _partGenerator;

        public ModuleJobCardsConfigFile GetModuleJobCardsConfigFile()

        {
            return _jobCardsConfig;
        }
        public string GetJobCardsDirectory()
        {
            // Passing null is used here as the bare module directory; GetCADImportElementBase
            // combines the same call with a file name.
            return _jobCardsConfig.GetModuleDirectory(null);
        }
        public string GetJobCardsRelativeDirectory()
        {
            return _jobCardsConfig.GetRelativeModulePath();
        }



        public string GetCADsDirectory()
        {
            return _cadConfig.GetModuleDirectory(null);
        }

        // we need a Project in order to know the directories
        public JobCardGenerator(Project proj)
        {

            _project = proj;          
            _cadConfig = _project.GetConfigFor<ModuleCADImportConfigFile>(true);
            _jobCardsConfig = _project.GetConfigFor<ModuleJobCardsConfigFile>(true);

            // A configuration loaded from disk can have these members unset. Creating them here
            // lets every Add path call Add on the lists directly.
            if (_cadConfig.CADModelList == null)
                _cadConfig.CADModelList = new List<CADImportElementBase>();

            if (_jobCardsConfig.JobCardConfig == null)
                _jobCardsConfig.JobCardConfig = new JobCardXML();

            if (_jobCardsConfig.JobCardConfig.JobCards == null)
                _jobCardsConfig.JobCardConfig.JobCards = new List<JobCardViewXML>();

            // Shares _jobCardsConfig, so control classes that CreatePartXML adds land in the same
            // file as the job cards.
            _partGenerator = new PartGenerator(_jobCardsConfig);
        }


        /// <summary>
        /// Adds control class Id 0 with values UNCHECKED (0), VALID (1) and INVALID (2), which the
        /// default, valid and invalid Ids point at. Nothing is saved here; the class reaches disk
        /// on the next public call that runs Save.
        /// </summary>
        public void AddDefaultControlClass()
        {
            ControlClass controlClassOne = new ControlClass()
            {
                Id = 0,
                Name = "Default control class",
                DefaultValueId = 0,
                ValidValueId = 1,
                InvalidValueId = 2,

            };

            // Colour channels are floats from 0 to 1, so this value is opaque blue, VALID is
            // opaque green and INVALID is opaque red.
            controlClassOne.Values.Add(new ControlClassValue()
            {
                Name = "UNCHECKED",
                Id = 0,
                Color = new Calnelix.Serialization.Core.Color()
                {
                    R = 0.0f,
                    G = 0.0f,
                    B = 1.0f,
                    A = 1.0f
                }
            });
            controlClassOne.Values.Add(new ControlClassValue()
            {
                Name = "VALID",
                Id = 1,
                Color = new Calnelix.Serialization.Core.Color()
                {
                    R = 0.0f,
                    G = 1.0f,
                    B = 0.0f,
                    A = 1.0f
                }
            });
            controlClassOne.Values.Add(new ControlClassValue()
            {
                Name = "INVALID",
                Id = 2,
                Color = new Calnelix.Serialization.Core.Color()
                {
                    R = 1.0f,
                    G = 0.0f,
                    B = 0.0f,
                    A = 1.0f
                }
            });
            controlClassOne.ConstraintIds = null;
            // Once this class is in the list, CreatePartXML with controlClassId 0 finds it and
            // does not build its own "Standard Controls" class for Id 0.
            _jobCardsConfig.ControlsDefinition.ControlsClass.Add(controlClassOne);

        }

        /// <summary>
        /// Both files are written because the path-based Add methods change the CAD model list and
        /// the job-card list in the same call.
        /// </summary>
        private void Save()
        {
            _jobCardsConfig.Save();
            _cadConfig.Save();
        }

        /// <summary>
        /// Calls nothing on the CAD configuration; EraseComplete below erases both.
        /// </summary>
        public void EraseItems()
        {

            _jobCardsConfig.EraseData();
        }

        public void EraseComplete()
        {
            _cadConfig.Erase();
            _jobCardsConfig.Erase();
        }

        /// <summary>
        /// Unlike AddJobCard, this copies no file and registers no CAD import element. Each name
        /// must already refer to a file in the CAD import directory, because GetAction keeps only
        /// the file-name part.
        /// </summary>
        public JobCardViewXML AddJobCardWithCADImport(List<string> cadFileNames,
            Guid trackingGuid,
            bool isOccluded = false,
            string name = "",
            string description = "",
            string infoAbsolutePath = null,
            string previewAbsolutePath = null)
        {

            JobCardViewXML jobCardView = CreateJobCardView(name,
                trackingGuid,
                isOccluded,
                description,
                infoAbsolutePath,
                previewAbsolutePath);

            AddActions(cadFileNames, jobCardView);

            Save();

            return jobCardView;
        }


        /// <summary>
        /// Appends one action to an existing card. It gets one part per conformity ID, with the ID
        /// used as both ID and Name. CheckJobCardView first supplies an action list if the card has
        /// none.
        /// </summary>
        public void AddActionConformityCheckWithCADImportToJobCard(JobCardViewXML targetJobCard, string cadFileName, List<string> conformityIDs)
        {
            CheckJobCardView(targetJobCard);
            AddActionWithConformity(cadFileName, conformityIDs, targetJobCard);

            Save();
        }

        /// <summary>
        /// Imports each path like AddJobCard. conformityIds is keyed by the exact path strings
        /// given in absolutePaths, and a path whose lookup yields null gets an action without
        /// parts.
        /// </summary>
        public JobCardViewXML AddJobCardWithConformity(List<string> absolutePaths,
            Dictionary<string, List<string>> conformityIds,
            Dictionary<string, string> ccIdToccDisplayName,
            Guid trackingGuid,
            bool isOccluded = false,
            string name = "",
            string description = "",
            string infoAbsolutePath = null,
            string previewAbsolutePath = null
            )
        {
            JobCardViewXML jobCardView = CreateJobCardView(name,
                trackingGuid,
                isOccluded,
                description,
                infoAbsolutePath,
                previewAbsolutePath);

            AddCADAndActionsWithConformity(absolutePaths, jobCardView, conformityIds, ccIdToccDisplayName);

            Save();

            return jobCardView;
        }


        /// <summary>
        /// Same as AddJobCardWithConformity, except that parts are built by PartGenerator and all
        /// carry ConformityId as their control class Id. A class with that Id is created in the
        /// configuration if none exists.
        /// </summary>
        public JobCardViewXML AddJobCardWithUniqueConformityID(List<string> absolutePaths,
            Dictionary<string, List<string>> conformityIds,
            Dictionary<string, string> ccIdToccDisplayName,
            Guid trackingGuid,
            bool isOccluded = false,
            string name = "",
            string description = "",
            string infoAbsolutePath = null,
            string previewAbsolutePath = null,
            int ConformityId=0
            )
        {
            JobCardViewXML jobCardView = CreateJobCardView(name,
                trackingGuid,
                isOccluded,
                description,
                infoAbsolutePath,
                previewAbsolutePath);

            // An empty display-name map is treated like a missing one, so part names fall back to
            // the conformity IDs.
            AddCADAndActionsWithUniqueConformityID(absolutePaths, jobCardView, conformityIds, ccIdToccDisplayName, ConformityId);

            Save();

            return jobCardView;
        }

        /// <summary>
        /// Adds actions for files already in the CAD import directory to an existing card, without
        /// copying anything.
        /// </summary>
        public void AddToJobCardWithCADImport(JobCardViewXML targetJobCard,
            List<string> cadFileNames)
        {
            CheckJobCardView(targetJobCard);

            AddActions(cadFileNames, targetJobCard);

            Save();

        }

        /// <summary>
        /// General path: copies and registers each file, then adds a loading action for every file
        /// whose extension is .stl, .dif, .unity3d or .obj. Files with other extensions are
        /// skipped.
        /// </summary>
        public JobCardViewXML AddJobCard(List<string> absolutePaths,
            Guid trackingGuid,
            bool isOccluded = false,
            string name = "",
            string description = "",
            string infoAbsolutePath = null,
            string previewAbsolutePath = null)
        {

            JobCardViewXML jobCardView = CreateJobCardView(name,
                trackingGuid,
                isOccluded,
                description,
                infoAbsolutePath,
                previewAbsolutePath);


            AddCADAndActions(absolutePaths, jobCardView);

            Save();

            return jobCardView;
        }

        /// <summary>
        /// Registers a CAD file without touching any job card. It returns null for an unsupported
        /// extension, although GetCADImportElementBase has already copied the file by then.
        /// </summary>
        public CADImportElementBase AddCADImport(string absolutePath)
        {
            // When the file name already exists in the CAD directory, this returns the element
            // already in the list. The Contains check then stops a second entry from being added.
            CADImportElementBase element = GetCADImportElementBase(absolutePath);
            // add the cad in the config file
            if (element != null && !_cadConfig.CADModelList.Contains(element))
                _cadConfig.CADModelList.Add(element);
            Save();
            return element;
        }

        /// <summary>
        /// Same import as AddJobCard, applied to an existing card.
        /// </summary>
        public void AddToJobCard(JobCardViewXML targetJobCard,
            List<string> absolutePaths)
        {
            CheckJobCardView(targetJobCard);

            AddCADAndActions(absolutePaths, targetJobCard);

            Save();

        }

        // private methos 

        private JobCardViewXML CreateJobCardView(string name,
            Guid trackingGuid,
            bool isOccluded,
            string description,
            string infoAbsolutePath,
            string previewAbsolutePath)
        {

            // The card is added to the configuration before any action is attached. The caller
            // then fills jobCardView.Actions on the instance that is already listed.
            JobCardViewXML jobCardView = new JobCardViewXML();

            jobCardView.Title = name;
            // The tracking GUID is stored wrapped in an IdAttribute.
            jobCardView.Tracking = new IdAttribute<Guid>() { Id = trackingGuid };

            jobCardView.Description = description;

            jobCardView.Actions = new List<ActionBaseXML>();

            // The info and preview files are copied into the job-card module directory before the
            // card is listed.
            AddInfoAndPreview(jobCardView, infoAbsolutePath, previewAbsolutePath);

            _jobCardsConfig.JobCardConfig.JobCards.Add(jobCardView);
            return jobCardView;
        }

        /// <summary>
        /// Job cards read from disk may carry a null action list, and every later Actions.Add
        /// relies on it existing.
        /// </summary>
        private void CheckJobCardView(JobCardViewXML targetJobCard)
        {
            if (targetJobCard.Actions == null)
                targetJobCard.Actions = new List<ActionBaseXML>();
        }

        /// <summary>
        /// Adds whatever GetAction returns for each name. Only the extension and file name are
        /// read.
        /// </summary>
        private void AddActions(List<string> cadFileNames,
            JobCardViewXML jobCardView)
        {
            foreach (string fileName in cadFileNames)
            {
                jobCardView.Actions.Add(GetAction(fileName));
            }
        }


        private void AddActionWithConformity(string cadFileName,
            List<string> conformityIds,
            JobCardViewXML jobCardView)
        {
            ActionBaseXML action = GetAction(cadFileName);

            // Each conformity ID becomes a part whose ID and Name are both that ID.
            action.Parts = conformityIds.Select(id => new PartXML
            {
                ID = id,
                Name = id
            }).ToList();
            jobCardView.Actions.Add(action);

        }


        /// <summary>
        /// A path with an unsupported extension yields a null element and is skipped completely: no
        /// CAD entry and no action.
        /// </summary>
        private void AddCADAndActions(List<string> absolutePaths,
            JobCardViewXML jobCardView)
        {
            foreach (string path in absolutePaths)
            {
                CADImportElementBase elem = GetCADImportElementBase(path);

                if (elem != null)
                {
                    if (!_cadConfig.CADModelList.Contains(elem))
                        _cadConfig.CADModelList.Add(elem);
                    ActionBaseXML action = GetAction(path);
                    if (action != null)
                        jobCardView.Actions.Add(action);
                }
            }
        }

        /// <summary>
        /// Finds cards whose title matches jobCardName, ignoring case and spaces. For each mesh of
        /// a single-action DIF card it writes &lt;meshGuid&gt;.obj in world space, then all.stl
        /// with every mesh combined. It returns false when no card matches, no mesh is found, a
        /// card has several actions, the format is not DIF, or a transform lookup fails.
        /// </summary>
        public bool GetJobCardMeshes(string jobCardName,
            string targetDirectoryPath)
        {
            bool found = false;
            List<MeshIndexedTriangles> worldMeshes = new List<MeshIndexedTriangles>();
            char[] TrimChars = { '\n', '\r', '\t', ' ' };
            foreach (JobCardViewXML jobCardView in _jobCardsConfig.JobCardConfig.JobCards)
            {
                // Normalising inside the loop is idempotent. For example, "Engine Cover" becomes
                // "enginecover" on the first pass and stays unchanged after that.
                jobCardName = jobCardName.ToLower();
                jobCardName = jobCardName.Replace(" ", "");
                string title = "";
                if(jobCardView.Title != null)
                {
                    title = jobCardView.Title;

                    title = title.ToLower();
                    title = title.Replace(" ", "");
                }
                
                // Only the title is trimmed of line breaks, tabs and spaces. A title stored as
                // "Engine Cover\n" still matches "engine cover".
                title = title.Trim(TrimChars);

                if (title != jobCardName)
                    continue;
                // The loop does not stop at the first match, so several cards with the same
                // normalised title all add their meshes to worldMeshes.
                found = true;
                // Only one action per card is supported. A card with zero actions falls through
                // and ends in "No mesh found".
                if (jobCardView.Actions.Count > 1)
                    return false;
                foreach (ActionBaseXML action in jobCardView.Actions)
                {
                    string path = action.CADPath.getAbsolutePath(_jobCardsConfig);
                    string ext = System.IO.Path.GetExtension(path).ToLower();

                    switch (ext)
                    {
                        case ".dif":
                            Scene scene = DifSerializer.Deserialize<Scene>(path);
                            // Maps each mesh GUID to a list of GUIDs, which
                            // GetGlobalTransformation uses to find the mesh's node and its
                            // accumulated transform. The indexer throws if a mesh GUID has no
                            // entry.
                            Dictionary<Guid, List<Guid>> meshGUIDToPathDictionary = scene.GetGuidToGuidPathDictionnary();

                            Node meshNode;
                            TransformationQuaternionScale globalTrf;
                            foreach (KeyValuePair<Guid, ObjectModel> kvp in scene.MeshesRepository)
                            {
                                Guid meshID = kvp.Key;
                                ObjectModel tmpMesh = kvp.Value;

                                // One failed lookup returns false, but OBJ files written for
                                // earlier meshes stay in the target directory.
                                if (!scene.GetGlobalTransformation(meshGUIDToPathDictionary[meshID], out meshNode, out globalTrf))
                                    return false;

                                List<Guid> meshesGuids;
                                MeshIndexedTriangles worldMesh = scene.ApplyTransformation(meshNode, globalTrf, out meshesGuids);
                                worldMeshes.Add(worldMesh);

                                // Naming the file by mesh GUID lets SetJobCardMeshes turn the file
                                // name back into the GUID with new Guid(...). FileMode.Create
                                // overwrites an existing file.
                                string savePath = Path.Combine(targetDirectoryPath, meshID.ToString() + ".obj");
                                using (var fs = File.Open(savePath, FileMode.Create))
                                {
                                    worldMesh.WriteOBJ(fs);
                                    fs.Close();
                                }
                            }
                            break;

                        // These formats return false at once. Any other extension matches no case,
                        // and the action is passed over.
                        case ".obj":
                        case ".stl":
                        case ".unity3d":
                            return false;

                    }

                }
            }
            if (!found)
            {
                System.Console.WriteLine("## ERROR: Cannot find jobcard " + jobCardName);
                return false;
            }

            if (worldMeshes.Count == 0)
            {
                System.Console.WriteLine("## ERROR: No mesh found in jobcard " + jobCardName);
                return false;
            }

            // Every collected world mesh goes into one file, all.stl, in the target directory,
            // overwriting any earlier export.
            string allPath = Path.Combine(targetDirectoryPath, "all.stl");
            using (Calnelix.SDK.Mesh.Mesh allMesh = new Calnelix.SDK.Mesh.Mesh())
            {
                allMesh.Load(worldMeshes, false, false);
                using (StlWriter stlw = new StlWriter())
                {
                    stlw.Write(allMesh, allPath, false);
                }
                return true;
            }
            
        }

        // This method returns a dictionary with the unique ID of all Jobcards (key) and their title (value)
        public Dictionary<string, string> GetJobCardsList()
        {
            // Keys are the card IDs as strings. Dictionary.Add throws ArgumentException if two
            // cards share an ID.
            Dictionary<string, string> JobCardUniqueIdToDisplayedTitle = new Dictionary<string, string>();
           
            foreach (JobCardViewXML jobCardView in _jobCardsConfig.JobCardConfig.JobCards)
            {
                JobCardUniqueIdToDisplayedTitle.Add(jobCardView.ID.ToString(), jobCardView.Title);
            }
            return JobCardUniqueIdToDisplayedTitle;
        }


        /// <summary>
        /// Reverses GetJobCardMeshes. Each &lt;guid&gt;.obj in the source directory replaces that
        /// mesh in the card's DIF, and the DIF file is rewritten. Unlike GetJobCardMeshes, the
        /// title is not trimmed of tabs or line breaks before the comparison.
        /// </summary>
        public bool SetJobCardMeshes(string jobCardName,
            string sourceDirectoryPath)
        {
            bool found = false;
            foreach (JobCardViewXML jobCardView in _jobCardsConfig.JobCardConfig.JobCards)
            {
                // Strip the jobcard name and title of their white space for the comparison
                // Ex: jobCardName = Engine cover, title = EngineCover
                jobCardName = jobCardName.ToLower();
                jobCardName = jobCardName.Replace(" ", "");
                string title = "";
                if(jobCardView.Title != null)
                {
                    title = jobCardView.Title;
                    title = title.ToLower();
                    title = title.Replace(" ", "");
                }

                if (title != jobCardName)
                    continue;

                found = true;
                
                // Same single-action rule as the export. A card with several actions returns false
                // before anything is changed.
                if (jobCardView.Actions.Count > 1)
                    return false;

                //Iterate over all actions to replace their meshes
                foreach (ActionBaseXML action in jobCardView.Actions)
                {
                    string path = action.CADPath.getAbsolutePath(_jobCardsConfig);
                    string ext = System.IO.Path.GetExtension(path).ToLower();

                    switch (ext)
                    {
                            //Only DIF is supported
                        case ".dif":
                            Scene scene = DifSerializer.Deserialize<Scene>(path);
                            Dictionary<Guid, List<Guid>> meshGUIDToPathDictionary = scene.GetGuidToGuidPathDictionnary();
                            // This continue applies to the action loop. The DIF is left unsaved,
                            // and the method still returns true because the card was found.
                            if (!Directory.Exists(sourceDirectoryPath))
                                continue;

                            string[] files = Directory.GetFiles(sourceDirectoryPath);
                            // Foreach .obj in sourceDirectoryPath, replace the corresponding meshes in the jobcard
                            foreach (string fname in files)
                            {
                                // The comparison is case-sensitive, so a file named <guid>.OBJ is
                                // ignored.
                                if (Path.GetExtension(fname) != ".obj")
                                    continue;
                                string removeExtension = Path.GetFileNameWithoutExtension(fname);
                                // Throws FormatException if any .obj file in the directory is not
                                // named by a GUID.
                                Guid targetMeshGuid = new Guid(removeExtension);
                                ObjectModel model;

                                if (scene.MeshesRepository.TryGetValue(targetMeshGuid, out model))
                                {
                                    //Compute reverse transform for imported mesh
                                    TransformationQuaternionScale globalTrf;
                                    Node matchingNode;
                                    // The indexer throws if the GUID has no path entry; the
                                    // boolean result of GetGlobalTransformation is not checked.
                                    scene.GetGlobalTransformation(meshGUIDToPathDictionary[targetMeshGuid], out matchingNode, out globalTrf);
                                    // The incoming mesh is in world space, as exported. Applying
                                    // the inverse brings it back to node-local coordinates, so the
                                    // scene applies the global transform only once. For example, a
                                    // node scaled by 2 gives an inverse scale of 0.5.
                                    TransformationQuaternionScale reversedTs = globalTrf.Inverse();
                                    // read mesh
                                    using (OBJReader reader = new OBJReader())
                                    {
                                        Calnelix.SDK.Mesh.Mesh newMesh = reader.Read(fname);
                                        //Apply reverse transfrom to mesh
                                        newMesh.ApplyTransformation(reversedTs.Position.ToVector3D(), reversedTs.Quaternion.ToQuaternion3D(), reversedTs.Scale.ToVector3D());
                                        // extract mesh and assign it to model
                                        MeshIndexedTriangles mit = newMesh.ToMeshIndexedTriangles();

                                        // All meshes of the object model are replaced by the
                                        // single imported mesh.
                                        model.Meshes.Clear();
                                        model.Meshes.Add(mit);
                                    }

                                }
                                else
                                    throw new Exception(String.Format("No object model with GUID {0} in jobcard {1}", targetMeshGuid, jobCardView.Title));

                            }
                            // Overwrites the DIF in the CAD import directory in place.
                            DifSerializer.Serialize(scene, path);
                            break;
                        case ".obj":
                        case ".stl":
                        case ".unity3d":
                            // Here these formats throw instead of returning false as
                            // GetJobCardMeshes does.
                            throw new Exception("Jobcard format not handled");
                    }

                }
            }
            if (!found)
            {                
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same import as AddCADAndActions, with parts attached from conformityIds. When a
        /// display-name map is given, every conformity ID of a path must be a key in it; otherwise
        /// the indexer throws KeyNotFoundException.
        /// </summary>
        private void AddCADAndActionsWithConformity(List<string> absolutePaths,
            JobCardViewXML jobCardView,
            Dictionary<string, List<string>> conformityIds,
            Dictionary<string, string> conformityIdToDisplayName = null)
        {
            foreach (string path in absolutePaths)
            {
                CADImportElementBase elem = GetCADImportElementBase(path);

                if (elem != null)
                {
                    if (!_cadConfig.CADModelList.Contains(elem))
                        _cadConfig.CADModelList.Add(elem);
                    ActionBaseXML action = GetAction(path);
                    if (action != null)
                    {
                        var conformityIdForAction = Tools.Extensions.ListExtensions.GetValueOrDefault(conformityIds, path);
                        if (conformityIdForAction != null)
                        {
                            if(conformityIdToDisplayName != null)
                            action.Parts = conformityIdForAction.Select(id => new PartXML
                                {     
                                    ID = id,      
                                    Name = conformityIdToDisplayName[id]
                                  
                                }).ToList();

                            else
                                action.Parts = conformityIdForAction.Select(id => new PartXML
                                {
                                    ID = id,
                                    Name = id
                                }).ToList();
                        }

                        jobCardView.Actions.Add(action);
                    }
                }
            }
        }

        /// <summary>
        /// Parts come from PartGenerator, so each one references control class ConformityId, and
        /// the first part creates that class if the configuration lacks it. Display names are used
        /// only when the map has at least one entry.
        /// </summary>
        private void AddCADAndActionsWithUniqueConformityID(List<string> absolutePaths,
            JobCardViewXML jobCardView,                     
            Dictionary<string, List<string>> conformityIds,
            Dictionary<string, string> conformityIdToDisplayName = null,
            int ConformityId=0)
        {
            foreach (string path in absolutePaths)
            {
                CADImportElementBase elem = GetCADImportElementBase(path);

                if (elem != null)
                {
                    if (!_cadConfig.CADModelList.Contains(elem))
                        _cadConfig.CADModelList.Add(elem);
                    ActionBaseXML action = GetAction(path);
                    if (action != null)
                    {
                        var conformityIdForAction = Tools.Extensions.ListExtensions.GetValueOrDefault(conformityIds, path);
                        if (conformityIdForAction != null)
                        {
                            if (conformityIdToDisplayName != null&& conformityIdToDisplayName.Count>0)
                            action.Parts = conformityIdForAction.Select(id => _partGenerator.CreatePartXML(
                                conformityIdToDisplayName[id], id, ConformityId)).ToList();

                            else
                                action.Parts = conformityIdForAction.Select(id => _partGenerator.CreatePartXML(
                                    id,id, ConformityId)).ToList();
                        }

                        jobCardView.Actions.Add(action);
                    }
                }
            }
        }

       

        /// <summary>
        /// Copies each given file into the job-card module directory and stores only its file name
        /// as a local path. If the name is already taken, a GUID is inserted before the extension;
        /// for example, "info.pdf" becomes "info_&lt;guid&gt;.pdf".
        /// </summary>
        private void AddInfoAndPreview(JobCardViewXML jobCardView, string infoAbsolutePath = null, string previewAbsolutePath = null)
        {
            if (infoAbsolutePath != null)
            {
                string destinationPath = _jobCardsConfig.GetModuleDirectory(Path.GetFileName(infoAbsolutePath));
                if (File.Exists(destinationPath))
                {
                    string ext = Path.GetExtension(destinationPath);
                    destinationPath = destinationPath.Replace(ext, "_" + Guid.NewGuid().ToString() + ext);
                }

                File.Copy(infoAbsolutePath, destinationPath);
                // The stored path holds only the destination file name and is resolved against the
                // job-card module.
                jobCardView.InfoFilePath = new CalnelixPath(CalnelixPath.Type.LOCAL_PATH, Path.GetFileName(destinationPath), _jobCardsConfig);
            }


            if (previewAbsolutePath != null)
            {
                string destinationPath = _jobCardsConfig.GetModuleDirectory(Path.GetFileName(previewAbsolutePath));
                if (File.Exists(destinationPath))
                {
                    string ext = Path.GetExtension(destinationPath);
                    destinationPath = destinationPath.Replace(ext, "_" + Guid.NewGuid().ToString() + ext);
                }

                File.Copy(previewAbsolutePath, destinationPath);
                jobCardView.PreviewFilePath = new CalnelixPath(CalnelixPath.Type.LOCAL_PATH, Path.GetFileName(destinationPath), _jobCardsConfig);
            }
        }

        /// <summary>
        /// If a file with the same name already sits in the CAD module directory, nothing is
        /// copied. It returns the listed element with that file name, null if none is listed, or
        /// throws if several are. So two different sources with the same file name resolve to the
        /// first import. Otherwise it copies the file and builds an element by extension, returning
        /// null for any other extension.
        /// </summary>
        private CADImportElementBase GetCADImportElementBase(string path)
        {
            // Lowercasing lets ".STL" and ".stl" select the same case.
            string ext = System.IO.Path.GetExtension(path).ToLower();
            string fileName = System.IO.Path.GetFileName(path);
            if (System.IO.File.Exists(Path.Combine(_cadConfig.GetModuleDirectory(null), fileName)))
                return _cadConfig.CADModelList.Where(cadf => { return cadf.CADPath.getFileName() == fileName; }).SingleOrDefault();

            System.IO.File.Copy(path, Path.Combine(_cadConfig.GetModuleDirectory(null), fileName));
            CADImportElementBase elem = null;
            CalnelixPath p = new CalnelixPath(CalnelixPath.Type.LOCAL_PATH, fileName, _cadConfig);
            switch (ext)
            {
                case ".stl":
                    elem = new CADImportStl(p);
                    break;
                case ".dif":
                    elem = new CADImportDIF(p);
                    break;
                case ".unity3d":
                    elem = new CADImportAssetBundle(p);
                    break;
                case ".obj":
                    elem = new CADImportObj(p);
                    break;

            }
            return elem;
        }

        private ActionBaseXML GetAction(string path)
        {
            string ext = System.IO.Path.GetExtension(path).ToLower();
            ActionBaseXML act = null;

            // The action path is relative to the job-card module and expects the CAD import
            // directory to be its sibling named CADImport. Only the source file's name is kept.
            CalnelixPath p = new CalnelixPath(CalnelixPath.Type.LOCAL_PATH, System.IO.Path.Combine("..\\CADImport\\", System.IO.Path.GetFileName(path)), _jobCardsConfig);

            // Any extension other than these four leaves act null.
            if (ext == ".dif")
                act = new ActionDIFLoadingXML { CADPath = p };
            else if (ext == ".unity3d")
                act = new ActionAssetBundleLoadingXML { CADPath = p };
            else if (ext == ".stl")
                act = new ActionStlLoadingXML { CADPath = p };
            else if (ext == ".obj")
                act = new ActionObjLoadingXML { CADPath = p };

            return act;
        }

        /// <summary>
        /// Nothing is held that needs releasing, so disposal does nothing.
        /// </summary>
        public void Dispose()
        {
            
        }

        
    }
}
