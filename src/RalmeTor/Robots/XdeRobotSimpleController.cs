/*
 * Concrete XdeRobotController that passes gripper, controller and lock requests to an injected
 * UCRobotSimpleController. A setter changes its local field only when the new value differs and
 * either there is no component or the component returns true. Start and stop need the component.
 * Lock and unlock return false without one.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using xde.client.robots;
using RalmeTor.Core;
using Zenject;
using RalmeTor.Robots.Component;

namespace RalmeTor.Robots
{

    [AddComponentMenu("XDE/Robots/Xde Robot Simple Controller")]
    public class XdeRobotSimpleController : XdeRobotController
    {
        [Inject]
        private UCRobotSimpleController component;

        public XdeRobot core;
        public XdeRobot gripper;

        public XdeGripperController gripperController;

        public bool connectAtStartup = true;

        public override Core.Component.IUnityComponent UnityComponent => component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                component.RegisterBehaviour(this);
            }
        }

        public override XdeGripperController GripperController => gripperController;

        public async void SetGripperController(XdeGripperController value)
        {
            await SetGripperControllerAsync(value);
        }

        override public async Task SetGripperControllerAsync(XdeGripperController value)
        {
            // Returns early on an unchanged value, so the component is not called again.
            if (gripperController == value) return;
            // Short-circuits: without a component the field is set directly, and with one it
            // changes only when the component returns true.
            if (component == null || await component.SetGripperController(value))
            {
                gripperController = value;
            }
        }

        public override XdeRobot Gripper => gripper;
        
        public async void SetGripper(XdeRobot value)
        {
            await SetGripperAsync(value);
        }

        public override async Task SetGripperAsync(XdeRobot value)
        {
            if (gripper == value) return;
            if (component == null || await component.SetGripper(value))
            {
                gripper = value;
            }
            else
            {
                // Only the gripper setter logs a refusal. A refused gripper controller change is
                // silent.
                Debug.LogError("Could not change gripper");
            }
        }

        public async void StartController()
        {
            await StartControllerAsync();
        }

        public override async Task StartControllerAsync()
        {
            // Does nothing when no component was injected.
            if (component != null) await component.StartController();
        }

        public async void StopController()
        {
            await StopControllerAsync();
        }

        public override async Task StopControllerAsync()
        {
            if (component != null) await component.StopController();
        }

        public override async Task<bool> UnlockGripperAsync()
        {
            // Starts as whether a component exists, then becomes the component's answer.
            var result = component != null;
            if (result)
            {
                result = await component.UnlockGripper();
            }
            return result;
        }

        public override async Task<bool> LockGripperAsync()
        {
            // Same pattern as UnlockGripperAsync: false without a component, otherwise the
            // component's result.
            var result = component != null;
            if (result)
            {
                result = await component.LockGripper();
            }
            return result;
        }
    }
}
