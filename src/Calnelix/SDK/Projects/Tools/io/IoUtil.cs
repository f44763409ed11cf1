/*
 * Static file-system helpers: a tree copy that places the result under the source's parent-folder
 * name, a forced recursive delete, and path comparison that ignores case and path form.
 */
using System.IO;
using log4net;

namespace Calnelix.SDK.Projects.Tools.io
{
    public static class IOUtil
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(IOUtil));

        public static void CopyDirectory(string iSourcePath, string iDestinationPath)
        {
            // The target is built by plain concatenation, so iDestinationPath must end with a
            // separator. E.g. source C:\a\b and destination D:\out\ give D:\out\a, and
            // C:\a\b\x.txt is copied to D:\out\a\x.txt by replacing the source prefix.
            Directory.CreateDirectory(iDestinationPath + Directory.GetParent(iSourcePath).Name);

            foreach (string dirPath in Directory.GetDirectories(iSourcePath, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(iSourcePath, iDestinationPath + Directory.GetParent(iSourcePath).Name + @"\"));
            foreach (string newPath in Directory.GetFiles(iSourcePath, "*.*", SearchOption.AllDirectories))
                File.Copy(newPath, newPath.Replace(iSourcePath, iDestinationPath + Directory.GetParent(iSourcePath).Name + @"\"), true);

            //delete all .meta files (unity project compatibility)
            foreach (string newPath in Directory.GetFiles(iDestinationPath, "*.meta", SearchOption.AllDirectories))
                File.Delete(newPath);
        }
        /// <summary>
        /// Each file's attributes are reset to Normal first because File.Delete fails on read-only
        /// files. Subfolders are emptied depth-first before the final delete, and the first file
        /// that still cannot be deleted stops the whole operation with an Exception naming it.
        /// </summary>
        public static void ForceDeleteDirectory(string iPath)
        {
            string[] files = Directory.GetFiles(iPath);
            string[] dirs = Directory.GetDirectories(iPath);

            foreach (string file in files)
            {
                try
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("File deletion error : " + file + "\n" + ex.Message);
                }
            }

            foreach (string dir in dirs)
                ForceDeleteDirectory(dir);

            Directory.Delete(iPath, true);
        }

        public static string NormalizePath(string iPath)
        {
            // The Uri step accepts file URIs as well as plain absolute paths, and upper-casing
            // makes ComparePaths case-insensitive; a relative path is rejected by the Uri
            // constructor.
            return Path.GetFullPath(new System.Uri(iPath).LocalPath).ToUpperInvariant();
        }

        public static bool ComparePaths(string iPath1, string iPath2)
        {
            return NormalizePath(iPath1).Equals(NormalizePath(iPath2));
        }
    }
}
