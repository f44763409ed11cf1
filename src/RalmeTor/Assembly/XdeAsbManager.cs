/*
 * Keeps the assembly scenarios and the parts no placing step lists, and raises completedEvent when
 * every scenario reports completion. Initialise runs on each enable: it reads the scenarios,
 * subscribes to their completion, then rebuilds the list of free parts. Reinitialise sends an RPC
 * to all clients when an XdeIdentity is present, or runs locally otherwise. The reset pauses and
 * deactivates the scenarios, returns the free parts to their start, resets each scenario, then
 * restarts and activates them. Stepping forward or back also pauses scenario updates around the
 * move, and a static flag set on quit stops OnDisable from changing scenarios.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core;
using RalmeTor.Assembly;
using UnityEngine.Events;
using System.Diagnostics.Tracing;
using xde;
using XdeNetwork;
using System.Threading.Tasks;
using Zenject;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Owns the scenarios, resets them and the parts outside them, and raises completedEvent once
    /// every scenario is completed.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Manager")]
    public class XdeAsbManager : MonoBehaviour
    {
        /// <summary>
        /// Filled by Zenject injection; when it is null, ReinitialiseAsync takes the path without
        /// the lock.
        /// </summary>
        [Inject]
        protected ClientConfig clientConfig;

        /// <summary>
        /// Static, so every manager sees the application quitting; OnDisable then leaves scenarios
        /// untouched during shutdown.
        /// </summary>
        private static bool isApplicationQuitting = false;

        public static bool IsApplicationQuitting { get { return isApplicationQuitting; } }

        /// <summary>
        /// When false, the scenarios array assigned in the inspector is kept as it is.
        /// </summary>
        public bool setScenariosFromHierarchy = true;

        public bool showScenarios = false;
        public XdeAsbScenario[] scenarios;
        /// <summary>
        /// Found in Start, which runs after the first OnEnable, so it is still null during the
        /// first Initialise.
        /// </summary>
        private XdeScene scene;

        /// <summary>
        /// Rebuilt by UpdateListPartsOutOfScenario; these are the parts ReinitialiseAsync resets
        /// itself rather than through a scenario.
        /// </summary>
        private List<XdeAsbPart> partsOutOfScenario = new List<XdeAsbPart>();

        [SerializeField]
        public UnityEvent completedEvent;

        void Awake()
        {
            Application.quitting += Quit;
        }

        void Start()
        {
            scene = FindObjectOfType<XdeScene>();
        }

        void OnEnable()
        {
            Initialise();
        }

        public void Initialise()
        {
            this.ReadScenariosFromHierarchy();
            this.InitialiseScenarios();
            // Must run after the scenarios are read, because a part counts as outside a scenario
            // only if no placing step lists it.
            this.UpdateListPartsOutOfScenario();
        }

        public void InitialiseScenarios()
        {
            foreach (var scenario in scenarios)
            {
                // An event is created when missing, so the listener below can always be attached.
                if (scenario.completedEvent == null) scenario.completedEvent = new XdeAsbStep.StepEvent();
                // Removing first keeps repeated OnEnable calls from adding the listener twice.
                scenario.completedEvent.RemoveListener(ScenarioCompleted);
                scenario.completedEvent.AddListener(ScenarioCompleted);
            }
        }

        public void UpdateListPartsOutOfScenario()
        {
            partsOutOfScenario.Clear();
            // FindObjectsOfType skips inactive objects, so a part on an inactive object is never
            // listed.
            foreach (var asbPart in FindObjectsOfType<XdeAsbPart>())
            {
                bool isInScenario = false;
                foreach (var scenario in scenarios)
                {
                    foreach (var step in scenario.steps)
                    {
                        var placing = step as XdeAsbPlacing;
                        // Only placing steps claim parts; a part used only by other step types
                        // still counts as free.
                        if(placing != null)
                        {
                            if(placing.Parts.Contains(asbPart))
                            {
                                isInScenario = true;
                            }
                        }
                    }
                }
                // The Contains check stops a part from being listed twice.
                if (!isInScenario && !partsOutOfScenario.Contains(asbPart))
                {
                    partsOutOfScenario.Add(asbPart);
                }
            }
        }

        void OnDisable()
        {
            // During shutdown the scenarios are left enabled rather than disabled one by one.
            if (!isApplicationQuitting)
            {
                foreach (var scenario in scenarios)
                {
                    scenario.enabled = false;
                }
            }
        }

        void OnDestroy()
        {
            Application.quitting -= Quit;
        }

        private void Quit()
        {
            isApplicationQuitting = true;
        }

        public void ReadScenariosFromHierarchy()
        {
            if (!setScenariosFromHierarchy) { return; }
            // Takes scenarios on this object and its active children, replacing any assigned
            // array.
            scenarios = GetComponentsInChildren<XdeAsbScenario>();
        }

        public void Reinitialise()
        {
            XdeIdentity identity = this.GetComponent<XdeIdentity>();
            // With an identity every client, this one included, runs the reset; without one it
            // runs only here.
            if (identity)
            {
                identity.CallRPC(RPCReinitialise, XdeRPCMode.All);
            }
            else
            {
                RPCReinitialise();
            }
        }

        /// <summary>
        /// Async void, so Reinitialise returns before the reset has finished.
        /// </summary>
        [XdeRPC]
        async void RPCReinitialise()
        {
            await ReinitialiseAsync();
        }

        async Task ReinitialiseAsync()
        {
            foreach (var scenario in scenarios)
            {
                // Updates stop before deactivation, so no step is checked while parts move.
                scenario.StopUpdate();
                scenario.Deactivate();
            }
            // Only the primary client moves parts in play mode: it holds the scene lock, resets
            // all positions in parallel, then restores interactions.
            if (clientConfig != null && clientConfig.isPrimary && scene != null && scene.SimulationState==SIMULATION_STATE.ACTIVE)
            {
                List<Task> tasks = new List<Task>();
                // The lock is held across both phases, so every part is in place before any
                // interaction is restored.
                await scene.AcquireLock();
                foreach (var p in partsOutOfScenario)
                {
                    // The tasks start together and are awaited as a group.
                    tasks.Add(p.SetAtInitialPositionAsync());
                }
                await Task.WhenAll(tasks);
                tasks.Clear();
                foreach (var p in partsOutOfScenario)
                {
                    tasks.Add(p.RestoreInitialInteractionsAsync(true));
                }
                await Task.WhenAll(tasks);
                // An exception above skips the release, leaving the scene locked.
                await scene.ReleaseLock();
            }
            else
            {
                // Used when this client is not primary, no scene was found or the simulation is
                // not active: parts are reset one after another, with no lock.
                foreach (var p in partsOutOfScenario)
                {
                    await p.SetAtInitialPositionAsync();
                }
            }
            // Scenarios are reset one after another, and only after the free parts are back in
            // place.
            foreach (var scenario in scenarios)
            {
                await scenario.ReinitialiseAsync();
            }
            // Restarted only once every scenario has finished its reset.
            foreach (var scenario in scenarios)
            {
                scenario.StartUpdate();
                scenario.Activate(false);
            }
        }

        private void ScenarioCompleted(XdeAsbStep scenario)
        {
            // Each completion checks every scenario, e.g. with three scenarios the event fires
            // only when the third completes, and it can fire again on any later completion while
            // all stay completed.
            bool isFinish = true;
            foreach (var s in scenarios)
            {
                if (!s.IsCompleted)
                {
                    isFinish = false;
                    break;
                }
            }
            if (isFinish)
            {
                completedEvent.Invoke();
            }
        }

        /// <summary>
        /// Scenario updates are stopped first, so the steps are not evaluated while they move
        /// forward.
        /// </summary>
        public async void GoToNextStep()
        {
            foreach (var scenario in scenarios)
            {
                scenario.StopUpdate();
            }
            foreach (var scenario in scenarios)
            {
                // Completed scenarios are skipped, and the others advance one at a time, in array
                // order.
                if (!scenario.IsCompleted)
                {
                    await scenario.GoToNextStepAsync();
                }
            }
            foreach (var scenario in scenarios)
            {
                scenario.StartUpdate();
            }
        }

        /// <summary>
        /// nbStepBack is passed to each unfinished scenario unchanged, with the same pause before
        /// and restart after as in GoToNextStep.
        /// </summary>
        public async void GoToPreviousStep(int nbStepBack = 1)
        {
            foreach (var scenario in scenarios)
            {
                scenario.StopUpdate();
            }
            foreach (var scenario in scenarios)
            {
                if (!scenario.IsCompleted)
                {
                    await scenario.GoToPreviousStepAsync(nbStepBack);
                }
            }
            foreach (var scenario in scenarios)
            {
                scenario.StartUpdate();
            }
        }
    }
}
