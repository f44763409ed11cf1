using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Interact.Server
{
    /// <summary>
    /// Keeps the processes an AServer launched, so that they end with it: Close kills those still running and
    /// waits for them to exit.
    /// </summary>
    public class ChildProcessTracker
    {
        private readonly List<Process> m_processes = new List<Process>();

        public void AddProcess(Process p_process)
        {
            m_processes.Add(p_process);
        }

        public Task Close()
        {
            return Task.Run(() =>
            {
                foreach (Process l_process in m_processes)
                {
                    if (!l_process.HasExited)
                    {
                        l_process.Kill();
                        l_process.WaitForExit();
                    }
                }
                m_processes.Clear();
            });
        }
    }
}
