/*
 * Wraps the three components a Virtuose device object carries: the haptic manipulator, the
 * XdeVirtuose device and its button listener. The constructor finds them with GetComponent, so any
 * that the object lacks is stored as null and later calls on it would fail. The setters write
 * fields straight onto the XdeVirtuose. InitXdeVirtuoseButtonListener points whichever listener is
 * held at that moment at the same device and manipulator, then sets its button indices.
 * Speed-control values are only stored here; the caller applies them afterwards.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Haptic;
using RalmeTor.Studio;

namespace XRTwin.Data
{
    /// <summary>
    /// Connects a Virtuose haptic arm to its haptic XDE manipulator and its button listener.
    /// </summary>
    public class VirtuoseHandler
    {
        private readonly XdeHapticManipulator m_xdeManipulator;
        private readonly XdeVirtuose m_virtuose;
        private XdeVirtuoseButtonListener m_buttonListener;

        /// <summary>
        /// Exposed as the base XdeManipulator type, although the field holds the haptic
        /// manipulator.
        /// </summary>
        public XdeManipulator XdeManipulator => m_xdeManipulator;
        public XdeVirtuose XdeVirtuose => m_virtuose;

        public VirtuoseHandler(GameObject p_device)
        {
            // Both components are looked up on the device object, like the space-mouse handler.
            m_xdeManipulator = p_device.GetComponent<XdeHapticManipulator>();
            m_virtuose = p_device.GetComponent<XdeVirtuose>();
            m_buttonListener = p_device.GetComponent<XdeVirtuoseButtonListener>();
        }

        public void SetVirtuoseAddress(string p_address)
        {
            m_virtuose.address = p_address;
        }

        public void SetVirtuoseBaseFrame(Vector3 p_baseFrame)
        {
            m_virtuose.baseFrame = p_baseFrame;
        }

        /// <summary>
        /// 0 = none, 1 = default, 2 = advanced.
        /// </summary>
        public void SetVirtuoseButtonMode(int p_buttonMode)
        {
            // The int is cast straight to the enum, so each number maps to the enum member with
            // that underlying value.
            m_virtuose.buttonMode = (xde_types.haptic.button_mode)p_buttonMode;
        }

        /// <summary>
        /// Replaces the listener found in the constructor; InitXdeVirtuoseButtonListener configures
        /// whichever listener is held when it is called.
        /// </summary>
        public void SetXdeVirtuoseButtonListener(XdeVirtuoseButtonListener p_listener)
        {
            m_buttonListener = p_listener;
        }

        /// <summary>
        /// Linking the listener to this handler's device and manipulator first makes the attach,
        /// detach and lock indices act on the same arm.
        /// </summary>
        public void InitXdeVirtuoseButtonListener(int p_attachButton, int p_detachButton, int p_lockButton)
        {
            m_buttonListener.virtuose = m_virtuose;
            m_buttonListener.manipulator = m_xdeManipulator;
            m_buttonListener.attachButtonIndex = p_attachButton;
            m_buttonListener.detachButtonIndex = p_detachButton;
            m_buttonListener.lockButtonIndex = p_lockButton;
        }

        /// <summary>
        /// Only stores the five values; DeviceController.SetVirtuoseSpeedControl calls
        /// ConfigureSpeedControl after this to apply them.
        /// </summary>
        public void SetVirtuoseSpeedControl(double p_factor, bool p_translationActive, double p_radius, bool p_rotationActive, double p_angle)
        {
            m_virtuose.speedControlFactor = p_factor;
            m_virtuose.speedControlTranslationActive = p_translationActive;
            m_virtuose.speedControlRadius = p_radius;
            m_virtuose.speedControlRotationActive = p_rotationActive;
            m_virtuose.speedControlAngle = p_angle;
        }

        public void SetObservationFrame(Transform p_frame)
        {
            m_virtuose.observationFrame = p_frame;
        }
    }
}
