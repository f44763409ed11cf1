/*
 * Drives a gripper by moving currentAngle one step toward openAngle or closeAngle on each frame
 * while StartOpening or StartClosing is in effect, until Stop is called or the bound is reached.
 * Every step goes through WriteDesiredPosition, which hands off to the injected
 * UCManualGripperController. The open and closed bounds are exposed through the base-class value
 * properties.
 */
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Robots.Component;

namespace RalmeTor.Robots
{
    public class XdeManualGripperController : XdeGripperController
    {
        /// <summary>
        /// Defaults to 0. Together with closeAngle, it bounds the range that currentAngle is
        /// stepped through.
        /// </summary>
        public double openAngle;
        public double closeAngle = 0.8;

        /// <summary>
        /// Last commanded position, and each step starts from it. For example, closing from 0.4
        /// with step 0.02 reaches 0.8 after 20 updates.
        /// </summary>
        public double currentAngle = 0.4;
        public double step = 0.02;

        private bool opening = false;
        private bool closing = false;

        [Inject]
        private UCManualGripperController m_component;

        [Inject]
        private void Register()
        {
            // RegisterBehaviour could only be called if component is enabled
            if (EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public override xde.client.core.GripperController Component
        {
            get
            {
                if (m_component == null) return null;
                return m_component.ClientComponent;
            }
        }

        public override double OpenedGripperValue
        {
            get
            {
                return openAngle;
            }

            set
            {
                openAngle = value;
            }
        }

        public override double ClosedGripperValue
        {
            get
            {
                return closeAngle;
            }

            set
            {
                closeAngle = value;
            }
        }

        public void OpenGripper()
        {
            // Moves one step toward openAngle, clamped with Max so it never passes the bound. Once
            // currentAngle reaches openAngle, nothing more is written.
            if (currentAngle > openAngle)
            {
                WriteDesiredPosition(System.Math.Max(currentAngle - step, openAngle));
            }
        }

        public void CloseGripper()
        {
            if (currentAngle < closeAngle)
            {
                // Mirror of OpenGripper: Min clamps at closeAngle, and writing stops at the bound.
                WriteDesiredPosition(System.Math.Min(currentAngle + step, closeAngle));
            }
        }

        public void StartClosing()
        {
            opening = false;
            closing = true;
        }

        public void StartOpening()
        {
            opening = true;
            closing = false;
        }

        public void Stop()
        {
            opening = false;
            closing = false;
        }

        /// <summary>
        /// Sets the field first, then asks the injected component to write. Without a component,
        /// only the field changes.
        /// </summary>
        public void WriteDesiredPosition(double value)
        {
            currentAngle = value;
            if (m_component != null) m_component.Write();
        }

        public void Update()
        {
            if (!enabled) return;
            // Closing is checked first, although StartOpening and StartClosing already keep the
            // two flags exclusive.
            if (closing)
            {
                CloseGripper();
                return;
            }
            if (opening)
            {
                OpenGripper();
            }
        }
    }
}
