/*
 * Declares P/Invoke bindings to the native xde_jointaxis library, which works through an opaque
 * manager handle. create_manager returns that handle as an IntPtr, each other import takes it as
 * its first argument, and delete_manager takes it back. Mesh data goes in through set_mesh as raw
 * pointers plus counts. Results are read by face id, with counts and lengths queried separately
 * from the calls that fill caller-supplied buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace XdeGeometry
{
    public class JointAxis
    {
        const string dllName = "xde_jointaxis";

        /// <summary>
        /// Sequential layout keeps the fields in declared order, so the struct matches a C struct
        /// that native code points to. Each IntPtr is a raw address that has to be marshaled by
        /// hand on the managed side.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct UnityMesh
        {
            public ulong uid;
            public int vertexCount;
            public System.IntPtr vertices;
            public int triangleCount;
            public System.IntPtr triangles;
            public int lineCount;
            public System.IntPtr lines;
        };

        /// <summary>
        /// Three floats, 12 bytes, laid out like a C struct of x, y and z so it can be passed by
        /// ref to native code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Vector3
        {
            public float x, y, z;
        };

        /// <summary>
        /// Only this import names Cdecl explicitly; the others use the default calling convention
        /// of DllImport.
        /// </summary>
        [DllImport(dllName, CallingConvention=CallingConvention.Cdecl)]
        public static extern System.IntPtr create_manager();

        [DllImport(dllName)]
        public static extern void delete_manager(System.IntPtr manager);

        [DllImport(dllName)]
        public static extern void set_params(System.IntPtr manager, int min_circle_primitives);
        
        [DllImport(dllName)]
        public static extern void set_number_of_threads(System.IntPtr manager, int number_of_threads);

        /// <summary>
        /// mesh_name is marshaled as a null-terminated string in the default ANSI char set, and the
        /// three IntPtr arrays must stay valid for the duration of the call.
        /// </summary>
        [DllImport(dllName)]
        public static extern void set_mesh(System.IntPtr manager,
            int mesh_uid, string mesh_name,
            int nb_vertices, System.IntPtr vertices,
            int nb_triangles, System.IntPtr triangles,
            int nb_lines, System.IntPtr lines);

        [DllImport(dllName)]
        public static extern void compute_FAG(System.IntPtr manager);

        [DllImport(dllName)]
        public static extern int get_FAG_face_count(System.IntPtr manager);

        [DllImport(dllName)]
        public static extern int get_FAG_triangle_face_id(System.IntPtr manager, int triangle_id);

        [DllImport(dllName)]
        public static extern void get_FAG_triangle_face_ids(System.IntPtr manager, System.IntPtr face_ids);

        /// <summary>
        /// Takes the address of a caller's UnityMesh pointer, so the native side can store the
        /// address of a mesh it holds there; callers need an unsafe context.
        /// </summary>
        [DllImport(dllName)]
        public static extern unsafe void get_FAG_face_mesh(System.IntPtr manager, int face_id, UnityMesh** mesh_ptr);

        [DllImport(dllName)]
        public static extern int get_FAG_face_boundary_count(System.IntPtr manager, int face_id);

        [DllImport(dllName)]
        public static extern int get_FAG_face_boundary_line_length(System.IntPtr manager, int face_id, int line_id);

        [DllImport(dllName)]
        public static extern void get_FAG_face_boundary_line(System.IntPtr manager, int face_id, int line_id, System.IntPtr vertices);

        [DllImport(dllName)]
        public static extern int get_FAG_face_closest_boundary(System.IntPtr manager, int face_id, float x, float y, float z, float threshold);

        [DllImport(dllName)]
        public static extern int get_FAG_face_shape_count(System.IntPtr manager, int face_id);

        [DllImport(dllName)]
        public static extern int get_FAG_face_shape_line_length(System.IntPtr manager, int face_id, int shape_id);

        [DllImport(dllName)]
        public static extern void get_FAG_face_shape_line(System.IntPtr manager, int face_id, int shape_id, System.IntPtr vertices);

        /// <summary>
        /// Each ref argument is passed as a pointer, so the native call writes type, center, axis
        /// and radius back into the caller's variables.
        /// </summary>
        [DllImport(dllName)]
        public static extern void get_FAG_face_shape_params(System.IntPtr manager, int face_id, int shape_id, ref int type, ref Vector3 center, ref Vector3 axis, ref float radius);

        /// <summary>
        /// out_face_id and out_shape_id are passed by ref so the native side can write both ids
        /// back to the caller.
        /// </summary>
        [DllImport(dllName)]
        public static extern void get_FAG_face_closest_shape(System.IntPtr manager, int face_id, float x, float y, float z, float threshold, ref int out_face_id, ref int out_shape_id);
    }
}
