/*
 * Exercises the Calnelix project SDK on files written to a fresh folder: job cards with copied CAD
 * and info files, actions, parts and control classes; tracking models with edgelets, learnings and
 * marker files; marker output under a French culture; mesh conversion, cleanup, subdivision and
 * simplification; a failing MeshLab run; addons; display and projector settings; and video and CAE
 * media. Most tests build a project, act on it through its API, then check its config objects, the
 * files it wrote, or the project loaded back from disk. Cancellation is checked by cancelling a
 * CancelationOperation before the call, which must then throw CancelationOperationException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Calnelix.SDK.CalnelixProject;
using Calnelix.SDK.Maths;
using Calnelix.SDK.Projects;
using Calnelix.SDK.Projects.Addons;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Configurations.Data.Actions;
using Calnelix.SDK.Projects.Configurations.Data.CAE;
using Calnelix.SDK.Projects.External.MeshLab;
using Calnelix.SDK.Projects.Importers;
using Calnelix.SDK.Projects.Markers;
using Calnelix.SDK.Projects.Mesh;
using Calnelix.SDK.Projects.Tools;
using Calnelix.SDK.Projects.Tools.Extensions;
using Calnelix.SDK.Projects.Tools.io;
using Xunit;

namespace Tests.Calnelix
{
    public class ContentTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder from
        /// Host.NewDir and files from one test never meet another's.
        /// </summary>
        readonly string _dir = Host.NewDir();

        [Fact]
        public void JobCardsCopyTheirFilesAndCarryActionsPartsAndControlClasses()
        {
            var project = CalnelixProject.CreateCalnelixProject("Cards");
            var box = Host.WriteBoxObj(Path.Combine(_dir, "box.obj"));
            var holder = Host.WriteBoxesStl(Path.Combine(_dir, "holder.stl"), 1);
            var notes = Path.Combine(_dir, "notes.txt");
            File.WriteAllText(notes, "notes");
            var info = Path.Combine(_dir, "info.html");
            File.WriteAllText(info, "<p>info</p>");
            var tracking = Guid.NewGuid();

            // box.obj and holder.stl each become a loading action of their own type, while
            // notes.txt adds no action, so Mount has exactly two actions.
            var mount = project.AddJobCard(new List<string> { box, holder, notes }, tracking, "Mount", false, "Mount the box", info);
            Assert.Equal(new[] { typeof(ActionObjLoadingXML), typeof(ActionStlLoadingXML) }, mount.Actions.Select(a => a.GetType()));
            Assert.Equal(tracking, mount.Tracking.Id);
            // The STL action's CAD path resolves to a copy that exists on disk, and the info file
            // keeps its name info.html.
            Assert.True(File.Exists(mount.Actions[1].CADPath.getAbsolutePath()));
            Assert.Equal("info.html", mount.InfoFilePath.path);

            // The conformity card gets parts C1 and C2 for box, named through the ID-to-name
            // dictionary, each with control class 3.
            var check = project.AddJobCardWithUniqueConformityID(new List<string> { box }, new Dictionary<string, List<string>> { { box, new List<string> { "C1", "C2" } } },
                tracking, false, "Check", "", info, null, new Dictionary<string, string> { { "C1", "Bolt 1" }, { "C2", "Bolt 2" } }, 3);
            Assert.Equal(new[] { "C1:Bolt 1:3", "C2:Bolt 2:3" }, check.Actions.Single().Parts.Select(p => p.ID + ":" + p.Name + ":" + p.ControlClassId));
            // The same info.html, added a second time, is stored under a name starting with info_
            // rather than info.html.
            Assert.StartsWith("info_", check.InfoFilePath.path);
            // Control class 3 is linked to the check card, with UNCHECKED as its default value.
            Assert.Equal(new[] { 3 }, project.GetLinkedControlClasses(check).Select(c => c.Id));
            Assert.Equal("UNCHECKED", project.GetLinkedControlClasses(check).Single().DefaultValue.Name);
            // AddDefaultControlClass adds class 0, so the saved definitions read 3 then 0; then a
            // conformity action for holder with part C3 is added to Mount as its third action.
            project.AddDefaultControlClass();
            project.AddActionConformityCheckWithCADImportToJobCard(mount, holder, new List<string> { "C3" });
            // The card list is keyed by card ID strings, in the order the cards were added.
            Assert.Equal(new[] { mount.ID.ToString(), check.ID.ToString() }, project.GetJobCardsList().Keys);

            // Save writes a Cards folder under _dir, and the job cards config is then read back
            // from that folder.
            project.Save("Cards", _dir);
            var cards = CalnelixProject.LoadCalnelixProject(Path.Combine(_dir, "Cards")).GetModuleJobCardsConfigFile();
            Assert.Equal(new[] { "Mount", "Check" }, cards.JobCardConfig.JobCards.Select(c => c.Title));
            Assert.Equal(new[] { 3, 0 }, cards.ControlsDefinition.ControlsClass.Select(c => c.Id));
            // Actions[2] is the C3 conformity action added after box and holder, and the first
            // action's CAD copy still exists after saving.
            Assert.Equal("C3", cards.JobCardConfig.JobCards[0].Actions[2].Parts.Single().ID);
            Assert.True(File.Exists(cards.JobCardConfig.JobCards[0].Actions[0].CADPath.getAbsolutePath()));

            // Removing all cards also removes their CAD files, so the same file can be added again.
            project.RemoveAllJobCards();
            Assert.Empty(project.GetJobCardsList());
            // With the cards gone, box.obj is no longer in the CADs directory, and the same file
            // gives a new card with one action.
            Assert.False(File.Exists(Path.Combine(project.GetCADsDirectory(), "box.obj")));
            Assert.Single(project.AddJobCard(new List<string> { box }, tracking, "Again", false).Actions);
        }

        [Fact]
        public void TrackingModelsGetTheirMeshEdgeletsLearningsAndMarkers()
        {
            // The project lives in its own Track folder; AddTrackingObjectWithGuid returns true
            // once the model is added under the given id.
            var project = ProjectsManager.CreateProject("Track", Path.Combine(_dir, "Track"));
            var generator = new TrackingGenerator(project);
            var stl = Host.WriteBoxesStl(Path.Combine(_dir, "boxes.stl"), 2);
            var id = Guid.NewGuid();
            Assert.True(generator.AddTrackingObjectWithGuid(stl, "boxes", id));

            var config = project.GetConfigFor<ModuleTrackingConfigFile>();
            var model = config.Tracking.Objects.Single();
            // The model keeps a path relative to the module: the STL is copied under Resources.
            Assert.Equal(Path.Combine("Resources", "boxes.stl"), model.ObjectPath);
            var edgelets = File.ReadAllLines(config.GetModuleDirectory(model.EdgeletPath));
            // The edgelet file starts with a count line, 24, followed by one line per edgelet, so
            // it has 24 + 1 = 25 lines.
            Assert.Equal("24", edgelets[0]);
            Assert.Equal(25, edgelets.Length);

            var ebdl = Path.Combine(_dir, "l.ebdl");
            File.WriteAllText(ebdl, "learning");
            // The learning is registered as first for the model id and then selected, so
            // LearningPaths and LastUsedLearning both point at Resources/first.
            generator.AddNewLearning("first", new List<string> { ebdl }, id);
            generator.SetSelectedLearning("first", id);
            Assert.Equal(new[] { Path.Combine("Resources", "first") }, model.LearningPaths);
            Assert.Equal(Path.Combine("Resources", "first"), model.LastUsedLearning);

            // One marker with id 3 at (10,0,0), default rotation and size (2,2,2).
            var markers = new List<MarkerXML> { new MarkerXML(3, new Vector3D(10, 0, 0), new Quaternion3D(), new Vector3D(2, 2, 2)) };
            // Writing adds one marker definition whose ID becomes the model's Marker id; its file
            // has eight lines labelled CIBLE03 and the fifth line, index 4, holds the checked
            // coordinates.
            new CalnelixProject(project).WriteMarkersFiles(id, markers);
            var definition = config.Markers.MarkerDefinitions.Single();
            Assert.Equal(definition.ID, model.Marker.Id);
            var lines = File.ReadAllLines(config.GetModuleDirectory(definition.Path));
            Assert.Equal(8, lines.Count(l => l.StartsWith("Object ID : CIBLE03.")));
            Assert.Equal("-10.78 1.10 -0.78", lines[4]);
            // Writing again for the same model reuses its marker file.
            new CalnelixProject(project).WriteMarkersFiles(id, markers);
            Assert.Single(config.Markers.MarkerDefinitions);

            // Removing the object drops it from the config and deletes its copied STL and the
            // learning file Resources/first.ebdl.
            generator.RemoveTrackingObject(id);
            Assert.Empty(config.Tracking.Objects);
            Assert.False(File.Exists(config.GetModuleDirectory(model.ObjectPath)));
            Assert.False(File.Exists(config.GetModuleDirectory("Resources/first.ebdl")));

            var cancel = new CancelationOperation();
            cancel.Cancel();
            // The operation is cancelled before the call, so AddTrackingObject throws instead of
            // adding late.
            Assert.Throws<CancelationOperationException>(() => generator.AddTrackingObject(stl, "late", true, 100, cancel));
        }

        [Fact]
        public void MarkerFilesAreWrittenWithADotUnderAFrenchCulture()
        {
            var project = ProjectsManager.CreateProject("Cibles", Path.Combine(_dir, "Cibles"));
            var config = project.GetConfigFor<ModuleTrackingConfigFile>();
            Directory.CreateDirectory(config.GetModuleDirectory("Resources"));
            var markers = new List<MarkerXML> { new MarkerXML(3, new Vector3D(10, 0, 0), new Quaternion3D(), new Vector3D(2, 2, 2)) };
            // fr-FR uses a comma as decimal separator; the old culture is restored in finally so
            // the thread keeps its culture even if writing throws.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                // The writer is disposed at the end of the using block, before the marker file is
                // read.
                using (var writer = new WriteMarkersFiles(project))
                    writer.WriteAllMarkers(markers);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            var lines = File.ReadAllLines(config.GetModuleDirectory(config.Markers.MarkerDefinitions.Single().Path));
            // The same dotted line as in the tracking test is expected, so the written numbers do
            // not follow the thread's culture.
            Assert.Equal("-10.78 1.10 -0.78", lines[4]);
        }

        [Fact]
        public void MeshPreparationConvertsCleansSimplifiesAndSubdivides()
        {
            var stl = Host.WriteBoxesStl(Path.Combine(_dir, "box.stl"), 1);
            // ConvertToObj writes box.obj in _dir; its 36 vertex lines are one per triangle
            // corner, 12 triangles × 3.
            MeshPreparator.ConvertToObj(stl, _dir);
            var obj = Path.Combine(_dir, "box.obj");
            Assert.Equal(36, File.ReadLines(obj).Count(l => l.StartsWith("v ")));
            // CleanUp writes over its input, leaving the box's 8 corners and its 12 triangles.
            MeshPreparator.CleanUp(obj, obj);
            Assert.Equal(8, File.ReadLines(obj).Count(l => l.StartsWith("v ")));
            Assert.Equal(12, Host.CountFaces(obj));

            var fine = Path.Combine(_dir, "fine.obj");
            // Two passes, the second writing over its own input, turn 12 faces into 12 × 16 = 192.
            MeshPreparator.Subdivise(obj, fine);
            MeshPreparator.Subdivise(fine, fine);
            Assert.Equal(12 * 16, Host.CountFaces(fine));
            // Simplify aims at 50 faces; the result must hold between 1 and 50.
            MeshPreparator.Simplify(fine, 50);
            Assert.InRange(Host.CountFaces(fine), 1, 50);

            // A CATPart path that was never written makes ConvertToObj throw
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => MeshPreparator.ConvertToObj(Path.Combine(_dir, "part.CATPart"), _dir));
            var cancel = new CancelationOperation();
            cancel.Cancel();
            Assert.Throws<CancelationOperationException>(() => MeshPreparator.Simplify(obj, 10, null, cancel));
        }

        [Fact]
        public void MeshLabRunEndingWithAnErrorCodeIsReportedAsFailed()
        {
            var box = Host.WriteBoxObj(Path.Combine(_dir, "box.obj"));
            var script = Path.Combine(_dir, "script.mlx");
            // The script names a single filter; when MeshLab ends with an error code, Execute
            // returns false.
            File.WriteAllText(script, "<FilterScript><filter name=\"Unknown Filter\"/></FilterScript>");
            using (var executor = new MeshLabExecutor())
                Assert.False(executor.Execute(box, script, Path.Combine(_dir, "out.obj")));
        }

        [Fact]
        public void AddonsAreAddedOnceAndRemoved()
        {
            var project = CalnelixProject.CreateCalnelixProject("Addons");
            project.AddVideoRecording();
            project.AddPoseServer();
            project.AddReporting();
            project.AddCADViews();
            // AddonReporting is already present, so only AddonSnapshots is added and the list
            // holds five types, in order of addition.
            project.AddAddons(new List<Type> { typeof(AddonReporting), typeof(AddonSnapshots) });
            var addons = project.GetConfigFor<AddonConfigFile>();
            Assert.Equal(new[] { "AddonVideoRecording", "AddonPoseServer", "AddonReporting", "AddonCADViewInfo", "AddonSnapshots" }, addons.Addons.Select(a => a.Type));
            Assert.True(addons.HaveAddon<AddonSnapshots>());
            // A type that is not an addon makes AddAddons throw TypeLoadException.
            Assert.Throws<TypeLoadException>(() => project.AddAddons(new List<Type> { typeof(string) }));
            // After disabling PoseServer, HaveAddon is false, and the saved and reloaded project
            // counts 4 addons of the five.
            addons.EnableAddon<AddonPoseServer>(false);
            Assert.False(addons.HaveAddon<AddonPoseServer>());

            // The project settings can hide a visible addon, and only ForceDisplay shows a hidden one.
            var recording = new AddonVideoRecording();
            // A configuration with HideMenu true hides the recording addon's menu; for
            // AddonTracking, ForceDisplay true leaves HideMenu false.
            recording.ApplyConfiguration(new Addon { HideMenu = true });
            Assert.True(recording.HideMenu);
            var tracking = new AddonTracking();
            tracking.ApplyConfiguration(new Addon { ForceDisplay = true });
            Assert.False(tracking.HideMenu);

            project.Save("Addons", _dir);
            Assert.Equal(4, CalnelixProject.LoadCalnelixProject(Path.Combine(_dir, "Addons")).GetConfigFor<AddonConfigFile>().Addons.Count);
            // RemoveAddons empties the addon list.
            project.RemoveAddons();
            Assert.Empty(project.GetConfigFor<AddonConfigFile>().Addons);
        }

        [Fact]
        public void DisplayAndProjectorSettingsAreWrittenAtOnce()
        {
            var project = CalnelixProject.CreateCalnelixProject("Display");
            // There is no Save call: each setter writes its file, so loading the working directory
            // through Project.Load sees all the values.
            project.EnableMultiDisplay(true);
            project.SetScreenResolution(new Vector2XML(1920, 1080));
            project.EnableRadar(true);
            project.SetStationnaryManagerParameters(true, 45);
            project.SetOccultationTestParameters(true, 20);
            project.SetDistanceTestParameters(true, 800, 3000);
            project.EnableFrame(true);

            var file = Project.Load(project.GetCalnelixProjectWorkingDirectoryPath()).GetConfigFor<ModuleDisplayModeConfigFile>();
            Assert.True(file.MultipleDisplays && file.EnableRadar);
            Assert.Equal(1080, file.ScreenResolution.y);
            var projector = file.ProjectorConfiguration;
            Assert.True(projector.EnableStationnaryManager && projector.EnableOcclusionTest && projector.EnableDistanceTest && projector.EnableFrame);
            // Threshold 45 is the value set; the delay 0.3 and distance 2000 are not passed by
            // these calls.
            Assert.Equal(new[] { 45f, 0.3f, 2000f }, new[] { projector.StationnaryManager.Threshold, projector.StationnaryManager.Delay, projector.StationnaryManager.Distance });
            // The occlusion value 20 and the 800 to 3000 range come from the two calls above.
            Assert.Equal(new[] { 20f, 800f, 3000f }, new[] { projector.OcclusionEpsilon, projector.ProjectorMinDist, projector.ProjectorMaxDist });
        }

        [Fact]
        public void VideoFilesAndCaeDocumentsAreCopiedAndRegistered()
        {
            var project = CalnelixProject.CreateCalnelixProject("Media");
            var video = Path.Combine(_dir, "take.avi");
            File.WriteAllText(video, "frames");
            // The video is copied under FenranexVideoData and its entry becomes the forced source.
            project.AddVideoFile(video, "calib.xml", true);
            var source = project.GetModuleTrackingConfig().VideoSource;
            var entry = source.VideoSourceVideoFiles.Single();
            Assert.Equal(Path.Combine("FenranexVideoData", "take.avi"), entry.VideoFilePath);
            Assert.Equal(entry.ID, source.ForceSource);
            Assert.True(File.Exists(project.GetModuleTrackingConfig().GetModuleDirectory(entry.VideoFilePath)));

            var cae = Path.Combine(_dir, "stress.vtk");
            File.WriteAllText(cae, "mesh");
            var node = Guid.NewGuid().ToString();
            // AddCAE copies stress.vtk into the CAE folder of the CADs directory and records the
            // node in CAEConfig.xml in the job cards directory.
            project.AddCAE(node, "Stress", cae);
            var caes = IOXmlFiles.ReadFromFile<CAEsDefinition>(Path.Combine(project.GetJobCardsDirectory(), "CAEConfig.xml"));
            Assert.Equal(node, caes.CAEs.Single().NodeGuid);
            Assert.Equal("stress.vtk", caes.CAEs.Single().CaeFilePath.getFileName(project.GetModuleJobCardsConfigFile()));
            Assert.True(File.Exists(Path.Combine(project.GetCADsDirectory(), "CAE", "stress.vtk")));

            // Adding the same file again, or a file that does not exist, throws IOException, and
            // CAEConfig.xml still holds one entry.
            Assert.Throws<IOException>(() => project.AddCAE(node, "Again", cae));
            Assert.Throws<IOException>(() => project.AddCAE(node, "None", Path.Combine(_dir, "none.vtk")));
            Assert.Single(IOXmlFiles.ReadFromFile<CAEsDefinition>(Path.Combine(project.GetJobCardsDirectory(), "CAEConfig.xml")).CAEs);
        }

    }
}
