using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Interact.Server
{
    /// <summary>
    /// Abstract class that implements basic functionalities of external processes
    /// </summary>
    public abstract class AServer : MonoBehaviour
    {
        [Tooltip("Check if you want the executable server to launch when application start")]
        [SerializeField]
        private bool m_startOnPlay = true;
        [Tooltip("Check if you want to see the terminal running the server process. Can be used to watch server process output when debugging")]
        [SerializeField]
        protected bool m_showConsole = false;
        [SerializeField]
        protected ServerPath m_serverPath;
        [SerializeField]
        protected string m_additionalArguments;
        protected Process m_process;
        private ChildProcessTracker m_tracker = null;

        public bool AutoStart { get { return m_startOnPlay; } set { m_startOnPlay = value; } }
        public string AdditionalArguments { get { return m_additionalArguments; } set { m_additionalArguments = value; } }
        public bool ShowConsole { get { return m_showConsole; } set { m_showConsole = value; } }
        /// <summary>
        /// False both before the first start and once the process has exited on its own.
        /// </summary>
        public bool IsStarted { get { return m_process != null && !m_process.HasExited; } }

        protected virtual void OnDestroy()
        {
            // OnDestroy is not async, so the tracker is closed on the calling thread before the
            // component goes away.
            Task task = new(() =>
            {
                m_tracker?.Close();
            });
            task.RunSynchronously();
        }

        /// <summary>
        /// Called before trying to start the process
        /// </summary>
        public virtual Task OnBeforeStartProcess()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called to start the process
        /// </summary>
        public async Task<bool> StartProcess()
        {
            // Won't start if shouldn't run
            if(!ShouldRun())
            {
                Debug.LogError("Failed to validate license");
                return false;
            }

            // Order matters: the before hook, the launch and the after hook each complete before
            // the next starts.
            await OnBeforeStartProcess();
            await InternalStartProcess();
            // Reads m_process, so an override of InternalStartProcess must assign it or this line
            // throws.
            Debug.Log("Process "+m_serverPath.CurrentRuntimePath+" started with arguments: "+m_process.StartInfo.Arguments);
            await OnAfterStartProcess();
            return true;
        }

        /// <summary>
        /// Default start process. Can be overriden for server with specific start requirements
        /// </summary>
        protected virtual Task<bool> InternalStartProcess()
        {
            // The launch command is GetArguments() plus a space plus the extra arguments; with
            // both empty it is a single space.
            m_process = new()
            {
                StartInfo =
                {
                    FileName = m_serverPath.CurrentRuntimePath,
                    Arguments = GetArguments()+" "+m_additionalArguments,
                    WindowStyle = m_showConsole ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden
                }
            };

            m_process.Start();
            // A fresh tracker per start replaces any earlier one, so only the latest process is
            // closed by StopProcess or OnDestroy.
            m_tracker = new();
            m_tracker.AddProcess(m_process);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Called after starting the process
        /// </summary>
        public virtual Task OnAfterStartProcess()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets arguments to launch proccess.
        /// </summary>
        protected virtual string GetArguments()
        {
            return "";
        }

        /// <summary>
        /// Check if the evaluation is expired, if expired method returns false
        /// </summary>
        protected virtual bool ShouldRun()
        {
            return true;
        }

        /// <summary>
        /// Called to stop the proccess
        /// </summary>
        public async Task StopProcess()
        {
            await OnBeforeStopProcess();
            // Without a tracker there is nothing to close, but both stop hooks still run.
            if(m_tracker != null)
            {
                await m_tracker.Close();
            }
            await OnAfterStopProcess();
        }

        /// <summary>
        /// Called before stopping the process
        /// </summary>
        protected virtual Task OnBeforeStopProcess()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called after stoping the process
        /// </summary>
        protected virtual Task OnAfterStopProcess()
        {
            return Task.CompletedTask;
        }
    }
}
