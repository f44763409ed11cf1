/*
 * Runs the desktop project tasks against a temporary root folder through a minimal manager.
 * Manager.Run hands the task its project and target, takes the status from TaskCompleted and the
 * end from the manager's ProjectTaskEnded, and starts the task with RunWorker. It then blocks
 * until the end, so each call returns the task's final TaskState. Save, load and fetch do nothing,
 * so each test checks only the folders and files the tasks leave on disk.
 */
using System;
using System.IO;
using System.Threading;
using GARTATRO.RuntimeEditor;
using GARTATRO.Tasks;
using UnityEngine;
using Xunit;

namespace Tests.Gartatro
{
    /// <summary>
    /// Project management: the application's project manager subclasses DesktopProjectManager and runs
    /// the project tasks through RunWorker, as the one below does.
    /// </summary>
    public class ProjectTests : IDisposable
    {
        /// <summary>
        /// Path is always taken from the manager's GetProjectPath for the Guid; see NewProject.
        /// </summary>
        private class Project : IDesktopProject
        {
            public string Guid { get; set; }
            public string Path { get; set; }
        }

        private class Manager : DesktopProjectManager
        {
            public override void SaveProject(string p_project) { }
            public override void LoadProject(string p_project) { }
            protected override void FetchProjects() { }

            /// <summary>
            /// Runs one task to its end on the worker and returns its status. FAILED stands if
            /// TaskCompleted never fires before ProjectTaskEnded.
            /// </summary>
            public TaskState Run<T>(T p_task, Project p_project, string p_target) where T : DesktopProjectTask<Project>
            {
                // Unity's main thread has its own context; xunit's would wait for the worker's operation.
                SynchronizationContext.SetSynchronizationContext(null);
                p_task.Project = p_project;
                p_task.Target = p_target;
                // The end can be signalled from the worker, so the test waits on a handle rather
                // than a plain flag.
                var ended = new ManualResetEventSlim();
                TaskState state = TaskState.FAILED;
                // Both handlers are attached before RunWorker, so a fast task cannot complete
                // unseen.
                p_task.TaskCompleted += (s, e) => state = e.Status;
                ProjectTaskCompletedHandler handler = (s, e) => ended.Set();
                // The handler is kept in a variable so it can be removed after the wait. Otherwise
                // every later Run on this manager would also set old handles.
                ProjectTaskEnded += handler;
                RunWorker(p_task);
                // A hung task fails the test after 20 seconds instead of blocking the run.
                Assert.True(ended.Wait(TimeSpan.FromSeconds(20)), "the project task did not end");
                ProjectTaskEnded -= handler;
                return state;
            }
        }

        /// <summary>
        /// One GUID-named root per test instance, so tests never share project folders.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "gartatro-projects-" + Guid.NewGuid());

        public ProjectTests()
        {
            Directory.CreateDirectory(m_root);
        }

        public void Dispose()
        {
            // Exists is checked first, so Dispose does not throw when the root is already gone.
            if (Directory.Exists(m_root)) Directory.Delete(m_root, true);
        }

        private Project NewProject(Manager p_manager)
        {
            string id = Guid.NewGuid().ToString();
            // The path depends on RootDirectory, so each test sets the root before calling this.
            return new Project { Guid = id, Path = p_manager.GetProjectPath(id) };
        }

