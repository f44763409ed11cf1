/*
 * Runs the SDK project layer against real files: the CalnelixProject facade, Project loading and
 * saving as archive or folder, the typed config repository, and the refusals for missing projects,
 * non-empty targets and archive entries that leave their folder. Each test works in its own folder
 * from Host.NewDir. A project saved under the shared projects folder gets a GUID-suffixed name and
 * is deleted at the end of its test.
 */
using System;
using System.IO;
using System.Linq;
using Calnelix.SDK.CalnelixProject;
using Calnelix.SDK.Projects;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Exceptions;
using Calnelix.SDK.Projects.Tools;
using Calnelix.SDK.Projects.Tools.Archive;
using Calnelix.SDK.Projects.Tools.Extensions;
using Xunit;

namespace Tests.Calnelix
{
    public class ProjectTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Init is called before every test while the
        /// static set-up in Host runs only once.
        /// </summary>
        public ProjectTests()
        {
            Host.Init();
        }

        [Fact]
        public void CreatedProjectIsSavedAsArchiveAndFolderAndLoadedBack()
        {
            var dir = Host.NewDir();
            // Saved as "Plant.dpp", the project is expected to report the name "Plant" when loaded
            // back from the archive.
            var created = CalnelixProject.CreateCalnelixProject("Plant.zvx", null, "Press line");
            created.AddUserVersion("7.1");
            created.Save("Plant.dpp", dir);

            var archive = Path.Combine(dir, "Plant.dpp");
            var loaded = CalnelixProject.LoadCalnelixProject(archive);
            Assert.Equal("Plant", loaded.GetInfos().Name);
            Assert.Equal("Press line", loaded.GetInfos().Description);
            Assert.Equal("7.1", loaded.GetInfos().UserVersionVW);
            Assert.Equal(new Version(2, 4, 0, 0), loaded.GetInfos().CalnelixPlayerVersion);

            // The archive, saved again as a folder, loads as a folder project with the same id.
            var project = Project.Load(archive);
            Assert.Equal(Repository.RepositoryType.ARCHIVE, project.ProjectType);
            project.Save(Path.Combine(dir, "PlantFolder"));
            Project folder;
            Assert.True(Project.TryToLoad(Path.Combine(dir, "PlantFolder"), out folder));
            Assert.Equal(Repository.RepositoryType.FOLDER, folder.ProjectType);
            Assert.Equal(loaded.GetInfos().ID, folder.Infos.ID);
            // The folder now holds both the archive and PlantFolder, yet exactly one project is
            // expected from it.
            Assert.Single(ProjectsManager.GetProjectsFromDirectory(dir));

            // A project saved under the projects folder is loaded by its name, and the facade keeps
            // working on the saved copy.
            var name = "Plant_" + Guid.NewGuid().ToString("N");
            loaded.Save(name, CalnelixPaths.GetFolder(CalnelixFolders.Projects));
            loaded.EnableRadar(true);
            // Loading by bare name is expected to resolve inside the projects folder. The radar
            // flag set after Save must already be on disk.
            Assert.True(CalnelixProject.LoadCalnelixProject(name).GetConfigFor<ModuleDisplayModeConfigFile>().EnableRadar);
            Project.Load(Path.Combine(CalnelixPaths.GetFolder(CalnelixFolders.Projects), name)).Delete();
        }

        [Fact]
        public void AnArchiveProjectGivesTheDatesOfItsArchiveAndIsDeletedWithIt()
        {
            var dir = Host.NewDir();
            CalnelixProject.CreateCalnelixProject("Plant.zvx", null, "Press line").Save("Plant.dpp", dir);
            var archive = Path.Combine(dir, "Plant.dpp");
            var project = Project.Load(archive);
            Assert.Equal(File.GetLastWriteTime(archive), project.DateModified);
            // Only the archive's creation time, formatted as two-digit day, month and year with
            // 24-hour time, must match the string.
            Assert.Equal(string.Format("{0:dd.MM.yy - HH:mm}", File.GetCreationTime(archive)), project.DateAddedString);
            project.Delete();
            Assert.False(File.Exists(archive));
        }

