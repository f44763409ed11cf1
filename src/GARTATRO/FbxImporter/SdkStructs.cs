/*
 * Mirrors the native importer's structs and callback signatures. Sdk reads these structs in place
 * through pointers returned by the library, so field order and types have to match the native
 * definitions. IntPtr fields are native strings or int arrays that Sdk copies out before the
 * matching release call. The int-coded format, filter, wrap and alpha fields are read through the
 * nested enums here or through Sdk's converters.
 */
using System;
using System.Runtime.InteropServices;

namespace GARTATRO.FbxImporter
{
    /// <summary>
    /// A one-byte signed value passed to the end callback, where CANCELED is reported separately
    /// from FAILED.
    /// </summary>
    public enum SdkResult : sbyte
    {
        FAILED = -1,
        SUCCEED = 0,
        CANCELED = 1,
    }

    internal struct SdkScene
    {
        public int id;
        public IntPtr name;
        public int root_count;
        /// <summary>
        /// Native array of root_count ints, copied out by ConvertScene.
        /// </summary>
        public IntPtr root_ids;
    }

    internal struct SdkNode
    {
        public int id;
        public IntPtr name;
        public int parent_id;
        public int children_count;
        /// <summary>
        /// Native array of children_count ints, copied out by ConvertNode.
        /// </summary>
        public IntPtr children_ids;
        public float local_position_x;
        public float local_position_y;
        public float local_position_z;
        /// <summary>
        /// w comes before x, y and z here, and ConvertNode reorders them into Quaternion(x, y, z,
        /// w).
        /// </summary>
        public float local_rotation_w;
        public float local_rotation_x;
        public float local_rotation_y;
        public float local_rotation_z;
        public float local_scale_x;
        public float local_scale_y;
        public float local_scale_z;
        public int mesh_id;
    }

    internal struct SdkMesh
    {
        public int id;
        public IntPtr name;
        public int submesh_count;
        public int material_count;
        public IntPtr material_ids;
        public int index_count;
        public int vertex_count;
        /// <summary>
        /// The bool fields are read directly through the pointer, so their size and position must
        /// match the native struct.
        /// </summary>
        public bool has_normals;
        public int uv_count;
        public bool has_tangents;
        public bool has_colors;
    }

    internal struct SdkSubmesh
    {
        public int index_start;
        public int index_count;
        public int vertex_start;
        public int vertex_count;
        public float min_x;
        public float min_y;
        public float min_z;
        public float max_x;
        public float max_y;
        public float max_z;
    }

    internal struct SdkMaterial
    {
        public int id;
        public IntPtr name;
        public float metallic_factor;
        public float smoothness_factor;
        
        public float base_color_r;
        public float base_color_g;
        public float base_color_b;
        public float base_color_a;
        public int base_texture_id;
        public int normal_texture_id;
        public float normal_texture_scale;
        /// <summary>
        /// Cast by value into Material.AlphaMode by ConvertMaterial.
        /// </summary>
        public int alpha_mode;
        public float alpha_cutoff;

        public enum AlphaMode
        {
            Opaque,
            Cutout,
            Transparent
        }
    };

    internal struct SdkTexture
    {
        public int id;
        public IntPtr name;
        public IntPtr path;
        public int width;
        public int height;
        public int format;
        public int filter_mode;
        public int warp_mode;
        public int is_linear;

        /// <summary>
        /// None makes ConvertTexture return null, which in turn makes GetTexture return null.
        /// </summary>
        public enum Format
        {
            None,
            R8,
            RG16,
            RGB24,
            RGBA32
        }

        public enum WrapMode
        {
            Repeat,
            Clamp,
            Mirror
        }

        public enum FilterMode
        {
            Nearest,
            Linear
        }
    }

    internal struct SdkMetadata
    {
        public IntPtr version;
    }

    /// <summary>
    /// Cdecl matches the DllImports. Sdk keeps one static instance of each of these delegate types.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
    internal delegate void ImportProgressCallbackInternal(IntPtr p_sdk, float p_progress);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
    internal delegate void ImportEndedCallbackInternal(IntPtr p_sdk, SdkResult p_success);
}
