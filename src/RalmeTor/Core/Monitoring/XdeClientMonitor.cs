using Zenject;
using UnityEngine;
using RalmeTor.Core.Utils;

namespace RalmeTor.Core.Monitoring
{
  /// <summary>
  /// Settings of the client stop watch monitoring
  /// </summary>
  [AddComponentMenu("XDE/Monitoring/Xde Client Monitor")]
  public class XdeClientMonitor : MonoBehaviour
  {
    [Inject]
    private XdeStopWatchManager m_stop_watch_manager = null;

    /// <summary>
    /// Interval to send the clock list to the XDE Server (in frames)
    /// </summary>
    public int frameInterval = 200;

    /// <summary>
    /// Whether to activate the log produced by this monitor</summary>
    public bool logEnabled = false;

    /// <summary>
    /// PostInject this instance.
    /// Initialize the StopWatchManager
    /// </summary>
    [Inject]
    public void PostInject()
    {
      // Settings are copied once at injection; later inspector edits do not reach the manager.
      m_stop_watch_manager.frameInterval = frameInterval;
      m_stop_watch_manager.logEnabled    = logEnabled;
    }
  }
}
