using System;
using System.Globalization;
using System.IO;
using System.Linq;
using cysario.unity;
using cysario.unity.octopcl.bindings;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Pcl
{
    /// <summary>
    /// Builds point clouds as the application's importer does (a scan file read by the native
    /// importer into the component's manager), and clears the scene after each test.
    /// </summary>
    public abstract class PclScene : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "pcl-tests-" + Guid.NewGuid().ToString("N"));

        protected PclScene() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            foreach (var go in Object.FindObjectsOfType<GameObject>(true).Where(g => g.transform.parent == null))
                Object.DestroyImmediate(go);
            Directory.Delete(dir, true);
        }

        /// <summary>A .pts scan: x y z intensity r g b per point, y up.</summary>
        protected string Scan(string name, Vector3[] points, Color32[] colors = null)
        {
            string path = Path.Combine(dir, name + ".pts");
            File.WriteAllLines(path, new[] { points.Length.ToString() }.Concat(points.Select((p, i) =>
                string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} {6}", p.x, p.y, p.z, i + 1,
                    colors?[i].r ?? 255, colors?[i].g ?? 255, colors?[i].b ?? 255))));
            return path;
        }

        static IntPtr Importer_(Func<IntPtr> create)
        {
            IntPtr importer = create();
            Importer.InvertYZ(importer, false);
            return importer;
        }

        /// <summary>An in-memory cloud; its object stays deactivated by the refused licence.</summary>
        protected OctopclPointCloud Cloud(string name, Vector3[] points, Color32[] colors = null)
        {
            var pc = new GameObject(name).AddComponent<OctopclPointCloud>();
            pc.Initialize();
            pc.GetComponent<OctopclAbstractAppearance>().UpdateMaterial();
            IntPtr importer = Importer_(Importer.Create);
            Importer.ImportFilePath(importer, pc.Manager, Scan(name, points, colors));
            Importer.Delete(importer);
            pc.ImportPointCloud();
            return pc;
        }

        protected OctopclTree Tree(string name, Vector3[] points)
        {
            var tree = new GameObject(name).AddComponent<OctopclTree>();
            tree.Initialize();
            tree.GetComponent<OctopclAbstractAppearance>().UpdateMaterial();
            IntPtr importer = Importer_(Importer.CreateOctree);
            Importer.ImportFilePath(importer, tree.Manager, Scan(name, points));
            Importer.Delete(importer);
            tree.ImportOctree();
            return tree;
        }

        /// <summary>An octree database built from a scan, as the blocking OctreeDB import does.</summary>
        protected string Database(string name, Vector3[] points)
        {
            string db = Path.Combine(dir, name + ".db");
            IntPtr importer = Importer_(Importer.CreateOctreeDB);
            Importer.CreateDBFilePath(importer, Scan(name, points), db);
            Importer.Delete(importer);
            return db;
        }

        /// <summary>World positions of the points shown under a cloud or tree.</summary>
        protected static Vector3[] Shown(Component cloud)
        {
            return cloud.GetComponentsInChildren<MeshFilter>(true).Where(f => f.gameObject != cloud.gameObject)
                .SelectMany(f => f.sharedMesh.vertices.Select(v => f.transform.TransformPoint(v))).ToArray();
        }

        protected static Vector3[] Grid(float x0, float z0, float size, float step, float y = 0)
        {
            int n = (int)Math.Round(size / step) + 1;
            return Enumerable.Range(0, n * n).Select(i => new Vector3(x0 + (i % n) * step, y, z0 + (i / n) * step)).ToArray();
        }

        protected static void Near(Vector3 expected, Vector3 actual, float eps = 1e-4f)
        {
            Assert.True((expected - actual).magnitude <= eps, "expected " + expected + " got " + actual);
        }
    }
}
