using System;
using System.Runtime.InteropServices;

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// The licence check of the native library. When check_licence fails, the error message is a
    /// native ANSI string, read with Marshal.PtrToStringAnsi.
    /// </summary>
    public class Licence
    {
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_check_licence")] public static extern bool check_licence();
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_get_licence_error_msg")] public static extern IntPtr get_error_msg();

        /// <summary>
        /// The same message as get_error_msg: the native side keeps it in one buffer.
        /// </summary>
        public static readonly IntPtr error_msg = get_error_msg();
    }
}
