using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Interact.Actors;
using Interact.RuntimeTools;
using Interact.Server;
using Interact.Simulation;
using Interact.UserManagement;
using Interact.XdeExtension;
using UnityEngine;
using UnityEngine.UI;
using XdeNetwork;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Interact
{
    /// <summary>
    /// Interact's jobs through its own classes: the physics server launch behind the licence check (the licence
    /// library stand-in refuses), the multiplayer settings from the user selector, screenshots, cables.
    /// </summary>
    public class InteractTests : IDisposable
    {
        public InteractTests()
        {
            var settings = ScriptableObject.CreateInstance<ClientSettings>();
            settings.desc = new ClientDescription { isPrimary = true, id = "player_1", role = "player_1" };
            settings.desc.connection = ScriptableObject.CreateInstance<ConnectionSettings>();
            settings.desc.connection.serverAddress = "127.0.0.1";
            settings.desc.connection.serverPort = 5555;
            settings.desc.connection.serverRealm = "xsm";
            PlayerLoop.AddResource(ClientSettings.fname, settings);
        }

        /// <summary>
        /// Passing true also finds inactive objects, such as the dialogs built inactive below.
        /// Destroying only the roots removes their children with them. The resource is then cleared
        /// so no test sees another test's settings.
        /// </summary>
        public void Dispose()
        {
            foreach (var go in Object.FindObjectsOfType<GameObject>(true).Where(g => g.transform.parent == null))
                Object.DestroyImmediate(go);
            PlayerLoop.AddResource(ClientSettings.fname, null);
        }

        /// <summary>
        /// Walks up the base types because GetField on the derived type does not return private
        /// fields declared in a base class. An unknown name throws rather than leaving the field at
        /// its default.
        /// </summary>
        static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            // Passing false for worldPositionStays keeps the child's local transform at identity
            // under the parent.
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        [Fact]
        public void ServerLaunchIsRefusedWithoutALicence()
        {
            var go = new GameObject("Servers");
            // The object stays inactive while the fields are wired, because Unity defers Awake and
            // OnEnable until activation. They then run with m_xdeServer already set.
            go.SetActive(false);
            var starter = go.AddComponent<StartServers>();
            var server = go.AddComponent<XdeServer>();
            server.AutoStart = false;
            server.AutoStartPhysics = true;
            Set(starter, "m_xdeServer", server);
            go.SetActive(true);
            PlayerLoop.Step();
            // without its own auto start, the server keeps its physics auto start for a later start
            Assert.True(server.AutoStartPhysics);

            // Blocks on the task, since the test method is synchronous.
            bool started = starter.StartServer(server).GetAwaiter().GetResult();

            Assert.False(started);
            Assert.False(server.IsStarted);
            // The direct local start is refused too, so the refusal does not depend on going
            // through StartServers.
            Assert.False(server.StartLocalServer().GetAwaiter().GetResult());
        }

        [Fact]
        public void UserSelectorSetsTheMultiplayerIdentityAndConnection()
        {
            var go = new GameObject("Servers");
            go.SetActive(false);
            var starter = go.AddComponent<StartServers>();
            var server = go.AddComponent<XdeServer>();
            server.AutoStart = false;
            Set(starter, "m_xdeServer", server);
            go.SetActive(true);

            var dialog = new GameObject("PlayerSelectionPopUp");
            // The dialog is inactive for the same reason: its fields must be set before its Awake
            // runs.
            dialog.SetActive(false);
            var selector = dialog.AddComponent<UserSelector>();
            var mode = Child<Dropdown>(dialog, "Mode");
            var address = Child<InputField>(dialog, "Address");
            var port = Child<InputField>(dialog, "Port");
            var realm = Child<InputField>(dialog, "Realm");
            var location = Child<InputField>(dialog, "Location");
            var wss = Child<Toggle>(dialog, "Wss");
            Set(selector, "m_cnxMode", mode);
            Set(selector, "m_serverAddress", address);
            Set(selector, "m_serverPort", port);
            Set(selector, "m_serverRealm", realm);
            Set(selector, "m_serverLocation", location);
            Set(selector, "m_serverWss", wss);
            Set(selector, "m_currentUser", null);
            var user2 = User.CreateDefault();
            user2.Identifier = 2;
            user2.Display = DisplayDevice.DESKTOP;

            // client mode: the dialog proposes the demo server and realm, typed values are kept
            mode.options = new List<Dropdown.OptionData> { new Dropdown.OptionData("Host"), new Dropdown.OptionData("Client") };
            // Index 1 is "Client" in the option list above.
            mode.value = 1;
            selector.CnxModeChanged();
            Assert.Equal("demo1", realm.text);
            address.text = "localhost";
            realm.text = "realm7";
            location.text = "plant";
            wss.isOn = true;
            Set(selector, "m_currentUser", user2);
            // SetupXdeMultiplayer is private and static, so it is reached by reflection. Any
            // exception it throws arrives wrapped in a TargetInvocationException.
            typeof(StartServers).GetMethod("SetupXdeMultiplayer", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { server, user2, CaptureSettings(selector) });

            Assert.False(server.ClientDescription.isPrimary);
            // User identifier 2 gives the id "player_2" and a non-primary client. User 1 below
            // becomes the primary.
            Assert.Equal("player_2", server.ClientDescription.id);
            Assert.Equal("localhost", server.ConnectionSettings.serverAddress);
            // The port field was never filled; with wss on, the port is 443 whatever is typed.
            Assert.Equal(443, server.ConnectionSettings.serverPort);
            Assert.True(server.ConnectionSettings.useWss);
            Assert.Equal("realm7", server.ConnectionSettings.serverRealm);
            Assert.Equal("plant", server.ConnectionSettings.location);
            Assert.Equal("realm7@wss://localhost/ws", server.GetConnectionString());

            // local multiplayer: the typed port is used, without wss
            var local = new UserConnectionSettings { Host = "127.0.0.1", Port = "5600", Realm = "xsm", Path = "", NetworkMode = NetworkMode.LOCAL_MULTIPLAYER, UseSecure = true };
            var user1 = User.CreateDefault();
            user1.Identifier = 1;
            typeof(StartServers).GetMethod("SetupXdeMultiplayer", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { server, user1, local });
            Assert.True(server.ClientDescription.isPrimary);
            Assert.Equal(5600, server.ConnectionSettings.serverPort);
            Assert.False(server.ConnectionSettings.useWss);
            Assert.Equal("xsm@ws://127.0.0.1:5600/ws", server.GetConnectionString());
        }

        /// <summary>
        /// The handler is attached only around OnValidatePlayer. The result stays null if the event
        /// is not raised during that call.
        /// </summary>
        static UserConnectionSettings CaptureSettings(UserSelector p_selector)
        {
            UserConnectionSettings captured = null;
            UserSelector.OnPlayerSelectedDelegate handler = (u, s) => captured = s;
            p_selector.onPlayerSelected += handler;
            p_selector.OnValidatePlayer();
            p_selector.onPlayerSelected -= handler;
            return captured;
        }

        [Fact]
        public void ScreenshotIsWrittenAsAPngOfTheCameraTarget()
        {
            // A fresh GUID folder under the temp path, so files from earlier runs can't be
            // mistaken for this one's.
            string folder = Path.Combine(Path.GetTempPath(), "interact-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var camera = new GameObject("Camera").AddComponent<Camera>();
            // The PNG's size is checked against this 64x48 target texture.
            camera.targetTexture = new RenderTexture(64, 48, 24);
            var screener = new Screener { FolderPath = folder };
            string saved = null;
            screener.ScreenshotSaved += p => saved = p;

            screener.TakeScreenshot(camera);

            Assert.NotNull(saved);
            Assert.Equal(folder, Path.GetDirectoryName(saved));
            Assert.StartsWith("screenshot_", Path.GetFileName(saved));
            // The 1x1 size is only a placeholder; LoadImage resizes the texture to the decoded
            // image.
            var texture = new Texture2D(1, 1);
            Assert.True(texture.LoadImage(File.ReadAllBytes(saved)));
            Assert.Equal(64, texture.width);
            Assert.Equal(48, texture.height);
            // a relative folder is ignored
            screener.FolderPath = "relative";
            // The rejected value leaves the previous folder in place.
            Assert.Equal(folder, screener.FolderPath);
            // a given name goes into the folder, which is made when missing
            screener.FolderPath = Path.Combine(folder, "new");
            screener.TakeScreenshot(camera, null, "shot.png");
            Assert.Equal(Path.Combine(folder, "new", "shot.png"), saved);
            Assert.True(File.Exists(saved));
        }

        [Fact]
        public void CablePresetsAndBendingRadius()
        {
            var steel = new Cable.PhysicsMaterial(CableMaterialTypes.STEEL);
            Assert.Equal(200, steel.m_young);
            Assert.Equal(0.285, steel.m_poissonRatio);
            Assert.Equal(7750f, steel.m_density);
            // given values win over the preset
            var soft = new Cable.PhysicsMaterial(CableMaterialTypes.COPPER, 50);
            Assert.Equal(50, soft.m_young);
            Assert.Equal(0.33, soft.m_poissonRatio);
            // A cable made with no arguments gets the rubber preset.
            Assert.Equal(CableMaterialTypes.RUBBER, new Cable().Material.m_type);

            // points on a circle of radius 2 in the XY plane, one degree apart
            var points = Enumerable.Range(0, 20).Select(i =>
            {
                // Point i lies at i degrees, so points 0 to 19 cover 19 degrees of a radius-2
                // circle.
                float a = i * Mathf.Deg2Rad;
                return new XdeBeamMeshRenderer.BeamPoint { pos = new Vector3(2f * Mathf.Cos(a), 2f * Mathf.Sin(a), 0f) };
            }).ToList();
            // 10 is the index of the point whose radius is measured, with neighbours on both
            // sides. The 1% tolerance below allows for float error.
            float radius = BendingRadius.CalculateOsculatingCircleRadius(points, 10, out Vector3 normal);
            Assert.InRange(radius, 1.98f, 2.02f);
            // the normal points to the centre
            Assert.True(Vector3.Dot(normal, -points[10].pos.normalized) > 0.99f);
            Color32 flat = new Color32(0, 255, 0, 255), folded = new Color32(255, 0, 0, 255);
            // A radius of about 2 is below the 2.5 threshold and gives the folded colour. Against
            // 1.5 it is above the threshold and gives the flat colour.
            Assert.Equal(folded, BendingRadius.ConvertOsculatingRadiusToColor(radius, 2.5f, flat, folded));
            Assert.Equal(flat, BendingRadius.ConvertOsculatingRadiusToColor(radius, 1.5f, flat, folded));

            // subdivided in 2, a cable of 3 nodes keeps all of them: each node and a point before it
            var cable = new GameObject("Cable", typeof(MeshFilter), typeof(MeshRenderer)).AddComponent<XdeBeamMeshRenderer>();
            cable.m_subDivisions = 2;
            cable.SetPositions(Enumerable.Range(0, 3).Select(i => new xde.unity.math.Displacement(new Vector3(i, 0, 0))).ToArray());
            // 3 nodes times 2 subdivisions give 6 points. The last point is the last node, at x =
            // 2.
            Assert.Equal(6, cable.m_points.Count);
            Assert.Equal(new Vector3(2, 0, 0), cable.m_points.Last().pos);
        }
    }
}
