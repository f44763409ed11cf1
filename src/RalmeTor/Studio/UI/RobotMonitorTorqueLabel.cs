/*
 * One row of the popup's torque list, tied to a single rigid body: Init stores the owning popup
 * and body and shows the body's name and torque, and the two UI callbacks send edits and tilt
 * requests back through the popup. Init relies on the children found in Awake.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

using RalmeTor.Core;

namespace RalmeTor.Studio.UI
{
    public class RobotMonitorTorqueLabel : MonoBehaviour
    {
        // Formatting utilities
        readonly NumberStyles numberStyle = NumberStyles.Number;
        CultureInfo cultureInfo = CultureInfo.InvariantCulture;

        // Parent panel
        RobotMonitorPopup popup;
        XdeRigidBody body;
        Text bodyName;
        InputField torqueValue;

        void Awake()
        {
            bodyName = transform.Find("Name").GetComponentInChildren<Text>();
            torqueValue = transform.Find("Value").GetComponent<InputField>();
        }

        public void Init(RobotMonitorPopup pp, XdeRigidBody rb, double torque)
        {
            popup = pp;
            body = rb;
            bodyName.text = rb.name;

            RefreshTorque(torque);
        }

        public void RefreshTorque(double torque)
        {
            torqueValue.text = torque.ToString(cultureInfo);
        }

        public void OnSetTorqueValue()
        {
            float value;
            // Text that fails to parse leaves value at 0, which is still sent to the popup.
            float.TryParse(torqueValue.text, numberStyle, cultureInfo, out value);
            popup.OnSetTorqueValue(body, value);
        }

        public void OnTiltBody()
        {
            popup.OnTiltBody(body);
        }
    }
}
