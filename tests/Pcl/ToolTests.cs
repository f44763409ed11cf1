/*
 * Runs each point-cloud tool end to end on a cloud small enough that its result is known in
 * advance. The tool is pointed at a cloud or tree built through PclScene, its import and compute
 * steps run in order, and the test reads back the generated meshes, transforms, fitted parameters
 * or colours. Generated objects are found by name in the scene, which PclScene clears after each
 * test.
 */
using System.Linq;
using cysario.unity;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Pcl
{
    public class ToolTests : PclScene
    {
        [Fact]
        public void Convex_decomposition_imports_its_hulls_under_the_cloud()
        {
            // Three points whose bounding box runs from the origin to (2, 1, 3).
            OctopclPointCloud pc = Cloud("scan", new[] { new Vector3(0, 0, 0), new Vector3(2, 1, 0), new Vector3(1, 0, 3) });
            var vhacd = pc.gameObject.AddComponent<OctopclConvexDecomposition>();
            vhacd.pointcloud = pc.gameObject;
            // With async off, Run completes before it returns, so IsFinished can be checked right
            // after it.
            vhacd.async = false;

            vhacd.Init();
            vhacd.Run();
            Assert.True(vhacd.IsFinished());
            vhacd.ImportConvexes();

            // The hull is expected as a child named convex_0 under a convexes object on the cloud,
            // with bounds matching the input points and 12 triangles.
            Mesh hull = pc.transform.Find("convexes/convex_0").GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(new Vector3(0, 0, 0), hull.bounds.min);
            Assert.Equal(new Vector3(2, 1, 3), hull.bounds.max);
            Assert.Equal(36, hull.triangles.Length);
        }

        [Fact]
        public void Meshing_makes_a_surface_through_the_cloud()
        {
            // An 11 × 11 grid (1 / 0.1 + 1 points a side), flat at y = 2.
            OctopclPointCloud pc = Cloud("scan", Grid(0, 0, 1, 0.1f, 2));
            var meshing = new GameObject("meshing").AddComponent<OctopclMeshing>();
            meshing.PointCloud = pc.gameObject;
            meshing.Method = OctopclMeshing.MeshingMethod.FSSR;
            meshing._StepAngleORScale = 0.25f;

            Assert.True(meshing.ImportPointCloud());
            meshing.Compute();

            // 16 vertices and 18 triangles match a 4 × 4 vertex grid of 3 × 3 quads with two
            // triangles each, all at the cloud's height.
            Mesh mesh = Object.FindObjectsOfType<MeshFilter>().Single(f => f.name == "pc_meshed").sharedMesh;
            Assert.Equal(16, mesh.vertexCount);
            Assert.Equal(18, mesh.triangles.Length / 3);
            Assert.All(mesh.vertices, v => Assert.Equal(2f, v.y, 4));
        }

        [Fact]
        public void Four_point_registration_moves_the_source_onto_the_target()
        {
            Vector3[] spheres = { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 2, 0), new Vector3(0, 0, 3) };
            Quaternion turn = Quaternion.Euler(0, 90, 0);
            Vector3 shift = new Vector3(5, 1, 0);
            OctopclPointCloud source = Cloud("source", spheres);
            // The target is the source turned 90 degrees about y and then shifted, so the expected
            // source transform is exactly that turn and that shift.
            OctopclPointCloud target = Cloud("target", spheres.Select(p => turn * p + shift).ToArray());
            var registration = new GameObject("registration").AddComponent<OctopclFourPointsRegistration>();
            registration.Source = source.gameObject;
            registration.Target = target.gameObject;
            // Empty objects that mark a sphere centre only by their position.
            GameObject Sphere(Vector3 p) { var s = new GameObject("sphere"); s.transform.position = p; return s; }
            registration.SphereSource1 = Sphere(spheres[0]); registration.SphereSource2 = Sphere(spheres[1]);
            registration.SphereSource3 = Sphere(spheres[2]); registration.SphereSource4 = Sphere(spheres[3]);
            registration.SphereTarget1 = Sphere(turn * spheres[0] + shift); registration.SphereTarget2 = Sphere(turn * spheres[1] + shift);
            registration.SphereTarget3 = Sphere(turn * spheres[2] + shift); registration.SphereTarget4 = Sphere(turn * spheres[3] + shift);

            registration.Compute();

            Near(shift, source.transform.position);
            Assert.True(Quaternion.Angle(turn, source.transform.rotation) < 0.01f);
            // The fourth source marker is expected to move with the source onto its target
            // position.
            Near(turn * spheres[3] + shift, registration.SphereSource4.transform.position);
        }

        [Fact]
        public void Primitive_fitting_finds_a_plane_a_sphere_and_a_cylinder()
        {
            // A 5 × 5 grid at y = 1, so the plane normal is ±y; its sign is not checked.
            OctopclPointCloud floor = Cloud("floor", Grid(0, 0, 1, 0.25f, 1));
            var plane = new GameObject("plane").AddComponent<OctopclPlaneIdealization>();
            plane.PointCloud = floor.gameObject;
            Assert.True(plane.ImportPointCloud());
            plane.Compute();

            // 60 points at distance 0.5 from (1, 2, 3), spread by turning forward through varying
            // angles.
            Vector3[] ball = Enumerable.Range(0, 60).Select(i => new Vector3(1, 2, 3) + Quaternion.Euler(i * 37, i * 53, 0) * Vector3.forward * 0.5f).ToArray();
            var sphere = new GameObject("sphere").AddComponent<OctopclSphereIdealization>();
            sphere.PointCloud = Cloud("ball", ball).gameObject;
            sphere.ImportPointCloud();
            sphere.Compute();

            // 80 points on a circle of radius 0.3 about the z axis, stepping 0.1 along z, so the
            // fitted axis should be ±z.
            Vector3[] pipe = Enumerable.Range(0, 80).Select(i => new Vector3(0.3f * Mathf.Cos(i * 0.7f), 0.3f * Mathf.Sin(i * 0.7f), i * 0.1f)).ToArray();
            var cylinder = new GameObject("cylinder").AddComponent<OctopclCylinderIdealization>();
            cylinder.PointCloud = Cloud("pipe", pipe).gameObject;
            cylinder.ImportPointCloud();
            cylinder.Compute();

            Assert.Equal(1f, Mathf.Abs(plane.getPlaneNormal().y), 4);
            Near(new Vector3(1, 2, 3), sphere.getSphereCenter(), 1e-3f);
            Assert.Equal(0.5f, sphere.getSphereRadius(), 3);
            Assert.Equal(0.3f, cylinder.getCylinderRadius(), 2);
            Assert.Equal(1f, Mathf.Abs(cylinder.getCylinderAxis().z), 3);
            // Each fit leaves a mesh named after its shape with suffix _0, and sorting makes the
            // check independent of scene order.
            Assert.Equal(new[] { "cylinder_0", "plane_0", "sphere_0" }, Object.FindObjectsOfType<MeshFilter>().Select(f => f.name).Where(n => n.EndsWith("_0")).OrderBy(n => n));
        }

        [Fact]
        public void Substring_search_finds_labels_by_part_of_their_text()
        {
            using (var search = new SubStringSearch())
            {
                search.Add("Robot arm", 1);
                search.Add("Arm rest", 2);
                search.Add("Table", 3);

                // Matching ignores case, so ARM finds both texts containing arm; ids come back as
                // uint.
                Assert.Equal(new uint[] { 1, 2 }, search.Find("ARM"));
                // With these arguments the ordered search is expected to return id 2 before id 1.
                Assert.Equal(new uint[] { 2, 1 }, search.FindOrdered("arm", 0, 1, 0));
                Assert.Empty(search.Find("chair"));
            }
        }

        [Fact]
        public void Ambient_occlusion_darkens_the_points_under_others()
        {
            // The origin point lies 0.2 below a second point, and the third stands alone 3 units
            // away.
            OctopclTree tree = Tree("scan", new[] { new Vector3(0, 0, 0), new Vector3(0, 0.2f, 0), new Vector3(3, 0, 0) });
            var light = new GameObject("sun").AddComponent<Light>();
            // The light points straight down, so the upper point is expected to shade the one
            // below it.
            light.transform.rotation = Quaternion.LookRotation(Vector3.down);
            var occlusion = new GameObject("ao").AddComponent<OctopclAmbientOcclusion>();
            occlusion.PointCloud = tree.gameObject;
            occlusion.DirectionalLight = light;
            occlusion.grid_size_raytrace = 0.1f;

            occlusion.Compute();
            tree.GetComponent<OctopclFields>().ShowAmbientColors();

            Assert.True(tree.HasAmbientField());
            // Pairs each shown point with its colour and keeps only the red channel; only the
            // first point is expected to be darkened.
            byte[] shade = Shown(tree).Zip(tree.GetComponentsInChildren<MeshFilter>().SelectMany(f => f.sharedMesh.colors32), (p, c) => c.r).ToArray();
            Assert.True(shade[0] < 255);
            Assert.Equal(255, shade[1]);
            Assert.Equal(255, shade[2]);
        }
    }
}
