using System;
using System.Threading.Tasks;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// Defines a state a processor can be in.
    /// </summary>
    public class BaseState
    {
        /// <summary>
        /// Action trigger when the state is entered.
        /// </summary>
        public event EnteredHandler Entered;

        /// <summary>
        /// Action trigger when the state is exited.
        /// </summary>
        public event ExitedHandler Exited;

        /// <summary>
        /// Enters the state.
        /// </summary>
        protected void Enter()
        {
            // A throwing subscriber is logged instead of propagated, so a state change still
            // completes; later subscribers in the invocation list are skipped.
            try
            {
                Entered?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("[XRTwin::BaseState] Entering {0} and encounter error {1}", this.GetType().Name, e));
            }

        }

        /// <summary>
        /// Exits the state.
        /// </summary>
        protected void Exit()
        {
            // Like Enter, exceptions from Exited handlers are logged and swallowed.
            try
            {
                Exited?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("[XRTwin::BaseState] Exiting {0} and encounter error {1}", this.GetType().Name, e));
            }
        }

        /// <summary>
        /// Tries to enter the state.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        public virtual async Task OnEnterAsync()
        {
            Enter();
        }

        /// <summary>
        /// Tries to exit the state.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        public virtual async Task OnExitAsync()
        {
            Exit();
        }

        /// <summary>
        /// Delegate of the Entered event.
        /// </summary>
        public delegate void EnteredHandler();

        /// <summary>
        /// Delegate of the Exited event.
        /// </summary>
        public delegate void ExitedHandler();

    }
}