        [Fact]
        public void CreatesDuplicatesExportsImportsAndDeletesAProject()
        {
            // The manager is a ScriptableObject, so it is made with CreateInstance rather than
            // new.
            var manager = ScriptableObject.CreateInstance<Manager>();
            manager.RootDirectory = m_root;

            var project = NewProject(manager);
            manager.Run(new CreateProjectTask<Project>(DesktopProjectManager.ProjectTask.CREATE), project, null);
            Assert.True(Directory.Exists(project.Path));
            // The scene file is named after the project's Guid, which the duplicate must rename.
            File.WriteAllText(Path.Combine(project.Path, project.Guid + ".scene"), "scene");
            Directory.CreateDirectory(Path.Combine(project.Path, "screenshots"));
            File.WriteAllText(Path.Combine(project.Path, "screenshots", "a.png"), "png");

            string copyId = Guid.NewGuid().ToString();
            // For DUPLICATE, the target is the new project's ID, and the copy is expected at the
            // root under that ID.
            Assert.Equal(TaskState.COMPLETED, manager.Run(new DuplicateTask<Project>(DesktopProjectManager.ProjectTask.DUPLICATE), project, copyId));
            // The scene file named after the project takes the copy's name.
            Assert.True(File.Exists(Path.Combine(m_root, copyId, copyId + ".scene")));
            Assert.Equal("png", File.ReadAllText(Path.Combine(m_root, copyId, "screenshots", "a.png")));

            // Rescanning the root must find both the original and the copy.
            manager.UpdateProjectFolder();
            Assert.Equal(2, manager.Projects.Count);

            string zip = Path.Combine(m_root, "export.zip");
            Assert.Equal(TaskState.COMPLETED, manager.Run(new ImportExportTask<Project>(DesktopProjectManager.ProjectTask.EXPORT), project, zip));
            Assert.True(File.Exists(zip));

            Assert.Equal(TaskState.COMPLETED, manager.Run(new DeleteTask<Project>(DesktopProjectManager.ProjectTask.DELETE), project, null));
            Assert.False(Directory.Exists(project.Path));

            // The import gets a new project, yet the files are checked at the deleted original's
            // path. The archive restores the folder under the ID it was exported with.
            var imported = NewProject(manager);
            Assert.Equal(TaskState.COMPLETED, manager.Run(new ImportExportTask<Project>(DesktopProjectManager.ProjectTask.IMPORT), imported, zip));
            Assert.Equal("scene", File.ReadAllText(Path.Combine(project.Path, project.Guid + ".scene")));
            Assert.True(File.Exists(Path.Combine(project.Path, "screenshots", "a.png")));
        }

        [Fact]
        public void ACancelledImportLeavesNoProjectFolder()
        {
            var manager = ScriptableObject.CreateInstance<Manager>();
            manager.RootDirectory = m_root;
            var project = NewProject(manager);
            Directory.CreateDirectory(project.Path);
            File.WriteAllText(Path.Combine(project.Path, "data.txt"), "data");
            string zip = Path.Combine(m_root, "export.zip");
            manager.Run(new ImportExportTask<Project>(DesktopProjectManager.ProjectTask.EXPORT), project, zip);
            // The folder is removed so the later import has no existing folder to restore into.
            Directory.Delete(project.Path, true);

            // the launcher's cancel, as the import starts
            manager.ProjectTaskStarted += (s, e) => manager.CancelOperation();
            Assert.Equal(TaskState.CANCELED, manager.Run(new ImportExportTask<Project>(DesktopProjectManager.ProjectTask.IMPORT), NewProject(manager), zip));
            Assert.False(Directory.Exists(project.Path));
        }

        [Fact]
        public void OnlyGuidFoldersHaveAProjectPathAndAMissingRootIsRefused()
        {
            var manager = ScriptableObject.CreateInstance<Manager>();
            manager.RootDirectory = m_root;
            // An ID that is not a GUID gets an empty path.
            Assert.Equal(string.Empty, manager.GetProjectPath("not-a-guid"));
            manager.RootDirectory = Path.Combine(m_root, "missing");
            // Setting a root that does not exist leaves the previous root in place.
            Assert.Equal(m_root, manager.RootDirectory);
        }

        [Fact]
        public void ArchivingRemovesTheProjectFolder()
        {
            var manager = ScriptableObject.CreateInstance<Manager>();
            manager.RootDirectory = m_root;
            var project = NewProject(manager);
            Directory.CreateDirectory(project.Path);
            File.WriteAllText(Path.Combine(project.Path, "data.txt"), "data");
            string zip = Path.Combine(m_root, "archive.zip");
            // Unlike EXPORT, which leaves the folder in place, ARCHIVE writes the zip and removes
            // the project folder.
            Assert.Equal(TaskState.COMPLETED, manager.Run(new ImportExportTask<Project>(DesktopProjectManager.ProjectTask.ARCHIVE), project, zip));
            Assert.True(File.Exists(zip));
            Assert.False(Directory.Exists(project.Path));
        }
    }
}
