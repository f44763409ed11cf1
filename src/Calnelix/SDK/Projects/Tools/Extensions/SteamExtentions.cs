/*
 * Copies a stream in 16 KB chunks, starting at each stream's current position, until Read returns
 * zero.
 */
using System.IO;

namespace Calnelix.SDK.Projects.Tools.Extensions
{
    public static class SteamExtentions
    {
        public static void CopyStreamTo(this Stream input, Stream output)
        {
            var buffer = new byte[16*1024];
            int read;

            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                output.Write(buffer, 0, read);
        }
    }
}
