/*
 * Tests the robots module: installer bindings and plugin, and a robot assembled from its
 * GameObject hierarchy. Its joint positions are given in degrees and meters on the client and held
 * in radians on the server. Further tests cover recording, saving and playing articular
 * trajectories, trajectories from keypoints, and the RobotChecker's correction of welded joints.
 * Robot builds a three-body chain of a fixed base and two moving joints, so each robot here has
 * two degrees of freedom. Scene tests call Serve before Robot and Start after it, so the robot
 * exists on the server before the async calls.
 */
using System;
using System.IO;
using System.Linq;
using RalmeTor.Core;
using RalmeTor.Robots;
using RalmeTor.Robots.Component;
using UnityEngine;
using Xunit;

namespace Tests.Modules
{
    public class RobotsTests : ModuleScene
    {
        [Fact]
        public void The_core_installer_loads_the_robots_installer_which_registers_its_plugin_and_binds_its_components()
        {
            var container = Boot().Container;

            // UCRobot resolves to a new instance each time.
            Assert.NotSame(container.Resolve<UCRobot>(), container.Resolve<UCRobot>());
            Assert.NotNull(container.Resolve<UCRobotArticularTrajectoryPlayer>());
            var client = new xde.client.XdeClient(new xsm2.XsmClient("plugins"));
            Assert.Contains(xde.client.robots.PluginFactory.pluginName, client.loadPlugins());
        }

        /// <summary>A robot of a fixed base, an arm on a hinge and a slider on a prismatic joint, built from its hierarchy.</summary>
        XdeRobot Robot()
        {
            Add<XdeScene>("World");
            var robot = Add<XdeRobot>("Robot");
            // The base is both the robot's root and a child of the robot's GameObject; the arm
            // nests under the base and the slider under the arm.
            robot.root = Add<XdeRigidBody>("Base", robot.transform);
            robot.root.gameObject.AddComponent<XdeFixedJoint>();
            var arm = Add<XdeRigidBody>("Arm", robot.root.transform);
            var hinge = arm.gameObject.AddComponent<XdeHingeJoint>();
            hinge.parentBody = robot.root;
            var slider = Add<XdeRigidBody>("Slider", arm.transform);
            var prismatic = slider.gameObject.AddComponent<XdePrismaticJoint>();
            prismatic.parentBody = arm;
            // BuildFromHierarchy lists the bodies in nesting order, Base, Arm, Slider, as the next
            // test checks.
            robot.BuildFromHierarchy();
            return robot;
        }

        [Fact]
        public void A_robot_built_from_its_hierarchy_has_its_joint_positions_set_and_read_in_degrees_and_meters()
        {
            Serve();
            var robot = Robot();
            Assert.Equal(new[] { "Base", "Arm", "Slider" }, robot.robotBodies.Select(b => b.segment));
            // Two degrees of freedom: the hinge and the prismatic joint, while the fixed base adds
            // none.
            Assert.Equal(2, robot.NumDofs);
            Start();

            // 90 is the hinge in degrees and 0.25 the slider in meters.
            Await(robot.SetJointPositionsAsync(new[] { 90.0, 0.25 }));

            // Values are rounded to 4 places since the hinge comes back through a radian
            // conversion.
            Assert.Equal(new[] { 90.0, 0.25 }, Await(robot.GetJointPositionsAsync()).Select(q => Math.Round(q, 4)));
            // the server has the hinge in radians
            Assert.True(ServerLogged("Robot", "setJointPositions("));
            // 90 degrees is held as PI/2, about 1.5708 radians, on the server.
            Assert.Equal(Math.PI / 2, OnServerJoints(robot)[0], 4);
        }

        /// <summary>
        /// Reads joint positions through the robot component's own call, in server units, so the
        /// hinge is in radians and the slider in meters.
        /// </summary>
        double[] OnServerJoints(XdeRobot robot)
        {
            return Await(robot.Component.call_getJointPositionsAsync()).data.ToArray();
        }

