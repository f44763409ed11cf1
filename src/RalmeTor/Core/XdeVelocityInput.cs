/*
 * Turns Unity Input Manager axes into a velocity each frame: each named axis is read, scaled by
 * linearSpeed or angularSpeed, and the resulting twist is written to the required
 * XdeVelocityProvider.
 */
using System;

using UnityEngine;

using xde.unity.math;

using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Device/Xde Velocity Input")]
    [RequireComponent(typeof(XdeVelocityProvider))]
    public class XdeVelocityInput : MonoBehaviour
    {
        public XdeVelocityProvider velocityProvider;

        public string vxAxis = "Horizontal";

        public string vyAxis = "Vertical";

        public string vzAxis = "";

        public string rxAxis = "";

        public string ryAxis = "";

        public string rzAxis = "";

        public float linearSpeed = 1;
        public float angularSpeed = (float)Math.PI;

        private Twist velocity = new Twist(0, 0, 0, 0, 0, 0);

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, which links the
        /// provider on the same object.
        /// </summary>
        private void Reset()
        {
            velocityProvider = GetComponent<XdeVelocityProvider>();
        }

        private float GetAxis(String name)
        {
            // An empty axis name keeps that component at zero; an undefined name makes
            // Input.GetAxis throw, which is logged and read as zero, once per frame.
            if (String.IsNullOrEmpty(name))
                return 0.0f;
            try
            {
                return Input.GetAxis(name);
            }
            catch (Exception)
            {
                Debug.LogWarning("Axis '" + name + "' does not exist");
                return 0.0f;
            }
        }

        private void Update()
        {
            // For example, Horizontal at 0.5 with linearSpeed 1 gives a linear x of 0.5.
            velocity.linearVelocity.x = GetAxis(vxAxis) * linearSpeed;
            velocity.linearVelocity.y = GetAxis(vyAxis) * linearSpeed;
            velocity.linearVelocity.z = GetAxis(vzAxis) * linearSpeed;

            velocity.angularVelocity.x = GetAxis(rxAxis) * angularSpeed;
            velocity.angularVelocity.y = GetAxis(ryAxis) * angularSpeed;
            velocity.angularVelocity.z = GetAxis(rzAxis) * angularSpeed;

            velocityProvider.WriteVelocity(velocity);
        }
    }
}
