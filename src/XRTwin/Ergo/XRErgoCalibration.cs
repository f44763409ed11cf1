using System;
using Interact.Ergonomics;
using UnityEngine.InputSystem;

namespace XRTwin
{
    /// <summary>
    /// The avatar's calibration in the application: while a listener is subscribed to
    /// CalibrationEvent, the calibration input is handed to it (the player controller calibrates,
    /// attaches the user and reports a missing tracker) instead of calibrating here.
    /// </summary>
    public class XRErgoCalibration : ErgoCalibration
    {
        public event Action<InputAction.CallbackContext> CalibrationEvent;

        public override void OnStartCalibration(InputAction.CallbackContext p_callbackContext)
        {
            if (CalibrationEvent != null)
                CalibrationEvent.Invoke(p_callbackContext);
            else
                base.OnStartCalibration(p_callbackContext);
        }
    }
}