        [Fact]
        public void A_trajectory_is_recorded_saved_and_played_back_on_the_robot()
        {
            Serve();
            var robot = Robot();
            var controller = robot.gameObject.AddComponent<XdeRobotPDController>();
            controller.Initialize(robot);
            var recorder = robot.gameObject.AddComponent<XdeRobotArticularTrajectoryRecorder>();
            recorder.recordAtStart = false;
            // Recording starts only with StartRecordingAsync, since recordAtStart is off, and
            // samples every 0.02.
            recorder.period = 0.02;
            var player = robot.gameObject.AddComponent<XdeRobotArticularTrajectoryPlayer>();
            player.enableAtStartup = false;
            player.recorder = recorder;
            Start();

            Await(robot.SetJointPositionsAsync(new[] { 30.0, 0.1 }));
            Await(recorder.StartRecordingAsync(false));
            Assert.Equal(RecordState.Recording, recorder.state);
            // The pose with slider 0.1 is kept for more than 0.1 of recorded time before the robot
            // moves to 60 degrees and 0.2.
            Assert.True(Frames(() => recorder.recordDuration > 0.1));
            Await(robot.SetJointPositionsAsync(new[] { 60.0, 0.2 }));
            Assert.True(Frames(() => recorder.recordDuration > 0.2));
            Await(recorder.StopRecordingAsync());
            Assert.Equal(RecordState.None, recorder.state);

            var file = Path.Combine(dir, "trajectory.txt");
            Await(recorder.SaveRecordingAsync(file));
            // Each line of the saved file is space-separated numbers; column 2 holds the slider
            // value.
            var rows = File.ReadAllLines(file).Select(l => l.Split(' ').Select(double.Parse).ToArray()).ToArray();
            // The first slider value in the file is 0.1, from the pose held when recording began.
            Assert.Equal(new[] { 0.1 }, rows.Select(r => r[2]).Distinct().Take(1));
            // The last row has the final slider value 0.2.
            Assert.Equal(0.2, rows.Last()[2], 6);

            Assert.True(Await(player.LoadRecordedTrajectoryAsync(recorder)));
            // The player's total equals the number of rows recorded.
            Assert.Equal(rows.Length, player.total);
            // The robot is zeroed before playing, so the slider can only reach 0.2 below through
            // the playback.
            Await(robot.SetJointPositionsAsync(new[] { 0.0, 0.0 }));
            Await(player.PlayAsync());
            Assert.True(player.isPlaying);
            // played back: first the recorded start, then the end
            Assert.True(Frames(() => player.index > 0));
            // The slider reaches 0.2 on the server within 1e-9, since meters are not converted.
            Assert.True(Frames(() => Math.Abs(OnServerJoints(robot)[1] - 0.2) < 1e-9));
            Await(player.StopAsync());
            Assert.False(player.isPlaying);

            // the saved file plays as well
            Assert.True(Await(player.LoadTrajectoryAsync(file)));
            Assert.Equal(rows.Length, player.total);
        }

        [Fact]
        public void A_recording_saves_only_when_something_was_recorded_into_a_writable_file_and_a_trajectory_file_must_match_the_robot()
        {
            Serve();
            var robot = Robot();
            robot.gameObject.AddComponent<XdeRobotPDController>().Initialize(robot);
            var recorder = robot.gameObject.AddComponent<XdeRobotArticularTrajectoryRecorder>();
            recorder.recordAtStart = false;
            var player = robot.gameObject.AddComponent<XdeRobotArticularTrajectoryPlayer>();
            player.enableAtStartup = false;
            // a player with no controller is only reported
            Add<XdeRobotArticularTrajectoryPlayer>("Unassigned player").enableAtStartup = false;
            Start();

            // Saving before anything was recorded throws with the message No data to save.
            var nothing = Assert.ThrowsAny<Exception>(() => Await(recorder.SaveRecordingAsync(Path.Combine(dir, "empty.txt"))));
            Assert.Contains("No data to save", nothing.ToString());
            Await(recorder.StartRecordingAsync(false));
            Assert.True(Frames(() => recorder.recordDuration > 0));
            Await(recorder.StopRecordingAsync());
            // The file's directory does not exist, so it cannot be opened and saving throws with
            // its path.
            var unwritable = Path.Combine(dir, "missing", "trajectory.txt");
            Assert.Contains("Unable to open " + unwritable, Assert.ThrowsAny<Exception>(() => Await(recorder.SaveRecordingAsync(unwritable))).ToString());

            Assert.False(Await(player.LoadTrajectoryAsync(Path.Combine(dir, "none.txt"))));
            var threeDofs = Path.Combine(dir, "three.txt");
            // A row of four numbers holds three joint values, which does not match the robot's
            // two; the load fails and total stays 0.
            File.WriteAllText(threeDofs, "0 0.1 0.2 0.3\n");
            Assert.False(Await(player.LoadTrajectoryAsync(threeDofs)));
            Assert.Equal(0, player.total);
        }

