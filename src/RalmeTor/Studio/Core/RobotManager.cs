using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Haptic;
using RalmeTor.Robots;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Robots edited from the application: whether a part belongs to a robot, and the gripper
    /// controller that a manipulator drives the gripper of a robot configuration with (a Virtuose
    /// through its trigger input, any other manipulator by opening and closing it). The controller
    /// sits on the robot configuration's object and is handed to its robot controller.
    /// </summary>
    public static class RobotManager
    {
        public static bool IsPartOfRobot(Transform part) => part != null && part.GetComponentInParent<XdeRobot>() != null;

        static XdeRobotController Controller(Transform robot) => robot != null ? robot.GetComponentInChildren<XdeRobotController>() : null;

        static XdeGripperController GripperController(Transform robot) => robot != null ? robot.GetComponent<XdeGripperController>() : null;

        static void Associate(Transform robot, XdeGripperController gripperController)
        {
            var controller = Controller(robot);
            if (controller != null) _ = controller.SetGripperControllerAsync(gripperController);
        }

        /// <summary>Takes the robot's gripper controller away, if it has one.</summary>
        public static void DestroyGripperController(Transform robot)
        {
            var gripperController = GripperController(robot);
            if (gripperController == null) return;
            if (Controller(robot)?.GripperController == gripperController) Associate(robot, null);
            Object.DestroyImmediate(gripperController);
        }

        /// <summary>The Virtuose on the manipulator opens and closes the robot's gripper with its trigger.</summary>
        public static void AssociateVirtuoseGripperController(Transform robot, Transform manipulator)
        {
            if (robot == null) return;
            DestroyGripperController(robot);
            var gripperController = (XdeVirtuoseGripperController)ScenarioManager.CreateComponent(robot.gameObject, typeof(XdeVirtuoseGripperController));
            gripperController.virtuose = manipulator != null ? manipulator.GetComponentInChildren<XdeVirtuose>() : null;
            Associate(robot, gripperController);
        }

        /// <summary>The robot's gripper is opened and closed step by step.</summary>
        public static void AssociateSimpleGripperController(Transform robot)
        {
            if (robot == null) return;
            DestroyGripperController(robot);
            Associate(robot, (XdeManualGripperController)ScenarioManager.CreateComponent(robot.gameObject, typeof(XdeManualGripperController)));
        }

        /// <summary>
        /// The claw's angles go to the robot's gripper controller, the trigger input to a Virtuose
        /// one; the buttons stay on the manipulator's complement.
        /// </summary>
        public static void ApplyConfiguration(Transform robot, double closeAngle, double openAngle, int positiveRotationButton, int negativeRotationButton, int triggerSource, int triggerIndex)
        {
            var gripperController = GripperController(robot);
            if (gripperController == null) return;
            gripperController.ClosedGripperValue = closeAngle;
            gripperController.OpenedGripperValue = openAngle;
            if (gripperController is XdeVirtuoseGripperController virtuoseGripper)
            {
                virtuoseGripper.triggerSource = (xde_types.haptic.trigger_input)triggerSource;
                virtuoseGripper.triggerIndex = triggerIndex;
            }
        }
    }
}
