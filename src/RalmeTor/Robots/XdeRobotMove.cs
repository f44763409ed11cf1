/*
 * Behaviour that asks an injected UCRobotMove to run joint-space moves to target q, either from
 * acc and vel values or over a duration, and to abort motion. Every call does nothing when no
 * component was injected; the client object is not checked.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using Zenject;
using RalmeTor.Robots.Component;

namespace RalmeTor.Robots
{
    [AddComponentMenu("XDE/Robots/Xde Robot Move")]
    public class XdeRobotMove : XdeBehaviour
    {
        [Inject]
        private UCRobotMove m_component;
        public XdeRobot[] robots;

        /// <summary>
        /// Marked Obsolete and hidden from the inspector, and nothing in this class reads it.
        /// </summary>
        [Obsolete("The trajectory component is no longer needed and can be removed")]
        [SerializeField, HideInInspector]
        public XdeRobotArticularTrajectoryPlayer trajectory;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        public override Core.Component.IUnityComponent UnityComponent => m_component;

        /// <summary>
        /// False without a component, otherwise the component's moving flag.
        /// </summary>
        public bool IsMoving => m_component != null && m_component.moving;

        /// <summary>
        /// This overload takes acceleration and velocity values, while the next one takes a
        /// duration.
        /// </summary>
        public async Task MoveJAsync(double[] q, double acc, double vel)
        {
            if (m_component != null)
            {
                await m_component.MoveJAsync(q, acc, vel);
            }
        }

        public async Task MoveJAsync(double[] q, double duration)
        {
            if (m_component != null)
            {
                await m_component.MoveJAsync(q, duration);
            }
        }

        public async Task AbortMotionAsync()
        {
            if (m_component != null)
            {
                await m_component.AbortMotionAsync();
            }
        }
    }
}