        [Fact]
        public void Keypoints_are_sent_in_server_units_and_dropped_when_they_do_not_match_the_robot()
        {
            Serve();
            var robot = Robot();
            robot.gameObject.AddComponent<XdeRobotPDController>().Initialize(robot);
            var player = robot.gameObject.AddComponent<XdeRobotArticularTrajectoryPlayer>();
            player.enableAtStartup = false;
            Start();

            player.keypoints.Add(new XdeRobotArticularTrajectoryPlayer.RobotKeypoint { timing = 0, positions = new[] { 0.0, 0.0 } });
            player.keypoints.Add(new XdeRobotArticularTrajectoryPlayer.RobotKeypoint { timing = 1, positions = new[] { 180.0, 0.5 } });
            // Keypoints are given in degrees and meters; 180 degrees reaches the server as PI
            // radians, while the slider's 0.5 is unchanged.
            Assert.True(Await(player.SetKeypointsAsync()));
            Assert.Equal(2, player.total);
            // The duration of 1 matches the span of the timings 0 to 1.
            Assert.Equal(1, player.duration);
            var last = Await(((UCRobotArticularTrajectoryPlayer)player.UnityComponent).GetJointsValuesAtIndexAsync(1));
            Assert.Equal(Math.PI, last[0], 4);
            Assert.Equal(0.5, last[1], 6);

            // A three-value keypoint is added and the two valid ones removed; the mismatched
            // keypoint is dropped, so the call returns true with a total of 0.
            player.keypoints.Add(new XdeRobotArticularTrajectoryPlayer.RobotKeypoint { timing = 2, positions = new[] { 1.0, 2.0, 3.0 } });
            player.keypoints.RemoveRange(0, 2);
            Assert.True(Await(player.SetKeypointsAsync()));
            Assert.Equal(0, player.total);
        }

        [Fact]
        public void A_robot_is_not_rebuilt_from_its_hierarchy_while_the_simulation_runs()
        {
            Serve();
            var robot = Robot();
            Start();
            // A body added under the robot while the simulation runs is ignored by the rebuild, so
            // the count stays at 3.
            Add<XdeRigidBody>("Gripper", robot.transform);

            robot.BuildFromHierarchy();

            Assert.Equal(3, robot.robotBodies.Length);
        }

        [Fact]
        public void The_robot_checker_moves_a_welded_flag_from_the_robot_to_its_joint_when_fixing()
        {
            var robot = Robot();
            var arm = robot.robotBodies[1];
            var hinge = arm.body.GetComponent<XdeHingeJoint>();
#pragma warning disable 618
            arm.weldedJoint = true;
            var issues = new System.Collections.Generic.List<Issue>();
            var modified = new System.Collections.Generic.List<GameObject>();

            new RobotChecker().CheckScene(true, issues, modified);
            Assert.Equal(Issue.LEVEL.ERROR, issues.Single(i => i.obj == robot.gameObject).level);
            Assert.Empty(modified);
            // The dry run leaves the hinge unwelded and lists nothing.
            Assert.False(hinge.weldedAtStart);

            new RobotChecker().CheckScene(false, issues, modified);
            Assert.True(hinge.weldedAtStart);
            Assert.False(arm.weldedJoint);
#pragma warning restore 618
            // The robot's GameObject is listed as modified first, then the hinge's.
            Assert.Equal(new[] { robot.gameObject, hinge.gameObject }, modified);
        }
    }
}
