/*
 * Handler signatures for the manager's three task events; start and end share
 * ProjectTaskEventArgs.
 */
namespace GARTATRO.RuntimeEditor {
    public delegate void ProjectTaskStartedHandler(object p_sender,
        ProjectTaskEventArgs p_event);

    public delegate void ProjectTaskProgressedHandler(object p_sender,
        ProjectTaskProgressEventArgs p_event);

    public delegate void ProjectTaskCompletedHandler(object p_sender,
        ProjectTaskEventArgs p_event);
}
