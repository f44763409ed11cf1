using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Haptic;
using RalmeTor.Robots;

namespace RalmeTor.Studio {

    /// <summary>
    /// This component binds the press/release of Virtuose buttons with the attach/release of a manipulator.
    /// </summary>
    public class XdeVirtuoseButtonListener : MonoBehaviour {
        
        /// <summary>
        /// Optional. When the object has no filter, every button event is accepted.
        /// </summary>
        private IXdePermissionFilter permissionFilter;

        /// <summary>
        /// The index (0 or 1) of the button to trigger an attach event.
        /// </summary>
        [Tooltip("Index of the button that triggers the attach command")]
        public int attachButtonIndex = 1;
        /// <summary>
        /// The index (0 or 1) of the button to trigger a detach event.
        /// </summary>
        [Tooltip("Index of the button that triggers the detach command")]
        public int detachButtonIndex = 1;

        /// <summary>
        /// The index (0 or 1) of the button to lock the claw.
        /// </summary>
        [Tooltip("Index of the button that locks the claw")]
        public int lockButtonIndex = -1;
        
        /// <summary>
        /// The virtuose arm to which this listener is bound
        /// </summary>
        public XdeVirtuose virtuose;
        /// <summary>
        /// The manipulator to attach/detach
        /// </summary>
        public XdeHapticManipulator manipulator;
        /// <summary>
        /// The robot to start/stop based on the manipulator attach/detach
        /// </summary>
        public XdeRobotController robot;

        /// <summary>
        /// With no filter component present this returns true, so the permission check can only
        /// ever block events, never require setup.
        /// </summary>
        bool CheckPermission() {
            var permission = true;
            if (permissionFilter != null) {
                permission = permissionFilter.HasPermission();
            }
            return permission;
        }

        void OnEnable() {
            // The event is static, so OnDisable must remove the same handler. Otherwise a disabled
            // or destroyed listener would still get button presses.
            XdeDevice.ButtonChanged += Callback;
        }

        void OnDisable() {
            XdeDevice.ButtonChanged -= Callback;
        }

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor. It fills only the
        /// references that are empty, so links already set by hand are kept.
        /// </summary>
        private void Reset() {
            if (manipulator == null) {
                manipulator = GetComponent<XdeHapticManipulator>();
            }
            if (virtuose == null) {
                virtuose = GetComponent<XdeVirtuose>();
            }
        }

        void Awake() {
            // The lookup is done once here; a filter component added later is not noticed until
            // Awake runs again.
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }

        // When a button is pressed, attach or detach the manipulator and start or stop the robot accordingly
        async void Callback(XdeDevice.DeviceType type, int deviceId, int button, XdeDevice.ButtonState state) {

            // The permission is checked before any await, so a refused event never queries the
            // device.
            if (!CheckPermission()) {
                return;
            }

            // The checks run left to right. The device index is only awaited once the arm is
            // enabled and the event comes from a Virtuose, and events from any other arm are
            // dropped.
            if (!XdeBehaviour.EnabledInHierarchy(virtuose) || type != XdeDevice.DeviceType.VIRTUOSE || deviceId != await virtuose.GetDeviceIndexAsync()) {
                return;
            }
            // Only presses act; release events fall through and do nothing.
            if (state == XdeDevice.ButtonState.Pressed) {
                // When the attach and detach indices are the same (both default to 1), that one
                // button toggles the manipulator. The index order matters: with attachButtonIndex
                // = detachButtonIndex = 1, a press on button 0 does nothing.
                if (attachButtonIndex == detachButtonIndex && button == attachButtonIndex) {
                    if (await manipulator.IsAttachedAsync()) {
                        await manipulator.DetachAsync();
                        if (robot != null) {
                            await robot.StopControllerAsync();
                        }
                    } else if (!await manipulator.IsAttachedAsync()) {
                        await manipulator.AttachAsync();
                        if (robot != null) {
                            await robot.StartControllerAsync();
                        }
                    }
                } else {
                    // With separate buttons, a detach press while nothing is attached, or an
                    // attach press while already attached, is ignored.
                    if (button == detachButtonIndex && await manipulator.IsAttachedAsync()) {
                        await manipulator.DetachAsync();
                        if (robot != null) {
                            await robot.StopControllerAsync();
                        }
                    } else if (button == attachButtonIndex && !await manipulator.IsAttachedAsync()) {
                        // A failed attach is only logged, and the robot controller is still
                        // started afterwards.
                        if (!await manipulator.AttachAsync()) {
                            Debug.LogError("Failed to attach manipulator");
                        }
                        if (robot != null) {
                            await robot.StartControllerAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Id of the virtuose client: deprecated.
        /// </summary>
        [System.Obsolete, HideInInspector]
        public string clientId = "";
    }
}
