// Stand-in for Unity's Input System package: controls and devices. No device is attached; Mouse.current is a
// mouse at rest whose position a test or the start program may set.
namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string name { get; set; }
        public string displayName { get; set; }
        public InputDevice device { get; set; }
    }

    public class InputDevice : InputControl { }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; set; } = new Mouse();
        public Controls.Vector2Control position { get; } = new Controls.Vector2Control { name = "position" };
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        public bool isPressed { get; set; }
        public bool wasPressedThisFrame { get; set; }
        public bool wasReleasedThisFrame { get; set; }
    }

    public class Vector2Control : InputControl
    {
        public Vector2 value { get; set; }
        public Vector2 ReadValue() { return value; }
    }
}

namespace UnityEngine.InputSystem.XR
{
    /// <summary> A tracked XR controller; none is connected. </summary>
    public class XRController : InputDevice
    {
        public static XRController leftHand { get; set; }
        public static XRController rightHand { get; set; }
    }
}
