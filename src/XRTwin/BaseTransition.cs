using System.Threading.Tasks;
using System;
using UnityEngine;
namespace XRTwin
{
    /// <summary>
    /// Represents a transition between two BaseStates.
    /// </summary>
    /// <typeparam name="TState">The type of the states.</typeparam>
    public class BaseTransition<TState> where TState : BaseState
    {
        protected IsTargetedHandler m_isTargetedFunc;
        protected TState m_originState;
        protected TState m_targetState;

        /// <summary>
        /// Constructs the BaseTransition.
        /// </summary>
        /// <param name="p_origin">State of origin.</param>
        /// <param name="p_target">State of target.</param>
        /// <param name="p_isTargetedFunc">Function that returns true if the transition should happen.</param>
        public BaseTransition(TState p_origin, TState p_target, IsTargetedHandler p_isTargetedFunc)
        {
            m_originState = p_origin;
            m_targetState = p_target;
            m_isTargetedFunc = p_isTargetedFunc;            
        }

        /// <summary>
        /// Returns the origin state.
        /// </summary>
        public TState OriginState
        {
            get => this.m_originState;
        }

        /// <summary>
        /// Returns the target state.
        /// </summary>
        public TState TargetState
        {
            get => this.m_targetState;
        }

        /// <summary>
        /// Called when the process has been executed.
        /// </summary>
        public event ProcessedHandler Processed;

        /// <summary>
        /// Executes the transition process.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        public async Task OnProcessAsync()
        {
            // Processed fires only after the subclass work has finished.
            await OnProcessInternal();
            this.Processed?.Invoke();
        }

        /// <summary>
        /// Called when the process is executed.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        protected virtual async Task OnProcessInternal()
        {
            
        }

        /// <summary>
        /// Evaluate of the transition should proceed.
        /// </summary>
        /// <returns>True if should proceed.</returns>
        public virtual bool Evaluate()
        {
            // A null targeting function means the transition never fires.
            return m_isTargetedFunc?.Invoke(m_originState, m_targetState) ?? false;
        }

        /// <summary>
        /// Delegate for the IsTargetedFunc.
        /// </summary>
        /// <param name="p_origin">State of origin.</param>
        /// <param name="p_target">State of target.</param>
        /// <returns>True if the tranisition is targeted.</returns>
        public delegate bool IsTargetedHandler(TState p_origin, TState p_target);

        /// <summary>
        /// Delegate for the Processed event.
        /// </summary>
        public delegate void ProcessedHandler();
    }
}