        [Fact]
        public void MissingProjectsAndNonEmptyTargetsAreRefused()
        {
            var dir = Host.NewDir();
            bool asked = false;
            // The callback passed to the load must be invoked before the IOException is thrown.
            Assert.Throws<IOException>(() => CalnelixProject.LoadCalnelixProject(Path.Combine(dir, "none.dpp"), () => asked = true));
            Assert.True(asked);
            // A bare name with no project under the projects folder is refused in the same way.
            Assert.Throws<IOException>(() => CalnelixProject.LoadCalnelixProject("none_" + Guid.NewGuid()));

            // A folder without config.xml is not a project.
            Project project;
            Assert.False(Project.TryToLoad(dir, out project));
            // A plain file is refused as a project in the same way as a folder without config.xml.
            Assert.False(Project.TryToLoad(Host.WriteBoxObj(Path.Combine(dir, "box.obj")), out project));

            // The folder already holds box.obj. Creation there is refused with no callback and
            // when the callback answers false. When the callback answers true, the project is
            // created and box.obj is gone.
            Assert.Throws<IOException>(() => ProjectsManager.CreateProject("P", dir));
            Assert.Throws<IOException>(() => ProjectsManager.CreateProject("P", dir, () => false));
            Assert.Equal("P", ProjectsManager.CreateProject("P", dir, () => true).Infos.Name);
            Assert.False(File.Exists(Path.Combine(dir, "box.obj")));
        }

        [Fact]
        public void ArchiveEntriesOutsideTheTargetFolderAreRefused()
        {
            var target = Path.Combine(Host.NewDir(), "out");
            // The IOException reaches the caller wrapped in a plain Exception. Neither config.xml
            // in the target nor slipped.txt beside it may be left behind.
            var e = Assert.Throws<Exception>(() => CalnelixArchive.Load(Host.Data("slip.dpp"), target));
            Assert.IsType<IOException>(e.InnerException);
            Assert.False(File.Exists(Path.Combine(target, "config.xml")));
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(target), "slipped.txt")));
        }

        [Fact]
        public void TypedConfigRepositoryLoadsCachesAndSavesModuleConfigs()
        {
            var dir = Path.Combine(Host.NewDir(), "Repo");
            var project = ProjectsManager.CreateProject("Repo", dir);
            var display = project.GetConfigFor<ModuleDisplayModeConfigFile>();
            // Repeated requests return the cached instance, which is linked back to its project.
            Assert.Same(display, project.GetConfigFor<ModuleDisplayModeConfigFile>());
            Assert.Same(project, display.Project);
            // With false, no reporting config is made, and HaveConfigFor stays false afterwards.
            Assert.Null(project.GetConfigFor<ModuleReportingConfigFile>(false));
            Assert.False(project.HaveConfigFor<ModuleReportingConfigFile>());
            display.EnableRadar = true;
            project.Save();
            // The display config is saved under Tools/DisplayMode/ModuleDisplay.xml inside the
            // project folder.
            Assert.True(File.Exists(Path.Combine(dir, "Tools", "DisplayMode", "ModuleDisplay.xml")));

            var reloaded = Project.Load(dir);
            var modules = reloaded.LoadAllModuleConfigs().ToList();
            // Exactly these two module configs load back, CAD import included, although the test
            // only touched the display one.
            Assert.Equal(new[] { "ModuleCADImportConfigFile", "ModuleDisplayModeConfigFile" }, modules.Select(m => m.GetType().Name).OrderBy(n => n));
            Assert.True(modules.OfType<ModuleDisplayModeConfigFile>().Single().EnableRadar);
            Assert.All(modules, m => Assert.Same(reloaded, m.Project));
            // The loaded instance is also the one the typed lookup returns from then on.
            Assert.Same(modules.OfType<ModuleDisplayModeConfigFile>().Single(), reloaded.GetConfigFor<ModuleDisplayModeConfigFile>());

            var reporting = reloaded.GetConfigFileFor<ModuleReportingConfigFile>();
            Directory.CreateDirectory(Path.GetDirectoryName(reporting));
            File.WriteAllText(reporting, "<broken");
            // Broken XML gives a CalnelixException. The Unplaced type, which has no body, gives a
            // plain Exception.
            Assert.Throws<CalnelixException>(() => reloaded.GetConfigFor<ModuleReportingConfigFile>());
            Assert.Throws<Exception>(() => reloaded.GetConfigFor<Unplaced>());
        }

        [Fact]
        public void AProjectWithABrokenConfigFileIsStillSaved()
        {
            var dir = Path.Combine(Host.NewDir(), "Broken");
            var project = ProjectsManager.CreateProject("Broken", dir);
            var reporting = project.GetConfigFileFor<ModuleReportingConfigFile>();
            Directory.CreateDirectory(Path.GetDirectoryName(reporting));
            File.WriteAllText(reporting, "<broken");
            // The broken reporting file fails only its own lookup. Saving the project and
            // reloading the display config still work.
            Assert.Throws<CalnelixException>(() => project.GetConfigFor<ModuleReportingConfigFile>());

            project.GetConfigFor<ModuleDisplayModeConfigFile>().EnableRadar = true;
            project.Save();
            Assert.True(Project.Load(dir).GetConfigFor<ModuleDisplayModeConfigFile>().EnableRadar);
        }

        public class Unplaced : BaseConfigFile
        {
        }
    }
}
