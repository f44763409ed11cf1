/*
 * Exercises MetadataManager and RobotManager on objects built in code. The metadata test attaches
 * prefixed product and process keys and one unprefixed key, then exports them to XML and clears
 * them. It then imports products and processes separately and finally applies the stored metadata
 * to a new object with a matching name. The robot test attaches a manual gripper controller to a
 * robot root, configures it, and removes it again.
 */
using System.IO;
using System.Linq;
using RalmeTor.Robots;
using RalmeTor.Studio;
using UnityEngine;
using Xunit;

namespace Tests.Studio
{
    public class MetadataTests : StudioScene
    {
        /// <summary>
        /// Collects the six out counts of either the scene-wide or the plain count method into one
        /// array, in a fixed order, so that each assertion compares all of them at once.
        /// </summary>
        static int[] Counts(MetadataManager manager, GameObject target, bool scene)
        {
            int c, pp, pc, pg, rp, rm;
            if (scene) manager.GetSceneMetadataCount(target, out c, out pp, out pc, out pg, out rp, out rm);
            else manager.GetMetadataCount(target, out c, out pp, out pc, out pg, out rp, out rm);
            return new[] { c, pp, pc, pg, rp, rm };
        }

        [Fact]
        public void Product_and_process_metadata_go_out_to_an_xml_file_and_come_back_onto_the_objects_of_the_same_names_by_kind()
        {
            var root = new GameObject("scene");
            var wheel = Add<MetadataManager.ObjectMetadata>("wheel", root).gameObject;
            var axle = Add<MetadataManager.ObjectMetadata>("axle", wheel.gameObject).gameObject;
            MetadataManager.AddMetadata(wheel, "steel", MetadataManager.PRODUCT_PROPERTY + "material");
            MetadataManager.AddMetadata(wheel, "hub", MetadataManager.PRODUCT_COMPONENT + "part");
            MetadataManager.AddMetadata(axle, "screw", MetadataManager.PROCESS_MOTION + "1");
            MetadataManager.AddMetadata(axle, "note", "comment");
            var manager = new GameObject("metadata").AddComponent<MetadataManager>();
            manager.xmlFile = Path.Combine(dir, "metadata.xml");

            // The wheel's subtree includes the axle, so all four entries are counted: one product
            // property, one product component and one process motion, with the unprefixed key
            // counted only in the total.
            Assert.Equal(new[] { 4, 1, 1, 0, 0, 1 }, Counts(manager, wheel, true));
            manager.ExportSceneMetadata(wheel);
            manager.ClearProducts(wheel);
            manager.ClearAllProcesses();
            // After the products and processes are cleared, only the unprefixed "comment" entry
            // remains in the scene.
            Assert.Equal(new[] { 1, 0, 0, 0, 0, 0 }, Counts(manager, null, true));

            manager.ImportMetadata(true, false);
            Assert.Equal(new[] { 2, 1, 1, 0, 0, 0 }, Counts(manager, null, false));
            // Importing products only gives the axle nothing, because its only prefixed entry is a
            // process motion.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, Counts(manager, axle, false));
            manager.ImportMetadata(false, true);
            // The second import, of processes only, brings back the axle's motion entry.
            Assert.Equal(new[] { 1, 0, 0, 0, 0, 1 }, Counts(manager, axle, false));

            var copy = Add<MetadataManager.ObjectMetadata>("wheel", root).gameObject;
            // The new object is also named "wheel", so the exported product property "steel" is
            // applied to it.
            manager.ApplyAllMetadata();
            Assert.Equal("steel", MetadataManager.GetMetadata(copy).GetMetadata(MetadataManager.PRODUCT_PROPERTY + "material"));
            // Applying everything also restores the wheel subtree's counts to their values before
            // the export.
            Assert.Equal(new[] { 4, 1, 1, 0, 0, 1 }, Counts(manager, wheel, true));
        }

        [Fact]
        public void A_manipulators_claw_settings_reach_the_gripper_controller_it_gets_on_the_robot()
        {
            var robot = new GameObject("robot configuration").transform;
            var controller = Add<XdeRobotSimpleController>("controller", robot.gameObject);
            Add<XdeRobot>("arm", robot.gameObject);

            // The child that carries XdeRobot counts as part of a robot, while the root that holds
            // only the controller does not.
            Assert.True(RobotManager.IsPartOfRobot(robot.Find("arm")));
            Assert.False(RobotManager.IsPartOfRobot(robot));
            RobotManager.AssociateSimpleGripperController(robot);
            // The first two values become the closed and opened gripper values, as the next
            // assertions show.
            RobotManager.ApplyConfiguration(robot, 0.7, 0.1, 1, 2, 0, 0);
            var gripper = robot.GetComponent<XdeManualGripperController>();
            Assert.Same(gripper, controller.GripperController);
            Assert.Equal(new[] { 0.7, 0.1 }, new[] { gripper.ClosedGripperValue, gripper.OpenedGripperValue });

            // Destroying the gripper removes the component and also clears the controller's
            // reference to it.
            RobotManager.DestroyGripperController(robot);
            Assert.Null(robot.GetComponent<XdeManualGripperController>());
            Assert.Null(controller.GripperController);
        }
    }
}
