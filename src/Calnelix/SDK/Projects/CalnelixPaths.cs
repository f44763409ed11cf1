/*
 * Maps CalnelixFolders and CalnelixFile values to absolute paths and keeps each result in a static
 * dictionary, so each one is resolved once per process. GetFolder and GetFile check their cache
 * first. On a miss they call ResolveFolder or ResolveFile, which build paths from Windows special
 * folders, the CurrentApplication setting and other folders fetched again through GetFolder, so
 * parent folders are cached along the way. CurrentApplication must be set before any folder under
 * Common is first requested, because its value becomes part of the cached path. CheckTools
 * separately reads a tools directory from the registry and falls back to a fixed location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Calnelix.SDK.Projects.Tools.io;
using Microsoft.Win32;
using log4net.Util;

namespace Calnelix.SDK.Projects
{
    public static class CalnelixPaths
    {
        /// <summary>
        /// Holds the resolved path for each enum value. Entries are never removed, so a later
        /// change to CurrentApplication does not affect a folder that was already resolved.
        /// </summary>
        private static readonly Dictionary<CalnelixFolders, string> _folders = new Dictionary<CalnelixFolders, string>();
        private static readonly Dictionary<CalnelixFile, string> _files = new Dictionary<CalnelixFile, string>();

        /// <summary>
        /// On a miss, ResolveFolder may call back into GetFolder for parent folders, which adds
        /// those keys first. The outer key is added afterwards, so no key is added twice. If
        /// resolution throws, nothing is cached and the next call tries again.
        /// </summary>
        public static string GetFolder(CalnelixFolders folder)
        {
            string path = null;
            if (!_folders.TryGetValue(folder, out path))
            {
                path = ResolveFolder(folder);
                _folders.Add(folder, path);
            }
            return path;
        }

        /// <summary>
        /// Suffix appended to the registry value name and to the fallback tools path in CheckTools.
        /// A null value concatenates as an empty string.
        /// </summary>
        public static String NameExtension { get; set; }

        /// <summary>
        /// Subfolder name used under CommonRoot for Common and under LocalUser for CommonLogs.
        /// Path.Combine throws ArgumentNullException if it is still null when either of those is
        /// resolved.
        /// </summary>
        public static string CurrentApplication { get; set; }

        public static string GetFullPath(CalnelixFolders folder, string file)
        {
            return Path.Combine(GetFolder(folder), file);
        }

        /// <summary>
        /// Returns the same path as GetFullPath, passed through CheckIfFileExist. Unlike GetFolder,
        /// this result is not cached.
        /// </summary>
        public static string GetFileInFolder(CalnelixFolders folder, string file)
        {
            return GetFullPath(folder, file).CheckIfFileExist();
        }

        /// <summary>
        /// Example: Tools resolves Common, which resolves CommonRoot
        /// (CommonApplicationData\Calnelix), giving
        /// CommonApplicationData\Calnelix\&lt;CurrentApplication&gt;\Tools. Most cases pass their
        /// result through CreateIfNotExist. ProjectTemplate and Markers use CheckIfDirectoryExist
        /// instead, and the two log folders are returned as built with neither call.
        /// </summary>
        private static string ResolveFolder(CalnelixFolders folder)
        {
            switch (folder)
            {
                case CalnelixFolders.Projects:
                    return Path.Combine(GetFolder(CalnelixFolders.CommonRoot), "CalnelixProjects").CreateIfNotExist();
                case CalnelixFolders.Models:
                    return Path.Combine(GetFolder(CalnelixFolders.CommonRoot), "CalnelixModels").CreateIfNotExist();
                case CalnelixFolders.Items:
                    return Path.Combine(GetFolder(CalnelixFolders.CommonRoot), "CalnelixJobs").CreateIfNotExist();
                case CalnelixFolders.Tools:
                    return Path.Combine(GetFolder(CalnelixFolders.Common), "Tools").CreateIfNotExist();
                case CalnelixFolders.CommonRoot:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Calnelix").CreateIfNotExist();
                case CalnelixFolders.Automation:
                    return Path.Combine(GetFolder(CalnelixFolders.Common), "Automation Plugins").CreateIfNotExist();
                case CalnelixFolders.Common:
                    return Path.Combine(GetFolder(CalnelixFolders.CommonRoot), CurrentApplication).CreateIfNotExist();
                case CalnelixFolders.CamerasCalibrations:
                    return Path.Combine(GetFolder(CalnelixFolders.Common), @"Calibrations\Cameras").CreateIfNotExist();
                case CalnelixFolders.CamerasConfigurations:
                    return Path.Combine(GetFolder(CalnelixFolders.Common), @"Configurations\Cameras").CreateIfNotExist();
                case CalnelixFolders.IMUsCalibrations:
                    return Path.Combine(GetFolder(CalnelixFolders.Common), @"Calibrations\IMUs").CreateIfNotExist();
                case CalnelixFolders.ProjectorsCalibrations:
                    return Path.Combine(GetFolder(CalnelixFolders.Common), @"Calibrations\Projectors").CreateIfNotExist();
                case CalnelixFolders.LocalUser:
                    // Only this case wraps the combined path in Path.GetFullPath, which turns it
                    // into an absolute, normalized form.
                    return Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calnelix")).CreateIfNotExist();
                case CalnelixFolders.ProjectTemplate:
                    return Path.Combine(GetFolder(CalnelixFolders.Tools), "CalnelixProjectTemplate").CheckIfDirectoryExist();
                case CalnelixFolders.Markers:
                    return Path.Combine(GetFolder(CalnelixFolders.Tools), "Markers").CheckIfDirectoryExist();
                case CalnelixFolders.LocalUserSettings:
                    return Path.Combine(GetFolder(CalnelixFolders.Common), "Settings").CreateIfNotExist();
                case CalnelixFolders.CommonLogs:
                    // Built from LocalUser plus CurrentApplication directly rather than from
                    // Common, so logs go under
                    // LocalApplicationData\Calnelix\<CurrentApplication>\Logs.
                    return Path.Combine(GetFolder(CalnelixFolders.LocalUser), CurrentApplication, "Logs");
                case CalnelixFolders.TrackingLogs:
                    return Path.Combine(GetFolder(CalnelixFolders.CommonLogs), "Tracking");
                default:
                    // Reached for any enum value that has no case above.
                    throw new ArgumentOutOfRangeException("folder", folder, null);
            }
        }

        /// <summary>
        /// Same cache-on-miss pattern as GetFolder, kept in a separate dictionary.
        /// </summary>
        public static string GetFile(CalnelixFile file)
        {
            string path = null;
            if (!_files.TryGetValue(file, out path))
            {
                path = ResolveFile(file);
                _files.Add(file, path);
            }
            return path;
        }

        /// <summary>
        /// PlayerSetting is the only case not passed through CheckIfFileExist. Its folder,
        /// LocalUserSettings, resolves under Common, not under LocalUser.
        /// </summary>
        private static string ResolveFile(CalnelixFile file)
        {
            switch (file)
            {
                case CalnelixFile.MeshLab:
                    return Path.Combine(GetFolder(CalnelixFolders.Tools), @"MeshLab\meshlabserver.exe").CheckIfFileExist();
                case CalnelixFile.PlayerSetting:
                    return Path.Combine(GetFolder(CalnelixFolders.LocalUserSettings), "DPConfig.xml");
                case CalnelixFile.EdgeletCreator:
                    return Path.Combine(GetFolder(CalnelixFolders.Tools), @"AutomaticConfigAndEdgeletCreator\AutomaticConfigAndEdgeletCreator.exe").CheckIfFileExist();
                case CalnelixFile.ConfigurationDatabase:
                    return Path.Combine(GetFolder(CalnelixFolders.Common), @"ConfigurationDatabase.xml").CheckIfFileExist();
                case CalnelixFile.CalnelixPlayerLocalConfiguration:
                    return Path.Combine(GetFolder(CalnelixFolders.Common), @"CalnelixPlayerConfiguration.xml").CheckIfFileExist();
                default:
                    throw new ArgumentOutOfRangeException("file", file, null);
            }
        }

        /// <summary>
        /// Check the presence of the CalnelixPlayerTools directory
        /// </summary>
        /// <returns>THe 'CalnelixPlayerTools' folder</returns>
        internal static string CheckTools()
        {
            string path = null;
            bool couldGetPath = false;

            // Registry.GetValue returns null when the key is missing or, with a null default, when
            // the value is missing. HKEY_CURRENT_USER is tried before HKEY_LOCAL_MACHINE, so a
            // per-user setting wins.
            try
            {
                object registryValue = Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Prilaro\\Tools",
                    "CalnelixPlayerToolsPath" + NameExtension, null);
                if (registryValue == null)
                {
                    registryValue = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Prilaro\\Tools",
                        "CalnelixPlayerToolsPath" + NameExtension, null);
                }
                // A non-string registry value makes this cast throw. The empty catch swallows it
                // and couldGetPath stays false, so the fallback path is used.
                string toolsDir = (string)registryValue;
                couldGetPath = !string.IsNullOrEmpty(toolsDir);
                if (couldGetPath)
                {
                    // If GetFullPath throws here, couldGetPath is already true, so the finally
                    // block skips the fallback. Path then stays null and the method ends in
                    // DirectoryNotFoundException.
                    path = Path.GetFullPath(toolsDir);
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                // Fallback example: with NameExtension set to Dev, the path becomes
                // C:\CalnelixDev\CalnelixPlayerTools.
                if (!couldGetPath)
                {
                    path = @"C:\Calnelix" + NameExtension + @"\CalnelixPlayerTools";
                }
            }

            // The registry path and the fallback path must both exist on disk to be returned.
            // Otherwise the exception message shows the path that was tried, which is empty when
            // path is null.
            if (path == null || !Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("Missing tools directory (" + path + ")");
            }

            return path;
        }
    }
}
