/*
 * Tests the point-cloud tools on clouds and trees that PclScene builds by feeding .pts scans,
 * written to a temp folder, through the native importer. Most tests build a small cloud, add one
 * tool component, run it, then compare the mesh vertices or colours it shows with the input. Shown
 * gives world positions, so a cloud's pose counts in every comparison. Shared setups build a
 * three-point cloud with pure colours, a pair of clouds with known distances, and a flat grid tree
 * five units below the origin. Tools that do their work in a frame are driven with PlayerLoop.Run.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using cysario.unity;
using cysario.unity.octopcl.bindings;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Pcl
{
    using Licence = cysario.unity.octopcl.bindings.Licence;   // not the Tests.Licence namespace
    public class PointCloudTests : PclScene
    {
        /// <summary>
        /// Their bounds run up to (1, 2, 0), and Scan gives them intensities 1, 2 and 3.
        /// </summary>
        static readonly Vector3[] Three = { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 2, 0) };
        /// <summary>
        /// One pure colour per point, in the same order as Three.
        /// </summary>
        static readonly Color32[] RGB = { new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255), new Color32(0, 0, 255, 255) };

        [Fact]
        public void A_cloud_handed_in_is_shown_as_one_point_mesh()
        {
            OctopclPointCloud pc = Cloud("scan", Three, RGB);

            // A cloud is shown as a single mesh on the object that get_pc_go returns, with one
            // index per point in scan order.
            Mesh mesh = pc.get_pc_go().GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(3u, pc.pointCount);
            Assert.Equal(Three, mesh.vertices);
            Assert.Equal(RGB, mesh.colors32);
            Assert.Equal(MeshTopology.Points, mesh.GetTopology(0));
            Assert.Equal(new[] { 0, 1, 2 }, mesh.GetIndices(0));
            Assert.Equal(new Vector3(1, 2, 0), pc.bounds().max);
            // the intensities are the scalar field
            Assert.Equal(1f, pc.GetComponent<OctopclFields>()._min_scalar);
            // Scan writes each intensity as the point's index plus one, so three points give a
            // range of 1 to 3.
            Assert.Equal(3f, pc.GetComponent<OctopclFields>()._max_scalar);
        }

        [Fact]
        public void The_refused_licence_deactivates_the_cloud()
        {
            // Never initialized, the cloud deactivates itself once the licence check fails.
            OctopclPointCloud pc = new GameObject("scan").AddComponent<OctopclPointCloud>();

            Assert.False(pc.gameObject.activeSelf);
            Assert.False(Licence.check_licence());
            // A failed check leaves a non-empty message behind in native memory.
            Assert.False(string.IsNullOrEmpty(Marshal.PtrToStringAnsi(Licence.error_msg)));
        }

        /// <summary>
        /// A unit box centred on the given world point; with centre (1, 0, 0) it spans x 0.5 to 1.5
        /// and y and z -0.5 to 0.5, so it holds only Three[1].
        /// </summary>
        static void SetBox(OctopclBoxSelection selection, Vector3 centre)
        {
            selection.box.origin = -0.5f * Vector3.one;
            selection.box.top = 0.5f * Vector3.one;
            selection.box.pos_world = Matrix4x4.TRS(centre, Quaternion.identity, Vector3.one);
        }

        [Fact]
        public void Box_remove_deletes_the_points_inside_the_box()
        {
            OctopclPointCloud pc = Cloud("scan", Three, RGB);
            var remove = pc.gameObject.AddComponent<OctopclBoxRemove>();
            SetBox(remove, new Vector3(1, 0, 0));

            remove.Remove();

            // The two remaining points keep both their order and their colours.
            Assert.Equal(new[] { Three[0], Three[2] }, Shown(pc));
            Assert.Equal(new[] { RGB[0], RGB[2] }, pc.get_pc_go().GetComponent<MeshFilter>().sharedMesh.colors32);
        }

        [Fact]
        public void Box_crop_copies_the_points_inside_the_box_into_a_new_tree()
        {
            // Grid(0, 0, 3, 1) gives n = 4, so 16 points at x and z from 0 to 3.
            OctopclTree tree = Tree("scan", Grid(0, 0, 3, 1));
            tree.transform.position = new Vector3(10, 0, 0);
            var crop = tree.gameObject.AddComponent<OctopclBoxCrop>();
            // the box is placed in world space, around the tree's local (1, 0, 1)
            SetBox(crop, new Vector3(11, 0, 1));

            GameObject copy = crop.Export("crop");

            // Only the tree's local point (1, 0, 1), shown at world (11, 0, 1), is copied; the
            // source keeps all 16 points, and the copy takes the source's pose.
            Assert.Equal(new[] { new Vector3(11, 0, 1) }, Shown(copy.GetComponent<OctopclTree>()));
            Assert.Equal(16, Shown(tree).Length);
            Assert.Equal(tree.transform.position, copy.transform.position);
        }

        [Fact]
        public void Box_crop_copies_the_points_inside_the_box_into_a_new_cloud()
        {
            OctopclPointCloud pc = Cloud("scan", Three, RGB);
            var crop = pc.gameObject.AddComponent<OctopclBoxCrop>();
            SetBox(crop, new Vector3(1, 0, 0));

            GameObject copy = crop.Export("crop");

            Assert.Equal(new[] { Three[1] }, Shown(copy.GetComponent<OctopclPointCloud>()));
            // Unlike remove, crop leaves the source cloud untouched.
            Assert.Equal(Three, Shown(pc));
        }

        /// <summary>B's points lie 0.2, 1 and 3 from A's single point.</summary>
        OctopclCloud2CloudDistance Distances(out OctopclPointCloud a, out OctopclPointCloud b)
        {
            a = Cloud("a", new[] { Vector3.zero });
            b = Cloud("b", new[] { new Vector3(0, 0, 0.2f), new Vector3(0, 0, 1), new Vector3(0, 3, 0) }, RGB);
            var tool = new GameObject("c2c").AddComponent<OctopclCloud2CloudDistance>();
            tool.PointCloud1 = a.gameObject;
            tool.PointCloud2 = b.gameObject;
            // Each import returns true only when the object holds a cloud; Compute needs both
            // imports done first.
            Assert.True(tool.ImportPointCloud1());
            Assert.True(tool.ImportPointCloud2());
            tool.Compute();
            return tool;
        }

        [Fact]
        public void Cloud_to_cloud_distance_measures_the_second_cloud_against_the_first()
        {
            OctopclCloud2CloudDistance tool = Distances(out OctopclPointCloud a, out OctopclPointCloud b);

            Assert.Equal(0.2f, tool.min, 5);
            Assert.Equal(3f, tool.max, 5);
            // The mean is (0.2 + 1 + 3) / 3 = 1.4.
            Assert.Equal(4.2f / 3, tool.mean, 5);
            // The variance is the mean of the squares minus the square of the mean: 10.04 / 3 −
            // 1.96 ≈ 1.387.
            Assert.Equal((0.04f + 1 + 9) / 3 - (4.2f / 3) * (4.2f / 3), tool.variance, 4);
            // The distances are stored as a field on B, the second cloud.
            Assert.True(b.GetComponent<OctopclFields>().IsFieldAvailable(Field.Distance));
            Assert.True(b.HasDistanceField());
            Assert.Equal(1f, tool.getDistance(new Vector3(0, 0, 1)), 5);
            float percentage = 0;
            tool.PercentagePointsDistanceBelowThreshold(1, ref percentage);
            // Two of the three points count, so the point at exactly 1 is included: 2 / 3 =
            // 66.67%.
            Assert.Equal(200f / 3, percentage, 3);
        }

        [Fact]
        public void A_cloud_with_distances_has_no_ambient_field()
        {
            Distances(out OctopclPointCloud a, out OctopclPointCloud b);

            Assert.True(b.HasDistanceField());
            // Once a distance field is present, the cloud reports no ambient field.
            Assert.False(b.HasAmbientField());
        }

        [Fact]
        public void Cloud_to_cloud_distance_places_each_cloud_at_its_pose()
        {
            OctopclPointCloud a = Cloud("a", new[] { Vector3.zero });
            OctopclPointCloud b = Cloud("b", new[] { Vector3.zero });
            // Both points sit at the local origin, so the 2 measured below comes only from B's
            // pose.
            b.transform.position = new Vector3(0, 0, 2);
            var tool = new GameObject("c2c").AddComponent<OctopclCloud2CloudDistance>();
            tool.PointCloud1 = a.gameObject;
            tool.PointCloud2 = b.gameObject;
            tool.ImportPointCloud1();
            tool.ImportPointCloud2();

            tool.Compute();

            Assert.Equal(2f, tool.max, 5);
        }

        [Fact]
        public void Cloud_to_cloud_import_refuses_an_object_without_a_cloud()
        {
            var tool = new GameObject("c2c").AddComponent<OctopclCloud2CloudDistance>();
            Assert.False(tool.ImportPointCloud1());
            tool.PointCloud1 = new GameObject("empty");
            // Both an unset object and an object without a cloud are refused.
            Assert.False(tool.ImportPointCloud1());
        }

        [Fact]
        public void Distance_crop_keeps_the_points_in_the_fields_band()
        {
            Distances(out OctopclPointCloud a, out OctopclPointCloud b);
            OctopclFields fields = b.GetComponent<OctopclFields>();
            fields._min_distance = 0.5f;
            fields._max_distance = 2;
            var crop = new GameObject("crop").AddComponent<OctopclDistanceCrop>();
            crop.pointcloud = b.gameObject;

            // The band of 0.5 to 2 holds only the point at distance 1.
            crop.Crop("band");

            // Searching inactive objects is needed, since the refused licence deactivates the new
            // cloud.
            var band = Object.FindObjectsOfType<OctopclPointCloud>(true).Single(p => p.name == "band");
            Assert.Equal(new[] { new Vector3(0, 0, 1) }, Shown(band));
        }

        [Fact]
        public void Distance_remove_keeps_the_points_out_of_the_band()
        {
            Distances(out OctopclPointCloud a, out OctopclPointCloud b);
            OctopclFields fields = b.GetComponent<OctopclFields>();
            fields._min_distance = 0.5f;
            fields._max_distance = 2;
            var remove = new GameObject("remove").AddComponent<OctopclDistanceRemove>();
            remove.pointcloud = b.gameObject;

            remove.Remove("rest");

            var rest = Object.FindObjectsOfType<OctopclPointCloud>(true).Single(p => p.name == "rest");
            // Remove keeps the complement of the band: the points at 0.2 and 3.
            Assert.Equal(new[] { new Vector3(0, 0, 0.2f), new Vector3(0, 3, 0) }, Shown(rest));
        }

        [Fact]
        public void Distance_crop_without_a_distance_field_makes_nothing()
        {
            OctopclPointCloud pc = Cloud("scan", Three);
            var crop = new GameObject("crop").AddComponent<OctopclDistanceCrop>();
            crop.pointcloud = pc.gameObject;

            crop.Crop("band");

            // With no distance field on the cloud, no object is created under the given name.
            Assert.DoesNotContain(Object.FindObjectsOfType<GameObject>(true), g => g.name == "band");
        }

        [Fact]
        public void Fields_colour_a_cloud_by_distance_then_back_by_colour()
        {
            Distances(out OctopclPointCloud a, out OctopclPointCloud b);
            OctopclFields fields = b.GetComponent<OctopclFields>();
            fields.colormap = COLORMAP.GREY;
            fields._min_distance = 0;
            fields._max_distance = 3;
            Mesh mesh = b.get_pc_go().GetComponent<MeshFilter>().sharedMesh;

            fields.ShowDistanceColors();
            // Grey over 0 to 3 maps distances 0.2, 1 and 3 to 0.2/3·255 = 17, 1/3·255 = 85 and
            // 255.
            Assert.Equal(new byte[] { 17, 85, 255 }, mesh.colors32.Select(c => c.r));

            fields.ShowColors();
            // Switching back restores the scan's original colours.
            Assert.Equal(RGB, mesh.colors32);
        }

        [Fact]
        public void Fields_colour_a_cloud_by_its_scalars()
        {
            OctopclPointCloud pc = Cloud("scan", Three, RGB);
            OctopclFields fields = pc.GetComponent<OctopclFields>();
            fields._min_scalar = 1;
            fields._max_scalar = 3;

            fields.ShowScalarColors();

            // Scalars 1, 2 and 3 over 1 to 3 map to 0, 0.5 and 1; the middle value, 127.5, shows
            // as 128.
            Assert.Equal(new byte[] { 0, 128, 255 }, pc.get_pc_go().GetComponent<MeshFilter>().sharedMesh.colors32.Select(c => c.g));
        }

        OctopclRaycastScene RaycastScene(out OctopclTree tree)
        {
            // Grid(-1, -1, 2, 0.05) gives n = 41, so 1681 points covering x and z from -1 to 1,
            // moved down to y -5.
            tree = Tree("scan", Grid(-1, -1, 2, 0.05f));
            tree.transform.position = new Vector3(0, -5, 0);
            tree.gameObject.AddComponent<OctopclTreeCollider>();
            var scene = new GameObject("raycast").AddComponent<OctopclRaycastScene>();
            // One frame runs so that the components' per-frame work is done before any ray is
            // cast.
            PlayerLoop.Run(1);
            return scene;
        }

        [Fact]
        public void A_ray_hits_a_cloud_collider()
        {
            OctopclRaycastScene scene = RaycastScene(out OctopclTree tree);

            cysario.unity.RaycastHit[] hits = scene.Raycast(0, new Ray(Vector3.zero, Vector3.down), 10);

            Assert.Single(hits);
            Assert.Equal(tree.transform, hits[0].transform);
            Assert.Equal(5f, hits[0].distance, 4);
            Near(new Vector3(0, -5, 0), hits[0].point);
            // A length of 4 stops short of the grid five below, and a ray cast upward finds
            // nothing.
            Assert.Empty(scene.Raycast(0, new Ray(Vector3.zero, Vector3.down), 4));
            Assert.Empty(scene.Raycast(0, new Ray(Vector3.zero, Vector3.up), 10));
        }

        [Fact]
        public void A_ray_follows_the_collider_when_it_moves()
        {
            OctopclRaycastScene scene = RaycastScene(out OctopclTree tree);
            // No frame runs after the move, so the raycast reads the collider's current transform.
            tree.transform.position = new Vector3(0, -7, 0);

            Assert.Equal(7f, scene.Raycast(0, new Ray(Vector3.zero, Vector3.down), 10)[0].distance, 4);
        }

        [Fact]
        public void A_polyline_hits_the_cloud_along_its_segments()
        {
            OctopclRaycastScene scene = RaycastScene(out OctopclTree tree);

            var hits = scene.Raycast(0, new[] { new Vector3(3, 0, 0), new Vector3(0, 0, 0), new Vector3(0, -10, 0) }, 20);

            // The first segment lies at y 0, well above the grid, and misses; the distance is
            // measured along the polyline, 3 + 5 = 8.
            Assert.Equal(8f, hits[0].distance, 4);
        }

        [Fact]
        public void The_raycast_server_answers_on_the_frame_after_the_request()
        {
            OctopclRaycastScene scene = RaycastScene(out OctopclTree tree);
            scene.StartServer();

            // With the server started, a new request gets no hits on the frame it is made.
            Assert.Empty(scene.Raycast(7, new Ray(Vector3.zero, Vector3.down), 10));
            PlayerLoop.Run(1);
            // After one frame, the same id and ray give the hit five units down.
            Assert.Equal(5f, scene.Raycast(7, new Ray(Vector3.zero, Vector3.down), 10)[0].distance, 4);
        }

        [Fact]
        public void Cross_section_cuts_with_the_plane_through_its_shader()
        {
            OctopclTree tree = Tree("scan", Three);
            var section = tree.gameObject.AddComponent<OctopclCrossSection>();
            section.plane = OctopclCrossSection.getPlane(new Vector3(0, 2, 0), Vector3.up);
            var appearance = tree.GetComponent<OctopclAppearance>();

            PlayerLoop.Run(1);

            // The plane y = 2 with normal up is passed to the shader as (0, 1, 0, 2).
            Assert.Equal(new Vector4(0, 1, 0, 2), appearance.material.GetVector("_planeEquation"));
            Assert.Equal(1, appearance.material.GetInt("_cuttingOn"));
            Assert.Equal("Custom/VertexColorBSP", appearance.material.shader.name);
            // DestroyImmediate runs the section's teardown at once, so the material can be checked
            // right away.
            Object.DestroyImmediate(section);
            Assert.Equal(0, appearance.material.GetInt("_cuttingOn"));
            Assert.Equal(Appearance.Point, appearance.appearance);
            Assert.Equal("Custom/VertexColor", appearance.material.shader.name);
        }

        /// <summary>
        /// A 1 by 1 quad in the x-z plane at y 0, running from x0 to x0 + 1 and made of two
        /// triangles.
        /// </summary>
        static GameObject Quad(string name, Transform parent, float x0)
        {
            var go = new GameObject(name);
            go.transform.parent = parent;
            var mesh = new Mesh();
            mesh.vertices = new[] { new Vector3(x0, 0, 0), new Vector3(x0 + 1, 0, 0), new Vector3(x0, 0, 1), new Vector3(x0 + 1, 0, 1) };
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3 };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            return go;
        }

        [Fact]
        public void The_coverage_report_is_written_as_text_and_html()
        {
            // Grid(0, 0, 1, 0.1) gives 121 points over x and z from 0 to 1, which lie on the quad
            // at x 0.
            OctopclPointCloud scan = Cloud("scan", Grid(0, 0, 1, 0.1f));
            var machine = new GameObject("machine");
            Quad("covered", machine.transform, 0);
            // At x 5 this quad lies far from every scan point.
            Quad("bare", machine.transform, 5);
            var report = new GameObject("report").AddComponent<OctopclCloud2MeshDistanceReport>();
            report.point_cloud = scan.gameObject;
            report.mesh_root = machine;
            report.distance_max = 0.1f;
            report.VoxelSize = 0.1f;

            Assert.True(report.ImportPointCloud());
            report.ComputeReport();
            string txt = Path.Combine(dir, "report.txt"), html = Path.Combine(dir, "report.html");
            report.ExportTxtReport(txt);
            report.ExportHtmlReport(html);

            // The two quads have equal area and one is fully scanned, so the machine reads 50%;
            // each child line is indented two spaces.
            Assert.Equal(new[] { "Nom machine 50%", "  Nom covered 100%", "  Nom bare 0%" }, File.ReadAllLines(txt));
            string page = File.ReadAllText(html);
            Assert.Contains("RAPPORT DETAILLE - machine / scan", page);
            // The 50% machine is shown in orange, the full quad in green and the bare quad in red.
            Assert.Contains("<font color=\"orange\">machine - 50.00%</font>", page);
            Assert.Contains("<font color=\"green\">covered - 100.00%</font>", page);
            Assert.Contains("<font color=\"red\">bare - 0.00%</font>", page);
        }

        [Fact]
        public void A_tree_server_streams_its_database_into_pooled_meshes()
        {
            var server = new GameObject("db").AddComponent<OctopclTreeServer>();
            server.filePath = Database("scan", Three);
            server.viewCamera = new GameObject("camera").AddComponent<Camera>();
            Assert.True(server.Initialize());
            Assert.True(server.LoadFile());

            // One frame lets the server stream the database into its mesh pool.
            PlayerLoop.Run(1);

            Assert.Equal(3ul, server.pointCount);
            Assert.Equal(new Vector3(1, 2, 0), server.pc_top);
            // The three scan points come back from the single pooled mesh in world space.
            Assert.Equal(Three, server.pc_pool.pooledObjects.Single().go.GetComponent<MeshFilter>().sharedMesh.vertices
                .Select(v => server.pc_pool.pooledObjects[0].go.transform.TransformPoint(v)));
        }

        [Fact]
        public void A_tree_server_keeps_to_its_memory_budget_and_needs_its_file()
        {
            var server = new GameObject("db").AddComponent<OctopclTreeServer>();
            server.filePath = Database("scan", Three);
            server.viewCamera = new GameObject("camera").AddComponent<Camera>();
            // A budget of 2 is below the database's 3 points.
            server.pointBudgetMem = 2;
            server.Initialize();
            server.LoadFile();

            PlayerLoop.Run(1);

            // After a frame, nothing has been pooled.
            Assert.Empty(server.pc_pool.pooledObjects);
            server.filePath = Path.Combine(dir, "missing.db");
            // A path that does not exist makes LoadFile return false.
            Assert.False(server.LoadFile());
        }

        [Fact]
        public void A_mesh_collider_is_told_when_a_cloud_touches_it()
        {
            // A flat grid at y 0 over x and z from 0 to 1, which the quad covers when lowered.
            OctopclTree tree = Tree("scan", Grid(0, 0, 1, 0.1f));
            tree.gameObject.AddComponent<OctopclTreeCollider>();
            GameObject quad = Quad("part", null, 0);
            quad.transform.position = new Vector3(0, 3, 0);
            var collider = quad.AddComponent<OctopclMeshCollider>();
            int on = 0, off = 0;
            collider.IntersectTriggerOn += () => on++;
            collider.IntersectTriggerOff += () => off++;
            new GameObject("collisions").AddComponent<OctopclCollisionScene>();

            PlayerLoop.Run(1);
            // At y 3 the quad is clear of the cloud.
            Assert.False(collider.intersects);
            quad.transform.position = new Vector3(0, 0.05f, 0);
            PlayerLoop.Run(1);
            Assert.True(collider.intersects);
            quad.transform.position = new Vector3(0, 3, 0);
            PlayerLoop.Run(1);

            Assert.Equal(1, on);
            // Lowering and then raising the quad raises each event exactly once across the three
            // frames.
            Assert.Equal(1, off);
        }
    }
}
