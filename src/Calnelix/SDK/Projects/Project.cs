/*
 * Repository subtype for a project folder. It holds ProjectInfos, finds and loads module
 * configuration files, and erases job card and snapshot data. Every config fetched through
 * GetConfigFor that is an IModuleConfigFile is bound to this project with SetProject and then
 * loaded. LoadAllModuleConfigs does the same for all module types found by reflection, registering
 * new ones in the shared _repository under _lock. Opening from disk goes through TryToLoad or
 * InternalLoad, which return false on failure, while the public constructors either open an
 * existing path or create a new project with fresh infos.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Tools.Extensions;
using Calnelix.SDK.Projects.Tools.io;
using log4net;

namespace Calnelix.SDK.Projects
{
    public class Project : Repository, IErasableItem
    {
        #region Static Fields

        public static Project Current;

        #endregion

        #region Static Methods

        #endregion

        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(Project));

        #endregion

        #region Properties

        public ProjectInfos Infos { get; private set; }

        #endregion

        #region Methods

        public void SaveInfos()
        {
            SaveConfig<ProjectInfos>();
        }

        /// <summary>
        /// SetProject runs before Load on each returned module. Configs that are not modules are
        /// returned unchanged, and a null result passes through.
        /// </summary>
        public override T GetConfigFor<T>(bool createIfcreateIfNotExist = true)
        {
            var configFor = base.GetConfigFor<T>(createIfcreateIfNotExist);
            var module = configFor as IModuleConfigFile;
            if (module != null)
            {
                module.SetProject(this);
                module.Load();
            }

            return configFor;
        }

        public IEnumerable<IModuleConfigFile> LoadAllModuleConfigs()
        {
            // Candidates are concrete types that implement IModuleConfigFile and carry
            // RepositoryElementAttribute.
            var confTypes = TypesHelper.ImplementsConcrete<IModuleConfigFile>().Where(t => t.HasAttribute<RepositoryElementAttribute>());
            var lst = new List<IModuleConfigFile>();
            lock (_lock)
            {
                foreach (var confType in confTypes)
                {
                    ConfigItem ci;
                    // Types already in _repository are reused as they are, without another Load.
                    if (_repository.TryGetValue(confType, out ci))
                    {
                        lst.Add(ci.item as IModuleConfigFile);
                    }
                    else
                    {
                        var confPath = confType.GetRelativeConfigPath();

                        var conf = LoadConfig(confType, confPath) as IModuleConfigFile;

                        // A type whose LoadConfig result is not an IModuleConfigFile is skipped
                        // and not registered, so the next call tries it again.
                        if (conf != null)
                        {
                            ci = new ConfigItem(confPath);
                            ci.item = conf;
                            conf.SetProject(this);
                            conf.Load();
                            _repository.Add(confType, ci);
                            lst.Add(conf);
                        }
                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// With creation disabled, a folder that yields no ProjectInfos is not treated as a
        /// project. Exceptions are logged and turned into false.
        /// </summary>
        protected override bool InternalLoad(string basePath)
        {
            try
            {
                if (!base.InternalLoad(basePath))
                    return false;

                Infos = GetConfigFor<ProjectInfos>(false);


                if (Infos == null)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Can't load " + basePath, ex);
                return false;
            }
            return true;
        }

        public string GetRelativeDirectoryFor<T>()
        {
            return GetRelativeDirectoryFor(typeof(T));
        }

        private string GetRelativeDirectoryFor(Type type)
        {
            var attr = type.GetAttribute<RepositoryElementAttribute>();
            // Returns null when the type has no RepositoryElementAttribute.
            return attr?.ModuleFolder;
        }

        public string GetFullPathFor<T>()
        {
            return GetFullPathFor(typeof(T));
        }

        /// <summary>
        /// If the relative folder is null, Path.Combine throws ArgumentNullException.
        /// </summary>
        private string GetFullPathFor(Type t)
        {
            return Path.Combine(DirectoryProjectPath, GetRelativeDirectoryFor(t));
        }

        public static Project Load(String path)
        {
            return new Project(path);
        }

        /// <summary>
        /// Uses the internal empty constructor so that loading happens only in InternalLoad. On
        /// failure, oProject stays null.
        /// </summary>
        public static bool TryToLoad(String iPath, out Project oProject)
        {
            oProject = null;
            var p = new Project();
            bool success = p.InternalLoad(iPath);
            if (success)
            {
                oProject = p;
            }
            return success;
        }

        #endregion

        #region Builder

        internal Project()
        {
        }

        public Project(string path)
            : base(path)
        {
        }

        /// <summary>
        /// Returns null while Infos is unset.
        /// </summary>
        public override string ToString()
        {
            return Infos?.ToString();
        }

        public Project(string name, string description, bool isFavorite, RepositoryType projectType, string path) : base(projectType, path)
        {
            Infos = GetConfigFor<ProjectInfos>();
            Infos.Name = name;
            Infos.Description = description;
            Infos.IsFavorite = isFavorite;
            Infos.ID = Guid.NewGuid();
            var version = typeof(Project).Assembly.GetName().Version;
            Infos.CalnelixPlayerVersion = new Version(version.Major, version.Minor, version.Build, 0);
        }

        /// <summary>
        /// Changes Infos in memory, then calls Save on the whole repository.
        /// </summary>
        public void UpdateAndSave(string iName, string iDescription, bool iIsFavorite)
        {
            Infos.Name = iName;
            Infos.Description = iDescription;
            Infos.IsFavorite = iIsFavorite;
            Save();
        }


        #endregion
        private const string m_CurrentArchiveFolderName = "CurrentArchive";

        /// <summary>
        /// Returns the CurrentArchive folder inside the Projects folder, passed through
        /// CreateIfNotExist on every call.
        /// </summary>
        internal static string GetCurrentArchiveFolderPath()
        {
            return CalnelixPaths.GetFullPath(CalnelixFolders.Projects, m_CurrentArchiveFolderName).CreateIfNotExist();
        }

        /// <summary>
        /// Module data is taken from this instance.
        /// </summary>
        public void Erase()
        {
            //Erase jobcards
            var moduleJobCards = GetConfigFor<ModuleJobCardsConfigFile>();
            //Erase snapshots
            var moduleSnapshots = GetConfigFor<ModuleSnapshotsConfigFile>();

            // Both configs are fetched with creation allowed, so they are bound and loaded first.
            // Job cards are cleared with EraseData, snapshots with Erase.
            moduleJobCards?.EraseData();
            moduleSnapshots?.Erase();
        }
    }
}
