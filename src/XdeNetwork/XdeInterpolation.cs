using UnityEngine;
using xde.unity.math;
using xde_types;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Core.Monitoring;
using Zenject;

namespace XdeNetwork
{
/// <summary>
/// Smooths displayed poses between physics updates. Alpha is the position of the current frame
/// relative to the last two physics updates: 1 means exactly at the latest update, above 1 means
/// extrapolating beyond it.
/// </summary>
public class XdeInterpolation
{
    private float alpha; // interpolation ratio

    private float unityRealTimeWhenUpdating;
    private float currentUnityRealTime;

    // reference of real and physical times 
    private float UrefTime; // a unity real time (updated after every physics update)
    // the physical and real server times of physics update n
    private double PrefTime;

    /// <summary>
    /// Default until InitPhyTimeStep reads the scene's step. It is never used in this class.
    /// </summary>
    private double officialDT = 0.02;

    // updated at every physics step :
    //  the physical time of physics update n-i
    private double pTime0;
    private double pTime1;
    private double pTime2;

    // keep track of the number of integration steps, to detect interruptions
    private int step0;
    private int step1;
    private int step2;

    // the real server time of physics update n
    private double rPTime;

    private bool refDone;

    public enum Mode {None, Extrapolation_Lin, Extrapolation_Quad};
    // settings file :
    XdeInterpolationParams m_params;
    XdePhysicalTimeMonitor m_monitor;

    [Inject] XsmSceneManager m_scene;

    public float Alpha
    {
        get {
            return alpha;
        }
    }

    public void InitPhyTimeStep()
    {
        // Throws if no XdeScene exists in the scene.
        officialDT = GameObject.FindObjectOfType<XdeScene>().timeStep;
    }


    public void ResetReference()
    {
        refDone = false;
    }

    public void InitReference()
    {
        if (m_monitor != null) {
            PrefTime = m_monitor.RealServerTime;
            // A non-positive server time means no physics frame has been received yet, so the
            // reference stays unset and is retried on the next update.
            if (PrefTime <= 0) {   // physics hasn't been computed on the first loop.
                return;
            }
            UrefTime = Time.realtimeSinceStartup;
            refDone = true;
            // fill MLP
            pTime0 = pTime1 = pTime2 = rPTime = PrefTime;
        } 
    }

    public void UpdatePhyTimes()
    {
        if (m_monitor == null) {
            return ;
        }
        unityRealTimeWhenUpdating = Time.realtimeSinceStartup;
        frame_stats stats = new frame_stats(); // global scene simulation
        m_scene.Client.GetFrameStats(ref stats);
        int newStep = stats.num_integration_steps;
        // Three-sample history shifted oldest-first, so index 2 always holds the newest sample.
        step0 = step1;
        step1 = step2;
        step2 = newStep;

        var newPrefTime = m_monitor.RealServerTime;
        var newPTime2 = m_monitor.PhysicalTime;
        rPTime = newPrefTime;
        pTime0 = pTime1;
        pTime1 = pTime2;
        pTime2 = newPTime2;

        // first real server time write.
        if (!refDone) {
            InitReference();
        }
    }

    public void UpdateTimeValues()
    {
        if (m_monitor == null) {
            return;
        }
        // Alpha stays 1, meaning no extrapolation, until a reference exists and two distinct
        // physics times have been seen.
        alpha = 1; // keep actual default value
        currentUnityRealTime = Time.realtimeSinceStartup; // the tick of this update phase
        if (m_params != null && refDone) {
            // need more than one physics update to perform :
            var dt = (float)(pTime2 - pTime1);
            // Equal physics times would cause a division by zero.
            if (dt < Mathf.Epsilon) {
                return;
            }
            float curUDelta = Time.realtimeSinceStartup - UrefTime + (float)(PrefTime - rPTime); // clockError
            // alpha below 1 is only possible if it's not used as an average
            alpha = curUDelta / dt + 1; // the time since the last physics update
            // affected by physics backlog
            // problem : we have two pieces of clock : 
            //   the physics dt is NOT what is being updated by unity
            //  Physical model 
            //  simulated at dt=2.34 (can't even measure what frequency!)
            //  vs. frame rate = 60 Hz = dt=10 ms 

        }
    }

    public void RegisterParams(XdeInterpolationParams p, XdePhysicalTimeMonitor m)
    {
        m_params = p;
        m_monitor = m;
    }

    public Displacement UpdatePosition(PositionTriplet pt)
    {
        // Without a monitor or params, the latest pose is returned unchanged.
        Mode mode = m_monitor != null && m_params != null ? m_params.mode : Mode.None;

        // extrapolation :

        if (mode == Mode.None) {
            return pt.P2;
        } else if (mode == Mode.Extrapolation_Lin) {
            // LerpUnclamped allows alpha above 1, so motion continues along the P1 to P2
            // direction.
            Displacement ret = new Displacement() {
                position = alpha*pt.P2.position + (1-alpha)*pt.P1.position,
                rotation = Quaternion.LerpUnclamped(pt.P1.rotation, pt.P2.rotation, alpha)
            };
            return ret;
        } else {
            // sometimes extrapolation fails when the X_n-1 is wrong or when the frequency in the simulation
            // changes abruptly.
            // depending on the degree of confidence we have in X_n-1 : 

            Displacement ret = new Displacement();
            // see https://blog.unity.com/engine-platform/fixing-time-deltatime-in-unity-2020-2-for-smoother-gameplay-what-did-it-take

            // calculate the "average speed"
            double dQ1Q0 = (pTime1 - pTime0);
            double dQ2Q1 = (pTime2 - pTime1);
            // number of integration steps between two XDE updates;
            int curIntStepQ1Q0 = step1 - step0;
            int curIntStepQ2Q1 = step2 - step1;
            // if there haven't been enough integration steps (detect interruptions), fall back
            // to no-extrapolation
            if (curIntStepQ1Q0 == 0 || curIntStepQ2Q1 == 0 || dQ1Q0 == 0) {
                ret = pt.P2;
                return ret;
            }

            Vector3 V0 = (float) (1/dQ1Q0)*(pt.P1.position - pt.P0.position);
            Vector3 V1 = (float) (1/dQ2Q1)*(pt.P2.position - pt.P1.position);
            float cosine = Vector3.Dot(V0, V1);

            // A negative dot product means the velocity reversed, so the acceleration estimate is
            // unreliable and the code falls back to linear extrapolation.
            if (cosine < 0) {
                ret.position = alpha * pt.P2.position + (1 - alpha) * pt.P1.position;
                ret.rotation = Quaternion.LerpUnclamped(pt.P1.rotation, pt.P2.rotation, alpha);
                return ret;
            }

            double tDiff = (dQ1Q0 + dQ2Q1)/2;
            Vector3 A = (float) (1/tDiff)*(V1-V0);


            // Seconds since the last physics sample arrived. A*uStep^2 adds the quadratic term
            // (without the usual 1/2 factor).
            float uStep = (currentUnityRealTime - unityRealTimeWhenUpdating);
            ret.position = alpha * pt.P2.position + (1 - alpha) * pt.P1.position
                    + uStep * uStep * A;
            ret.rotation = Quaternion.LerpUnclamped(pt.P1.rotation, pt.P2.rotation, alpha);
            return ret;
        }
    }
}
}
