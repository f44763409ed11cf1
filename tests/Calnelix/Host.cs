/*
 * Prepares the Calnelix SDK for the tests and writes the mesh files they read. The static
 * constructor sets the application name, then copies meshlabserver.exe and
 * ConfigurationDatabase.xml from the test output folder into the SDK's Tools and Common folders.
 * Init has an empty body, so calling it only forces that constructor, which runs once per
 * application domain. The remaining helpers give data paths and fresh temporary folders, and build
 * a unit box written as OBJ or as several ASCII STL solids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Calnelix.SDK.Projects;

namespace Tests.Calnelix
{
    /// <summary>
    /// Sets the SDK up as a host application does (its name, the MeshLab tool and the configuration
    /// database it installs), and writes the meshes the tests use.
    /// </summary>
    static class Host
    {
        static Host()
        {
            // The application name is set before any folder lookup below. Both copies overwrite,
            // so repeated runs find the files already in place.
            CalnelixPaths.CurrentApplication = "CalnelixTests";
            var here = AppDomain.CurrentDomain.BaseDirectory;
            var meshlab = Path.Combine(CalnelixPaths.GetFolder(CalnelixFolders.Tools), "MeshLab", "meshlabserver.exe");
            // The MeshLab folder is created first because File.Copy does not create missing
            // directories.
            Directory.CreateDirectory(Path.GetDirectoryName(meshlab));
            File.Copy(Path.Combine(here, "meshlabserver.exe"), meshlab, true);
            File.Copy(Path.Combine(here, "ConfigurationDatabase.xml"), Path.Combine(CalnelixPaths.GetFolder(CalnelixFolders.Common), "ConfigurationDatabase.xml"), true);
        }

        /// <summary>
        /// Runs the set-up above once.
        /// </summary>
        public static void Init()
        {
        }

        public static string Data(string name)
        {
            // The path is built only, and nothing checks that the file exists.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Calnelix", "Data", name);
        }

        public static string NewDir()
        {
            // Each call returns a new folder under calnelix-tests in the temp path, named by a
            // GUID in "N" form (32 hex digits, no hyphens), so tests share no files. Nothing here
            // deletes these folders.
            var dir = Path.Combine(Path.GetTempPath(), "calnelix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A closed box of 8 shared vertices and 12 outward triangles, shifted by offset along X.
        /// </summary>
        public static List<float[]> BoxVertices(float offset = 0)
        {
            // The bits of vertex index i give its corner: bit 0 is X (plus offset), bit 1 is Y and
            // bit 2 is Z. For example, i = 6 (binary 110) gives (offset, 1, 1).
            return Enumerable.Range(0, 8).Select(i => new[] { offset + (i & 1), (i >> 1) & 1, (float)((i >> 2) & 1) }).ToList();
        }

        /// <summary>
        /// Zero-based indices into BoxVertices, two triangles per side. For example, the first pair
        /// uses vertices 0 to 3, the side at Z = 0.
        /// </summary>
        public static readonly int[][] BoxFaces =
        {
            new[] { 0, 2, 3 }, new[] { 0, 3, 1 }, new[] { 4, 5, 7 }, new[] { 4, 7, 6 }, new[] { 0, 1, 5 }, new[] { 0, 5, 4 },
            new[] { 2, 6, 7 }, new[] { 2, 7, 3 }, new[] { 0, 4, 6 }, new[] { 0, 6, 2 }, new[] { 1, 3, 7 }, new[] { 1, 7, 5 }
        };

        public static string WriteBoxObj(string path)
        {
            var text = new StringBuilder();
            // Vertices are formatted with the invariant culture so decimals always use a dot. Face
            // numbers in OBJ start at 1, hence the +1, so {0, 2, 3} becomes "f 1 3 4".
            foreach (var v in BoxVertices())
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", v[0], v[1], v[2]));
            foreach (var f in BoxFaces)
                text.AppendLine(string.Format("f {0} {1} {2}", f[0] + 1, f[1] + 1, f[2] + 1));
            File.WriteAllText(path, text.ToString());
            return path;
        }

        /// <summary>
        /// One ASCII STL "solid" per box, boxes 2 units apart.
        /// </summary>
        public static string WriteBoxesStl(string path, int boxes)
        {
            var text = new StringBuilder();
            for (int b = 0; b < boxes; b++)
            {
                // Box b is shifted 2·b along X, so unit boxes leave a gap of one unit between
                // them. With boxes = 0 the file is written empty.
                var v = BoxVertices(2 * b);
                text.AppendLine("solid box" + b);
                foreach (var f in BoxFaces)
                {
                    // Every facet gets a zero normal. The \n inside the string splits each
                    // AppendLine into two lines of the file.
                    text.AppendLine("  facet normal 0 0 0\n    outer loop");
                    foreach (var i in f)
                        text.AppendLine(string.Format(CultureInfo.InvariantCulture, "      vertex {0} {1} {2}", v[i][0], v[i][1], v[i][2]));
                    text.AppendLine("    endloop\n  endfacet");
                }
                text.AppendLine("endsolid box" + b);
            }
            File.WriteAllText(path, text.ToString());
            return path;
        }

        public static int CountFaces(string objPath)
        {
            // Only lines starting with "f " are counted, so a file from WriteBoxObj gives 12.
            return File.ReadLines(objPath).Count(l => l.StartsWith("f "));
        }
    }
}
