/*
 * Each tick this reads one tracking frame through the injected XsmClient and moves every
 * registered OptitrackTransform whose bodyId matches a body in the frame. Register and Unregister
 * keep one list per body id in m_tranforms. While that dictionary is empty, no frame is read at
 * all. A non-absolute transform receives the body pose as its local pose. An absolute one receives
 * the pose composed with baseFrame's world pose, or with identity when baseFrame is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using xde;
using XdeNetwork;

namespace RalmeTor.Core.Device
{

public class OptitrackManager: IInitializable, ITickable
{
    [Inject]
    private XsmClient m_client;

    [Inject]
    private Utils.XdeStopWatchManager m_watch_manager;
    private Utils.XdeStopWatch m_optitrack_read_watch;

    [Inject]
    public void PostInject()
    {
        // The stopwatch brackets only the client frame read in Tick.
        m_optitrack_read_watch = new Utils.XdeStopWatch(m_watch_manager, "optitrack frame read");
    }

    public void Initialize()
    {
    }

    // Manager relative
    // ****************

    public void Register(OptitrackTransform at)
    {
        if(m_tranforms.ContainsKey(at.bodyId))
        {
            // Registering the same component twice under one id leaves a single entry.
            if(! m_tranforms[at.bodyId].Contains(at))
            {
                m_tranforms[at.bodyId].Add(at);
            }
        }
        else
        {
            List<OptitrackTransform> new_lot = new List<OptitrackTransform>();
            // The list starts with room for one transform and grows if more share the id.
            new_lot.Capacity = 1;
            new_lot.Add(at);
            m_tranforms.Add(at.bodyId, new_lot);
        }
    }

    public void Unregister(OptitrackTransform at)
    {
        if(m_tranforms.ContainsKey(at.bodyId))
        {
            // The id's list is kept even when it empties, so once an id has been registered the
            // dictionary stays non-empty and Tick keeps reading frames.
            m_tranforms[at.bodyId].Remove(at);
        }
    }

    public void Tick()
    {
        if(m_tranforms.Count == 0)
        {
            return;
        }

        m_optitrack_read_watch.Start();
        // The client fills m_optitrack_frame in place. A false result skips the tick, leaving all
        // transforms at their last pose.
        bool valid_frame = m_client.client.get_optitrack_frame(ref m_optitrack_frame);
        m_optitrack_read_watch.Stop();

        if(! valid_frame )
        {
            return;
        }

        for(int i = 0; i < m_optitrack_frame.bodies.Count; i++)
        {
            // Bodies with no registered transform are passed over.
            int local_id = m_optitrack_frame.bodies[i].body_id;
            if(m_tranforms.ContainsKey(local_id))
            {
                
                List<OptitrackTransform> local_lot = m_tranforms[local_id];

                // The pose is converted once per body and reused for every transform listening on
                // that id.
                xde.unity.math.Displacement local_disp = xde.unity.math.YUpDirectToYUpIndirect.Convert(m_optitrack_frame.bodies[i].position);

                for(int j = 0; j < local_lot.Count; j++)
                {
                    OptitrackTransform local_ot = local_lot[j];
                    if(! local_ot.absolute)
                    {
                        local_disp.ToTransformLocal(local_ot.transform);
                    }
                    else
                    {
                        xde.unity.math.Displacement parent_frame;
                        if(local_ot.baseFrame!=null) 
                        {
                            // The body pose is applied in baseFrame's world coordinates, so moving
                            // baseFrame moves the tracked object with it.
                            parent_frame = xde.unity.math.Displacement.FromTransformWorld(local_ot.baseFrame);
                        }
                        else
                        {
                            parent_frame = xde.unity.math.Displacement.identity;
                        }

                        (parent_frame*local_disp).ToTransformWorld(local_ot.transform);
                    }
                }
            }
        }
    }



    // ***************
    // private members
    // ***************

    private Dictionary<int, List<OptitrackTransform>> m_tranforms = new Dictionary<int, List<OptitrackTransform>>();

    /// <summary>
    /// This frame object is reused across ticks as the ref target of each read.
    /// </summary>
    private xde_types.optitrack_frame m_optitrack_frame = new xde_types.optitrack_frame();


}
}
