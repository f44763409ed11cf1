/*
 * Times named code sections and logs their average duration at intervals. Each XdeStopWatch
 * registers itself with the manager passed to its constructor, adds elapsed time between Start and
 * Stop calls, and counts each Stop. The manager's Tick counts frames and, when logging is enabled,
 * makes every registered watch log and reset once every frameInterval frames.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zenject;


namespace RalmeTor.Core.Utils
{

    public class XdeStopWatch {
        private Stopwatch m_watch;
        private String m_name;
        private int m_count;

        public XdeStopWatch(XdeStopWatchManager m, String name)
        {
            m_name = name;
            m_watch = new Stopwatch();
            m_watch.Stop();
            m.RegisterWatch(this);
        }

        public void Start()
        {
            m_watch.Start();
        }

        public void Stop()
        {
            ++ m_count;
            m_watch.Stop();
        }

        public void Log()
        {
            // The average is total elapsed milliseconds over the number of Stop calls, e.g. 300 ms
            // over 3 stops logs 100ms; the count and watch are reset even when nothing was logged.
            if (m_count > 0)
            {
                UnityEngine.Debug.Log(" Xde Stopwatch '" + m_name + "' : avg time=" + (m_watch.ElapsedMilliseconds / (1.0 * m_count)).ToString() + "ms");
            } 
            m_count = 0;
            m_watch.Reset();
        }
    }

    public class XdeStopWatchManager : ITickable {
        private List<XdeStopWatch> m_watches;
        private int frameCount;
        public int frameInterval = 200;
        public bool logEnabled;

        public XdeStopWatchManager()
        {
            m_watches = new List<XdeStopWatch>();
            frameCount = 0;
            logEnabled = false;
        }

        public void RegisterWatch(XdeStopWatch w)
        {
            m_watches.Add(w);
        }

        public void Tick()
        {
            ++frameCount;
            // With the default interval of 200, logging happens on frames 200, 400 and so on;
            // frameInterval must not be zero, because the modulo would throw.
            if (logEnabled && (frameCount % frameInterval) == 0)
            {
                foreach (XdeStopWatch w in m_watches)
                {
                    w.Log();
                }
            }
        }
    }
}
