using System.Linq;
using RalmeTor.Control;
using RalmeTor.Control.Component;
using RalmeTor.Core;
using UnityEngine;
using Xunit;

namespace Tests.Modules
{
    public class ControlTests : ModuleScene
    {
        [Fact]
        public void The_core_installer_loads_the_control_installer_which_registers_its_plugin_and_binds_its_components()
        {
            // Boot alone installs and injects, so bindings can be resolved with no frames and no
            // server.
            var container = Boot().Container;

            // Two resolves that give distinct objects show that the efforts component is bound per
            // request, not as one shared instance.
            Assert.NotSame(container.Resolve<UCControlEfforts>(), container.Resolve<UCControlEfforts>());
            Assert.NotNull(container.Resolve<UCControlUrdfExporter>());
            // A fresh client loads its plugins from the "plugins" folder, and the control plugin's
            // name must be among them.
            var client = new xde.client.XdeClient(new xsm2.XsmClient("plugins"));
            Assert.Contains(xde.client.control.PluginFactory.pluginName, client.loadPlugins());
        }

        /// <summary>
        /// Set by Robot() so that tests can point behaviours at the hinged child body.
        /// </summary>
        XdeRigidBody arm;

        /// <summary>A robot of a base and an arm on a hinge, with its control model.</summary>
        XdeControlModel Robot()
        {
            Add<XdeScene>("World");
            var robot = Add<XdeControlModel>("Robot");
            robot.rootBody = Add<XdeRigidBody>("Base", robot.transform);
            arm = Add<XdeRigidBody>("Arm", robot.rootBody.transform);
            // The hinge sits on the arm's object and links the base to the arm, so the model holds
            // exactly two bodies; the efforts test counts on that.
            var hinge = arm.gameObject.AddComponent<XdeHingeJoint>();
            hinge.parentBody = robot.rootBody;
            hinge.childBody = arm;
            return robot;
        }

        [Fact]
        public void The_efforts_of_each_body_of_the_model_are_read_from_the_server()
        {
            Serve();
            var robot = Robot();
            var efforts = robot.gameObject.AddComponent<XdeControlEfforts>();
            efforts.model = robot;
            var manager = Start();

            // Waits for one entry per body, two in all, and for each entry to hold at least one
            // value read from the server.
            Assert.True(Frames(() => efforts.bodyEfforts.Count == 2 && efforts.bodyEfforts.Values.All(e => e.Count > 0)));
        }

        [Fact]
        public void An_efforts_export_begins_into_a_new_csv_file_of_the_export_folder_and_ends()
        {
            Serve();
            var robot = Robot();
            var efforts = robot.gameObject.AddComponent<XdeControlEfforts>();
            efforts.model = robot;
            var exporter = robot.gameObject.AddComponent<XdeControlEffortsExporter>();
            exporter.efforts = efforts;
            // The folder sits under the per-test temp directory, which Dispose deletes along with
            // it.
            exporter.exportFolder = System.IO.Path.Combine(dir, "efforts");
            Start();

            // Await pumps frames until the task completes, so the client's exchanges with the
            // server can progress.
            Await(exporter.BeginExportAsync());

            Assert.True(exporter.IsExporting);
            var file = System.IO.Directory.GetFiles(exporter.exportFolder).Single();
            // The name is three numbers joined by dashes, a double dash, then hours, minutes and
            // seconds marked h, min and s.
            Assert.Matches(@"\d+-\d+-\d+--\d+h\d+min\d+s\.csv$", file);
            Assert.True(ServerLogged("TorquesExporter", "setExportFile(", System.IO.Path.GetFileName(file)));
            // The export clock has to advance past one sampling period while frames run.
            Assert.True(Frames(() => exporter.NewExportTime > exporter.samplingPeriod));

            Await(exporter.EndExportAsync());
            Assert.False(exporter.IsExporting);
            Assert.True(ServerLogged("TorquesExporter", "endExport"));
        }
    

        [Fact]
        public void A_robot_monitor_is_configured_on_the_server_with_its_body_and_max_torques()
        {
            Serve();
            var robot = Robot();
            var monitor = robot.gameObject.AddComponent<XdeControlRobotMonitor>();
            monitor.model = robot;
            monitor.body = arm;
            monitor.defaultMaxTorque = 12;
            // The arm gets its own limit of 3.5, and every other body falls back to the default of
            // 12.
            monitor.maxTorques.Add(new XdeControlRobotMonitor.PairRBDouble(monitor.body, 3.5));
            Start();

            // A second client, the observer, reads the server's scene and returns its copy of this
            // component by id.
            var copy = OnServer(monitor.Component.ClientComponent);
            Assert.Equal(12, copy.p_default_max_torque);
            Assert.Equal(monitor.body.Component.getId(), copy.m_body_id);
            Assert.Equal(robot.Component.ClientComponent.getId(), copy.m_model_id);
            // Only the explicit pair reaches the server's list; the default travels separately in
            // p_default_max_torque.
            var torque = copy.p_max_torques.data.Single();
            Assert.Equal(monitor.body.Component.getId(), torque.first);
            Assert.Equal(3.5, torque.second);
        }
    

        [Fact]
        public void A_urdf_export_of_the_model_is_asked_of_the_server_with_the_file_and_the_robot_name()
        {
            Serve();
            var robot = Robot();
            var urdf = robot.gameObject.AddComponent<XdeControlUrdfExporter>();
            urdf.model = robot;
            urdf.fileName = System.IO.Path.Combine(dir, "robot.urdf");
            Start();

            Await(urdf.ExportModelAsync());

            Assert.True(ServerLogged("UrdfExporter", "exportModel(" + robot.Component.ClientComponent.getId() + ", " + urdf.fileName + ", Robot)"));
        }
    

