// Stand-in for Unity's OpenXR plug-in: haptic impulses on a controller's output action. No headset is present,
// so an impulse goes nowhere.
namespace UnityEngine.XR.OpenXR.Input
{
    public static class OpenXRInput
    {
        public static void SendHapticImpulse(UnityEngine.InputSystem.InputActionReference actionRef, float amplitude, float duration, UnityEngine.InputSystem.InputDevice inputDevice = null) { }
    }
}
