/*
 * File-system helpers: load an image file into a texture, count the files in a directory tree or
 * the entries in a zip, copy a file with progress and cancellation, pick a free numbered name, and
 * report directory size and free disk space. A missing path generally yields false, null or zero
 * rather than an exception; the exceptions are where a stream or zip is opened directly.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.Linq;
using System.Runtime.InteropServices;

namespace GARTATRO.Tools
{
    public static class Utility
    {
        public static bool LoadImage (string p_path, out Texture2D p_texture2D)
        {
            if ( File.Exists ( p_path ) == false )
            {
                p_texture2D = null;
                return false;
            }

            byte [] filedata = File.ReadAllBytes ( p_path );
            // The 1x1 texture is a placeholder that LoadImage resizes to the decoded image. When
            // LoadImage returns false because the data cannot be decoded, the out texture is still
            // set.
            p_texture2D = new Texture2D ( 1, 1 );
            return p_texture2D.LoadImage ( filedata );

        }

        public static long GetNumberOfFileInZip(string p_zipPath)
        {
            ZipFile file = new ZipFile(p_zipPath);
            // Count is the number of entries in the archive.
            long numberOfFiles = file.Count;
            file.Close();

            return numberOfFiles;
        }

        public static int GetNumberOfFile(string p_directory)
        {
            return GetNumberOfFile(new DirectoryInfo(p_directory));
        }

        /// <summary>
        /// Counts files at every depth, but not the directories themselves; a missing directory
        /// gives 0.
        /// </summary>
        public static int GetNumberOfFile(DirectoryInfo p_directory)
        {
            if(p_directory.Exists == false)
                return 0;

            int number = p_directory.GetFiles().Length;

            foreach (var directory in p_directory.GetDirectories())
                number += GetNumberOfFile(directory);

            return number;
        }

        public static void CopyWithProgress(string p_source, string p_target, Action<float> p_progress = null, Func<bool> p_cancel = null)
        {
            // The buffer is 16 MiB, so progress is reported at most once per 16 MiB read.
            byte[] buffer = new byte[0x1000000];

            using (var source = new FileStream(p_source, FileMode.Open, FileAccess.Read))
            {
                long total = source.Length;

                using (var destination = new FileStream(p_target, FileMode.Create, FileAccess.Write))
                {
                    long totalBytes = 0;
                    int currentBlockSize = 0;

                    // Read can return fewer bytes than requested; the loop ends when it returns 0.
                    while ((currentBlockSize = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        totalBytes += currentBlockSize;
                        // Progress is the fraction, from 0 to 1, of bytes read so far; for
                        // example, a 40 MiB file reports about 0.4, 0.8 and 1.0. An empty source
                        // never enters the loop, so no progress is reported.
                        float percentage = (float)totalBytes / (float)total;
                        destination.Write(buffer, 0, currentBlockSize);

                        if(p_progress != null)
                            p_progress(percentage);

                        // Cancellation is checked after each block is written, so a cancelled copy
                        // leaves a partial target file.
                        if (p_cancel != null && p_cancel())
                        {
                            break;
                        }
                    }
                }
            }
        }

        private static string s_incrementalRegexSuffix = @"( *\(\d\))?$";

        /// <summary>
        /// Example: for "Map", with "Map" and "Map (1)" taken, the result is "Map (2)". A name
        /// ending in ")" gets no space, so a taken "Map (1)" yields "Map (1)(1)". An empty name
        /// returns null, and a null list throws in Any.
        /// </summary>
        public static string GetIncrementalName(string p_name, List<string> p_unavailableNames)
        {
            if (string.IsNullOrEmpty(p_name))
            {
                return null;
            }
            else if (p_unavailableNames.Any() == false)
            {
                return p_name;
            }
            else if (p_unavailableNames.Contains(p_name) == false)
            {
                return p_name;
            }
            else
            {
                int i = 1;
                if (!p_name.EndsWith(")"))
                    p_name += " ";
                string tempName = string.Format("{0}({1})", p_name, i++);
                while (p_unavailableNames.Contains(tempName))
                {
                    tempName = string.Format("{0}({1})", p_name, i++);
                }
                return tempName;
            }
        }

        public static long GetDirectorySize(this string p_path)
        {
            if (!Directory.Exists(p_path))
                return 0;

            DirectoryInfo di = new DirectoryInfo(p_path);
            // Sums the lengths of all files at every depth below the directory.
            return di.GetFiles("*.*", SearchOption.AllDirectories).Sum(p_file => p_file.Length);
        }

        public static long GetDiskFreeSpace(this string p_path)
        {
            if (!Directory.Exists(p_path))
                return 0;

            var fullPath = new FileInfo(p_path);
            // The root of the full path, such as C:\, is what gets passed to the disk query.
            string driveLetter = Path.GetPathRoot(fullPath.FullName);

            if(Win32Native.GetDiskFreeSpaceEx(driveLetter, out ulong freebytesAvail, out ulong totalBytes, out ulong freeBytes))
            {
                // Returns the first out value, the bytes available to the caller.
                return (long)freebytesAvail;
            }
            else
            {
                // On failure the last Win32 error is logged and 0 is returned, the same value as
                // for a missing directory, so a result of 0 does not tell the two cases apart.
                var errorCode = Marshal.GetLastWin32Error();
                Debug.LogWarning("Unable to obtain informations on " + driveLetter + " disc. Error code: " + errorCode);
                return 0;
            }
        }
    }
}
