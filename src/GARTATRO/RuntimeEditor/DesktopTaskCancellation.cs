namespace GARTATRO.RuntimeEditor {
    using GARTATRO.Tasks;


    /// <summary>
    /// A signal to notify the runner if a task is to be cancelled
    /// </summary>
    public class DesktopTaskCancellation : ITaskCancellation {
        /// <summary>
        /// Set from the main thread and read by the running task between steps.
        /// </summary>
        public bool IsCancellationRequested { get; set; }
    }
}
