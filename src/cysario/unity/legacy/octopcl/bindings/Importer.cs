/*
 * Binds the legacy native scan import into an OctreeLODs manager, and takes its extension check
 * from the newer Importer so both accept the same files.
 */
using System;
using System.Runtime.InteropServices;

namespace cysario.unity.legacy.octopcl.bindings
{
    /// <summary>
    /// The legacy scan import into an OctreeLODs manager.
    /// </summary>
    public class Importer
    {
        /// <summary>
        /// All four bind one native entry point, so the name chosen never changes which native code
        /// runs.
        /// </summary>
        [DllImport("octopcl", EntryPoint = "octopcl_lods_import_file")] public static extern void import_PTS(IntPtr manager, string path, bool invert_YZ);
        [DllImport("octopcl", EntryPoint = "octopcl_lods_import_file")] public static extern void import_PTX(IntPtr manager, string path, bool invert_YZ);
        [DllImport("octopcl", EntryPoint = "octopcl_lods_import_file")] public static extern void import_E57(IntPtr manager, string path, bool invert_YZ);
        [DllImport("octopcl", EntryPoint = "octopcl_lods_import_file")] public static extern void import_LAS(IntPtr manager, string path, bool invert_YZ);

        public static bool IsValidExtension(string path)
        {
            // Fully qualified because this class is also named Importer.
            return cysario.unity.octopcl.bindings.Importer.IsValidExtension(path);
        }
    }
}
