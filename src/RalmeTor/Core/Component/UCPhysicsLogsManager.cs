/*
 * Configure copies the enabled flag and rebuilds the client's list of logged components from the
 * selected behaviours that are enabled in the hierarchy. The list is cleared first, so repeated
 * calls do not add duplicates. GetLabels returns the server's CSV column names as an array.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.unity.math;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
    public class UCPhysicsLogsManager : UnityComponent<xde.client.core.PhysicsLogManager, XdePhysicsLogsManager>
    {
        public override void Configure()
        {
            m_icc.p_enabled = m_behaviour.enabled;
            m_icc.selected_components.Clear();
            foreach (var bb in m_behaviour.selectedBehaviours)
            {
                if (XdeBehaviour.EnabledInHierarchy(bb))
                {
                    // A selected behaviour that is disabled or missing is left out of the list.
                    IUnityComponent uc = bb.UnityComponent;
                    m_icc.selected_components.Add(uc.ICComponent);
                }
            }
        }

        public async Task<string[]> GetLabels()
        {
            return (await m_icc.call_csv_namesAsync()).data.ToArray();
        }
    }
}
