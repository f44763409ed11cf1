/*
 * Marks a class with a module folder and a config file path inside it, joined by Path.Combine;
 * when no filename is given, the path uses Repository.DefaultConfigFileName.
 */
using System;

namespace Calnelix.SDK.Projects.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class RepositoryElementAttribute : Attribute
    {
        public RepositoryElementAttribute(string rootPath, string filename = Repository.DefaultConfigFileName)
        {
            ModuleFolder = rootPath;
            ModulePath = System.IO.Path.Combine(ModuleFolder, filename);
        }

        public string ModuleFolder { get; private set; }
        public string ModulePath { get; private set; }
    }
}
