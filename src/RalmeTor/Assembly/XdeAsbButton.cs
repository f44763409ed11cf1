using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Represents an assembly button in the XDE environment.
    /// This script is used to create interactive buttons that can be pressed or released by the user.
    /// It also provides events that can be used to trigger actions when the button is pressed or released.
    /// @cond
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Button")]
    public class XdeAsbButton : MonoBehaviour
    {
        /// <summary>
        /// The transform component of the button.
        /// </summary>
        public Transform button;

        /// <summary>
        /// The transform component of the button trigger.
        /// </summary>
        public Transform buttonTrigger;

        /// <summary>
        /// Whether the button is currently pressed.
        /// </summary>
        private bool isPressed = false;

        /// <summary>
        /// Whether the button was previously pressed.
        /// </summary>
        private bool oldIsPressed = false;

        /// <summary>
        /// The timer used to track the button press duration.
        /// </summary>
        private float pressTimer = 0;

        /// <summary>
        /// The timer used to track the button press top.
        /// </summary>
        private float pressTimerTop = 0.5f;

        /// <summary>
        /// The event that is triggered when the button is pressed.
        /// </summary>
        [SerializeField]
        public UnityEngine.Events.UnityEvent PressedEvent;

        /// <summary>
        /// The event that is triggered when the button is released.
        /// </summary>
        [SerializeField]
        public UnityEngine.Events.UnityEvent ReleasedEvent;

        /// <summary>
        /// The event that is triggered when the button is pressed and the press state is true.
        /// </summary>
        [SerializeField]
        public UnityEngine.Events.UnityEvent PressedState;

        /// <summary>
        /// The event that is triggered when the button is released and the press state is false.
        /// </summary>
        [SerializeField]
        public UnityEngine.Events.UnityEvent ReleasedState;

        /// <summary>
        /// Updates the button's state based on its current position and the button trigger's position.
        /// </summary>
        private void Update()
        {
            // Pressed means the button has been pushed along its local z below the trigger; both
            // must share the same parent space for this comparison to hold.
            if (button.localPosition.z < buttonTrigger.localPosition.z)
            {
                // Button is pressed
                isPressed = true;
                // Every frame inside the trigger zone restarts the release delay.
                pressTimer = 0;
            }
            else
            {
                if (isPressed)
                {
                    // Button is no longer pressed, but was previously pressed
                    // Start a timer to track the button release duration
                    pressTimer += Time.deltaTime;
                    // The press is held for pressTimerTop seconds (0.5 by default) after leaving
                    // the zone, so brief bounces do not fire a release.
                    if (pressTimer >= pressTimerTop)
                    {
                        // Button release duration has exceeded the press timer top
                        // Set the press state to false
                        isPressed = false;
                    }
                }
            }

            // The State events fire every frame while the state is stable; the frame of a change
            // fires only the edge event below.
            if (!isPressed && !oldIsPressed)
            {
                // Button is not pressed and was not previously pressed
                ReleasedState.Invoke();
            }
            else if (isPressed && oldIsPressed)
            {
                // Button is pressed and was previously pressed
                PressedState.Invoke();
            }

            // Edge events compare with the previous frame, so each press or release fires exactly
            // once.
            if (isPressed && !oldIsPressed)
            {
                // Button is pressed and was not previously pressed
                PressedEvent.Invoke();
            }
            else if (!isPressed && oldIsPressed)
            {
                // Button is not pressed and was previously pressed
                ReleasedEvent.Invoke();
            }

            // Save the button state to track state changes
            oldIsPressed = isPressed;
        }
    }
    /// @endcond
}
