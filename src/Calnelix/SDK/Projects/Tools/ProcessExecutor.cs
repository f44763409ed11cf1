/*
 * Runs an external executable with a hidden window and redirected output, forwarding each stdout
 * and stderr line through its own events and reporting the exit code when the process ends.
 * Callers set Executable, Arguments and WorkingDirectory, then call Start. A CancelationOperation,
 * given at construction or to Start, is hooked so that a cancel request kills the process. A
 * shared lock serialises Start, Kill and the exit handler, which together keep IsRunning and the
 * exit fields consistent.
 */
using System;
using System.Diagnostics;
using Ionic.Zlib;

namespace Calnelix.SDK.Projects.Tools
{
    public class CancelationOperationException : Exception
    {
        public CancelationOperationException()
        : base("Cancel requested")
        {
        }
    }

    public class ProcessExecutor : IDisposable
    {
        /// <summary>
        /// Set by either constructor or by Start; when non-null, Start subscribes to its cancel
        /// event and the exit handler unsubscribes.
        /// </summary>
        private CancelationOperation _cancelationToken;
        /// <summary>
        /// Replaced by a new Process on each Start not blocked by IsRunning; the time getters read
        /// it directly, so they need Start to have run first.
        /// </summary>
        private Process _process;
        private readonly object _lock = new object();

        public ProcessExecutor() {}
        public ProcessExecutor(CancelationOperation cancelationToken)
        {
            _cancelationToken = cancelationToken;
        }

        public event DataReceivedEventHandler OnErrorRecived;
        public event DataReceivedEventHandler OnOutputRecive;
        public event EventHandler<ProcessExitedArgs> OnProcessExit;

        public TimeSpan GetProcessTotalTime()
        {
            return _process.TotalProcessorTime;
        }

        /// <summary>
        /// Uses the hour, minute, second and millisecond components and leaves out each one that is
        /// zero; 1h 0min 5s 20ms gives "1h 5s 20ms", and a zero span gives an empty string.
        /// </summary>
        public string GetProcessTotalTimeString()
        {
            TimeSpan ts = _process.TotalProcessorTime;
            string totalTimeString = "";

            if (ts.Hours > 0)
                totalTimeString += string.Format("{0}h ", ts.Hours);
            if (ts.Minutes > 0)
                totalTimeString += string.Format("{0}min ", ts.Minutes);
            if (ts.Seconds > 0)
                totalTimeString += string.Format("{0}s ", ts.Seconds);
            if (ts.Milliseconds > 0)
                totalTimeString += string.Format("{0}ms", ts.Milliseconds);

            return totalTimeString;
        }

        #region process

        public void Start(CancelationOperation cancelationToken = null)
        {
            // A token passed here replaces the one from the constructor; passing null keeps the
            // existing one.
            if (cancelationToken != null)
                _cancelationToken = cancelationToken;

            lock (_lock)
            {
                // A second Start while the process runs does nothing, so one executor drives at
                // most one process at a time.
                if (IsRunning) return;

                _process = new Process
                {
                    StartInfo =
                    {
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true
                    }
                };

                // Without this, Process never raises Exited and the exit handler would not run.
                _process.EnableRaisingEvents = true;
                _process.OutputDataReceived += _meshlabProcess_OutputDataReceived;
                _process.ErrorDataReceived += _meshlabProcess_ErrorDataReceived;
                _process.Exited += _meshlabProcess_Exited;
                _process.StartInfo.Arguments = Arguments;
                _process.StartInfo.FileName = Executable;
                _process.StartInfo.WorkingDirectory = WorkingDirectory;

                if (_cancelationToken != null)
                {
                    _cancelationToken.OnCancelRequest += _cancelationToken_OnCancelRequest;
                    // The handler is subscribed before this check, so a cancel arriving later
                    // still reaches Kill. If cancel was already asked, Start returns without
                    // starting the process and IsRunning stays false.
                    if (_cancelationToken.CancelationAsked)
                        return;
                }

                _process.Start();
                // Asynchronous line reading can begin only after the process has started, and it
                // is what drives the two data events.
                _process.BeginErrorReadLine();
                _process.BeginOutputReadLine();

                IsRunning = true;
            }
        }

        /// <summary>
        /// Runs on whatever thread raises the cancel request; Kill takes the lock, so it waits for
        /// any Start still in progress.
        /// </summary>
        void _cancelationToken_OnCancelRequest(object sender, EventArgs e)
        {
            Kill();
        }

        private void _meshlabProcess_Exited(object sender, System.EventArgs e)
        {
            // Shares the lock with Start and Kill, so Kill cannot act during cleanup.
            // OnProcessExit subscribers also run while the lock is held, so they must not wait on
            // another thread that calls Kill or Start.
            lock (_lock)
            {
                if (_cancelationToken != null)
                    _cancelationToken.OnCancelRequest -= _cancelationToken_OnCancelRequest;

                IsRunning = false;
                _process.OutputDataReceived -= _meshlabProcess_OutputDataReceived;
                _process.ErrorDataReceived -= _meshlabProcess_ErrorDataReceived;
                _process.Exited -= _meshlabProcess_Exited;

                ExitCode = _process.ExitCode;
                ExitSucceed = ExitCode == 0;

                OnProcessExit?.Invoke(this, new ProcessExitedArgs(ExitCode));
            }
        }

        public void WaitForExit()
        {
            _process?.WaitForExit();
            // The Exited event may still be queued when WaitForExit returns, so the exit code is
            // taken here too.
            if (_process != null)
            {
                ExitCode = _process.ExitCode;
                ExitSucceed = ExitCode == 0;
            }
        }
        /// <summary>
        /// Unlike the parameterless overload, this one neither records ExitCode nor tells the
        /// caller whether the timeout elapsed.
        /// </summary>
        public void WaitForExit(int milliseconds)
        {
            _process?.WaitForExit(milliseconds);
        }

        private void _meshlabProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            OnErrorRecived?.Invoke(this, e);
        }

        private void _meshlabProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            OnOutputRecive?.Invoke(this, e);
        }

        #endregion process

        public bool IsRunning { get; private set; }

        public string WorkingDirectory { get; set; }
        public string Arguments { get; set; }
        public string Executable { get; set; }

        public int ExitCode { get; private set; }
        public bool ExitSucceed { get; private set; }

        public void Kill()
        {
            lock (_lock)
            {
                // HasExited covers the gap where the process has ended but the exit handler has
                // not yet cleared IsRunning.
                if (_process != null && IsRunning && !_process.HasExited)
                    _process.Kill();
            }
        }

        /// <summary>
        /// Disposing means killing any process that is still running.
        /// </summary>
        public void Dispose()
        {
            Kill();
        }
    }
    
    /// <summary>
    /// Carries the exit code to OnProcessExit subscribers; ExitSucceed uses the same rule as the
    /// executor, where only zero counts as success.
    /// </summary>
    public class ProcessExitedArgs : EventArgs
    {
        public ProcessExitedArgs(int exitCode)
        {
            ExitCode = exitCode;
        }

        public int ExitCode { get; private set; }

        public bool ExitSucceed { get { return ExitCode == 0; } }
    }
}
