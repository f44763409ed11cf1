using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Interact.Geometry;
using Interact.Immersion.DesktopNavigation;
using Interact.Immersion.Navigation;
using Interact.Immersion.Tools;
using Interact.RuntimeTools;
using Interact.Simulation;
using UnityEngine;
using UnityEngine.InputSystem;
using XdeNetwork;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Interact
{
    /// <summary>
    /// Interact's desktop and immersion jobs through its own classes: measures snapped on the shapes of a cube,
    /// the cross-section plane equation, painting lines received through the mode manager's RPC methods, and the
    /// desktop navigation moving the camera on input.
    /// </summary>
    public class ImmersionTests : IDisposable
    {
        public ImmersionTests()
        {
            var settings = ScriptableObject.CreateInstance<ClientSettings>();
            settings.desc = new ClientDescription { isPrimary = true, id = "player_1", role = "player_1" };
            PlayerLoop.AddResource(ClientSettings.fname, settings);
        }

        public void Dispose()
        {
            foreach (var go in Object.FindObjectsOfType<GameObject>(true).Where(g => g.transform.parent == null))
                Object.DestroyImmediate(go);
            PlayerLoop.AddResource(ClientSettings.fname, null);
        }

        static FieldInfo Field(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, name);
        }

        static void Set(object target, string field, object value) { Field(target.GetType(), field).SetValue(target, value); }
        static object Get(object target, string field) { return Field(target.GetType(), field).GetValue(target); }

        /// <summary> The scene's desktop navigation (Unity preset), its camera rig at p_position looking at the origin. </summary>
        static Component Navigation(Vector3 p_position)
        {
            var rig = new GameObject("CameraRoot");
            rig.SetActive(false);
            rig.transform.position = p_position;
            rig.transform.rotation = Quaternion.LookRotation(-p_position);
            new GameObject("Camera").AddComponent<Camera>().transform.SetParent(rig.transform, false);
            Component navigation = rig.AddComponent(typeof(DesktopNavigationController).Assembly.GetType("Interact.Immersion.DesktopNavigation.DesktopNavigation"));
            Set(navigation, "m_rootCamera", rig.transform);
            rig.SetActive(true);
            return navigation;
        }

        /// <summary> A unit cube at the origin; its triangles 0 and 1 make the top face (y = 0.5). </summary>
        static GameObject Cube()
        {
            var vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)).ToArray();
            int[][] quads = { new[] { 2, 6, 7, 3 }, new[] { 0, 1, 5, 4 }, new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            var mesh = new Mesh { name = "cube", vertices = vertices, triangles = quads.SelectMany(q => new[] { q[0], q[1], q[2], q[0], q[2], q[3] }).ToArray() };
            var cube = new GameObject("Cube");
            cube.AddComponent<MeshFilter>().sharedMesh = mesh;
            cube.AddComponent<ShapeDetection>();
            return cube;
        }

        static UniversalRaycastHit Hit(GameObject p_go, Vector3 p_point, int p_triangle)
        {
            return new UniversalRaycastHit { m_transform = p_go.transform, m_point = p_point, m_normal = Vector3.up, m_triangleIndex = p_triangle, m_barycentricCoordinate = new Vector3(1, 0, 0) };
        }

        static DesktopMeasureTool MeasureTool()
        {
            var go = new GameObject("MeasureTool");
            go.SetActive(false);
            var tool = go.AddComponent<DesktopMeasureTool>();
            var measures = Field(typeof(RulerTool), "m_measures");
            measures.SetValue(go.GetComponent<RulerTool>(), Activator.CreateInstance(measures.FieldType));
            go.SetActive(true);
            return tool;
        }

        [Fact]
        public void RulerMeasuresBetweenSnappedCorners()
        {
            Navigation(new Vector3(0, 3, -2));
            new GameObject("Physics").AddComponent<InteractPhysicsManager>();
            var cube = Cube();
            var ruler = MeasureTool().GetComponent<RulerTool>();

            // clicks 1 to 3 cm away from two corners of the top edge snap onto the corners
            ruler.OnMeasure(Hit(cube, new Vector3(-0.49f, 0.5f, -0.47f), 0));
            ruler.OnMeasure(Hit(cube, new Vector3(0.48f, 0.5f, -0.49f), 1));

            var label = Object.FindObjectsOfType<TextMesh>().Single();
            Assert.Equal("1000 mm", label.text);
            Assert.Equal(new Vector3(0, 0.5f, -0.5f), label.transform.parent.position);

            // a next measure whose end click meets no triangle (a point cloud) is dropped; the first one stays
            ruler.OnMeasure(Hit(cube, new Vector3(-0.49f, 0.5f, 0.47f), 0));
            ruler.OnMeasure(Hit(cube, new Vector3(0.48f, 0.5f, -0.49f), -1));
            PlayerLoop.Step();
            Assert.Equal("1000 mm", Object.FindObjectsOfType<TextMesh>().Single().text);
        }

        [Fact]
        public void ProtractorMeasuresTheAngleBetweenTwoEdges()
        {
            Navigation(new Vector3(0, 3, -2));
            new GameObject("Physics").AddComponent<InteractPhysicsManager>();
            var cube = Cube();
            var protractor = MeasureTool().GetComponent<ProtractorTool>();

            protractor.OnMeasure(Hit(cube, new Vector3(0f, 0.5f, -0.49f), 1));   // front edge of the top face
            protractor.OnMeasure(Hit(cube, new Vector3(0.49f, 0.5f, 0f), 1));    // right edge, meeting it at (0.5, 0.5, -0.5)
            protractor.OnMeasure(Hit(cube, new Vector3(0.3f, 0.5f, -0.3f), 1));  // the arc's radius

            var label = Object.FindObjectsOfType<TextMesh>().Single();
            Assert.Equal("90°", label.text);
            Assert.Equal(new Vector3(0.5f, 0.5f, -0.5f), label.transform.parent.parent.position);

            // the second edge on another part, 2 m aside and 1 m back: its left edge meets the cube's front edge
            var part = Cube();
            part.transform.position = new Vector3(2, 0, 1);
            protractor.OnMeasure(Hit(cube, new Vector3(0f, 0.5f, -0.49f), 1));
            protractor.OnMeasure(Hit(part, new Vector3(1.51f, 0.5f, 1f), 1));
            protractor.OnMeasure(Hit(cube, new Vector3(1.3f, 0.5f, -0.3f), 1));
            PlayerLoop.Step();
            label = Object.FindObjectsOfType<TextMesh>().Single();
            Assert.Equal("90°", label.text);
            Assert.Equal(new Vector3(1.5f, 0.5f, -0.5f), label.transform.parent.parent.position);
        }

        [Fact]
        public void SnapFindsCircleCentresAndEdgesAndFallsBackToTheHit()
        {
            var camera = Navigation(new Vector3(0, 3, -2)).GetComponentInChildren<Camera>();
            var cube = Cube();
            new GameObject("Physics").AddComponent<InteractPhysicsManager>();

            // a hit between the corners of an edge projects onto the edge
            var edge = Snap.GetSnapPoint(Hit(cube, new Vector3(0f, 0.5f, -0.49f), 1), null, camera);
            Assert.Equal(Snap.SnapType.EDGE, edge.m_snapType);
            Assert.Equal(Shape.Type.Half, edge.m_shape.m_type);
            Assert.Equal(new Vector3(0f, 0.5f, -0.5f), edge.m_point);

            // a disc of 12 sides: a hit near its centre snaps to the centre, with its radius and axis
            var rim = Enumerable.Range(0, 12).Select(i => new Vector3(Mathf.Cos(i * Mathf.PI / 6), 0, Mathf.Sin(i * Mathf.PI / 6)) * 0.2f);
            var disc = new GameObject("Disc");
            disc.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                vertices = new[] { Vector3.zero }.Concat(rim).ToArray(),
                triangles = Enumerable.Range(0, 12).SelectMany(i => new[] { 0, 1 + (i + 1) % 12, 1 + i }).ToArray()
            };
            disc.transform.position = new Vector3(0, 1, 0);
            var centre = Snap.GetSnapPoint(Hit(disc, new Vector3(0.03f, 1f, 0.02f), 3), null, camera);
            Assert.Equal(Snap.SnapType.CIRCLE, centre.m_snapType);
            Assert.True(Vector3.Distance(new Vector3(0, 1, 0), centre.m_point) < 1e-5f);
            Assert.InRange(centre.m_radius, 0.199f, 0.201f);
            Assert.InRange(Mathf.Abs(centre.m_axis.y), 0.999f, 1.001f);

            // an L-shaped plate: its six-cornered outline is one polygon; all snaps take its nearest corner, edge snaps
            // the nearest point of its outline
            var plate = new GameObject("Plate");
            plate.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(0.5f, 0, 1), new Vector3(0, 0, 1) },
                triangles = new[] { 0, 2, 1, 0, 3, 2, 0, 4, 3, 0, 5, 4 }
            };
            var nearCorner = Hit(plate, new Vector3(0.9f, 0, 0.02f), 0);
            nearCorner.m_barycentricCoordinate = new Vector3(0.1f, 0.2f, 0.7f);
            var corner = Snap.GetSnapPoint(nearCorner, null, camera);
            Assert.Equal(Shape.Type.Polygon, corner.m_shape.m_type);
            Assert.Equal(7, corner.m_shape.m_lines.Length);
            Assert.Equal(Snap.SnapType.VERTEX, corner.m_snapType);
            Assert.Equal(new Vector3(1, 0, 0), corner.m_point);
            var onEdge = Snap.GetSnapPoint(nearCorner, null, camera, Snap.SnapType.EDGE);
            Assert.Equal(Snap.SnapType.EDGE, onEdge.m_snapType);
            Assert.True(Vector3.Distance(new Vector3(0.9f, 0, 0), onEdge.m_point) < 1e-5f);

            // no triangle: the hit itself
            var none = Snap.GetSnapPoint(Hit(cube, new Vector3(0.1f, 0.5f, 0.1f), -1), null, camera);
            Assert.Equal(Snap.SnapType.VERTEX, none.m_snapType);
            Assert.Null(none.m_shape);
            Assert.Equal(new Vector3(0.1f, 0.5f, 0.1f), none.m_point);
        }

        [Fact]
        public void CuttingPlaneGivesItsEquationToTheShaders()
        {
            var go = new GameObject("Cut");
            go.SetActive(false);
            var cut = go.AddComponent<CuttingPlane>();
            Set(cut, "m_plane", new GameObject("Plane").transform);
            go.transform.position = new Vector3(3, 0, 0);
            go.transform.rotation = Quaternion.Euler(0, 0, 90);
            go.SetActive(true);

            PlayerLoop.Step();

            var globals = (IDictionary)typeof(Shader).GetField("s_Globals", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Assert.Equal(1, globals["_cuttingOn"]);
            var equation = (Vector4)globals["_planeEquation"];
            // the normal is the plane's down axis, the last term its distance along it
            Assert.Equal(1f, equation.x, 4);
            Assert.Equal(0f, equation.y, 4);
            Assert.Equal(3f, equation.w, 4);
            cut.DisableCutShader();
            Assert.Equal(0, globals["_cuttingOn"]);
        }

        [Fact]
        public void PaintedLinesOfAnotherUserArriveThroughTheRpcMethods()
        {
            var root = new GameObject("Physics");
            var manager = root.AddComponent<InteractPhysicsManager>();
            var tools = new GameObject("Tools");
            tools.transform.SetParent(root.transform, false);
            var modes = tools.AddComponent<MyModeManager>();
            var painting = tools.AddComponent<PaintingService>();
            Painter painter = manager.Painter;
            Assert.True(modes.HasManager(1));

            // user 2 starts a line and sends its first points, as the RPCs of its mode manager arrive here
            modes.SendItem(0, 2, 1);
            modes.SendVector3(0, 2, 1, "pos0", new Vector3(0, 1, 0));
            modes.FinishedItem(0, 2, 1, 0);
            modes.SendVector3(0, 2, 1, "pos1", new Vector3(0.1f, 1, 0));
            modes.SendVector3(0, 2, 1, "pos2", new Vector3(0.2f, 1, 0));
            modes.FinishedItem(0, 2, 1, 1);

            var line = Object.FindObjectsOfType<LineRenderer>().Single();
            Assert.Equal("UserDrawings", line.transform.parent.name);
            Assert.Equal(3, line.positionCount);
            Assert.Equal(new Vector3(0.2f, 1, 0), line.GetPosition(2));

            // the user's own items, echoed back, draw nothing more
            modes.SendItem(5, 1, 1);
            modes.SendVector3(5, 1, 1, "pos0", new Vector3(0, 2, 0));
            modes.FinishedItem(5, 1, 1, 0);
            Assert.Single(Object.FindObjectsOfType<LineRenderer>());
            Assert.False(painter.IsPainting);
        }

        [Fact]
        public void AnotherUsersFinishedLineLeavesTheLineThisUserPaints()
        {
            var root = new GameObject("Physics");
            var manager = root.AddComponent<InteractPhysicsManager>();
            var tools = new GameObject("Tools");
            tools.transform.SetParent(root.transform, false);
            var modes = tools.AddComponent<MyModeManager>();
            tools.AddComponent<PaintingService>();
            // a session not ready yet: this user's sends are dropped
            Set(tools.AddComponent<XdeRPCApi>(), "m_component", new Network.Component.UCRCPApi());
            PlayerLoop.Step();
            Painter painter = manager.Painter;

            // user 2 starts a line, this user starts one, then user 2 finishes its own
            modes.SendItem(0, 2, 1);
            modes.SendVector3(0, 2, 1, "pos0", new Vector3(0, 1, 0));
            modes.FinishedItem(0, 2, 1, 0);
            painter.CreateLine(new Vector3(0, 2, 0));
            modes.FinishedItem(0, 2, 1, 2);

            Assert.True(painter.IsPainting);
            painter.AddToLine(new Vector3(0.1f, 2, 0));
            Assert.Equal(2, Object.FindObjectsOfType<LineRenderer>().Single(l => l.GetPosition(0).y == 2).positionCount);
        }

        [Fact]
        public void DesktopNavigationOrbitsPansZoomsAndFocusesOnInput()
        {
            var navigation = Navigation(new Vector3(0, 0, -10));
            var controller = (DesktopNavigationController)Get(navigation, "m_navigationController");
            var controls = (DesktopNavigationControls)Get(controller, "m_desktopNavigationControls");
            Transform rig = controller.RootCamera;

            // orbit: around the target 10 m ahead, at the same distance
            controls.Navigation.IsOrbitalRotate.Simulate(1f);
            controls.Navigation.OrbitalRotate.Simulate(new Vector2(200, 0));
            controls.Navigation.IsOrbitalRotate.Simulate(0f);
            Assert.NotEqual(-10f, rig.position.z, 2);
            Assert.Equal(10f, rig.position.magnitude, 2);
            Assert.True(Vector3.Dot(rig.forward, -rig.position.normalized) > 0.999f);

            // pan: sideways, without turning
            Quaternion turned = rig.rotation;
            Vector3 before = rig.position;
            controls.Navigation.IsPan.Simulate(1f);
            controls.Navigation.Pan.Simulate(new Vector2(100, 0));
            controls.Navigation.IsPan.Simulate(0f);
            Assert.Equal(turned, rig.rotation);
            Assert.True((rig.position - before).magnitude > 0.01f);
            Assert.Equal(0f, Vector3.Dot(rig.position - before, rig.forward), 3);

            // zoom: along the view, towards the target
            before = rig.position;
            controls.Navigation.ZoomScroll.controls = new[] { new InputControl { name = "scroll", displayName = "Scroll" } };
            controls.Navigation.ZoomScroll.Simulate(new Vector2(0, 1));
            Vector3 moved = rig.position - before;
            Assert.True(Vector3.Dot(moved, rig.forward) > 0.01f);
            Assert.True(controller.Target.Distance < 10f);

            // focus: the camera comes to look at the bounds
            controller.Focus(new Bounds(new Vector3(5, 0, 5), Vector3.one), 0f);
            Assert.Equal(new Vector3(5, 0, 5), controller.Target.Position);
            Assert.True(Vector3.Distance(rig.position, new Vector3(5, 0, 5)) < 10f);
        }

        [Fact]
        public void TeleportTrajectoryMadeByItsFactoryMakesItsPadsAndArc()
        {
            var hand = new GameObject("Hand");
            hand.transform.position = new Vector3(0.2f, 1.3f, 0.4f);
            var trajectory = TeleportTrajectory.InstanciateTrajectory(hand, new Material((Shader)null), new GameObject("ValidPad"), new GameObject("InvalidPad"));

            PlayerLoop.Step();

            // the arc starts at the hand; the pads are made under the trajectory, hidden until a target is aimed at,
            // and the arc's mesh is built
            Assert.Equal(hand.transform.position, trajectory.transform.position);
            Assert.Equal(2, trajectory.transform.childCount);
            Assert.NotEmpty(((Mesh)Get(trajectory, "m_mesh")).vertices);
            trajectory.IsValid = false;
            Assert.True(trajectory.transform.GetChild(1).gameObject.activeSelf);
        }
    }
}
