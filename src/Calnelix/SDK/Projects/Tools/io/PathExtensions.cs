/*
 * Groups file-system helpers: extension constants for project and surface-model files;
 * PathExtensions, covering path building, existence checks, copying, deletion with retries and
 * name cleaning; and SecureDelete, which turns locked-file errors into FileLockedException. The
 * existence-check and create helpers return their input so calls can be chained, except
 * CreateDirectoryForFile, which returns the parent folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using Calnelix.SDK.Projects.Exceptions;
using Calnelix.SDK.Projects.Managers;
using Calnelix.SDK.Projects.Tools.Extensions;

namespace Calnelix.SDK.Projects.Tools.io
{
    public static class CalnelixExtensions
    {
        public const string OldCalnelixProject = ".diotaplayer";
        public const string CalnelixProject = ".dpp";

        /// <summary>
        /// Entries are lowercase with a leading dot because HasExtensions lowercases only the
        /// file's extension before looking it up here.
        /// </summary>
        public static readonly IEnumerable<String> SurfacicModels 
            = new List<string>
            {
                ".catpart", 
                ".catproduct", 
                ".jt", 
                ".3dxml", 
                ".cgr"
            };
    }

    public static class PathExtensions
    {
        /// <summary>
        /// Moves an existing file aside so its path is free again; a missing file is left alone.
        /// </summary>
        public static void RenameAndIncrementIfExist(string path)
        {
            path = Path.GetFullPath(path);
            if (File.Exists(path))
            {
                string dir = Path.GetDirectoryName(path);
                string file = Path.GetFileName(path);
                DirectoryInfo dirInfo = new DirectoryInfo(dir);
                // Siblings are found as name.*, e.g. log.txt with log.txt.001 and log.txt.007
                // already present moves log.txt to log.txt.008.
                FileInfo[] fileInfos = dirInfo.GetFiles(file + ".*");
                int extMax = 0;
                foreach (FileInfo fi in fileInfos)
                {
                    int curInd;
                    // Only purely numeric extensions count; a sibling such as log.txt.bak is
                    // ignored, and with none found the first suffix is 001.
                    if (Int32.TryParse(Path.GetExtension(fi.Name).TrimStart('.'), out curInd) && curInd > extMax)
                        extMax = curInd;
                }
                File.Move(path, Path.Combine(dir, string.Format("{0}.{1:000}", file, (++extMax))));
            }
        }

        /// <summary>
        /// return relative path of an absolute path from a folder
        /// </summary>
        public static string GetRelativePath(string iFileAbsolutePath, string iFolderRelativePath)
        {
            string folder = iFolderRelativePath;
            Uri pathUri = new Uri(iFileAbsolutePath);
            // Without the trailing separator the folder Uri would be read as a file and the result
            // would be relative to its parent. E.g. folder C:\proj and file C:\proj\a\b.txt give
            // a\b.txt.
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                folder += Path.DirectorySeparatorChar;
            Uri folderUri = new Uri(folder);
            // Unescaping turns sequences such as %20 back into spaces.
            return Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString().Replace('/', Path.DirectorySeparatorChar));
        }

        public static string GetSavedDirOrDefault(string savedDir, Environment.SpecialFolder defaultDirEnum)
        {
            return GetSavedDirOrDefault(savedDir, Environment.GetFolderPath(defaultDirEnum));
        }

        public static string GetSavedDirOrDefault(string savedDir, string defaultDir)
        {
            if (Directory.Exists(savedDir))
            {
                return savedDir;
            }
            else
            {
                return defaultDir;
            }
        }

        public static string GetSavedDirOrDefault(string savedDir, Environment.SpecialFolder defaultDirEnum, ref bool dirError)
        {
            return GetSavedDirOrDefault(savedDir, Environment.GetFolderPath(defaultDirEnum), ref dirError);
        }

        /// <summary>
        /// dirError is set only when a non-empty saved path is missing; a null or empty one falls
        /// back to defaultDir without flagging an error.
        /// </summary>
        public static string GetSavedDirOrDefault(string savedDir, string defaultDir, ref bool dirError)
        {
            dirError = false;
            if (!savedDir.IsNullOrEmpty() && !Directory.Exists(savedDir))
            {
                dirError = true;
            }
            if (Directory.Exists(savedDir))
            {
                return savedDir;
            }
            else
            {
                return defaultDir;
            }
        }

        public static string GetRelativePathExt(this string iFileAbsolutePath, string iFolderRelativePath)
        {
            return GetRelativePath(iFileAbsolutePath, iFolderRelativePath);
        }

        public static string CombinePaths(params string[] paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths");
            }
            // Aggregate folds left with Path.Combine, e.g. ("a", "b", "c") gives a\b\c; an empty
            // array throws InvalidOperationException, and a rooted later segment discards
            // everything before it.
            return paths.Aggregate(Path.Combine);
        }

        public static string CreateIfNotExist(this string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        public static string CheckIfDirectoryExist(this string path)
        {
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException(path);

            return path;
        }

        public static string CheckIfFileExist(this string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException(Path.GetFileName(path), path);

            return path;
        }

        public static string CreateDirectoryForFile(this string path)
        {
            // For a bare file name the directory part is empty and nothing is created; the
            // returned folder, not the file path, is what callers get back.
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            return dir;
        }

        public static bool HasExtension(string file, string ext)
        {
            // Comparison lowercases both sides, and ext must include the leading dot, as in
            // ".dpp".
            return Path.GetExtension(file).ToLower() == ext.ToLower();
        }

        public static bool HasExtensions(string file, IEnumerable<string> exts)
        {
            return exts.Contains(Path.GetExtension(file).ToLower());
        }


        public static bool IsDIrectory(string path)
        {
            // GetAttributes throws if the path does not exist, so this cannot be used as an
            // existence test.
            FileAttributes attr = File.GetAttributes(path);

            return (attr & FileAttributes.Directory) == FileAttributes.Directory;
        }

        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs = true)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subfolders are listed before the destination is created, so a destination inside the
            // source is not copied into itself.
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // overwrite is false, so a file that already exists in the destination makes the
                // copy fail with IOException partway through.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
        

        /// <summary>
        /// Retries once after 500 ms; a second failure propagates to the caller.
        /// </summary>
        public static void TryDeleteDirectory2(string path, bool recursive = false)
        {
            try
            {
                Directory.Delete(path, recursive);
            }
            catch
            {
                System.Threading.Thread.Sleep(500);
                Directory.Delete(path, recursive);
            }
        }
        /// <summary>
        /// Children are deleted bottom-up before the folder itself, then IOException or access
        /// errors get one immediate retry whose failure propagates.
        /// </summary>
        public static void TryDeleteDirectory(string path)
        {
            foreach (var i in Directory.GetDirectories(path))
            {
                TryDeleteDirectory(i);
            }
            try
            {
                Directory.Delete(path, true);
            }
            catch (IOException)
            {
                Directory.Delete(path, true);
            }
            catch (UnauthorizedAccessException)
            {
                Directory.Delete(path, true);
            }
        }

        public static bool IsDirectoryEmpty(string path)
        {
            // Counts files and subfolders alike; a missing path throws rather than returning true.
            if (Directory.GetFileSystemEntries(path).Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any error, including a locked file, is swallowed, so the caller cannot tell whether the
        /// file was removed.
        /// </summary>
        public static void TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
            }
        }

        public static string RemoveInvalidChar(this string path)
        {
            // Because the invalid file-name characters include separators and the colon on
            // Windows, a full path loses them too, e.g. C:\a becomes Ca.
            return _regex.Replace(path, "");
        }

        /// <summary>
        /// This must stay above _regex, since static fields initialise in text order and _regex
        /// reads it.
        /// </summary>
        private static readonly string _regexSearch = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
        private static readonly System.Text.RegularExpressions.Regex _regex = new System.Text.RegularExpressions.Regex(
            string.Format("[{0}]", System.Text.RegularExpressions.Regex.Escape(_regexSearch)));
    }

	public class SecureDelete
	{
		public static void DeleteFile(string filePath)
		{
			try
			{
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
				}
			}
			catch (IOException ioe)
			{
				// The low 16 bits of the HRESULT hold the Win32 error code; only sharing or lock
				// violations become FileLockedException, and any other IOException is absorbed and
				// the method returns normally.
				var errorCode = System.Runtime.InteropServices.Marshal.GetHRForException(ioe) & ((1 << 16) - 1);
				// ERROR_SHARING_VIOLATION(32)
				// ERROR_LOCK_VIOLATION(33)

				if (errorCode == 32 || errorCode == 33)
					throw new FileLockedException(filePath);
			}
		}
	}
}
