/*
 * Internal contract for project storage: streams and existence checks take paths relative to the
 * container, and Save takes an optional path.
 */
using System.IO;

namespace Calnelix.SDK.Projects.Containers
{
    interface IProjectContainer
    {
        string WorkingPath { get; }

        void SetSourcePath(string basePath);

        Stream GetWriteStream(string relativePath);
        Stream GetReadStream(string relativePath);

        bool FileExists(string relativePath);
        bool DirectoryExists(string relativePath);

        void Save(string path = null);
    }
}
