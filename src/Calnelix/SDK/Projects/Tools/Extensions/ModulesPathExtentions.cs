/*
 * Resolves folder and file paths for module and config types from the RepositoryElementAttribute
 * on their class. Instance, generic and Type overloads all lead to two Type-based methods: one
 * returns the attribute's ModuleFolder and the other its ModulePath. Both log and throw
 * ProjectAttributeException when the attribute is absent. GetConfigFileFor joins a config path to
 * the project directory, and the metadata helpers return only empty results.
 */
using System;
using System.IO;
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.Configurations;
using log4net;

namespace Calnelix.SDK.Projects.Tools.Extensions
{
    public static class ModulesPathExtentions
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ModulesPathExtentions));

        public static string GetPathForProperty(this IModuleConfigFile module, string proterty)
        {
            // The value is discarded. The line still throws NullReferenceException when the module
            // has no public property with that name.
            module.GetType().GetProperty(proterty).GetValue(module, null);
            return module.GetModuleDirectory(proterty);
        }

        public static string GetRelativeModulePath(this IConfigFile module)
        {
            return GetRelativeModulePath(module.GetType());
        }

        public static string GetRelativeModulePath<T>() where T:IConfigFile
        {
            return GetRelativeModulePath(typeof (T));
        }

        /// <summary>
        /// Both GetRelativeModulePath overloads end here, so the runtime type of an instance is
        /// what gets checked, not its declared interface.
        /// </summary>
        public static string GetRelativeModulePath(Type moduleType)
        {
            RepositoryElementAttribute attribute = moduleType.GetAttribute<RepositoryElementAttribute>();
            // The type must carry RepositoryElementAttribute. Without it a
            // ProjectAttributeException is logged as fatal and then thrown.
            if (attribute == null)
            {
                var fatal = new ProjectAttributeException();

                _log.Fatal(fatal);

                throw fatal;
            }

            return attribute.ModuleFolder;
        }

        public static string GetRelaviteConfigPath(this IConfigFile module)
        {
            return GetRelativeConfigPath(module.GetType());
        }

        public static string GetRelaviteConfigPath<T>() where T : class, IConfigFile
        {
            return GetRelativeConfigPath(typeof(T));
        }

        /// <summary>
        /// Declared as an extension on Type, so any type can call it, including ones that don't
        /// implement IConfigFile.
        /// </summary>
        public static string GetRelativeConfigPath(this Type moduleType)
        {
            RepositoryElementAttribute attribute = moduleType.GetAttribute<RepositoryElementAttribute>();
            if (attribute == null)
            {
                var fatal = new ProjectAttributeException();

                _log.Fatal(fatal);

                throw fatal;
            }

            // Returns ModulePath, whereas GetRelativeModulePath returns ModuleFolder.
            return attribute.ModulePath;
        }

        /// <summary>
        /// Same result as GetPathForProperty but without the reflection lookup, so a name that
        /// matches no property does not throw.
        /// </summary>
        public static string GetPath(this IModuleConfigFile module, string localPath)
        {
            return module.GetModuleDirectory(localPath);
        }

        public static string GetConfigFileFor<T>(this Project project) where T : class, IConfigFile
        {
            // Path.Combine returns ModulePath unchanged when it is rooted, ignoring the project
            // directory.
            return Path.Combine(project.DirectoryProjectPath, GetRelaviteConfigPath<T>());
        }

        /// <summary>
        /// Both branches set the out value to an empty string and return false, so callers always
        /// get false.
        /// </summary>
        public static bool GetMetadataIndexFileFromFolderName(string iFolderName, out string oIndexMetadataFile)
        {
            try
            {
                oIndexMetadataFile = "";
                return false;
            }
            catch
            {
                oIndexMetadataFile = "";
                return false;
            }
        }

        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public static string GetAbsoluteRootMetadataFolder()
        {
            return "";
        }
    }
}
