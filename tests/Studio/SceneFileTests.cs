/*
 * Checks reading and writing of Studio scene files. A scene saved with the V8 plug-in serializers
 * is loaded back whole, while files in older layouts are built byte by byte with OldFile and read
 * through the V7 and V6 readers. In those files each object is followed by its record count and
 * its records, and each record is prefixed by an id and a byte length. The id lets the reader
 * match a record to its tables, and the length lets it step over records it does not know. Files
 * the reader refuses still end loading with false and build nothing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using cysario.unity;
using RalmeTor.Control;
using RalmeTor.Core;
using RalmeTor.Robots;
using RalmeTor.Studio;
using RalmeTor.Studio.SerializerV8;
using UnityEngine;
using Xunit;
using xde.unity.math;

namespace Tests.Studio
{
    public class SceneFileTests : StudioScene
    {
        /// <summary>
        /// Collects every LoadingEnded result in a list handed back to the caller. A test can then
        /// check that the event was raised exactly once, and with which outcome.
        /// </summary>
        SceneLoader Reader(string path, out List<bool> ended)
        {
            var reader = Serializer<SceneLoader>("reader");
            reader.scenePath = path;
            var results = new List<bool>();
            reader.LoadingEnded += ok => results.Add(ok);
            ended = results;
            return reader;
        }

        [Fact]
        public void A_scene_saved_by_the_plugins_V8_serializers_loads_back_with_its_objects_components_and_references()
        {
            var loader = Serializer<SceneLoader>("loader");
            loader.scenePath = Path.Combine(dir, "scene.xbf");
            GameObject root = loader.sceneObjects;
            var robot = Add<XdeRigidBody>("robot", root);
            robot.mass = 7.5;
            robot.transform.localPosition = new Vector3(1, 2, 3);
            robot.transform.localRotation = Quaternion.Euler(0, 90, 0);
            var mesh = new Mesh { name = "tri", vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
            robot.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            robot.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { color = Color.red };
            var tool = Add<XdeRigidBody>("tool", robot.gameObject);
            var model = robot.gameObject.AddComponent<XdeControlModel>();
            model.rootBody = robot;
            model.useGravity = false;
            var monitor = Add<XdeControlRobotMonitor>("monitor", root);
            monitor.model = model;
            monitor.body = tool;
            monitor.toolFrame = tool.transform;
            monitor.maxEffort = 12.5f;
            var cloud = Add<OctopclTreeServer>("cloud", root);
            cloud.filePath = "clouds/site.db";
            cloud.pointBudget = 1234;
            cloud.minProjectedSize = 3;
            cloud.downstreamChunk = 5;
            cloud.GetComponent<OctopclAppearance>().appearance = Appearance.AdaptativeSplat;
            // This is a hidden child that is not saved, and the child list checked after loading
            // shows it is left out.
            new GameObject("pooled") { hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSave }.transform.SetParent(root.transform);
            // This object carries a SerializerCuller, and the loaded tool has no children, so it
            // is not written either.
            Add<SerializerCuller>("pcl-colliders", tool.gameObject);
            var saved = new List<bool>();
            loader.SavingEnded += ok => saved.Add(ok);

            loader.SaveSceneObjectsAsync();
            Assert.True(Frames(() => saved.Count > 0));
            Assert.Equal(new[] { true }, saved);

            var reader = Reader(loader.scenePath, out var ended);
            bool post = false;
            // The handler sets post to true only if one LoadingEnded result has already been
            // collected, which proves PostLoadingEnded comes after LoadingEnded.
            reader.PostLoadingEnded += () => post = ended.Count == 1;
            reader.LoadSceneObjects();

            Assert.Equal(new[] { true }, ended);
            Assert.True(post);
            Transform read = reader.sceneObjects.transform;
            // Only the three plain children come back, in their saved order.
            Assert.Equal(new[] { "robot", "monitor", "cloud" }, read.Cast<Transform>().Select(t => t.name));
            Transform robot2 = read.Find("robot"), tool2 = robot2.Find("tool");
            Assert.Equal(0, tool2.childCount);
            Assert.Equal(new Vector3(1, 2, 3), robot2.localPosition);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), robot2.localRotation) < 0.01f);
            Assert.Equal(mesh.vertices, robot2.GetComponent<MeshFilter>().sharedMesh.vertices);
            Assert.Equal(new[] { 0, 1, 2 }, robot2.GetComponent<MeshFilter>().sharedMesh.triangles);
            Assert.Equal(Color.red, robot2.GetComponent<MeshRenderer>().sharedMaterial.color);
            var model2 = robot2.GetComponent<XdeControlModel>();
            Assert.Equal(7.5, robot2.GetComponent<XdeRigidBody>().mass);
            Assert.Same(robot2.GetComponent<XdeRigidBody>(), model2.rootBody);
            Assert.False(model2.useGravity);
            var monitor2 = read.Find("monitor").GetComponent<XdeControlRobotMonitor>();
            // Cross-object references are rebuilt to point at the loaded copies rather than the
            // originals. A reference that was null stays null.
            Assert.Same(model2, monitor2.model);
            Assert.NotNull(monitor2.body);
            Assert.Same(tool2.GetComponent<XdeRigidBody>(), monitor2.body);
            Assert.Same(tool2, monitor2.toolFrame);
            Assert.Null(monitor2.sensorFrame);
            Assert.Equal(12.5f, monitor2.maxEffort);
            var cloud2 = read.Find("cloud").GetComponent<OctopclTreeServer>();
            Assert.Equal(("clouds/site.db", 1234u, 3f, 5), (cloud2.filePath, cloud2.pointBudget, cloud2.minProjectedSize, cloud2.downstreamChunk));
            Assert.Equal(Appearance.AdaptativeSplat, cloud2.GetComponent<OctopclAppearance>().appearance);
            // The appearance component exists as soon as the tree server is added, so loading must
            // set it rather than add a second one.
            Assert.Single(cloud2.GetComponents<OctopclAppearance>());
            // After loading, the map from each saved instance id to its new GameObject is left
            // filled.
            Assert.Same(robot2.gameObject, SceneSerializer.oldUidToNewGO[robot.gameObject.GetInstanceID()]);
        }

        [Fact]
        public void A_V7_scene_is_read_through_the_id_tables_and_a_record_of_unknown_id_is_skipped()
        {
            var original = new GameObject("original");
            var robot = new GameObject("robot");
            robot.transform.SetParent(original.transform);
            var model = robot.AddComponent<XdeControlModel>();
            model.useGravity = false;
            var monitor = Add<XdeControlRobotMonitor>("monitor", robot);
            monitor.model = model;
            monitor.toolFrame = robot.transform;
            monitor.maxSpeed = 0.25f;
            var cloud = Add<OctopclTreeServer>("cloud", original);
            cloud.filePath = "old.db";
            cloud.minProjectedSize = 80;
            var oldServer = new RalmeTor.Studio.SerializerV7.OctopclTreeServerSerializer();
            // The file holds three objects, each followed by its record count and records. The
            // monitor's object is given the robot's instance id as its parent, so it is rebuilt
            // under the robot. The cloud's first record carries id 999, and its length prefix lets
            // the reader step over it and still read the record that follows.
            string path = new OldFile(7f)
                .Int(3)
                .Object(robot).Int(1).Record(300, new RalmeTor.Studio.SerializerV7.XdeControlModelSerializer(), model)
                .Object(monitor.gameObject, robot.GetInstanceID()).Int(1).Record(301, new RalmeTor.Studio.SerializerV7.XdeControlRobotMonitorSerializer(), monitor)
                .Object(cloud.gameObject).Int(2).Record(999, oldServer, cloud).Record(250, oldServer, cloud)
                .Int(0)
                .Save(Path.Combine(dir, "old.xbf"));

            var reader = Reader(path, out var ended);
            reader.LoadSceneObjects();

            Assert.Equal(new[] { true }, ended);
            Transform robot2 = reader.sceneObjects.transform.Find("robot");
            var model2 = robot2.GetComponent<XdeControlModel>();
            Assert.False(model2.useGravity);
            var monitor2 = robot2.Find("monitor").GetComponent<XdeControlRobotMonitor>();
            Assert.Same(model2, monitor2.model);
            Assert.Same(robot2, monitor2.toolFrame);
            Assert.Equal(0.25f, monitor2.maxSpeed);
            var cloud2 = reader.sceneObjects.transform.Find("cloud").GetComponent<OctopclTreeServer>();
            Assert.Equal("old.db", cloud2.filePath);
            Assert.Equal(10f, cloud2.minProjectedSize);
            // SceneSerializer.Version holds the version of the file last read, which is 7 here.
            Assert.Equal(7f, SceneSerializer.Version);
        }

        [Fact]
        public void Files_of_a_newer_version_or_of_another_kind_are_refused_and_nothing_is_built()
        {
            // A version 9 header followed by two zero counts. This file, a text file and a missing
            // path must each fail in the same way.
            string newer = new OldFile(9f).Int(0).Int(0).Save(Path.Combine(dir, "newer.xbf"));
            string other = Path.Combine(dir, "other.xbf");
            File.WriteAllText(other, "solid cube\nendsolid cube\n");

            foreach (string path in new[] { newer, other, Path.Combine(dir, "missing.xbf") })
            {
                var reader = Reader(path, out var ended);
                bool post = false;
                reader.PostLoadingEnded += () => post = true;
                reader.LoadSceneObjects();
                Assert.Equal(new[] { false }, ended);
                // Even after a failed load, PostLoadingEnded is still raised and LoadingEnded
                // reports false exactly once.
                Assert.True(post);
                Assert.Equal(0, reader.sceneObjects.transform.childCount);
            }
        }

        /// <summary>A virtuose record of version 1: the layout of version 2 but for its base frame, of doubles.</summary>
        class VirtuoseV1 : ComponentSerializer<RalmeTor.Haptic.XdeVirtuose>
        {
            /// <summary>
            /// The version 2 serializer does most of the writing, and this class only rewrites the
            /// tail of its record.
            /// </summary>
            readonly RalmeTor.Studio.SerializerV7.XdeVirtuoseSerializer v2 = new RalmeTor.Studio.SerializerV7.XdeVirtuoseSerializer();
            /// <summary>
            /// The 32 spare bytes give room for the frame written as doubles instead of floats.
            /// </summary>
            public override int Size(RalmeTor.Haptic.XdeVirtuose value) { return v2.Size(value) + 32; }
            public override int Serialize(byte[] dest, RalmeTor.Haptic.XdeVirtuose value, int offset)
            {
                Vector3 frame = value.baseFrame;
                string address = value.address;
                // n is cut back to where the float frame and the address begin in the version 2
                // layout, so that layout must end with these two fields.
                int n = v2.Serialize(dest, value, offset) - xde_types.xde_vector3f.size(ref frame) - xde_types.xde_string.size(ref address);
                // The leading byte is set to 1, the value this record carries as its version.
                dest[offset] = 1;
                // The frame is written again as doubles, followed by the address. The returned
                // total is the record's real length, which Record writes as its size prefix.
                n += xde_types.xde_vector3d.serialize(dest, frame, offset + n);
                return n + xde_types.xde_string.serialize(dest, address, offset + n);
            }
            /// <summary>
            /// Only writing is needed here, because the test reads the record back through the
            /// scene loader.
            /// </summary>
            public override int Deserialize(byte[] src, RalmeTor.Haptic.XdeVirtuose value, int offset) { throw new System.NotSupportedException(); }
        }

        [Fact]
        public void The_base_frame_of_a_version_1_virtuose_record_of_a_V7_scene_is_read()
        {
            var virtuose = new GameObject("virtuose").AddComponent<RalmeTor.Haptic.XdeVirtuose>();
            // Whole-number angles survive the float-to-double round trip exactly, so plain
            // equality holds.
            virtuose.baseFrame = new Vector3(0, 90, 180);
            virtuose.address = "127.0.0.1:9013";
            string path = new OldFile(7f).Int(1).Object(virtuose.gameObject).Int(1).Record(150, new VirtuoseV1(), virtuose).Int(0)
                .Save(Path.Combine(dir, "virtuose.xbf"));

            var reader = Reader(path, out var ended);
            reader.LoadSceneObjects();

            Assert.Equal(new[] { true }, ended);
            var read = reader.sceneObjects.GetComponentInChildren<RalmeTor.Haptic.XdeVirtuose>();
            Assert.Equal((new Vector3(0, 90, 180), "127.0.0.1:9013"), (read.baseFrame, read.address));
        }

        /// <summary>A plug-in whose robot records kept their version 6 layout in version 7 files.</summary>
        class V6Robots : XdeRobotsSerializer
        {
            /// <summary>
            /// With an empty V7 table, the robot record's id matches no V7 serializer, and the
            /// loader falls back to the V6 reader.
            /// </summary>
            public override Dictionary<int, LegacyComponentSerializer> SerializersV7 => new Dictionary<int, LegacyComponentSerializer>();
        }

        [Fact]
        public void A_record_missing_from_the_V7_tables_is_read_with_the_V6_reader_which_swaps_the_rotations_of_version_7_files()
        {
            // plugins is the list handed to every serializer the base class builds, so replacing
            // an entry here changes what Reader's loader uses.
            plugins.RemoveAll(p => p is XdeRobotsSerializer);
            plugins.Add(new V6Robots());
            var robot = new GameObject("arm").AddComponent<XdeRobot>();
            Quaternion q = Quaternion.Euler(10, 20, 30);
            robot.semanticLayer = new XdeRobot.SemanticLayer
            {
                femaleSlots = new[] { new XdeRobot.Slot { name = "flange", position = new Displacement(new Vector3(1, 2, 3), q) } },
                maleSlots = new XdeRobot.Slot[0],
                runtimeConnections = new XdeRobot.RuntimeConnection[0]
            };
            robot.robotBodies = new XdeRobot.XdeRobotBody[0];
            var rotations = new Dictionary<float, Quaternion>();
            // The same V6-layout record is written into a version 6 file and a version 7 file, and
            // the slot rotation read from each is kept for comparison.
            foreach (float version in new[] { 6f, 7f })
            {
                string path = new OldFile(version).Int(1).Object(robot.gameObject).Int(1)
                    .Record(100, new RalmeTor.Studio.SerializerV6.XdeRobotSerializer(), robot).Int(0)
                    .Save(Path.Combine(dir, "v" + version + ".xbf"));
                var reader = Reader(path, out var ended);
                reader.LoadSceneObjects();
                Assert.Equal(new[] { true }, ended);
                XdeRobot.Slot slot = reader.sceneObjects.GetComponentInChildren<XdeRobot>().semanticLayer.femaleSlots.Single();
                Assert.Equal(("flange", new Vector3(1, 2, 3)), (slot.name, slot.position.position));
                rotations[version] = slot.position.rotation;
            }
            // The rotation read from the version 6 file is unchanged. The one read from the
            // version 7 file has its components shifted by one place: x holds q.y, y holds q.z, z
            // holds q.w and w holds q.x.
            Assert.Equal((q.x, q.y, q.z, q.w), (rotations[6f].x, rotations[6f].y, rotations[6f].z, rotations[6f].w));
            Assert.Equal((q.y, q.z, q.w, q.x), (rotations[7f].x, rotations[7f].y, rotations[7f].z, rotations[7f].w));
        }
    }
}
