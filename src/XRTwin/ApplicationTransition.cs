/*
 * Defines the transitions between application states. Each subclass does its own synchronous side
 * effects in OnProcessInternal, then returns the base implementation's task. Dependencies arrive
 * through the constructor and are held in read-only fields. DesignToLauncherTransition derives
 * from ToLauncherTransition, so its base call passes through that class's override, which only
 * forwards to the base transition.
 */
using System.Threading.Tasks;
using RalmeTor.Studio;
using XRTwin.Data;

namespace XRTwin
{
    /// <summary>
    /// Transition between two application states; it fires when the targeted handler accepts the
    /// target state.
    /// </summary>
    public class ApplicationTransition : BaseTransition<ApplicationState>
    {
        /// <summary>
        /// The handler takes the origin and target states and decides whether this transition
        /// applies. It is handed to the base unchanged.
        /// </summary>
        public ApplicationTransition(ApplicationState p_origin, ApplicationState p_target, IsTargetedHandler p_isTargetedFunc) : base(p_origin, p_target, p_isTargetedFunc)
        {
        }
    }

    public class SimulationToDesignTransition : ApplicationTransition
    {
        private readonly XRApplication m_application;
        
        public SimulationToDesignTransition(ApplicationState p_origin, ApplicationState p_target, IsTargetedHandler p_isTargetedFunc, XRApplication p_application) : base(p_origin, p_target, p_isTargetedFunc)
        {
            m_application = p_application;
        }

        protected override Task OnProcessInternal()
        {
            
            // Selection is cleared when going back to design from simulation.
            m_application.DataModel.Selection.ClearSelection();
            return base.OnProcessInternal();
        }
    }

    /// <summary>
    /// Shared base for transitions back to the launcher. Replay uses it directly, with no extra
    /// step.
    /// </summary>
    public class ToLauncherTransition : ApplicationTransition
    {
        public ToLauncherTransition(ApplicationState p_origin, ApplicationState p_target, IsTargetedHandler p_isTargetedFunc) : base(p_origin, p_target, p_isTargetedFunc)
        { }

        protected override Task OnProcessInternal()
        {
            return base.OnProcessInternal();
        }
    }

    public class LauncherToDesignTransition : ApplicationTransition
    {
        private readonly XRApplication m_application;
        private readonly ResourceController m_resourceController;

        public LauncherToDesignTransition(ApplicationState p_origin, ApplicationState p_target, IsTargetedHandler p_isTargetedFunc, XRApplication p_application, ResourceController p_resourceController) : base(p_origin, p_target, p_isTargetedFunc)
        {
            m_application = p_application;
            m_resourceController = p_resourceController;
        }

        protected override Task OnProcessInternal()
        {
            // The window layout is reset and loaders are set up each time design is entered from
            // the launcher.
            m_application.WindowManager.SetDefaultLayout();
            m_resourceController.InitializeLoaders();
            // The work runs before the base call, and the base task is returned, so anyone
            // awaiting the transition also waits for the base processing.
            return base.OnProcessInternal();
        }
    }

    /// <summary>
    /// The state machine uses this class for both design-to-launcher and simulation-to-launcher.
    /// </summary>
    public class DesignToLauncherTransition : ToLauncherTransition
    {
        private readonly ResourceController m_resourceController;
        
        public DesignToLauncherTransition(ApplicationState p_origin, ApplicationState p_target, IsTargetedHandler p_isTargetedFunc, ResourceController p_resourceController) : base(p_origin, p_target, p_isTargetedFunc)
        {
            m_resourceController = p_resourceController;
        }

        protected override Task OnProcessInternal()
        {
            // Releases what InitializeLoaders subscribed when the project was opened (in design or simulation).
            m_resourceController.UnsubscribeEvent();
            return base.OnProcessInternal();
        }
    }
}
