/*
 * Abstract base for robot controllers that hold a gripper robot and its gripper controller.
 * Subclasses implement the async setters, controller start and stop, and gripper lock and unlock,
 * each of which returns a bool.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Robots
{
    public abstract class XdeRobotController : XdeBehaviour
    {
        public abstract XdeGripperController GripperController { get; }
        public abstract Task SetGripperControllerAsync(XdeGripperController value);

        public abstract XdeRobot Gripper { get; }
        public abstract Task SetGripperAsync(XdeRobot value);
        public abstract Task StartControllerAsync();
        public abstract Task StopControllerAsync();
        public abstract Task<bool> LockGripperAsync();
        public abstract Task<bool> UnlockGripperAsync();

    }
}
