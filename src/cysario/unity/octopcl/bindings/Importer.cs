/*
 * Binds the native importer. One of three Create calls makes an importer handle, which the option
 * setters then configure. ImportFilePath loads a file into a manager, or CreateDBFilePath writes
 * an octree database whose progress CreateDBProgress reports. The handle is then passed to Delete.
 * The extension check decides which file names count as scans.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// Reads scan files into a point cloud or octree manager, or into an octree database file. The
    /// options are set on the importer before the import.
    /// </summary>
    public class Importer
    {
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_create_importer")] public static extern IntPtr Create();
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_create_octree_importer")] public static extern IntPtr CreateOctree();
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_create_octree_db_importer")] public static extern IntPtr CreateOctreeDB();
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_delete_importer")] public static extern void Delete(IntPtr importer);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_importer_invert_yz")] public static extern void InvertYZ(IntPtr importer, bool invert);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_importer_compute_normals")] public static extern void ComputeNormals(IntPtr importer, bool compute, int nn);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_importer_bilateral_filter")] public static extern void BilateralFilter(IntPtr importer, bool filter, float radius, float sigma_color, int nn);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_importer_compute_distances")] public static extern void ComputeDistances(IntPtr importer, bool compute);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_importer_import_file_path")] public static extern void ImportFilePath(IntPtr importer, IntPtr manager, string filePath);
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_importer_create_db_file_path")] public static extern void CreateDBFilePath(IntPtr importer, string filePath, string dBFilePath);

        /// <summary>
        /// Progress of CreateDBFilePath from 0 to 1; the current stage name is written into stage.
        /// </summary>
        [DllImport(Octopcl.Library, EntryPoint = "octopcl_importer_create_db_progress")] public static extern float CreateDBProgress(IntPtr importer, StringBuilder stage, int capacity);

        /// <summary>
        /// Entries are lowercase and start with a dot, the form IsValidExtension compares against,
        /// so any entry added here must keep that form.
        /// </summary>
        public static readonly string[] Extensions = { ".pts", ".ptx", ".e57", ".las" };

        public static bool IsValidExtension(string filePath)
        {
            // Path.GetExtension keeps the leading dot and takes only the last extension, and
            // lowercasing makes the test case-blind: "Scan.E57" gives ".e57" and passes, while
            // "scan.e57.bak" gives ".bak" and fails. A null path throws at ToLowerInvariant.
            return Extensions.Contains(Path.GetExtension(filePath).ToLowerInvariant());
        }
    }
}
