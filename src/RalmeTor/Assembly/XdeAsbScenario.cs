/*
 * Runs an assembly scenario: it gathers child assembly steps, listens to each step's activation,
 * deactivation, update, completion and uncompletion events, and tracks which steps are active and
 * the order in which they completed. The scenario completes itself when a step finishes or leaves
 * and no further step can be activated and no logical operator can complete. Visual guide
 * components on the same GameObject are refreshed or cleared as steps change. Initialise must run
 * before step events are handled, and entering the ACTIVE simulation state calls it before
 * Activate. Reset, next-step and previous-step calls go to other peers as RPCs when an XdeIdentity
 * exists and otherwise run locally; on the primary client they take the scene lock and use the
 * async solve and undo calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using XdeNetwork;
using System.Reflection;
using RalmeTor.Core;
using UnityEngine.Serialization;
using Zenject;


namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Xde Asb Scenario")]
    public class XdeAsbScenario : XdeAsbStep
    {
        /// <summary>
        /// When true, ReadStepsFromHierarchy replaces the steps list with child step components;
        /// when false, the list set in the inspector is kept.
        /// </summary>
        [HideInInspector] public bool setStepsFromHierarchy = true;

        public List<XdeAsbStep> steps = new List<XdeAsbStep>();
        /// <summary>
        /// Steps that have raised activation and not yet deactivation, each listed once; completion
        /// of the scenario is judged from this list.
        /// </summary>
        private List<XdeAsbStep> activeSteps = new List<XdeAsbStep>();
        /// <summary>
        /// Filled only by InitialiseVisualHelpers from components on this GameObject; it stays
        /// empty until then, and guide calls do nothing.
        /// </summary>
        private List<XdeAsbVisualGuide> assistances = new List<XdeAsbVisualGuide>();

        /// <summary>
        /// Read at the end of ReinitialiseAsync: true reactivates the scenario if the scene is
        /// active, false disables this component.
        /// </summary>
        [FormerlySerializedAs("activateAtStart")] public bool activateAfterReset = true;

        /// <summary>
        /// When true, Initialise disables every guide right after collecting them.
        /// </summary>
        public bool StartOnHardMode = false;
        public bool showVisualGuideButtons = false;
        public bool showScenario = false;

        /// <summary>
        /// Completed steps in completion order, with no duplicates; the previous-step methods undo
        /// from its end backwards, and StepUncompleted removes entries.
        /// </summary>
        private List<XdeAsbStep> stepsLog = new List<XdeAsbStep>();

        /// <summary>
        /// Set by ShowVisualHelpersForThisStep so that StepUpdate refreshes guides even when they
        /// are disabled; cleared when a step completes while others are still active.
        /// </summary>
        private bool helpActivatedForThisStep = false;

        /// <summary>
        /// When true, Complete restarts the scenario through Reinitialise instead of telling the
        /// guides the assembly ended.
        /// </summary>
        public bool loop = false;

        /// <summary>
        /// Cached in OnEnable; when present, the navigation methods go through its RPC call instead
        /// of running directly.
        /// </summary>
        private XdeIdentity xdeIdentity;
        public int ActiveStepsCount
        {
            get { return activeSteps.Count; }
        }

        /// <summary>
        /// No bounds check: index must be from 0 to ActiveStepsCount - 1.
        /// </summary>
        public XdeAsbStep GetActiveStep(int index)
        {
            return activeSteps[index];
        }

        private void OnEnable()
        {
            xdeIdentity = GetComponent<XdeIdentity>();
        }

        protected override void OnDisable()
        {
            ClearVisualHelpers();
            base.OnDisable();
        }


        /// <summary>
        /// The order matters: steps must be read before their counters are reset and listeners
        /// wired. Wiring can call StepActivation, whose guide refresh waits 500 ms, and by then
        /// InitialiseVisualHelpers has filled the guide list.
        /// </summary>
        public void Initialise()
        {
            ReadStepsFromHierarchy();
            ResetStopCounter();
            InitialiseStepsListeners();
            InitialiseVisualHelpers();
            if (StartOnHardMode)
            {
                DeactivateVisualHelpers();
            }
        }

        public override void ResetStopCounter()
        {
            base.ResetStopCounter();
            foreach (var s in steps)
            {
                s.ResetStopCounter();
            }
        }

        #region Event handlers for ASB steps
        /// <summary>
        /// A step that is already listed is ignored. The first child to activate also activates the
        /// scenario in delayed mode. A non-operator step that activates uncompleted reopens a
        /// scenario that had already completed.
        /// </summary>
        private void StepActivation(XdeAsbStep step)
        {
            if (!activeSteps.Contains(step))
            {
                if (!isActive)
                {
                    Activate(true);
                }
                activeSteps.Add(step);
                StepUpdateDelayed(step, 500);

                if (!(step is XdeAsbLogicalOperator) && !step.IsCompleted && isCompleted)
                    Uncomplete();
            }
        }

        /// <summary>
        /// Counts only XdeAsbPlacing steps. Example: three placing steps, one completed and another
        /// active, returns 3, with completed 1 and activated-or-completed 2.
        /// </summary>
        public int GetPlacingStepCount(out int placingStepsCompletedCount, out int placingStepsActivatedOrCompletedCount)
        {
            int realPlacingStepCount = 0;
            placingStepsCompletedCount = 0;
            placingStepsActivatedOrCompletedCount = 0;
            foreach (var s in steps)
            {
                if (s is XdeAsbPlacing)
                {
                    realPlacingStepCount++;
                    if (s.IsCompleted)
                        placingStepsCompletedCount++;
                    if (s.IsActive || s.IsCompleted)
                        placingStepsActivatedOrCompletedCount++;
                }
            }
            return realPlacingStepCount;
        }

        /// <summary>
        /// Acts only if the step was in activeSteps, and clears that step from enabled guides.
        /// </summary>
        private void StepDeactivation(XdeAsbStep step)
        {
            if (activeSteps.Remove(step))
            {
                for (int i = 0; i < assistances.Count; i++)
                {
                    if (assistances[i].enabled)
                    {
                        assistances[i].Clear(step);
                    }
                }

                // Once the last active step leaves, every step is scanned. The scan stops at the
                // first step whose activation dependencies are met, or the first logical operator
                // whose completion dependencies are met. If neither is found, the scenario marks
                // itself inactive, completes and raises its own deactivation event.
                if (isActive && activeSteps != null && activeSteps.Count == 0)
                {
                    bool dependentStepAtivated = false;
                    bool dependentStepCompleted = false;

                    foreach (var s in steps)
                    {
                        if (s.CheckDependenciesForActivation())
                        {
                            dependentStepAtivated = true;
                            break;
                        }
                        var byComp = s as XdeAsbLogicalOperator;
                        if (byComp != null && byComp.TestDependenciesForCompletion())
                        {
                            dependentStepCompleted = true;
                            break;
                        }
                    }
                    if (!dependentStepAtivated && !dependentStepCompleted && activeSteps.Count == 0)
                    {
                        isActive = false;
                        Complete();
                        deactivationEvent?.Invoke(this);
                    }
                }
            }
        }
        
        /// <summary>
        /// With loop set, the scenario restarts through Reinitialise, so it goes through the RPC
        /// path when an XdeIdentity exists.
        /// </summary>
        public override void Complete()
        {
            base.Complete();
            if (loop)
                Reinitialise();
            else
            {
                for (int i = 0; i < assistances.Count; i++)
                {
                    assistances[i].AssemblyEnd(); 
                }
            }
                
        }

        /// <summary>
        /// Nothing happens unless the scenario is active. The completed step is cleared from
        /// enabled guides.
        /// </summary>
        private void StepCompleted(XdeAsbStep step)
        {
            if (isActive)
            {
                for (int i = 0; i < assistances.Count; i++)
                {
                    if (assistances[i].enabled)
                    {
                        assistances[i].Clear(step);
                    }
                }

                // The check runs only while steps remain active; if the list is already empty,
                // completion is left to StepDeactivation.
                if (activeSteps.Count > 0)
                {
                    helpActivatedForThisStep = false;

                    bool dependentStepAtivated = false;
                    bool dependentStepCompleted = false;
                    foreach (var s in steps)
                    {
                        if (s.CheckDependenciesForActivation())
                        {
                            dependentStepAtivated = true;
                            break;
                        }
                        var byComp = s as XdeAsbLogicalOperator;
                        if (byComp != null && byComp.TestDependenciesForCompletion())
                        {
                            dependentStepCompleted = true;
                            break;
                        }
                    }

                    // The step is logged once, even if it completes again, so that undo can find
                    // it.
                    if (!stepsLog.Contains(step))
                        stepsLog.Add(step);

                    bool scenarioCompleted = true;
                    if (!dependentStepAtivated && !dependentStepCompleted)
                    {
                        foreach (var s in activeSteps)
                        {
                            // Unity's object-to-bool conversion makes the cast test true for any
                            // step that is not a logical operator, so operators never block
                            // completion.
                            if (!(s as XdeAsbLogicalOperator) && !s.IsCompleted)
                            {
                                scenarioCompleted = false;
                                break;
                            }
                        }
                    }

                    // Example: active steps A, completed, and an operator, with no pending
                    // dependency, so the scenario completes; if B is still uncompleted, it does
                    // not.
                    if (scenarioCompleted && !dependentStepAtivated && !dependentStepCompleted)
                        Complete();
                }
            }
        }

        /// <summary>
        /// StepUpdate runs once per entry in assistances, so with no guides nothing is refreshed.
        /// Removing the step from the log keeps the previous-step methods from undoing it again.
        /// </summary>
        private void StepUncompleted(XdeAsbStep step)
        {
            for (int i = 0; i < assistances.Count; i++)
            {
                StepUpdate(step);
            }
            stepsLog.Remove(step);
        }

        /// <summary>
        /// Refreshes guides only while the scenario is active, and skips alignment animation
        /// guides. While help is on for the current step, disabled guides are refreshed too.
        /// </summary>
        private void StepUpdate(XdeAsbStep step)
        {
            if (isActive)
            {
                foreach (var v in assistances)
                {
                    if ((v && v.enabled) || helpActivatedForThisStep)
                    {
                        if (v.GetType() != typeof(XdeAsbAlignmentAnimation))
                            v.UpdateVisualGuide(step);
                    }
                }
            }
        }
        /// <summary>
        /// Yields repeatedly until delay milliseconds of wall-clock time (DateTime.Now) have
        /// passed, then refreshes guides; callers are not awaited because the method is async void.
        /// </summary>
        private async void StepUpdateDelayed(XdeAsbStep step, int delay)
        {
            DateTime start = DateTime.Now;

            while ((DateTime.Now - start).TotalMilliseconds < delay)
            {
                await Task.Yield();
            }
            StepUpdate(step);
        }
        #endregion

        #region hierarchy
        /// <summary>
        /// GetComponentsInChildren with includeInactive false fills the existing list from active
        /// objects, and the result includes this component, so it is removed to keep the scenario
        /// out of its own steps.
        /// </summary>
        public void ReadStepsFromHierarchy()
        {
            if (!setStepsFromHierarchy)
                return;

            steps.Clear();
            transform.GetComponentsInChildren<XdeAsbStep>(false, steps);
            steps.Remove(this);
        }

        /// <summary>
        /// For each step: its updates are stopped while wiring, null events are created, and each
        /// handler is removed before it is added, so calling Initialise again does not subscribe
        /// twice. A step that was already active has raised its activation event earlier, so
        /// StepActivation is replayed for it.
        /// </summary>
        public void InitialiseStepsListeners()
        {
            foreach (var s in steps)
            {
                s.StopUpdate();
                if (s.activationEvent == null)
                    s.activationEvent = new XdeAsbStep.StepEvent();
                if (s.deactivationEvent == null)
                    s.deactivationEvent = new XdeAsbStep.StepEvent();
                if (s.updateEvent == null)
                    s.updateEvent = new XdeAsbStep.StepEvent();
                if (s.completedEvent == null)
                    s.completedEvent = new XdeAsbStep.StepEvent();
                if (s.uncompletedEvent == null)
                    s.uncompletedEvent = new XdeAsbStep.StepEvent();

                s.activationEvent.RemoveListener(StepActivation);
                s.deactivationEvent.RemoveListener(StepDeactivation);
                s.updateEvent.RemoveListener(StepUpdate);
                s.completedEvent.RemoveListener(StepCompleted);
                s.uncompletedEvent.RemoveListener(StepUncompleted);

                s.activationEvent.AddListener(StepActivation);
                s.deactivationEvent.AddListener(StepDeactivation);
                s.updateEvent.AddListener(StepUpdate);
                s.completedEvent.AddListener(StepCompleted);
                s.uncompletedEvent.AddListener(StepUncompleted);

                if (s.IsActive)
                {
                    StepActivation(s);
                }
                s.StartUpdate();
            }
        }

        #endregion

        #region activation
        /// <summary>
        /// A non-delayed activation in the ACTIVE state starts updates on the scenario and every
        /// non-null step. Delayed activation, from StepActivation or a reset, only calls the base
        /// method.
        /// </summary>
        public override void Activate(bool delayed = false)
        {
            if (!delayed && simulationState == SIMULATION_STATE.ACTIVE)
            {
                StartUpdate();
                foreach (var s in steps)
                {
                    if (s != null)
                        s.StartUpdate();
                }
            }
            base.Activate(delayed);
        }

        /// <summary>
        /// Only entering ACTIVE triggers the full Initialise and a non-delayed Activate; other
        /// states are just stored.
        /// </summary>
        protected override void OnSimulationStateChanged(SIMULATION_STATE state)
        {
            simulationState = state;
            if (simulationState == SIMULATION_STATE.ACTIVE)
            {
                Initialise();
                Activate();
            }
        }

        /// <summary>
        /// Each step's updates are stopped before it is deactivated. Guides are cleared, and
        /// activeSteps is emptied after the step deactivations.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            foreach (var s in steps.ToArray())
            {
                if (s != null)
                {
                    s.StopUpdate();
                    s.Deactivate();
                }
            }
            ClearVisualHelpers();

            if (activeSteps != null)
                activeSteps.Clear();
        }
        #endregion

        #region visual helpers
        /// <summary>
        /// Looks only at components on this GameObject, not at children.
        /// </summary>
        public void InitialiseVisualHelpers()
        {
            assistances.Clear();
            var vss = GetComponents<XdeAsbVisualGuide>();
            foreach(var v in vss)
            {
                assistances.Add(v);
            }
        }

        public void ActivateVisualHelpers()
        {
            for (int i = 0; i < assistances.Count; i++)
            {
                assistances[i].enabled = true;
            }
            UpdateVisualHelpers();
        }

        /// <summary>
        /// Pushes every active, not yet completed step to every enabled guide.
        /// </summary>
        public void UpdateVisualHelpers()
        {
            if (activeSteps != null)
            {
                for (int s = 0; s < activeSteps.Count; s++)
                {
                    if (!activeSteps[s].IsCompleted)
                    {
                        for (int i = 0; i < assistances.Count; i++)
                        {
                            if (assistances[i].enabled)
                            {
                                assistances[i].UpdateVisualGuide(activeSteps[s]);
                            }
                        }
                    }
                }
            }
        }

        public void ClearVisualHelpers()
        {
            for (int i = 0; i < assistances.Count; i++)
            {
                assistances[i].Clear();
            }
        }

        /// <summary>
        /// Clears before disabling so that the disabled guides show nothing.
        /// </summary>
        public void DeactivateVisualHelpers()
        {
            ClearVisualHelpers();
            for (int i = 0; i < assistances.Count; i++)
            {
                assistances[i].enabled = false;
            }
        }

        /// <summary>
        /// Refreshes enabled guides now; the flag makes later StepUpdate calls include disabled
        /// guides until the next step completion.
        /// </summary>
        public void ShowVisualHelpersForThisStep()
        {
            UpdateVisualHelpers();
            helpActivatedForThisStep = true;
        }
        #endregion


        #region steps navigation
        public override void Reinitialise()
        {
            if (xdeIdentity)
            {
                xdeIdentity.CallRPC(RPCReinitialise, XdeRPCMode.Others);
            }
            else
            {
                RPCReinitialise();
            }
        }

        /// <summary>
        /// The scenario's own updates are paused for the whole asynchronous reset.
        /// </summary>
        [XdeRPC]
        private async void RPCReinitialise()
        {
            StopUpdate();
            await ReinitialiseAsync();
            StartUpdate();
        }

        /// <summary>
        /// In the ACTIVE state the scenario is deactivated first. Every step is then reinitialised
        /// and cleared from each guide, and the active list and completion log are emptied.
        /// </summary>
        public override async Task ReinitialiseAsync()
        {
            if (scene != null && simulationState == SIMULATION_STATE.ACTIVE)
            {
                Deactivate();
            }

            for (int i = 0; i < steps.Count; i++)
            {
                steps[i].Reinitialise();
                for (int j = 0; j < assistances.Count; j++)
                {
                    assistances[j].Clear(steps[i]);
                }
            }

            activeSteps.Clear();
            stepsLog.Clear();

            foreach (var v in assistances)
            {
                v.Clear();
            }

            // The primary client, under the scene lock, moves all parts to their initial positions
            // in parallel and waits. It then restores their initial interactions in parallel.
            // Other peers only reposition parts, one after another, without the lock.
            if (clientConfig != null && clientConfig.isPrimary && scene != null && simulationState == SIMULATION_STATE.ACTIVE)
            {
                var tasks = new List<Task>();

                await scene.AcquireLock();
                var parts = GetScenarioParts();
                foreach (var p in parts)
                {
                    tasks.Add(p.SetAtInitialPositionAsync());
                }
                await Task.WhenAll(tasks);
                tasks.Clear();
                foreach (var p in parts)
                {
                    tasks.Add(p.RestoreInitialInteractionsAsync(true));
                }
                await Task.WhenAll(tasks);
                await scene.ReleaseLock();
            }
            else
            {
                var parts = GetScenarioParts();
                foreach (var p in parts)
                {
                    await p.SetAtInitialPositionAsync();
                }
            }

            isCompleted = false;

            // If activateAfterReset is true but the scene is not active, enabled stays as it was.
            if (activateAfterReset && scene != null && scene.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                enabled = true;
                Activate(true);
            }
            else if (!activateAfterReset)
            {
                enabled = false;
            }
        }


        public void GoToNextStep()
        {
            if (xdeIdentity)
            {
                xdeIdentity.CallRPC(GoToNextStepRPC, XdeRPCMode.Others);
            }
            else
            {
                GoToNextStepRPC();
            }
        }
        [XdeRPC]
        private async void GoToNextStepRPC()
        {
            StopUpdate();
            await GoToNextStepAsync();
            StartUpdate();
        }

        /// <summary>
        /// This is a no-op unless the scene exists, the simulation is active, the scenario is
        /// active and at least one step is active. The local array shadows the steps field and is a
        /// copy of activeSteps taken before solving.
        /// </summary>
        public async Task GoToNextStepAsync()
        {
            if (scene == null || simulationState != SIMULATION_STATE.ACTIVE || !isActive)
                return;

            if (activeSteps.Count == 0)
                return;

            XdeAsbStep[] steps = new XdeAsbStep[activeSteps.Count];
            activeSteps.CopyTo(steps);

            // The primary client stops each step's updates, solves each step under the scene lock
            // and clears it from guides, then restarts the updates. Other peers call the
            // synchronous Solve without the lock.
            if (clientConfig != null && clientConfig.isPrimary)
            {
                foreach (var as_ in steps)
                {
                    as_.StopUpdate();
                }
                await scene.AcquireLock();

                foreach (var step in steps)
                {
                    await step.SolveAsync();
                    for (int i = 0; i < assistances.Count; i++)
                    {
                        assistances[i].Clear(step);
                    }
                }

                await scene.ReleaseLock();
                foreach (var s in steps)
                {
                    s.StartUpdate();
                }
            }
            else
            {
                foreach (var step in steps)
                {
                    step.Solve();
                    for (int i = 0; i < assistances.Count; i++)
                    {
                        assistances[i].Clear(step);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the int overload, this overload runs only locally and sends no RPC.
        /// </summary>
        public async void GoToPreviousStep(XdeAsbStep step)
        {
            StopUpdate();
            await GoToPreviousStepAsync(step);
            StartUpdate();
        }

        /// <summary>
        /// Only the primary client acts. If the target is logged or active, uncompleted active
        /// steps are undone first under the scene lock. If the target is logged, entries are then
        /// undone from newest back to and including the target, so log A, B, C with target B undoes
        /// C and then B. Updates restart even when the target is in neither list.
        /// </summary>
        public async Task GoToPreviousStepAsync(XdeAsbStep step)
        {
            if (scene == null || simulationState != SIMULATION_STATE.ACTIVE)
                return;

            if (clientConfig != null && clientConfig.isPrimary)
            {
                StopUpdate();
                for (int i = 0; i < steps.Count; i++)
                {
                    steps[i].StopUpdate();
                }

                bool stepContained = stepsLog.Contains(step);
                if (stepContained || activeSteps.Contains(step))
                {
                    await scene.AcquireLock();

                    foreach (var s in activeSteps)
                    {
                        if (!s.IsCompleted)
                        {
                            await s.UndoAsync();
                        }
                    }

                    if (stepContained)
                    {
                        int index = stepsLog.Count - 1;
                        // The upper-bound test keeps the index valid if undoing removes entries
                        // from the log.
                        while (index >= 0 && index < stepsLog.Count && stepsLog[index] != step)
                        {
                            await stepsLog[index].UndoAsync();
                            index--;
                        }
                        await (stepsLog[index].UndoAsync());
                    }
                    foreach (var s in steps)
                    {
                        s.CheckDependenciesForActivation();
                    }

                    await scene.ReleaseLock();
                }
                for (int i = 0; i < steps.Count; i++)
                {
                    steps[i].StartUpdate();
                }
                StartUpdate();
            }
        }

        /// <summary>
        /// Sends the step count to other peers as the RPC argument when an XdeIdentity exists.
        /// </summary>
        public void GoToPreviousStep(int nbStepBack = 1)
        {
            if (xdeIdentity)
            {
                xdeIdentity.CallRPC<int>(GoToPreviousStepRPC, XdeRPCMode.Others, null, nbStepBack);
            }
            else
            {
                GoToPreviousStepRPC(nbStepBack);
            }
        }

        [XdeRPC]
        public async void GoToPreviousStepRPC(int nbStepBack = 1)
        {
            StopUpdate();
            await GoToPreviousStepAsync(nbStepBack);
            StartUpdate();
        }
        /// <summary>
        /// This also requires the scenario to be active, and only the primary client acts. Each
        /// pass undoes whatever is last in the log at that moment, so stepping back more than once
        /// relies on undone steps leaving the log through StepUncompleted. Dependencies are
        /// re-checked after the lock is released.
        /// </summary>
        public async Task GoToPreviousStepAsync(int nbStepBack = 1)
        {
            if (scene == null || simulationState != SIMULATION_STATE.ACTIVE)
                return;

            if (!isActive)
                return;

            if (clientConfig != null && clientConfig.isPrimary)
            {
                StopUpdate();
                for (int i = 0; i < steps.Count; i++)
                {
                    steps[i].StopUpdate();
                }
                await scene.AcquireLock();
                foreach (var s in activeSteps)
                {
                    if (!s.IsCompleted)
                    {
                        await s.UndoAsync();
                    }
                }

                for (int i = 0; i < nbStepBack; i++)
                {
                    if (stepsLog.Count > 0)
                        await stepsLog[stepsLog.Count - 1].UndoAsync();
                }

                await scene.ReleaseLock();
                foreach (var s in steps)
                {
                    s.CheckDependenciesForActivation();
                }
                for (int i = 0; i < steps.Count; i++)
                {
                    steps[i].StartUpdate();
                }
                StartUpdate();
            }
        }
        #endregion


        #region private methods

        /// <summary>
        /// Collects distinct, non-null parts in step order: the Parts of placing steps, and for
        /// robot move steps the XdeAsbPart on the coupling's target rigid body and on H_ref. Reset
        /// moves these parts back.
        /// </summary>
        private List<XdeAsbPart> GetScenarioParts()
        {
            var parts = new List<XdeAsbPart>();

            for (int i = 0; i < steps.Count; i++)
            {
                var placingStep = steps[i] as XdeAsbPlacing;
                var robotStep = steps[i] as XdeAsbRobotMove;
                if (placingStep != null)
                {
                    for (int j = 0; j < placingStep.Parts.Count; j++)
                    {
                        if (placingStep.Parts[j] != null && !parts.Contains(placingStep.Parts[j]))
                        {
                            parts.Add(placingStep.Parts[j]);
                        }
                    }
                }
                else if (robotStep != null && robotStep.robotCoupling != null)
                {
                    var rb = robotStep.robotCoupling.targetRigidBody;
                    if (rb != null)
                    {
                        var p = rb.GetComponent<XdeAsbPart>();
                        if (p != null && !parts.Contains(p))
                        {
                            parts.Add(p);
                        }
                    }

                    var couplingRef = robotStep.robotCoupling.H_ref;
                    if (couplingRef != null)
                    {
                        var p = couplingRef.GetComponent<XdeAsbPart>();
                        if (p != null && !parts.Contains(p))
                        {
                            parts.Add(p);
                        }
                    }
                }
            }

            return parts;
        }

        #endregion
    }
}
