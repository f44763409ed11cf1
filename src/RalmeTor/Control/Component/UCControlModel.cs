/*
 * Binds a model behaviour to its client component. At play time this happens through Create and
 * Configure; in the editor it happens through CreateInNoPlayModeAsync followed by
 * ConfigureInNoPlayMode. Both configure paths first call UpdateBodies on the behaviour, then name
 * the component, set the root body, add each body in Bodies order and copy the gravity flag. The
 * runtime path hands over each body's Component directly. The editor path casts
 * ComponentForResolve to the rigid-body component type and takes its client component.
 * UpdateConfiguration later resends only the gravity flag.
 */
using UnityEngine;
using xde.client;
using xde.client.control;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using System.Threading.Tasks;

namespace RalmeTor.Control.Component
{
  public class UCControlModel :
  UnityComponent<Model, XdeControlModel>,
  IUnityEditorComponent
  {
    //  =================================
    //  Implementation
    //  =================================
    public override void Create()
    {
      RegisterEvents();
      base.Create();
    }

    public override void Configure()
    {
      // UpdateBodies is called before Bodies is read by the loop below.
      m_behaviour.UpdateBodies();

      m_icc.p_name = "Model" + m_behaviour.GetInstanceID().ToString();
      m_icc.root_body = m_behaviour.rootBody.Component;

      for (int i = 0; i < m_behaviour.Bodies.Count; i++)
      {
        m_icc.rigid_bodies.Add(m_behaviour.Bodies[i].Component);
      }
      m_icc.p_use_gravity = m_behaviour.useGravity;
    }

    public override void Destroy()
    {
      UnregisterEvents();
      base.Destroy();
    }
    //  =================================

    //  =================================
    //  Events
    //  =================================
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
    //  =================================

    //  =================================
    //  In Editor - inside model
    //  =================================


    // idem as create, but client is generated with the given xde client
    public Task CreateInNoPlayModeAsync(XdeClient client)
    {
      // The client component is created synchronously from the given client, and an already
      // completed task is returned to fit the async signature.
      m_icc = (Model)client.CreateComponent(Model.Type);
      return Task.FromResult(0);
    }

    // idem as configure, but bodies are taken from their components for resolve
    public void ConfigureInNoPlayMode()
    {
      m_behaviour.UpdateBodies();

      m_icc.p_name = "Model" + m_behaviour.GetInstanceID().ToString();
      // The cast throws InvalidCastException if ComponentForResolve is not the rigid-body
      // component type.
      m_icc.root_body = ((UnityComponent<xde.client.core.RigidBody, XdeRigidBody>)m_behaviour.rootBody.ComponentForResolve).ClientComponent;

      for (int i = 0; i < m_behaviour.Bodies.Count; i++)
      {
        m_icc.rigid_bodies.Add(((UnityComponent<xde.client.core.RigidBody, XdeRigidBody>)m_behaviour.Bodies[i].ComponentForResolve).ClientComponent);
      }
      m_icc.p_use_gravity = m_behaviour.useGravity;
    }
    //  =================================

    //  =================================
    //  Network
    //  =================================
    public async Task UpdateConfiguration()
    {
      // Does nothing until a client component has been created.
      if (m_icc == null)
        return;

      await m_icc.call_updateConfigurationAsync(m_behaviour.useGravity);
    }
    //  =================================

  }
}
