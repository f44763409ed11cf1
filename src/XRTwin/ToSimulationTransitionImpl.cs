using System;
using System.Collections.Generic;
using System.Linq;
using RalmeTor.Studio;

namespace XRTwin
{

    /// <summary>
    /// Transition into the Simulation state that succeeds only when the base targeting check passes
    /// and the scene checks and the physics server check both succeed.
    /// </summary>
    public class ToSimulationTransition : ApplicationTransition
    {
        readonly SimulationController m_simulationController;
        readonly CheckerManager m_checkerManager;

        /// <summary>
        /// Raised with a user-facing message whenever the pre-simulation checks block the
        /// transition; it is not raised when the targeting check alone fails.
        /// </summary>
        public event Action<string> OnCheckFailed;

        public ToSimulationTransition(ApplicationState p_origin, ApplicationState p_target, IsTargetedHandler p_isTargetedFunc, SimulationController p_simulationController, CheckerManager p_checkerManager) : base(p_origin, p_target, p_isTargetedFunc)
        {
            m_simulationController = p_simulationController;
            m_checkerManager = p_checkerManager;
        }

        public override bool Evaluate()
        {
            // Short-circuit order matters: the scene check runs, and OnCheckFailed can fire, only
            // when the transition is actually targeted.
            return base.Evaluate() && CanStartSimulation();
        }

        private bool CanStartSimulation()
        {
            // Runs the scene check first so Errors is up to date, even though the server check
            // below may still reject the transition first.
            m_checkerManager.CheckScene(true);
            // The server check takes priority, so a dead physics server is reported instead of any
            // scene errors.
            if (!m_simulationController.XdeChecker.IsXdeProcessReady())
            {
                OnCheckFailed?.Invoke("The physics server is not responding. \n Please restart XRTwin.");
                return false;
            }
            // Any single checker error blocks the simulation; only errors are inspected here.
            if (m_checkerManager.Errors.Any())
            {
                OnCheckFailed?.Invoke(ShowMessage(m_checkerManager.Errors));
                return false;               
            }
            return true;
        }

        /// <summary>
        /// Builds one message block per issue, for example "Object : A \n Problem : B \n SolutionC
        /// \n". An empty list gives an empty string.
        /// </summary>
        private string ShowMessage(List<RalmeTor.Core.Issue> p_issues)
        {
            var l_message = string.Empty;

            foreach (var l_issue in p_issues)
            {
                // No separator is added after "Solution", so the proposed text follows it
                // directly.
                var l_solution = string.IsNullOrEmpty(l_issue.solutionProposed) ? string.Empty : "Solution" + l_issue.solutionProposed;
                l_message += "Object : " + l_issue.obj.name +
                                " \n Problem : " + l_issue.message +
                                "  \n " + l_solution + " \n";
            }
            return l_message;
        }
    }

    /// <summary>
    /// Transition from the Design state to the Simulation state.
    /// </summary>
    public class DesignToSimulationTransition : ToSimulationTransition
    {
        protected readonly XRApplication m_application;

        /// <summary>
        /// Constructs the DesignToSimulationTransition.
        /// </summary>
        /// <param name="p_origin">State of origin.</param>
        /// <param name="p_target">State of target.</param>
        /// <param name="p_isTargetedFunc">Function that returns true if the transition should happen.</param>
        /// <param name="p_application">Running application.</param>
        public DesignToSimulationTransition(ApplicationState p_origin, ApplicationState p_target, IsTargetedHandler p_isTargetedFunc, XRApplication p_application,SimulationController p_simulationController, CheckerManager p_checkerManager)
            : base(p_origin, p_target, p_isTargetedFunc, p_simulationController, p_checkerManager)
        {
            m_application = p_application;
        }

        /// <summary>
        /// Called when the process is executed.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        protected override async System.Threading.Tasks.Task OnProcessInternal()
        {
            // The selection is cleared before the base process and the Processed event run.
            this.m_application.DataModel.Selection.ClearSelection();
            await base.OnProcessInternal();
        }
    }

    /// <summary>
    /// Transition from the Launcher state to the Simulation state.
    /// </summary>
    public class LauncherToSimulationTransition : ToSimulationTransition
    {
        protected readonly XRApplication m_application;

        /// <summary>
        /// Constructs the LauncherToSimulationTransition.
        /// </summary>
        /// <param name="p_origin">State of origin.</param>
        /// <param name="p_target">State of target.</param>
        /// <param name="p_isTargetedFunc">Function that returns true if the transition should happen.</param>
        /// <param name="p_application">Running application.</param>
        public LauncherToSimulationTransition(ApplicationState p_origin, ApplicationState p_target, IsTargetedHandler p_isTargetedFunc, SimulationController p_simulationController, XRApplication p_application, CheckerManager p_checkerManager)
            : base(p_origin, p_target, p_isTargetedFunc, p_simulationController, p_checkerManager)
        {
            m_application = p_application;
        }

        /// <summary>
        /// Called when the process is executed.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        protected override async System.Threading.Tasks.Task OnProcessInternal()
        {
            // The default window layout is applied before the base process and the Processed event
            // run.
            this.m_application.WindowManager.SetDefaultLayout();
            await base.OnProcessInternal();
        }
    }
}
