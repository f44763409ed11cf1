/*
 * Binds an efforts-viewer behaviour to its client component. Configure names the component, links
 * it to the model's client component and to the torque estimator's, and, when the root body was
 * generated, takes a skeleton name from a humanoid on the root's parent. It then copies the
 * max-torque settings. Create subscribes to the manager's SimulationStarted event and Destroy
 * unsubscribes. Read pulls per-body ratios from the client and copies each onto the matching body
 * entry of the behaviour. UpdateMaxTorquesAsync resends the torque settings later through a remote
 * call instead of through properties.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using xde.client;
using xde.client.control;
using xde.unity;

namespace RalmeTor.Control.Component
{
    public class UCControlEffortsViewer :
    UnityComponent<TorquesRatios, XdeControlEffortsViewer>
    {
      public override void Create()
      {
        RegisterEvents();
        base.Create();
      }

      public override void Configure()
      {
        // The instance ID suffix gives each behaviour instance its own name, for example
        // "EffortsViewer" followed by a value such as 12345 or -12345, since instance IDs can be
        // negative.
        m_icc.p_name = "EffortsViewer" + m_behaviour.GetInstanceID().ToString();
        m_icc.model = m_behaviour.efforts.model.Component.ClientComponent;
        m_icc.jtestimator = m_behaviour.efforts.Component.ClientComponent;

        // Only a generated root body is checked for a humanoid on its parent transform; if none is
        // found, p_skeleton_name is left unchanged.
        if (m_behaviour.efforts.model.rootBody.generated)
        {
          var humanoid = m_behaviour.efforts.model.rootBody.transform.parent.GetComponent<XdeHumanoid>();
          if (humanoid != null)
            m_icc.p_skeleton_name = (humanoid.UnityComponent as IUnitySuperComponent).GetSuperName();
        }

        InitMaxTorques();
      }

      public override void Destroy()
      {
        UnregisterEvents();
        base.Destroy();
      }

      public void RegisterEvents()
      {
        if (m_manager != null)
          m_manager.SimulationStarted += OnSimulationStarted;
      }

      public void UnregisterEvents()
      {
        if (m_manager != null)
          m_manager.SimulationStarted -= OnSimulationStarted;
      }

      public async Task OnSimulationStarted()
      {
        await m_behaviour.OnSimulationStarted();
      }

      public override void Read()
      {
        // The behaviour's ratio container is passed by ref and read as (body name, ratio) pairs
        // below.
        m_icc.read_ratios(ref m_behaviour.ratios);
        // Updating bodies ratios
        for (int i = 0; i < m_behaviour.ratios.data.Count; i++)
        {
          var bodyName = m_behaviour.ratios.data[i].first;
          // Names the model does not know are skipped, so such ratios never reach bodyRatios.
          if (m_behaviour.efforts.model.bodyNameToRB.ContainsKey(bodyName))
          {
            var body = m_behaviour.efforts.model.bodyNameToRB[bodyName];
            double ratio = m_behaviour.ratios.data[i].second;
            // The ratio is narrowed from double to float for the Unity-side field.
            m_behaviour.bodyRatios[body].ratio = (float)ratio;
          }
        }
      }

      private void InitMaxTorques()
      {
        m_icc.p_use_predefined_max_torques = m_behaviour.usePredefinedMaxTorques;
        m_icc.p_default_max_torque = m_behaviour.defaultMaxTorque;
        // Clearing first keeps a repeated Configure from adding the same custom torques twice.
        m_icc.p_custom_max_torques.data.Clear();

        for (int i = 0; i < m_behaviour.customMaxTorques.Count; i++)
        {
          xde_types.pair_ref_double pair = new xde_types.pair_ref_double();
          // Each body is sent by its client-side id, not by name, paired with its torque limit.
          pair.first = m_behaviour.customMaxTorques[i].body.Component.getId();
          pair.second = m_behaviour.customMaxTorques[i].torque;
          m_icc.p_custom_max_torques.data.Add(pair);
        }
      }

      public async Task UpdateMaxTorquesAsync()
      {

        // Before the client component exists, nothing is sent and the task completes at once.
        if (m_icc != null)
        {
          var customMaxTorques = xde_types.xde_vector_pair_ref_double.default_value();
          customMaxTorques.data = new XSMList<xde_types.pair_ref_double>();
          // Setting Capacity to the entry count lets the loop add every pair without the list
          // regrowing.
          customMaxTorques.data.Capacity = m_behaviour.customMaxTorques.Count;

          for (int i = 0; i < m_behaviour.customMaxTorques.Count; i++)
          {
            xde_types.pair_ref_double pair = new xde_types.pair_ref_double();
            pair.first = m_behaviour.customMaxTorques[i].body.Component.getId();
            pair.second = m_behaviour.customMaxTorques[i].torque;
            customMaxTorques.data.Add(pair);
          }

          // All three settings travel in one call, so a change to any one of them resends the full
          // custom list.
          await m_icc.call_setMaxTorquesAsync(m_behaviour.usePredefinedMaxTorques, m_behaviour.defaultMaxTorque, customMaxTorques);
        }
      }
    }
}
