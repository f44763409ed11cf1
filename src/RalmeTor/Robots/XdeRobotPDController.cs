/*
 * Holds per-DOF PD settings for a robot and sends changes to an injected UCRobotPDController once
 * it has a client object. The settings are desired position and velocity, proportional and derived
 * gains, and start-up enable flags. Register attaches the behaviour when enabled and seeds
 * controlEnabled from enableOnStart. Before a client exists, enable flags go to enableOnStart;
 * after that, they go to controlEnabled. Initialize and Resize size every array to the robot's
 * NumDofs. A serialized vector_bool state can restore enableOnStart.
 */
using System;
using System.Threading.Tasks;
using xde.client.robots;
using UnityEngine;
using xde_types;
using RalmeTor.Core;
using Zenject;
using RalmeTor.Robots.Component;

namespace RalmeTor.Robots
{
    [AddComponentMenu("XDE/Robots/Xde Robot PD Controller")]
    public class XdeRobotPDController : XdeBehaviour, IXdeStateLoader
    {
        [Inject]
        private UCRobotPDController m_component;
        public XdeRobot robot;
        private bool[] controlEnabled;

        public override Core.Component.IUnityComponent UnityComponent => m_component;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }

            // This assigns the same array instance as enableOnStart, not a copy, until
            // EnableControlAsync replaces it.
            controlEnabled = enableOnStart;
        }

        /// <summary>
        /// Returns the live flags when a client exists, otherwise the start-up flags.
        /// </summary>
        public bool[] ControlEnabled
        {
            get
            {
                if (HasComponent)
                {
                    return controlEnabled;
                }
                else
                {
                    return enableOnStart;
                }
            }
        }

        public async void EnableControl(bool[] value)
        {
            await EnableControlAsync(value);
        }

        /// <summary>
        /// With a client, the value becomes controlLive state and goes to the component. Without
        /// one, it is stored as enableOnStart for the next start.
        /// </summary>
        public async Task EnableControlAsync(bool[] value)
        {
            if (HasComponent)
            {
                controlEnabled = value;
                await m_component.EnableControl(controlEnabled);
            }
            else
            {
                enableOnStart = value;
            }
        }

        /// <summary>
        /// Follows ControlEnabled, so it reports the enableOnStart length until a client exists.
        /// </summary>
        public int Size => ControlEnabled.Length;

        public double[] desiredPosition = new double[0];
        public double[] desiredVelocity = new double[0];
        public double[] proportionalGain = new double[0];
        public double[] derivedGain = new double[0];

        public bool[] enableOnStart = new bool[0];


        public void OnEnable()
        {
        }


        void Reset()
        {
            Initialize(GetComponent<XdeRobot>());
        }

        /// <summary>
        /// The robot field is set even when the robot is null. Only a real robot triggers the
        /// resize and the initial-position copy.
        /// </summary>
        public void Initialize(XdeRobot robot)
        {
            this.robot = robot;
            if (robot == null)
            {
                return;
            }
            Resize();
            CopyInitialPosition();
        }

        // inputs define a desired position/velocity for each dof of the robot
        public void Resize()
        {
            if (robot == null)
            {
                return;
            }
            int size = robot.NumDofs;
            if (desiredPosition.Length != size)
            {
                // Array.Resize keeps existing entries, pads new ones with zero (false for
                // enableOnStart) and drops the tail when shrinking. Example: a 3-entry gain array
                // on a 5-DOF robot becomes [g0, g1, g2, 0, 0].
                Array.Resize(ref desiredPosition, size);
            }
            if (desiredVelocity.Length != size)
            {
                Array.Resize(ref desiredVelocity, size);
            }
            // gains
            if (proportionalGain.Length != size)
            {
                Array.Resize(ref proportionalGain, size);
            }
            if (derivedGain.Length != size)
            {
                Array.Resize(ref derivedGain, size);
            }
            // control
            if (enableOnStart.Length != size)
            {
                Array.Resize(ref enableOnStart, size);
            }

        }

        /// <summary>
        /// copy the current configuration (of sensors)
        /// </summary>
        public void CopyInitialPosition()
        {
            if (robot != null)
            {
                // Syncs the joint initial positions first so that InitialPosition reflects them,
                // then uses that value as desiredPosition.
                robot.SyncJointInitialPositions();
                desiredPosition = robot.InitialPosition;
            }
        }

        public async void SetGains(double[] proportionalGain, double[] derivedGain)
        {
            await SetGainsAsync(proportionalGain, derivedGain);
        }

        public async Task SetGainsAsync(double[] proportionalGain, double[] derivedGain)
        {
            // CopyTo writes into the arrays sized by Resize. It throws if an input is longer than
            // the target array, and a shorter input leaves the remaining gains unchanged.
            proportionalGain.CopyTo(this.proportionalGain, 0);
            derivedGain.CopyTo(this.derivedGain, 0);
            if (HasComponent)
            {
                await m_component.SetGains(this.proportionalGain, this.derivedGain);
            }
        }

        /// <summary>
        /// Control order
        /// </summary>
        public void Write(double[] desiredPosition, double[] desiredVelocity)
        {
            // The arrays are stored by reference before the component is asked to send them. A
            // caller that keeps changing the same arrays therefore changes these fields too.
            this.desiredPosition = desiredPosition;
            this.desiredVelocity = desiredVelocity;
            if (HasComponent)
            {
                m_component.Write();
            }
        }

        public bool HasComponent => m_component != null && m_component.ClientComponent != null;

        // IXdeStateLoader interface

        public bool ApplyState(object o, bool apply_velocity)
        {
            // Only the exact type vector_bool is accepted. It replaces enableOnStart and returns
            // true; any other type returns false.
            if (o.GetType() == typeof(vector_bool))
            {
                vector_bool v = (vector_bool)o;
                enableOnStart = v.data.ToArray();
                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            vector_bool v = new vector_bool();
            // Returns whatever deserialize returns, whether or not ApplyState accepted the value.
            int r = xde_vector_bool.deserialize(src, ref v, offset);
            ApplyState(v, apply_velocity);
            return r;
        }
    }
}
