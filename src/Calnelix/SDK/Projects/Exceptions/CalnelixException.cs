using System;
using System.IO;

namespace Calnelix.SDK.Projects.Exceptions
{
    /// <summary>
    /// A config file of a repository could not be read.
    /// </summary>
    public class CalnelixException : Exception
    {
        public CalnelixException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A file could not be deleted because another process holds it.
    /// </summary>
    public class FileLockedException : IOException
    {
        public FileLockedException(string filePath) : base("File is locked: " + filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }
}
