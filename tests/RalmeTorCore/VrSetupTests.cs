/*
 * Tests that build a stereo display rig from a vrx setup file and check its parts, export it to an
 * xvm file and rebuild a matching rig from that file. They also check that a cluster section comes
 * back as network replicas, that a calibration tool counts its points, and that a missing setup
 * file builds nothing. Scenes come from Add on the RalmeTorScene base, which also gives the dir
 * folder for written files. Each test sets vrPath before calling GenerateScene, because that call
 * reads the file.
 */
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;
using RalmeTor.Core.Device;
using XdeStereo;

namespace Tests.RalmeTorCore
{
    public class VrSetupTests : RalmeTorScene
    {
        /// <summary>
        /// Resolved from the test assembly's base directory, so the wall.vrx data file must sit in
        /// RalmeTorCore/Data next to the built tests.
        /// </summary>
        static readonly string vrx = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "RalmeTorCore", "Data", "wall.vrx");

        [Fact]
        public void A_vrx_setup_builds_the_display_rig_which_an_xvm_export_carries_to_another_scene()
        {
            var holo = Add<XdeZMQHoloScene>("Stereo");
            holo.vrPath = vrx;
            holo.GenerateScene();

            // the file's z-up axes become Unity's y-up ones
            Transform wall = holo.transform.Find("Wall");
            Assert.Equal(new Vector3(1, 0, 2), wall.localPosition);
            Transform head = wall.Find("Head");
            Assert.Equal(3, head.GetComponent<ArtTransform>().bodyId);
            var screen = wall.Find("Screen0").GetComponent<XdeScreenPortal>();
            Assert.Equal(4f, screen.w);
            Transform eyes = head.Find("Eyes");
            var left = eyes.Find("Eyes_left").GetComponent<Camera>();
            // Compared to five decimal places, because a float offset such as -0.032 need not come
            // back bit-exact.
            Assert.Equal(-0.032f, left.transform.localPosition.x, 5);
            Assert.Equal(50f, left.fieldOfView);
            var window = eyes.GetComponent<XdeZMQOpenGlWindow>();
            Assert.Equal(1920, window.width);
            Assert.Equal(2, window.signals.Length);
            // Runs two player-loop iterations on the built rig before it is exported.
            PlayerLoop.Run(2);

            string xvm = Path.Combine(dir, "wall.xvm");
            // The exporter takes the rig root and the tracked head found above; Write produces the
            // file that the XPath check and the second scene then read.
            new XVMExporter { xvmPath = xvm, stereoRoot = holo.gameObject, head = head }.Write();
            var doc = new XmlDocument();
            doc.Load(xvm);
            // Checks that the export keeps Head nested under Wall, which the copy's
            // Find("Head/Eyes/...") paths depend on.
            Assert.NotNull(doc.SelectSingleNode("/XdeVirtualRealityFile/Components/Node[@Name='Wall']/Node[@Name='Head']"));

            var copy = Add<XdeZMQHoloScene>("Copy");
            // The same GenerateScene call accepts the exported xvm in place of a vrx file.
            copy.vrPath = xvm;
            copy.GenerateScene();
            Transform wall2 = copy.transform.Find("Wall");
            // Positions are compared with the first rig rather than with constants, so the export
            // and re-import must leave the axis conversion unchanged.
            Assert.Equal(wall.localPosition, wall2.localPosition);
            Assert.Equal(3, wall2.Find("Head").GetComponent<ArtTransform>().bodyId);
            Assert.Equal(4f, wall2.Find("Screen0").GetComponent<XdeScreenPortal>().w);
            var left2 = wall2.Find("Head/Eyes/Eyes_left").GetComponent<Camera>();
            Assert.Equal(50f, left2.fieldOfView);
            var window2 = wall2.Find("Head/Eyes").GetComponent<XdeZMQOpenGlWindow>();
            Assert.Equal(1920, window2.width);
            Assert.Equal(2, window2.signals.Length);
        }

        [Fact]
        public void A_vrx_cluster_exports_to_xvm_which_reads_back_with_its_clients()
        {
            // the project's network settings asset, which the cluster section fills
            var network = ScriptableObject.CreateInstance<XdeNetwork.NetworkSettings>();
            // The settings asset is registered before the client address is read from the client
            // settings.
            PlayerLoop.AddResource(XdeNetwork.NetworkSettings.fname, network);
            string address = XdeNetwork.ClientSettings.getClientSettings().desc.connection.serverAddress;
            string cluster = Path.Combine(dir, "cluster.vrx");
            // Builds the cluster file from the wall setup by inserting a ClusterManager element
            // before the closing MiddleVR tag. The server and both clients use the same address,
            // and only the "left" client names a viewport.
            File.WriteAllText(cluster, File.ReadAllText(vrx).Replace("</MiddleVR>", "<ClusterManager><ClusterServer Address=\"" + address
                + "\" /><ClusterClient ClusterID=\"left\" Address=\"" + address + "\" Viewports=\"Viewport0\" /><ClusterClient ClusterID=\"right\" Address=\""
                + address + "\" /></ClusterManager></MiddleVR>"));
            var holo = Add<XdeZMQHoloScene>("Stereo");
            holo.vrPath = cluster;
            holo.GenerateScene();
            string xvm = Path.Combine(dir, "cluster.xvm");
            new XVMExporter { xvmPath = xvm, stereoRoot = holo.gameObject, head = holo.transform.Find("Wall/Head") }.Write();

            // Cleared so that the assertion sees only the replicas that ReadNetwork takes from the
            // exported xvm.
            network.replicas.Clear();
            XdeZMQHoloScene.ReadNetwork(xvm);
            Object.DestroyImmediate(network);
            // The replica ids must come back in the order of the ClusterClient elements.
            Assert.Equal(new[] { "left", "right" }, network.replicas.Select(r => r.id));
        }

        [Fact]
        public void A_kinect_calibration_tool_in_three_points_mode_records_each_new_point()
        {
            var tool = Add<KinectCalibrationTool>("Calibration");
            tool.mode = RalmeTor.Core.Utils.XdeCalibrationTool.CalibrationMode.THREE_POINTS;
            tool.deviceNode = new GameObject("Device").transform;

            // One call on a fresh tool in THREE_POINTS mode, with a device node set, leaves the
            // point id at 1.
            tool.NewCalibrationPoint();

            Assert.Equal(1, tool.CalibrationPointId);
        }

        [Fact]
        public void A_missing_setup_file_builds_nothing()
        {
            var holo = Add<XdeZMQHoloScene>("Stereo");
            // The file is in the per-test folder and is never created, so GenerateScene must
            // handle a path that does not exist and leave the scene empty.
            holo.vrPath = Path.Combine(dir, "none.vrx");
            holo.GenerateScene();
            Assert.Equal(0, holo.transform.childCount);
        }
    }
}
