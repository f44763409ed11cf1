/*
 * Checks whether a process is still running by looking it up again by id; an unknown id counts as
 * not running.
 */
using System.Diagnostics;

namespace XRTwin
{
    public static class ProcessExtention
    {
        public static bool IsRunning(this Process p_process)
        {
            try { if (Process.GetProcessById(p_process.Id).HasExited) return false; }
            catch (System.ArgumentException) { return false; }
            return true;
        }
    }
}