        [Fact]
        public void A_resolve_on_the_scene_client_forwards_the_server_progress_only_until_it_ends()
        {
            Serve();
            var urdf = Robot().gameObject.AddComponent<XdeControlUrdfExporter>();
            urdf.model = urdf.GetComponent<XdeControlModel>();
            // A fixed joint on the base gives the model a joint at its root as well as the hinge.
            urdf.model.rootBody.gameObject.AddComponent<XdeFixedJoint>();
            // With autoStart off, the scene does not start the simulation, so the test boots by
            // hand and waits only for the server link.
            Object.FindObjectOfType<XdeScene>().autoStart = false;
            var manager = Boot().Container.Resolve<XsmSceneManager>();
            Assert.True(Frames(() => manager.ServerOK));
            var reported = new System.Collections.Generic.List<string>();
            // The resolve must succeed, and each progress callback records its operation name.
            Assert.True(Await(urdf.RunInLocalServerAsync(null, (op, p) => reported.Add(op))));

            var publisher = new xsm2.XsmClient("publisher");
            try
            {
                var connect = publisher.TransportConnect("ws://127.0.0.1:" + XdeNetwork.ClientSettings.getClientSettings().desc.connection.serverPort + "/ws", null, false, false);
                Assert.True(Frames(() => { publisher.Update(); return connect.IsCompleted; }));
                publisher.OpenSession("xsm", "publisher", "", "publisher", "");
                Assert.True(Frames(() => { publisher.Update(); return publisher.ConnectedToServer; }));
                publisher.send_subscribe("xsm.operation.progress", 0.5f);
                // The result is ignored on purpose: frames run for up to two seconds to give any
                // late progress time to arrive.
                Frames(() => { publisher.Update(); return reported.Count > 0; }, 2);
            }
            finally { publisher.Dispose(); }
            // Nothing may have reached the callback.
            Assert.Empty(reported);
        }

        [Fact]
        public void An_external_wrench_frame_is_made_under_its_body_and_removing_a_wrench_shifts_the_later_ids()
        {
            var robot = Robot();
            var efforts = robot.gameObject.AddComponent<XdeControlEfforts>();
            efforts.extWrench.Add(new XdeControlEfforts.XdeControlWrench(robot.rootBody, new xde.unity.math.Wrench(), null));
            efforts.extWrench.Add(new XdeControlEfforts.XdeControlWrench(arm, new xde.unity.math.Wrench(), null));
            // A wrench with no body; the SetHext call below gives it no frame.
            efforts.extWrench.Add(new XdeControlEfforts.XdeControlWrench(null, new xde.unity.math.Wrench(), null));
            arm.transform.position = new Vector3(0, 1, 0);

            // The arm sits at y 1, so a displacement to y 1.5 becomes a frame under the arm at
            // local y 0.5.
            efforts.SetHext(1, new xde.unity.math.Displacement(new Vector3(0, 1.5f, 0)));
            efforts.SetHext(2, xde.unity.math.Displacement.identity);
            // An index past the three wrenches; the test carries on only if this does not throw.
            efforts.SetHext(7, xde.unity.math.Displacement.identity);

            var frame = efforts.extWrench[1].frame;
            Assert.Same(arm.transform, frame.parent);
            Assert.Equal(0.5f, frame.localPosition.y, 4);
            Assert.Null(efforts.extWrench[2].frame);

            var wrench = new xde.unity.math.Wrench(new Vector3(0, 0, 1), new Vector3(0, 9.81f, 0));
            efforts.SetWext(1, wrench);
            // Removing the first wrench shifts the arm's wrench to index 0, and its wrench value
            // goes with it.
            Await(efforts.RemoveExtWrenchBodyAsync(0));
            Assert.Equal(2, efforts.extWrench.Count);
            Assert.Same(arm, efforts.extWrench[0].body);
            Assert.Equal(wrench, efforts.extWrench[0].wrench);
        }

        [Fact]
        public void A_virtual_wrench_turns_its_target_towards_the_desired_orientation_by_the_sine_of_the_angle()
        {
            var robot = Robot();
            var efforts = robot.gameObject.AddComponent<XdeControlEfforts>();
            efforts.model = robot;
            efforts.extWrench.Add(new XdeControlEfforts.XdeControlWrench(arm, new xde.unity.math.Wrench(), null));
            var spring = arm.gameObject.AddComponent<XdeControlVirtualWrench>();
            spring.efforts = efforts;
            spring.target = arm.transform;
            spring.desired = new GameObject("Desired").transform;
            // The desired pose is turned minus 10 degrees about y, while the arm stays unrotated
            // at the origin.
            spring.desired.rotation = Quaternion.Euler(0, -10, 0);
            spring.offset = xde.unity.math.Displacement.identity;
            spring.rotationK = 2;

            // One frame lets the virtual wrench write into the arm's entry; no server is involved.
            PlayerLoop.Step();

            // Worked through: 2 × sin 10° ≈ 2 × 0.1736 = 0.347, and the sign follows the minus 10
            // degree turn.
            Assert.Equal(-2 * Mathf.Sin(10 * Mathf.Deg2Rad), efforts.extWrench[0].wrench.torque.y, 4);
            // The desired object sits at the origin like the arm, so no force arises.
            Assert.Equal(Vector3.zero, efforts.extWrench[0].wrench.force);
        }
    }
}
