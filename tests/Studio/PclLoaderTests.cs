/*
 * Drives PclLoader's point-cloud import with the octopclenc encoder copied into Plugins. Each test
 * reads the import outcome through the ImportPclEnded and ImportPclCanceled events. On success the
 * result is an OctopclTreeServer under sceneObjects whose database sits in 3DPointClouds; the
 * kinematics step and the relocated-database lookup are then checked on it. Because Plugins and
 * 3DPointClouds lie under Application.dataPath rather than the per-test temporary directory, every
 * test removes its encoder copy and its databases in a finally block. The last test moves the
 * built encoder aside and restores it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using cysario.unity;
using RalmeTor.Core;
using RalmeTor.Studio;
using UnityEngine;
using Xunit;

namespace Tests.Studio
{
    /// <summary>PclLoader with the octopclenc stand-in in Plugins/, where the application looks for the encoder.</summary>
    public class PclLoaderTests : StudioScene
    {
        /// <summary>
        /// Both folders sit outside dir, so files written there are not deleted with the test's
        /// temporary directory.
        /// </summary>
        readonly string plugins = Path.Combine(Application.dataPath, "Plugins");
        readonly string databases = Path.Combine(Application.dataPath, "3DPointClouds");

        /// <summary>
        /// The out function reads a captured variable: null until an event fires, then "ended" on
        /// success or the cancel message on failure.
        /// </summary>
        PclLoader Loader(out Func<string> outcome)
        {
            var loader = new GameObject("pcl").AddComponent<PclLoader>();
            loader.sceneObjects = new GameObject("objects");
            string result = null;
            loader.ImportPclEnded += () => result = "ended";
            loader.ImportPclCanceled += message => result = message;
            outcome = () => result;
            return loader;
        }

        /// <summary>
        /// Unlike Frames, this steps the loop with 5 ms pauses for up to 30 seconds and then
        /// returns the condition's final value.
        /// </summary>
        static bool Wait(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < 30)
            {
                PlayerLoop.Step();
                System.Threading.Thread.Sleep(5);
            }
            return condition();
        }

        string Scan()
        {
            string scan = Path.Combine(dir, "hall.pts");
            // A count line followed by three point rows; the successful import below expects
            // exactly 3 points.
            File.WriteAllLines(scan, new[] { "3", "0 0 0 1 255 0 0", "1 0 0 1 0 255 0", "0 2 1 1 0 0 255" });
            return scan;
        }

        [Fact]
        public void A_scan_is_encoded_by_octopclenc_and_its_database_loaded_into_a_point_cloud_server()
        {
            Directory.CreateDirectory(plugins);
            File.Copy(Path.Combine(Application.dataPath, "octopclenc.exe"), Path.Combine(plugins, "octopclenc.exe"), true);
            try
            {
                PclLoader loader = Loader(out var outcome);
                loader.ImportPointCloud(Scan());
                // The import carries on over later frames, so it is still running right after the
                // call.
                Assert.True(loader.IsImporting);
                Assert.True(Wait(() => outcome() != null));

                Assert.Equal("ended", outcome());
                Assert.False(loader.IsImporting);
                Assert.Equal(1f, loader.Progress);
                OctopclTreeServer tree = loader.sceneObjects.GetComponentInChildren<OctopclTreeServer>();
                // The tree is named after the scan's file name with a prefix, and its database
                // sits in 3DPointClouds under that name with ".db".
                Assert.StartsWith("hall_", tree.name);
                Assert.Equal(Path.Combine(databases, tree.name + ".db"), tree.filePath);
                Assert.True(File.Exists(tree.filePath));
                Assert.Equal(3UL, tree.pointCount);
                Assert.Equal(10f, tree.minProjectedSize);
                Assert.NotNull(tree.GetComponent<OctopclTreeCollider>());

                // a moving part gets its (culled) point-cloud collider object, a fixed one none
                var kinematics = new GameObject("kinematics").AddComponent<KinematicsManager>();
                // Treating the tree as a mobile part adds a "pcl-colliders" child with a
                // SerializerCuller; treating it as fixed removes that child.
                kinematics.PhysicalizeTarget(tree.transform, KinematicsManager.PartType.MOBILE, false);
                Assert.NotNull(tree.transform.Find("pcl-colliders").GetComponent<SerializerCuller>());
                Assert.True(KinematicsManager.IsPartPhysicalized(tree.transform));
                kinematics.PhysicalizeTarget(tree.transform, KinematicsManager.PartType.FIXED, false);
                // The removal only becomes visible to Find after one more frame step.
                PlayerLoop.Step();
                Assert.Null(tree.transform.Find("pcl-colliders"));

                // a scene naming the database by a path that moved finds it next to the scene file
                string moved = Path.Combine(dir, Path.GetFileName(tree.filePath));
                // The database is moved into dir while the saved server names a path under
                // "elsewhere", which does not exist.
                File.Move(tree.filePath, moved);
                var scene = new GameObject("scene");
                var saved = new GameObject("saved").AddComponent<OctopclTreeServer>();
                saved.transform.SetParent(scene.transform);
                saved.filePath = Path.Combine(dir, "elsewhere", Path.GetFileName(moved));
                // Because the scene file path lies in dir, the database is found there by its file
                // name: the 3 points load, but filePath keeps the path that was saved.
                loader.LoadPointcloudDatabases(scene, Path.Combine(dir, "site.xbf"));
                Assert.Equal(3UL, saved.pointCount);
                Assert.Equal(Path.Combine(dir, "elsewhere", Path.GetFileName(moved)), saved.filePath);
            }
            finally
            {
                File.Delete(Path.Combine(plugins, "octopclenc.exe"));
                foreach (string db in Directory.GetFiles(databases, "hall_*.db"))
                    File.Delete(db);
            }
        }

        [Fact]
        public void A_scan_the_encoder_fails_on_cancels_the_import_and_loads_nothing()
        {
            Directory.CreateDirectory(plugins);
            File.Copy(Path.Combine(Application.dataPath, "octopclenc.exe"), Path.Combine(plugins, "octopclenc.exe"), true);
            try
            {
                string scan = Path.Combine(dir, "empty.pts");
                // A scan that declares zero points makes the encoder fail, so the import is
                // canceled with a message.
                File.WriteAllLines(scan, new[] { "0" });
                PclLoader loader = Loader(out var outcome);
                loader.ImportPointCloud(scan);
                Assert.True(Wait(() => outcome() != null));

                Assert.Equal("Point Cloud database could not be created", outcome());
                Assert.False(loader.IsImporting);
                Assert.Empty(loader.sceneObjects.GetComponentsInChildren<OctopclTreeServer>());
            }
            finally
            {
                File.Delete(Path.Combine(plugins, "octopclenc.exe"));
                foreach (string db in Directory.GetFiles(databases, "empty_*.db"))
                    File.Delete(db);
            }
        }

        [Fact]
        public void Without_the_encoder_the_import_is_canceled()
        {
            // the build puts the encoder in Plugins/x86_64: set aside for this test
            string encoder = Path.Combine(plugins, "x86_64", "octopclenc.exe"), aside = Path.Combine(dir, "octopclenc.exe");
            // Only an encoder that exists is moved aside, and the finally block moves it back only
            // if it was moved.
            if (File.Exists(encoder)) File.Move(encoder, aside);
            try
            {
                PclLoader loader = Loader(out var outcome);
                loader.ImportPointCloud(Scan());
                // No frames run here, so the cancel event is raised inside ImportPointCloud
                // itself.
                Assert.Equal("Point Cloud importer not found. Check your installation", outcome());
                Assert.False(loader.IsImporting);
                Assert.Empty(loader.sceneObjects.GetComponentsInChildren<OctopclTreeServer>());
            }
            finally
            {
                if (File.Exists(aside)) File.Move(aside, encoder);
            }
        }
    }
}
