/*
 * Declares the Windows GetDiskFreeSpaceEx call, which gives free and total bytes for the volume
 * holding a directory; false means failure.
 */
using System.Runtime.InteropServices;

namespace GARTATRO.Tools
{
    static class Win32Native
    {
        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        internal static extern bool GetDiskFreeSpaceEx(string l_directoryName, out ulong l_freeBytesAvailable, out ulong l_totalNumberOfBytes, out ulong l_totalNumberOfFreeBytes);
    }
}
