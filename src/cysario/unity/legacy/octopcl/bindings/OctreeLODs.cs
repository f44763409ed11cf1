using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace cysario.unity.legacy.octopcl.bindings
{
    /// <summary>
    /// The legacy LOD builder of the native library: a scan is cut into keys, and each key into
    /// levels of detail made of patches (sub LODs) of points.
    /// </summary>
    public class OctreeLODs
    {
        [DllImport("octopcl", EntryPoint = "octopcl_lods_create_manager")] public static extern IntPtr create_manager();
        [DllImport("octopcl", EntryPoint = "octopcl_lods_delete_manager")] public static extern void delete_manager(IntPtr manager);
        [DllImport("octopcl", EntryPoint = "octopcl_lods_set_resolution")] public static extern void set_resolution(IntPtr manager, float resolution);
        [DllImport("octopcl", EntryPoint = "octopcl_lods_build")] public static extern void build_LODs(IntPtr manager, int root_LOD, int nb_lods, IntPtr lods);

        /// <summary>
        /// The LODs whose bit is set in mask, lowest first: 47 (binary 101111) gives 0, 1, 2, 3, 5.
        /// </summary>
        public static int[] mask_to_lods(int mask)
        {
            List<int> lods = new List<int>();
            for (int i = 0; i < 31; i++)
                if ((mask & (1 << i)) != 0)
                    lods.Add(i);
            return lods.ToArray();
        }

        public class Patch
        {
            [DllImport("octopcl", EntryPoint = "octopcl_lods_get_nb_keys")] public static extern UInt32 get_nb_keys(IntPtr manager);
            [DllImport("octopcl", EntryPoint = "octopcl_lods_get_keys")] public static extern void get_keys(IntPtr manager, IntPtr keys);
            [DllImport("octopcl", EntryPoint = "octopcl_lods_get_nb_subLODs")] public static extern UInt32 get_nb_subLODs(IntPtr manager, UInt64 key, int lod);
            [DllImport("octopcl", EntryPoint = "octopcl_lods_get_subLOD_size")] public static extern UInt32 get_subLOD_size(IntPtr manager, UInt64 key, int lod, int id);
            [DllImport("octopcl", EntryPoint = "octopcl_lods_get_subLOD_point")] public static extern void get_subLOD_point(IntPtr manager, UInt64 key, int lod, int id, IntPtr points);

            /// <summary>
            /// Four floats per point, r, g, b, a from 0 to 1.
            /// </summary>
            [DllImport("octopcl", EntryPoint = "octopcl_lods_get_subLOD_RGBAcolor")] public static extern void get_subLOD_RGBAcolor(IntPtr manager, UInt64 key, int lod, int id, IntPtr colors);
            [DllImport("octopcl", EntryPoint = "octopcl_lods_get_aabb")] public static extern void get_aabb(IntPtr manager, UInt64 key, IntPtr aabb);
            [DllImport("octopcl", EntryPoint = "octopcl_lods_get_splatsize")] public static extern float get_splatsize(IntPtr manager, int lod);
            [DllImport("octopcl", EntryPoint = "octopcl_lods_get_subLOD_splatsize")] public static extern float get_subLOD_splatsize(IntPtr manager, UInt64 key, int lod);
        }
    }
}
