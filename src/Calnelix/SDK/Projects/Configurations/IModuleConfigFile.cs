/*
 * Contract for a module's config file bound to a project: SetProject attaches the project, Load
 * and Save persist the file, and helpers resolve module and project paths or import files into the
 * module.
 */
using System;

namespace Calnelix.SDK.Projects.Configurations
{
    public interface IModuleConfigFile : IConfigFile
    {
        void SetProject(Project p);

        Project Project { get; }

        void Load();

        void Save();

        string GetConfigFilePath();

        string ImportFileIntoModule(string source, string name = null);

        string GetModuleDirectory(string relativePath = null);

        [Obsolete()]
        string getModulePath(string relativePath = null);

        string GetProjectDirectory(string relativePath = null);
    }
}
