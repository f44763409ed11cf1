/*
 * Finds, creates and opens projects on disk. The listing methods scan only the direct subfolders
 * of a directory, creating the directory first if it is missing, and keep whatever
 * Project.TryToLoad or Item.TryToLoad accepts. create builds a Project of either repository type
 * and resets the folder that type uses, while CreateProject always makes a FOLDER project and
 * refuses or clears a non-empty target depending on the checkEmptyDir callback. LoadProject
 * accepts either a project file path with a known extension or a bare name resolved under the user
 * projects folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Managers;
using Calnelix.SDK.Projects.Tools.io;

namespace Calnelix.SDK.Projects.Tools
{
    public class ProjectsManager
    {
        /// <summary>
        /// return all projects in user project directory
        /// </summary>
        public static Project[] GetProjects()
        {
            // Scans the user projects folder with iPrintWarning false, whereas the single-argument
            // overload passes true.
            return GetProjectsFromDirectory(CalnelixPaths.GetFolder(CalnelixFolders.Projects), false);
        }

        public static Project[] GetProjectsFromDirectory(string iDirectoryPath)
        {
            return GetProjectsFromDirectory(iDirectoryPath, true);
        }

        public static Project[] GetProjectsFromDirectory(string iDirectoryPath, bool iPrintWarning)
        {
            if (!Directory.Exists(iDirectoryPath))
                Directory.CreateDirectory(iDirectoryPath);

            if (Directory.Exists(iDirectoryPath))
            {
                // Only direct subfolders are candidates: plain files in the folder are ignored,
                // and a subfolder that TryToLoad rejects is skipped without error.
                string[] directories = Directory.GetDirectories(iDirectoryPath, "*", SearchOption.TopDirectoryOnly);
                List<Project> projects = new List<Project>();
                foreach (string projectPath in directories)
                {
                    Project iNewProject;
                    bool isvalidproject = Project.TryToLoad(projectPath, out iNewProject);
                    if (isvalidproject)
                        projects.Add(iNewProject);
                }
                return projects.ToArray();
            }
            throw new Exception("Invalid directory path " + iDirectoryPath);

        }

        public static Item[] GetItemsFromDirectory(string iDirectoryPath)
        {
            if (!Directory.Exists(iDirectoryPath))
                Directory.CreateDirectory(iDirectoryPath);

            if (Directory.Exists(iDirectoryPath))
            {
                // Same scan as for projects, with Item.TryToLoad deciding which subfolders count.
                string[] directories = Directory.GetDirectories(iDirectoryPath, "*", SearchOption.TopDirectoryOnly);
                List<Item> items = new List<Item>();
                foreach (string itemPath in directories)
                {
                    Item itemNew;
                    bool isvalidItem = Item.TryToLoad(itemPath, out itemNew);
                    if (isvalidItem)
                        items.Add(itemNew);
                }
                return items.ToArray();
            }
            throw new Exception("Invalid directory path " + iDirectoryPath);
        }

        public static Project create(string iName, string iDescription, bool iIsFavorite, Repository.RepositoryType iProjectType, string iSavingPath)
        {
            // The project gets its own folder named after it, e.g. saving path C:\Work and name
            // Demo give C:\Work\Demo.
            iSavingPath = Path.Combine(iSavingPath, iName);

            Project theProject = new Project(iName, iDescription, iIsFavorite, iProjectType, iSavingPath);

            switch (theProject.ProjectType)
            {
                // Archive projects do not touch iSavingPath here; instead the folder returned by
                // GetCurrentArchiveFolderPath is deleted with everything in it and recreated
                // empty.
                case Repository.RepositoryType.ARCHIVE:
                    string archiveTempFolderPath = Project.GetCurrentArchiveFolderPath();

                    IOUtil.ForceDeleteDirectory(archiveTempFolderPath);

                    Directory.CreateDirectory(archiveTempFolderPath);

                    break;
                case Repository.RepositoryType.FOLDER:
                    // An existing folder at the target is deleted with all its contents before
                    // being recreated, so anything already there is lost.
                    if (Directory.Exists(iSavingPath))
                        IOUtil.ForceDeleteDirectory(iSavingPath);
                    Directory.CreateDirectory(iSavingPath);
                    break;
            }
            return theProject;
        }

        public static Project CreateProject(string iProjectName, string targetPath = null, Func<bool> checkEmptyDir = null)
        {
            string projectPath;
            // A null or empty targetPath places the project under the user projects folder by
            // name; otherwise targetPath is used as given and iProjectName only names the project.
            if (string.IsNullOrEmpty(targetPath))
                projectPath = CalnelixPaths.GetFullPath(CalnelixFolders.Projects, iProjectName);
            else
                projectPath = targetPath;

            if (Directory.Exists(projectPath))
            {
                // An existing empty folder is reused. With a callback, a non-empty folder is
                // deleted when the callback returns true, and the call fails with IOException when
                // it returns false; without a callback, any non-empty folder fails.
                if (checkEmptyDir != null)
                {
                    if (!PathExtensions.IsDirectoryEmpty(projectPath))
                    {
                        //If not empty, corrupted folder : delete
                        if (checkEmptyDir())
                        {
                            PathExtensions.TryDeleteDirectory(projectPath);
                        }
                        else
                        {
                            throw new IOException("Export aborted.");
                        }

                    }
                }
                else if (!PathExtensions.IsDirectoryEmpty(projectPath))
                {
                    throw new IOException(projectPath + " is not empty");
                }
            }

            Project newEmptyProject = new Project(iProjectName, "", false, Repository.RepositoryType.FOLDER, projectPath);
            Directory.CreateDirectory(projectPath);

            var moduleCadImportConfig = newEmptyProject.GetConfigFor<ModuleCADImportConfigFile>(true);
            moduleCadImportConfig.GetModuleDirectory(null);

            return newEmptyProject;
        }

        public static Project LoadProject(string iProjectName, Func<bool> checkEmptyDir = null)
        {
            // A value ending in either project extension, compared case-insensitively, is treated
            // as a project file path and checked with File.Exists; any other value is taken as a
            // folder name under the user projects folder.
            if (PathExtensions.HasExtension(iProjectName, CalnelixExtensions.OldCalnelixProject) || PathExtensions.HasExtension(iProjectName, CalnelixExtensions.CalnelixProject))
            {
                if (!File.Exists(iProjectName))
                {
                    // The callback runs only for its side effects before the error: its return
                    // value is ignored and the IOException is thrown either way.
                    checkEmptyDir?.Invoke();

                    throw new IOException("Project " + iProjectName + " does not exist in CalnelixPlayer projects directory.");
                }
                return Project.Load(iProjectName);
            }

            string projectPath = Path.Combine(CalnelixPaths.GetFolder(CalnelixFolders.Projects), iProjectName);
            if (!Directory.Exists(projectPath))
            {
                checkEmptyDir?.Invoke();

                throw new IOException("Project " + iProjectName + " does not exist in CalnelixPlayer projects directory.");
            }

            return Project.Load(projectPath);
        }
    }
}
