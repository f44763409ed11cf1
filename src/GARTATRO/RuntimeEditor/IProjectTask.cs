/*
 * Exposes a task's project id, target name and mode to event listeners.
 */
namespace GARTATRO.RuntimeEditor {
    using GARTATRO.Tasks;


    public interface IProjectTask : IUnityTask
    {
        string ProjectId { get; }
        string Target { get; }
        DesktopProjectManager.ProjectTask TaskMode { get; }
    }
}
