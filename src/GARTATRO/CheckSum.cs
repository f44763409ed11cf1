using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace GARTATRO
{
    class CheckSum
    {
        /// <summary>
        /// This method exposes a public way to check the module checksum
        /// </summary>
        /// <param name="moduleName">The dll's name we want to check</param>
        /// <param name="keySHA256">The computed key that acts as reference</param>
        /// <returns>When the computed checksum matches the given asset we get True, otherwise we get False</returns>
        public static bool ControlModuleChecksum(string moduleName, string keySHA256)
        {
            // Stays false when no module of that name is loaded, when the file cannot be read, or
            // when any exception is thrown.
            bool res = false;
            try
            {
                Process CurrentProcess = Process.GetCurrentProcess();
                ProcessModuleCollection ProcessModules = CurrentProcess.Modules;

                // Every loaded module is scanned and a later match can set the result but never
                // clear it, so one matching copy is enough.
                for (int i = 0; i < ProcessModules.Count; i++)
                {
                    ProcessModule pMod = ProcessModules[i];
                    string filenameOnly = Path.GetFileName(pMod.FileName);

                    // Module names are compared case-insensitively, so "Foo.DLL" matches
                    // "foo.dll"; a process can list the same file more than once.
                    if (filenameOnly.ToLowerInvariant() == moduleName.ToLowerInvariant())
                    {
                        byte[] fileHash;

                        if (GetFileHash(pMod.FileName, out fileHash))
                        {
                            // The digest is built as lowercase hex, two digits per byte, so a
                            // SHA-256 gives 64 characters; the reference key must be lowercase hex
                            // too, as Equals is case-sensitive.
                            string filehash_str = "";
                            for (int j = 0; j < fileHash.Length; j++)
                                filehash_str += fileHash[j].ToString("x02");

                            // Check reference file and Sha256 compare
                            if (filehash_str.Equals(keySHA256))
                                res = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
            return res;
        }

        /// <summary>
        /// This method exposes a public way to check the file checksum
        /// </summary>
        /// <param name="filePath">Path of the file we want to check</param>
        /// <param name="keySHA256">The computed key that acts as reference</param>
        /// <returns>When the computed checksum matches the given asset we get True, otherwise we get False</returns>
        public static bool ControlFileChecksum(string filePath, string keySHA256)
        {
            bool res = false;

            byte[] fileHash;

            // Unlike the module check, this method does not catch exceptions, so a null or
            // malformed path can throw to the caller.
            if (GetFileHash(filePath, out fileHash))
            {
                // Same lowercase hex encoding as the module check, for example bytes 0x0A 0xFF
                // become "0aff".
                string filehash_str = "";
                for (int j = 0; j < fileHash.Length; j++)
                    filehash_str += fileHash[j].ToString("x02");

                // Check reference file and Sha256 compare
                if (filehash_str.Equals(keySHA256))
                    res = true;
            }

            return res;
        }

        /// <summary>
        /// This method gives the hashValue of the file given its path
        /// </summary>
        /// <param name="filePath">Path of the file we want to get the hashValue of</param>
        /// <param name="hashValue">The hashvalue to return</param>
        /// <returns>Returns true if a hashValue was extracted, and it's value placed in the ref :hashValue</returns>
        private static bool GetFileHash(string filePath, out byte[] hashValue)
        {
            // Stays null when the method returns false, so callers must test the return value
            // before using it.
            hashValue = null;
            SHA256 mySHA256 = SHA256.Create();
            FileInfo fInfo = new FileInfo(filePath);

            // Only read and permission failures are turned into false; any other exception escapes
            // to the caller.
            try
            {
                // Create a fileStream for the file.
                FileStream fileStream = fInfo.Open(FileMode.Open, FileAccess.Read);

                // Be sure it's positioned to the beginning of the stream.
                fileStream.Position = 0;

                // Compute the hash of the fileStream.
                hashValue = mySHA256.ComputeHash(fileStream);

                fileStream.Close();

                return true;
            }
            catch (IOException e)
            {

            }
            catch (UnauthorizedAccessException e)
            {

            }

            return false;
        }

        /// <summary>
        /// Builds the read SHA256 value as text
        /// </summary>
        /// <param name="array">Value for the sha256</param>
        private static void PrintByteArray(byte[] array)
        {
            string res = "";
            int i;
            for (i = 0; i < array.Length; i++)
            {
                res += (string.Format("{0:x02} ", array[i]));
            }
        }
    }
}
