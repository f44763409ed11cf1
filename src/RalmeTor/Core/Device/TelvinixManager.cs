/*
 * Each tick this reads one sensor frame through the injected XsmClient and passes every sensor's
 * location id and orientation to UpdateTelvinixTransform, which writes the rotation of the
 * matching registered TelvinixTransforms. Register and Unregister maintain one list per id, and an
 * id whose list empties is removed. Once nothing is registered, Tick therefore skips the read
 * entirely. The read is timed with a stopwatch created after injection.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using XdeNetwork;
using xde;
namespace RalmeTor.Core.Device {
/// <summary>
/// Applies inertial sensor orientations to every TelvinixTransform registered under each sensor's
/// location id. Position is never changed.
/// </summary>
public class TelvinixManager: ITickable
{
    [Inject]
    private XsmClient m_client;

    [Inject]
    private Utils.XdeStopWatchManager m_watch_manager;
    private Utils.XdeStopWatch m_telvinix_read_watch;

    [Inject]
    public void PostInject()
    {
        m_telvinix_read_watch = new Utils.XdeStopWatch(m_watch_manager, "telvinix frame read");
    }

    // Manager relative
    // ****************

    public void Register(TelvinixTransform xt)
    {
        // A component already registered under this id is not added again.
        if(m_tranforms.ContainsKey(xt.sensorId))
        {
            if(! m_tranforms[xt.sensorId].Contains(xt))
            {
                m_tranforms[xt.sensorId].Add(xt);
            }
        }
        else
        {
            List<TelvinixTransform> new_lot = new List<TelvinixTransform>();
            new_lot.Capacity = 1;
            new_lot.Add(xt);
            m_tranforms.Add(xt.sensorId, new_lot);
        }
    }

    public void Unregister(TelvinixTransform xt)
    {
        if(m_tranforms.ContainsKey(xt.sensorId))
        {
            m_tranforms[xt.sensorId].Remove(xt);
            // Dropping empty lists lets the emptiness check in Tick stop frame reads once every
            // transform has unregistered.
            if(m_tranforms[xt.sensorId].Count == 0)
            {
                m_tranforms.Remove(xt.sensorId);
            }
        }
    }

    public void Tick()
    {
        if(m_tranforms.Count == 0)
        {
            return;
        }
        m_telvinix_read_watch.Start();
        // The frame is filled in place. When no valid frame is available the tick ends and
        // rotations stay as they were.
        bool valid_frame = m_client.client.get_telvinix_frame(ref m_telvinix_frame);
        m_telvinix_read_watch.Stop();
        if(! valid_frame )
        {
            return;
        }

        for(int i = 0; i < m_telvinix_frame.sensors.Count; i++)
        {
            // Sensors are matched to transforms by location id, and ids with no registered
            // transform are passed over inside UpdateTelvinixTransform.
            int local_id = m_telvinix_frame.sensors[i].location_id;
            UpdateTelvinixTransform(local_id, m_telvinix_frame.sensors[i].orientation);
        }
    }

    // private memers
    private void UpdateTelvinixTransform(int id, Quaternion quat)
    {
        if(m_tranforms.ContainsKey(id))
        {
            List<TelvinixTransform> local_lot = m_tranforms[id];

            // The orientation is wrapped in a zero-translation Displacement and converted once.
            // The result is shared by every transform registered under this id.
            xde.unity.math.Displacement local_disp = xde.unity.math.ZUpDirectToYUpIndirect.Convert(
                    new xde.unity.math.Displacement(Vector3.zero, quat));

            for(int j = 0; j < local_lot.Count; j++)
            {
                TelvinixTransform local_xt = local_lot[j];
                xde.unity.math.Displacement parent_frame;
                if(local_xt.baseFrame!=null) 
                {
                    parent_frame = xde.unity.math.Displacement.FromTransformWorld(local_xt.baseFrame);
                }
                else
                {
                    parent_frame = xde.unity.math.Displacement.identity;
                }

                // The parent comes first in the product, so the sensor rotation is expressed in
                // baseFrame's world axes, or in world axes when baseFrame is null.
                local_xt.transform.rotation = (parent_frame*local_disp).rotation;
            }
        }
    }


    /// <summary>
    /// The key is the sensor location id, and each list holds the components driven by that sensor.
    /// </summary>
    private Dictionary<int, List<TelvinixTransform>> m_tranforms = new Dictionary<int, List<TelvinixTransform>>();

    /// <summary>
    /// This frame object is reused across ticks as the ref target of each read.
    /// </summary>
    private xde_types.telvinix_frame m_telvinix_frame = new xde_types.telvinix_frame();
}
}
