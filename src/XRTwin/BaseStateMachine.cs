using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// Provides an interface to create state machines.
    /// </summary>
    /// <typeparam name="TState">The type of the states.</typeparam>
    /// <typeparam name="TTransition">The type of the transitions.</typeparam>
    public class BaseStateMachine<TState, TTransition> where TState : BaseState where TTransition : BaseTransition<TState>
    {
        readonly List<TTransition> m_transitions;
        bool m_started;
        /// <summary>
        /// Acts as a reentrancy guard. Evaluations that arrive mid-transition are dropped, not
        /// queued.
        /// </summary>
        bool m_processing;

        /// <summary>
        /// Constructs a new BaseStateMachine.
        /// </summary>
        public BaseStateMachine() 
        {
            m_started = false;
            m_processing = false;
            m_transitions = new List<TTransition>();
        }

        /// <summary>
        /// Returns the current state of the state machine.
        /// </summary>
        public TState CurrentState
        {
            get; private set;
        }

        /// <summary>
        /// Returns all transitions in the state machine.
        /// </summary>
        public IReadOnlyCollection<TTransition> Transitions
        {
            get => m_transitions;
        }

        /// <summary>
        /// Returns true if the state machine is processing.
        /// </summary>
        public bool Processing
        {
            get => m_processing;
        }

        /// <summary>
        /// Starts the state machine with an initial state.
        /// </summary>
        /// <param name="p_initialState">State to start with.</param>
        /// <returns>An awaitable task.</returns>
        public async Task StartWithInitialState(TState p_initialState)
        {
            this.CurrentState = p_initialState;
            await this.CurrentState.OnEnterAsync();
            // m_started is set only after the initial OnEnterAsync completes.
            m_started = true;
        }

        /// <summary>
        /// Adds a transition to the state machine.
        /// </summary>
        /// <param name="p_transition">Created BaseTransition.</param>
        public void AddTransition(TTransition p_transition)
        {
            m_transitions.Add(p_transition);
        }

        /// <summary>
        /// Evaluates all transition from the current state.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        public async Task EvaluateAsync()
        {
            // A second EvaluateAsync that arrives while a transition is awaiting is rejected with
            // a warning, so its request is lost.
            if (this.m_processing)
            {
                Debug.LogWarning("[" + this.GetType().Name + "] : Cannot run EvaluateAsync while processing.");
                return;
            }
            // Copied to a list so the current state's candidates are fixed before any awaits run.
            var l_comparableTransitions = m_transitions.Where(p_transition => p_transition.OriginState == CurrentState).ToList();
            foreach (TTransition l_transition in l_comparableTransitions)
            {
                // The first matching transition wins, so registration order decides ties. At most
                // one transition fires per call.
                if (l_transition.Evaluate())
                {   
                    // If any awaited step throws, m_processing is cleared and the exception
                    // propagates to the caller.
                    this.m_processing = true;
                    try
                    {
                        await l_transition.OriginState.OnExitAsync();             
                        await l_transition.OnProcessAsync();                 
                        await l_transition.TargetState.OnEnterAsync();
                        // CurrentState changes only after the target has been entered. During the
                        // exit, process and enter steps it still reports the origin state.
                        this.CurrentState = l_transition.TargetState;
                    }
                    finally
                    {
                        this.m_processing = false;
                    }
                    return;
                }
            }
        }
    }
}
