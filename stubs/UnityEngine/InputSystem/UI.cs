// Stand-in for Unity's Input System package: the UI input module driving the event system from input actions
// (the actions it is given are kept; pointing is done by the event system stand-in).
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : EventSystems.BaseInputModule
    {
        public InputActionReference trackedDevicePosition { get; set; } = InputActionReference.Create(new InputAction("TrackedDevicePosition"));
        public InputActionReference trackedDeviceOrientation { get; set; } = InputActionReference.Create(new InputAction("TrackedDeviceOrientation"));
        public Transform xrTrackingOrigin { get; set; }
    }
}
