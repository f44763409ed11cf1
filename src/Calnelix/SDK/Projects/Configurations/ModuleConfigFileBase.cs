using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Tools.Extensions;
using Calnelix.SDK.Projects.Tools.io;

namespace Calnelix.SDK.Projects.Configurations
{
    /// <summary>
    /// A config file that owns a module folder of the project (the folder of its
    /// RepositoryElementAttribute). Paths resolve against the project set by SetProject, and the
    /// module folder is created on first use.
    /// </summary>
    public abstract class ModuleConfigFileBase : BaseConfigFile, IModuleConfigFile, IErasableItem
    {
        [XmlIgnore]
        public Project Project { get; private set; }

        public void SetProject(Project p)
        {
            Project = p;
        }

        /// <summary>
        /// Called after each fetch from the project; modules bind their stored paths to themselves
        /// here.
        /// </summary>
        public virtual void Load()
        {
        }

        /// <summary>
        /// Writes this instance into the project's container, at its config path.
        /// </summary>
        public virtual void Save()
        {
            using (var stream = Project.WriteStream(this.GetRelaviteConfigPath()))
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true }))
            {
                new XmlSerializer(GetType()).Serialize(writer, this);
            }
        }

        public virtual void Erase()
        {
        }

        public string GetConfigFilePath()
        {
            return Path.Combine(Project.DirectoryProjectPath, this.GetRelaviteConfigPath());
        }

        public string ImportFileIntoModule(string source, string name = null)
        {
            var target = GetModuleDirectory(name ?? Path.GetFileName(source));
            File.Copy(source, target, true);
            return target;
        }

        /// <summary>
        /// The module folder, or a path in it; the folder holding the result is created if missing.
        /// </summary>
        public string GetModuleDirectory(string relativePath = null)
        {
            var moduleDirectory = Path.Combine(Project.DirectoryProjectPath, this.GetRelativeModulePath()).CreateIfNotExist();
            if (string.IsNullOrEmpty(relativePath))
                return moduleDirectory;
            var path = Path.Combine(moduleDirectory, relativePath);
            path.CreateDirectoryForFile();
            return path;
        }

        public string getModulePath(string relativePath = null)
        {
            return GetModuleDirectory(relativePath);
        }

        public string GetProjectDirectory(string relativePath = null)
        {
            return string.IsNullOrEmpty(relativePath) ? Project.DirectoryProjectPath : Path.Combine(Project.DirectoryProjectPath, relativePath);
        }
    }
}
