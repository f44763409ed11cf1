/*
 * Tunes a space mouse device through two components on the same GameObject. Linear and angular
 * speed gains go to XdeSpaceMouse, and the observation frame goes to the velocity-based
 * manipulator. Speeds read back are cast to float.
 */
using UnityEngine;
using RalmeTor.Core;

namespace XRTwin.Data
{
    public class SpaceMouseHandler
    {
        #region Attributes
        private readonly XdeVelocityBasedManipulator m_xdeManipulator;
        private readonly XdeSpaceMouse m_spacemouse;
        #endregion

        #region Properties
        /// <summary>
        /// Exposes the velocity-based manipulator under its XdeManipulator type.
        /// </summary>
        public XdeManipulator XdeManipulator { get => m_xdeManipulator; }
        #endregion

        #region Constructor
        /// <summary>
        /// If either component is missing from the device, its field is null, and the methods that
        /// use it then fail.
        /// </summary>
        public SpaceMouseHandler(GameObject p_device)
        {
            m_xdeManipulator = p_device.GetComponent<XdeVelocityBasedManipulator>();
            m_spacemouse = p_device.GetComponent<XdeSpaceMouse>();
        }
        #endregion

        #region Methods
        #region Linear
        public void SetSpacemouseLinearSpeedGain(float p_value)
        {
            m_spacemouse.SetLinearSpeed(p_value);
        }

        public float GetpacemouseLinearSpeedGain()
        {
            return (float)m_spacemouse.linearSpeed;
        }
        #endregion

        #region ObservationFrame
        public void SetObservationFrame(Transform p_frame)
        {
            m_xdeManipulator.observationFrame = p_frame;
        }
        #endregion

        #region Angular
        public void SetSpacemouseAngularSpeedGain(float p_value)
        {
            m_spacemouse.SetAngularSpeed(p_value);
        }

        public float GetAngularSpeed()
        {
            return (float)m_spacemouse.AngularSpeed;
        }
        #endregion
        #endregion
    }
}
