/*
 * Calls the native xde_medialaxis plugin to extract beams ("cables") or a remeshed surface from
 * triangle data, and locates the XDE folders on disk. Each Compute or Remesh call creates a native
 * manager and passes it plain vertex and index arrays. It copies the returned native structs into
 * managed arrays through pointer casts, then frees the results before the manager. The path
 * classes build folder strings from the current directory and Root.Path in the editor, or from
 * Application.dataPath in a built player.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace XdeGeometry {
    /// <summary>
    /// radius is one value used for the whole tube; radii and radiiIndices are filled pairwise with
    /// equal length and stay null when the plugin reports no radii.
    /// </summary>
    [Serializable]
    public struct BeamDescription {
        public float radius;
        public Vector3[] positions;
        public int[] radiiIndices;
        public float[] radii;
    }

    /// <summary>
    /// Read by casting the plugin's pointer to this struct, so field order and types have to match
    /// the native layout; the IntPtr fields point at native arrays that FillDescription copies
    /// before DestroyCable runs.
    /// </summary>
    public struct CableResult {
        public int n_points;
        public IntPtr coordinates;

        public float radius;
        public int n_radii;
        public IntPtr radii_indices;
        public IntPtr radii;
    }

    /// <summary>
    /// Fields stay null when the plugin returns no result or a zero count.
    /// </summary>
    public struct MeshDescripion {
        public Vector3[] vertices;
        public int[] indices;
    }

    /// <summary>
    /// Read through the same pointer cast as CableResult; indices holds three entries per triangle.
    /// </summary>
    public struct MeshResult {
        public int n_points;
        public int n_triangles;

        public IntPtr vertices;
        public IntPtr indices;
    }

    public static class MedialAxes {
        const string PluginName = "xde_medialaxis";

        [DllImport(PluginName)]
        public static extern IntPtr CreateManager();

        [DllImport(PluginName)]
        public static extern void DestroyManager(IntPtr manager);
        
        [DllImport(PluginName)]
        public static extern int BuildCables(IntPtr manager, Vector3[] vertices, int numVertices, int[] indices, int numTriangles, bool skip_meshes);

        [DllImport(PluginName)]
        public static extern IntPtr GetCable(IntPtr manager, int id);

        [DllImport(PluginName)]
        public static extern void DestroyCable(IntPtr cable);

        [DllImport(PluginName)]
        public static extern IntPtr Remesh(IntPtr manager, Vector3[] vertices, int numVertices, int[] indices, int numTriangles);

        [DllImport(PluginName)]
        public static extern void DestroyMesh(IntPtr mesh);

        /// <summary>
        /// Copies the vertex and triangle arrays out of the Mesh so the rest runs on plain arrays
        /// in ComputeThreadSafe.
        /// </summary>
        public static BeamDescription[] Compute(Mesh mesh, Transform T, bool skip_meshes) {
            Vector3[] vertices = mesh.vertices;
            int[] indices = mesh.triangles;
            return ComputeThreadSafe(vertices, indices, skip_meshes);
        }

        /// <summary>
        /// Returns null, not an empty array, when no cables are found; the triangle count passed is
        /// indices.Length / 3. Each cable is copied into managed arrays before DestroyCable, and
        /// the manager is destroyed on both return paths.
        /// </summary>
        public static BeamDescription[] ComputeThreadSafe(Vector3[] coords, int[] indices, bool skip_meshes) {
            IntPtr manager = CreateManager();
            int n_cables = BuildCables(manager, coords, coords.Length, indices, indices.Length / 3, skip_meshes);
            if (n_cables == 0) {
                DestroyManager(manager);
                return null;
            }
            BeamDescription[] Cables = new BeamDescription[n_cables];
            for (int i = 0; i < n_cables; i++) {
                IntPtr cr = GetCable(manager, i);
                FillDescription(ref Cables[i], cr);
                DestroyCable(cr);
            }
            DestroyManager(manager);
            return Cables;
        }

        /// <summary>
        /// A null result returns a description with both arrays null. Vertices are read as
        /// consecutive Vector3 values, so the native buffer has to hold three floats per point; the
        /// mesh result is freed before the manager.
        /// </summary>
        public unsafe static MeshDescripion RemeshThreadSafe(Vector3[] coords, int[] indices) {
            MeshDescripion md = new MeshDescripion();
            IntPtr manager = CreateManager();
            IntPtr result = Remesh(manager, coords, coords.Length, indices, indices.Length / 3);
            if (result == IntPtr.Zero) {
                DestroyManager(manager);
                return md;
            }
            MeshResult* mr = (MeshResult*)result;
            int n_coords = mr->n_points;
            if (n_coords > 0) {
                md.vertices = new Vector3[n_coords];
                Vector3* positions = (Vector3*)mr->vertices;
                for (int i = 0; i < n_coords; i++)
                    md.vertices[i] = positions[i];
            }
            int n_triangles = mr->n_triangles;
            if (n_triangles > 0) {
                md.indices = new int[n_triangles * 3];
                int* indexcs = (int*)mr->indices;
                for (int i = 0; i < n_triangles * 3; i++)
                    md.indices[i] = indexcs[i];
            }
            Debug.Log(n_triangles);
            Debug.Log(n_coords);

            DestroyMesh(result);
            DestroyManager(manager);
            return md;
        }

        /// <summary>
        /// Copies the points and, when n_radii is positive, the paired radii and indices into new
        /// managed arrays; with zero radii those fields are left as they were, null in a fresh
        /// description.
        /// </summary>
        static unsafe void FillDescription(ref BeamDescription bd, IntPtr result) {
            CableResult* cableresult = (CableResult*)result;
            int n_coords = cableresult->n_points;
            float radius = cableresult->radius;
            Vector3* positions = (Vector3*)cableresult->coordinates;
            bd.radius = radius;
            bd.positions = new Vector3[n_coords];
            for (int i = 0; i < n_coords; i++) {
                bd.positions[i] = positions[i];
            }
            if (cableresult->n_radii > 0) {
                bd.radii = new Single[cableresult->n_radii];
                bd.radiiIndices = new Int32[cableresult->n_radii];
                Single* radii = (Single*)cableresult->radii;
                Int32* indices = (Int32*)cableresult->radii_indices;
                for (int i = 0; i < cableresult->n_radii; i++) {
                    bd.radii[i] = radii[i];
                    bd.radiiIndices[i] = indices[i];
                }
            }
        }
    }
}

namespace XdeGeometry.Utils {
    public class Root {
        /// <summary>
        /// Cached XDE folder path, seeded by the static constructor with Assets/XDE relative to the
        /// current directory.
        /// </summary>
        private static string m_XdeFolder;
        public static string Path {
            get {
                // The cache is checked on every read; if the folder is gone, the Assets tree is
                // searched for directories named XDE. None found logs an error and returns an
                // empty string without caching; several found logs an error and keeps the first.
                if (!System.IO.Directory.Exists(m_XdeFolder)) {
                    string[] dirs = System.IO.Directory.GetDirectories("Assets", "XDE", System.IO.SearchOption.AllDirectories);
                    if (dirs.Length == 0) {
                        UnityEngine.Debug.LogError("No XDE directory found, XDE folder should not be renamed");
                        return "";
                    }
                    if (dirs.Length > 1) {
                        UnityEngine.Debug.LogError("More than one XDE directory found, please clean up your Asset folder");
                    }
                    m_XdeFolder = dirs[0];
                }
                return m_XdeFolder;
            }
        }
        static Root() {
            m_XdeFolder = "Assets" + System.IO.Path.DirectorySeparatorChar + "XDE";
        }
    }

    public class Assemblies {
        /// <summary>
        /// In the editor, the absolute bin/assemblies folder under the XDE folder; in a player, the
        /// Managed folder under Application.dataPath. Both end with a separator.
        /// </summary>
        public static string Path {
            get {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                if (UnityEngine.Application.isEditor) {
                    sb.Append(System.IO.Directory.GetCurrentDirectory());
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                    sb.Append(XdeGeometry.Utils.Root.Path);
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                    sb.Append("bin");
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                    sb.Append("assemblies");
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                } else {
                    sb.Append(UnityEngine.Application.dataPath);
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                    sb.Append("Managed");
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                }
                string path = sb.ToString();
                return path;
            }
        }
    }

    public class Plugins {
        public const string buildType32 = "x86";
        public const string buildType64 = "x86_64";

        /// <summary>
        /// Prefers x86_64 when both plugin folders exist, and logs an error and returns an empty
        /// string when neither does.
        /// </summary>
        public static string GetBuildType() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(System.IO.Directory.GetCurrentDirectory());
            sb.Append(System.IO.Path.DirectorySeparatorChar);
            sb.Append(XdeGeometry.Utils.Root.Path);
            sb.Append(System.IO.Path.DirectorySeparatorChar);
            sb.Append("bin");
            sb.Append(System.IO.Path.DirectorySeparatorChar);
            sb.Append("Plugins");
            sb.Append(System.IO.Path.DirectorySeparatorChar);
            string path0 = sb.ToString();
            string path = path0 + buildType64;
            if (System.IO.Directory.Exists(path)) {
                return buildType64;
            }
            path = path0 + buildType32;
            if (System.IO.Directory.Exists(path)) {
                return buildType32;
            }
            UnityEngine.Debug.LogError("plugins directory does not exists. Did you import XDE unitypackage ?");
            return "";
        }

        /// <summary>
        /// In the editor the path includes the build-type folder chosen by GetBuildType; in a
        /// player it is the Plugins folder under Application.dataPath. Both end with a separator.
        /// </summary>
        public static string Path {
            get {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                if (UnityEngine.Application.isEditor) {
                    sb.Append(System.IO.Directory.GetCurrentDirectory());
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                    sb.Append(XdeGeometry.Utils.Root.Path);
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                    sb.Append("bin");
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                    sb.Append("Plugins");
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                    sb.Append(GetBuildType());
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                } else {
                    sb.Append(UnityEngine.Application.dataPath);
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                    sb.Append("Plugins");
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                }
                string path = sb.ToString();
                return path;
            }
        }

        /// <summary>
        /// Checks for dll_name plus .dll under Path, so it follows the same editor or player
        /// choice, and in the editor also runs GetBuildType's folder checks.
        /// </summary>
        public static bool CheckDll(string dll_name) {
            string dllpath = Path + System.IO.Path.DirectorySeparatorChar + dll_name + ".dll";
            return System.IO.File.Exists( dllpath );
        }
    }
}
