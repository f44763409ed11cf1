/*
 * Packs a folder into a zip archive and unpacks one back into a folder, by default the
 * "CurrentArchive" folder under the projects folder. Load deletes the target folder and checks
 * that every entry stays inside it. Only then does it extract, with UTF-8 names. The async
 * variants store a completion callback in one static field and then run Load or Save on a new
 * thread. Whichever Load or Save finishes next invokes that callback once and then clears it.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Calnelix.SDK.Projects;
using Calnelix.SDK.Projects.Tools.io;
using Ionic.Zip;

namespace Calnelix.SDK.Projects.Tools.Archive
{
    public class CalnelixArchive
    {
        public delegate void OnThreadFinished(string iPath);
        /// <summary>
        /// A single pending callback shared by loads and saves, including synchronous calls made
        /// while an async operation is waiting; it holds no queue.
        /// </summary>
        static OnThreadFinished m_onThreadFinished = null;

        private const string m_currentArchiveFolderName = "CurrentArchive";

        //-----------------------------------------//
        public static string GetCurrentArchiveDataPath()
        {
            // Creates the folder on first use, so callers can rely on it existing.
            string path = Path.Combine(CalnelixPaths.GetFolder(CalnelixFolders.Projects), m_currentArchiveFolderName);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        //-----------------------------------------//
        public static void Load(string iSourceFilePath, string iOutputDirectoryPath, EventHandler<ExtractProgressEventArgs> extractEventAction = null)
        {
            // Removes any earlier extraction, so files from a previous archive do not mix with the
            // new ones.
            if (Directory.Exists(iOutputDirectoryPath))
                PathExtensions.TryDeleteDirectory(iOutputDirectoryPath);

            try
            {
                Encoding utf8Encoding = Encoding.UTF8;
                Encoding.GetEncoding("IBM861");
                using (ZipFile zip = ZipFile.Read(iSourceFilePath, new ReadOptions { Encoding = utf8Encoding }))
                {
                    zip.ExtractProgress += extractEventAction;
                    zip.AlternateEncoding = Encoding.UTF8;
                    zip.AlternateEncodingUsage = ZipOption.AsNecessary;
                    // Runs before ExtractAll, so an archive with any escaping entry writes nothing
                    // at all.
                    EnsureEntriesWithinFolder(zip, iOutputDirectoryPath);
                    zip.ExtractAll(iOutputDirectoryPath);
                }
                new ZipFile(iSourceFilePath);
            }
            catch (Exception e)
            {
                // Any failure, including the escape check, surfaces as this wrapper with the
                // original as inner exception.
                throw new Exception("Error while loading archive", e);
            }

            // Reached only when extraction succeeded, so the callback gets the output folder and
            // fires at most once.
            if (m_onThreadFinished != null)
            {
                m_onThreadFinished(iOutputDirectoryPath);
                m_onThreadFinished = null;
            }
        }

        //-----------------------------------------//
        private static void EnsureEntriesWithinFolder(ZipFile zip, string iOutputDirectoryPath)
        {
            string root = Path.GetFullPath(iOutputDirectoryPath);
            // The trailing separator keeps a sibling folder from passing the prefix test. With
            // root "out", a resolved entry "out2/x" would start with "out" but does not start with
            // "out/".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            foreach (ZipEntry entry in zip)
            {
                // Path.GetFullPath resolves ".." segments, so an entry such as "../x" resolves
                // outside root and is rejected.
                string target = Path.GetFullPath(Path.Combine(root, entry.FileName));
                if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("Archive entry points outside the output folder: " + entry.FileName);
            }
        }

        //-----------------------------------------//
        public static void Load(string iSourceFilePath)
        {
            Load(iSourceFilePath, GetCurrentArchiveDataPath());
        }

        //-----------------------------------------//
        public static void LoadAsync(string iSourceFilePath, OnThreadFinished iOnLoadFinished)
        {
            // The callback is stored before the thread starts, and the folder path is resolved on
            // the calling thread.
            m_onThreadFinished = iOnLoadFinished;
            var path = GetCurrentArchiveDataPath();
            Thread thread = new Thread(() =>
            {
                try
                {
                    Load(iSourceFilePath, path);
                }
                catch (Exception)
                {
                    // A failed load does not fire the callback, so the pending callback is cleared.
                    m_onThreadFinished = null;
                }
            });
            thread.Start();
        }

        //-----------------------------------------//
        public static void Save(string iFilePath)
        {
            Save(GetCurrentArchiveDataPath(), iFilePath); 
        }

        //-----------------------------------------//
        public static void Save(string iDirectoryPath, string iDestinationFilePath)
        {

            // The destination is removed first, so the new archive never mixes with an older file
            // at the same path.
            if (File.Exists(iDestinationFilePath))
                File.Delete(iDestinationFilePath);

            FileStream archiveFile = new FileStream(iDestinationFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            ZipFile zip = new ZipFile(Encoding.UTF8) {AlternateEncoding = Encoding.UTF8, AlternateEncodingUsage = ZipOption.AsNecessary};
            // Adds the folder's contents recursively.
            zip.AddDirectory(iDirectoryPath);
            zip.Comment = "This zip archive of a Calnelix player configuration";
            zip.Save(archiveFile);
            archiveFile.Close();

            // Invoked only after the archive is written and closed, so the callback sees a
            // complete file.
            if (m_onThreadFinished != null)
            {
                m_onThreadFinished(iDestinationFilePath);
                m_onThreadFinished = null;
            }
        }

        //-----------------------------------------//
        public static void SaveAsync(string iFilePath, OnThreadFinished iOnSaveFinished)
        {
            m_onThreadFinished = iOnSaveFinished;
            var path = GetCurrentArchiveDataPath();
            Thread thread = new Thread(() => Save(path, iFilePath));
            thread.Start();
        }
    }
}
