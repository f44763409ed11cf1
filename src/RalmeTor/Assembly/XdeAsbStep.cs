/*
 * A step in an assembly sequence: it tracks whether it is active and whether it is completed, and
 * reports each change through five UnityEvents that a parent such as XdeAsbScenario listens to. On
 * each FixedUpdate, while the simulation is active and every StopUpdate has been matched, the step
 * activates once its dependencies are met, deactivates if they stop being met, then counts down
 * any pending delayed activation. Complete, Uncomplete, Solve, Undo and Reinitialise are virtual
 * and can be overridden. Each async void wrapper keeps the stop counter raised until its awaited
 * Task finishes. The simulation state comes from the first XdeScene found at Start and is then
 * kept current through that scene's event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Zenject;
using XdeNetwork;
using RalmeTor.Core;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Xde Asb Step")]
    public class XdeAsbStep : MonoBehaviour
    {
        #region public attributes
        /// <summary>
        /// The counter starts at 1, so the step never updates until something calls StartUpdate.
        /// </summary>
        [HideInInspector] private int stopCounter = 1;

        /// <summary>
        /// Steps that must be completed before this one activates. Null entries are skipped, and an
        /// empty list lets the step activate on the first allowed FixedUpdate once it is enabled.
        /// </summary>
        [FormerlySerializedAs("mandatoryDependentSteps")]
        [FormerlySerializedAs("dependentSteps")]
        public List<XdeAsbStep> dependencies = new List<XdeAsbStep>();

        /// <summary>
        /// Each event passes the step that raised it, so a single listener can serve many steps, as
        /// the scenario's handlers do.
        /// </summary>
        [Serializable] public class StepEvent : UnityEvent<XdeAsbStep> { }
        [SerializeField] public StepEvent activationEvent = new StepEvent();
        [SerializeField] public StepEvent deactivationEvent = new StepEvent();
        [SerializeField] public StepEvent updateEvent = new StepEvent();
        [SerializeField] public StepEvent uncompletedEvent = new StepEvent();
        [SerializeField][FormerlySerializedAs("allKeypointsReached")][FormerlySerializedAs("tempoOver")][FormerlySerializedAs("gripperActionCompleted")] public StepEvent completedEvent = new StepEvent();

        [HideInInspector] public UnityEngine.ScriptableObject node;
        [HideInInspector] public Vector2 nodePosition;
        [HideInInspector] public bool foldoutNode = false;
        [HideInInspector] public bool foldoutEvents = false;
        [HideInInspector] public bool hideInTaskList = false;
        #endregion

        #region bindings
        [Inject]
        protected ClientConfig clientConfig;
        #endregion

        #region protected attributes

        /// <summary>
        /// Set in Start. When no XdeScene exists it stays null, and simulationState keeps its
        /// default value.
        /// </summary>
        protected XdeScene scene;

        [HideInInspector] protected bool isActive = false;
        /// <summary>
        /// A value of -1 means no activation is pending. A value of 0 or more is the number of
        /// further allowed ticks to wait before UpdateDelayedActivation calls Activate.
        /// </summary>
        protected int delayedActivation = -1;
        public bool IsActive { get { return isActive; } }
        protected bool isCompleted = false;
        public bool IsCompleted { get { return isCompleted; } }

        protected SIMULATION_STATE simulationState;

        #endregion


        #region public methods
        /// <summary>
        /// Stop and start calls nest. Updates run only after every StopUpdate has been matched.
        /// </summary>
        public bool UpdateForbidden { get { return stopCounter > 0; } }
        public void StopUpdate()
        {
            stopCounter++;
        }
        public void StartUpdate()
        {
            stopCounter--;
            // The counter is held at zero or above, so an extra StartUpdate cannot later cancel a
            // StopUpdate.
            if (stopCounter < 0)
                stopCounter = 0;
        }
        public virtual void ResetStopCounter()
        {
            stopCounter = 1;//Set to one due to how the scenario initialise, to avoid breaking it. (Better if was to zero)
        }

        public bool DelayedActivation { get { return delayedActivation >= 0; } }

        /// <summary>
        /// An immediate activation raises activationEvent even when the step is already active, so
        /// listeners must tolerate repeats. The scenario's handler does this by checking its list
        /// first.
        /// </summary>
        public virtual void Activate(bool delayed = false)
        {
            if (delayed)
            {
                isActive = false;
                // The step activates after three FixedUpdate ticks that are allowed to run (2,
                // then 1, then 0, then activation). It reports as inactive until then.
                delayedActivation = 2;
            }
            else
            {
                isActive = true;
                if(activationEvent != null)
                    activationEvent.Invoke(this);
            }
        }

        public virtual void Deactivate()
        {
            // Every call cancels a pending delayed activation and raises deactivationEvent, even
            // when the step was not active.
            isActive = false;
            delayedActivation = -1;
            if (deactivationEvent != null)
                deactivationEvent.Invoke(this);
        }

        public virtual async void Reinitialise()
        {
            StopUpdate();
            await ReinitialiseAsync();
            StartUpdate();
        }
        public virtual async Task ReinitialiseAsync()
        {
            // Uncomplete runs before Deactivate, so uncompletedEvent listeners still see the step
            // as active.
            Uncomplete();
            Deactivate();
            // The awaited task is already finished, so the base method runs to its end
            // synchronously.
            await Task.FromResult(0);
        }

        public virtual async void Solve()
        {
            StopUpdate();
            await SolveAsync();
            StartUpdate();
        }
        public virtual async Task SolveAsync()
        {
            // The base solve only marks the step complete. It does not activate the step.
            Complete();
            await Task.FromResult(0);
        }

        public virtual async void Undo()
        {
            StopUpdate();
            await UndoAsync();
            StartUpdate();
        }
        public virtual async Task UndoAsync()
        {
            Uncomplete();
            await Task.FromResult(0);
        }

        public virtual void Complete()
        {
            // UpdateForbidden reads true while completedEvent listeners run. isCompleted is set
            // before the event, so the listeners already read true.
            StopUpdate();
            isCompleted = true;

            if(completedEvent != null)
                completedEvent.Invoke(this);
            StartUpdate();
        }

        public virtual void Uncomplete()
        {
            StopUpdate();
            isCompleted = false;
            
            if(uncompletedEvent != null)
                uncompletedEvent.Invoke(this);
            StartUpdate();
        }

        protected virtual void Start()
        {
            // Only the first XdeScene found is used. The check that follows uses Unity's object
            // test.
            scene = FindObjectOfType<XdeScene>();
            if (scene)
            {
                scene.SimulationStateChangedEvent += OnSimulationStateChanged;
                simulationState = scene.SimulationState;
            }
        }

        protected virtual void OnDestroy()
        {
            // Unsubscribing means the scene's event no longer calls into this destroyed step.
            if (scene)
                scene.SimulationStateChangedEvent -= OnSimulationStateChanged;
        }

        protected virtual void FixedUpdate()
        {
            if (simulationState != SIMULATION_STATE.ACTIVE)
                return;
            if (UpdateForbidden)
                return;
            // A pending delayed activation is skipped by the dependency check, so it fires even
            // when the dependencies are unmet. The next allowed tick then deactivates the step if
            // CheckDependencies fails.
            CheckDependenciesForActivation();
            UpdateDelayedActivation();
        }

        protected virtual void OnDisable()
        {
            // While the application is quitting the step is not deactivated, so no
            // deactivationEvent is raised.
            if (!XdeAsbManager.IsApplicationQuitting)
                Deactivate();
        }

        public virtual bool CheckDependenciesForActivation()
        {
            // A disabled or inactive step never changes state here and always reports false.
            if (!this.isActiveAndEnabled)
                return false;

            // A step with a delayed activation pending is not activated again here.
            if (!isActive && delayedActivation == -1)
            {
                if (CheckDependencies())
                {
                    Activate();
                    // Returns true only when this call activated the step. A deactivation still
                    // returns false, and the scenario relies on that when it stops its loop at the
                    // first activation.
                    return true;
                }
            }
            else if (isActive && !CheckDependencies())
            {
                Deactivate();
            }

            return false;
        }

        public virtual bool CheckDependencies()
        {

            if (dependencies != null)
            {
                foreach (var f in dependencies)
                {
                    if (f != null)
                    {
                        // A dependency that is disabled or inactive is not required to be
                        // complete. It is passed through, so its own dependencies are checked in
                        // its place.
                        if (f.isActiveAndEnabled)
                        {
                            if (!f.isCompleted)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // For example, if A depends on B, B is disabled, and B depends on C,
                            // then A waits for C to be completed.
                            if (!f.CheckDependencies())
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
        #endregion

        #region protected methods

        protected virtual void OnSimulationStateChanged(SIMULATION_STATE state)
        {
            // The base version only records the state. The scenario's override also initialises
            // and activates when the state becomes ACTIVE.
            simulationState = state;
        }

        protected void UpdateDelayedActivation()
        {
            if (delayedActivation == 0)
            {
                delayedActivation = -1;
                Activate();
            }
            else if (delayedActivation > 0)
                delayedActivation--;
        }

        #endregion
    }

}
