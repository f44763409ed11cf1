/*
 * Holds physics and XSM timing figures for display in the inspector, and measures round-trip
 * latency on request. The component pushes solver diagnostics into SetTimes and per-frame
 * statistics into SetEndframeData. SetEndframeData also reports an integration failure once until
 * the status returns to zero. StartLatencyMonitoring loops until StopLatencyMonitoring: each
 * sample locks and pauses the scene, times an echo to the server, and updates the running minimum,
 * average, maximum and deviation.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Monitoring
{
    [AddComponentMenu("XDE/Monitoring/Xde Performances Timer Monitor")]
    public class XdePerformancesTimerMonitor : XdeBehaviour
    {
        [Inject]
        private RalmeTor.Core.Component.UCPerformancesTimerMonitor m_component;
        [Inject]
        private XsmSceneManager m_manager;

        [Inject]
        private void Register()
        {
            // Only behaviours enabled in the hierarchy at injection are registered with the
            // component.
            if(EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }

        [Header("GVM timers"), ReadOnly]
        public int IntegrationStatus;
        [ReadOnly, Tooltip("Time Step (ms)")]
        public double TS;
        [ReadOnly, Tooltip("Collision detection (ms)")]
        public double CD;
        [ReadOnly, Tooltip("Solver time (ms)")]
        public double Solver;
        [ReadOnly, Tooltip("Number of contact points")]
        public double Contacts;

        [Header("XSM timers"), ReadOnly, Tooltip("Xsm subscribe time (ms)")]
        public float XsmSubscribe;
        [ReadOnly, Tooltip("PreUpdate + Update + PostUpdate (ms)")]
        public float XsmIntegrate;
        [ReadOnly, Tooltip("Xsm publication time (ms)")]
        public float XsmPublish;
        [ReadOnly, Tooltip("Xsm scheduling wait time (ms). If negative, overrun")]
        public float XsmWaitTime;
        [ReadOnly, Tooltip("Xsm frame size (byte)")]
        public int XsmFrameSize;
        [ReadOnly, Tooltip("Xsm network load for one client (Mbps)")]
        public float XsmClientMpbs;
        [ReadOnly, Tooltip("Count of operations realized outside of lock/paused/stopped states")]
        public float XsmRuntimeOperationCount;

        [Header("Latency monitoring"), ReadOnly]
        public double minLatency = 1e9;
        [ReadOnly]
        public double avgLatency;
        [ReadOnly]
        public double maxLatency;
        [ReadOnly]
        public double deviation;

        /// <summary>
        /// True while a failure has been reported and the status has not yet returned to zero.
        /// </summary>
        private bool callbackCalled;
        public System.Action<int> OnIntegrationFailure;

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }

        public void SetTimes(xde_types.vector_pair_ref_double times)
        {
            for (var i = 0; i < times.data.Count; ++i)
            {
                var pair = times.data[i];
                // Ids not listed below are ignored. The timestep arrives in seconds and is stored
                // in milliseconds, e.g. 0.002 becomes 2.
                if (pair.first == (long)xde.physics.diagnostics.DiagnosticsId.TIMESTEP)
                {
                    TS = pair.second * 1000; //s to ms
                    continue;
                }
                if (pair.first == (long)xde.physics.diagnostics.DiagnosticsId.COLLISION_DETECTION)
                {
                    CD = pair.second; //ms 
                    continue;
                }
                if (pair.first == (long)xde.physics.diagnostics.DiagnosticsId.SOLVER)
                {
                    Solver = pair.second; //ms 
                    continue;
                }
                if (pair.first == (long)xde.physics.diagnostics.DiagnosticsId.CONTACT_POINT_COUNT)
                {
                    Contacts = pair.second;
                    continue;
                }
            }
        }

        public void SetEndframeData(xde_types.frame_stats stats)
        {
            IntegrationStatus = stats.integration_status;
            // Example: statuses 0, 3, 3, 0, 5 log and invoke OnIntegrationFailure for the first 3
            // and for the 5 only.
            if (IntegrationStatus != 0)
            {
                if (!callbackCalled)
                {
                    callbackCalled = true;
                    Debug.LogError("Integration failed with code " + IntegrationStatus);
                    if (OnIntegrationFailure != null)
                        OnIntegrationFailure(IntegrationStatus);
                }
            }
            else
            {
                // Rearms the report, so the next failure is reported again.
                if (callbackCalled)
                {
                    callbackCalled = false;
                }
            }
            XsmSubscribe = stats.subscribe_time;
            XsmIntegrate = stats.integrate_time;
            XsmPublish = stats.publish_time;
            XsmFrameSize = stats.frame_size;
            XsmClientMpbs = stats.client_mbps;
            XsmWaitTime = stats.wait_time;
            XsmRuntimeOperationCount = stats.num_runtime_operations;
        }

        bool running;
        //average counter
        double sum;
        double sum2;
        int count;
        public bool MonitoringInProgress { get { return running; } }
        public void StopLatencyMonitoring() { running = false; }
        public async void StartLatencyMonitoring(int delay_ms)
        {
            var scene = GameObject.FindObjectOfType<XdeScene>();
            // Each start resets the accumulators, so statistics cover only this run.
            running = true;
            sum = 0;
            count = 0;
            sum2 = 0;
            minLatency = 1e9;
            maxLatency = 0;
            System.DateTime last_tick = System.DateTime.Now;
            // running is checked only between samples, so a stop takes effect after the current
            // sample finishes.
            while (running)
            {
                // Until delay_ms have passed since the end of the last sample, the loop yields a
                // frame and checks again.
                if ((System.DateTime.Now - last_tick).TotalMilliseconds < delay_ms)
                {
                    await System.Threading.Tasks.Task.Yield();
                }
                else
                {
                    // The lock is taken before pausing, and the nested finally blocks resume and
                    // then release in reverse order, even if Echo throws.
                    await scene.AcquireLock();
                    try
                    {
                        await scene.PauseSimulation();
                        try
                        {
                            // Timing starts just before the echo, so the sample covers only the
                            // round trip and not the pause.
                            m_manager.Client.XsmClient.StartTiming();
                            await m_component.Echo();
                        }
                        finally
                        {
                            await scene.ResumeSimulation();
                        }
                    }
                    finally
                    {
                        await scene.ReleaseLock();
                    }
                    if (!m_manager.Client.XsmClient.TimingDone())
                        Debug.LogError("timing not done ???");
                    var lat = m_manager.Client.XsmClient.ElapsedMilliseconds();
                    sum += lat;
                    sum2 += lat * lat;
                    count += 1;
                    minLatency = System.Math.Min(lat, minLatency);
                    maxLatency = System.Math.Max(lat, maxLatency);
                    avgLatency = sum / count;
                    // Population deviation as sqrt(mean of squares minus squared mean). Example:
                    // samples 2 and 4 give sum 6, sum2 20, avg 3, deviation sqrt(10-9) = 1.
                    deviation = System.Math.Sqrt(sum2 / count - avgLatency * avgLatency);
                    // Set after the sample, so delay_ms is measured from the end of one sample to
                    // the start of the next.
                    last_tick = System.DateTime.Now;
                }
            }
        }
    }
}
