using UnityEngine;
using System.Collections.Generic;
using System;
using xde.client.core;
using System.Threading.Tasks;
using xde.client;
using RalmeTor.Core.Collision;
using xde_types.core;
using almedor;

namespace RalmeTor.Core.Component
{

  /// <summary>
  /// Unity component for a weldable joint
  /// </summary>
  /// <remarks>See the corresponding client object \c WeldableJoint for more
  /// details
  /// </remarks>
  public class UCWeldableJoint : UnityComponent<WeldableJoint, XdeWeldableJoint>, IJointComponent, IUnityEditorComponent
  {
    /// <summary>
    /// All weldable joints share one Welder as their controller; the count is how many joints use
    /// it.
    /// </summary>
    static Welder m_welder = null;
    static int m_welder_references = 0;

    /// <summary>
    /// Clears the shared welder without touching the count held by joints, so the next Create or
    /// CreateInNoPlayModeAsync builds a fresh one starting at 1.
    /// </summary>
    public static void ResetWelder()
    {
      m_welder = null;
      m_welder_references = 0;
    }

    public xde.client.core.Joint Joint
    {
      get { return m_icc; }
    }
    #region UnityComponent_overrides
    /// <summary>
    /// Create the corresponding client object (WeldableJoint) and the
    /// corresponding Welder component
    /// </summary>
    public override void Create()
    {
      base.Create();

      if (m_welder == null)
      {
        // The first joint creates the welder and sets the count to 1; later joints only increment
        // it.
        m_welder = (Welder)m_manager.Client.CreateComponent(Welder.Type);
        m_welder_references = 1;
      }
      else
      {
        ++m_welder_references;
      }
      m_icc.controller = m_welder;
    }
    /// <summary>
    /// Configure the corresponding client object (WeldableJoint)
    /// </summary>
    void ConfigureInternal(RigidBody parent_body, bool playMode)
    {
      // Base joint settings are applied first; the welding specific values below are layered on
      // top.
      JointComponent.ConfigureJoint(this, playMode);

      m_icc.p_automatic_welding = m_behaviour.automaticWelding;
      m_icc.p_weld_at_start = m_behaviour.weldAtStart;

      m_icc.p_use_damping = m_behaviour.useDamping;
      m_icc.p_translation_damping = m_behaviour.translationDamping;
      m_icc.p_rotation_damping = m_behaviour.rotationDamping;

      m_icc.p_velocity = m_behaviour.initialVelocity;

      // Interacting bodies are sent as engine ids, taken from the layer or collision rule
      // configuration at configure time.
      m_icc.p_initial_interactions = SetupInteractingBodiesIds();
    }
    public override void Configure()
    {
      // A disabled parent body is treated as no parent.
      RigidBody parent_body = XdeBehaviour.EnabledInHierarchy(m_behaviour.parentBody)
        ? m_behaviour.parentBody.Component
        : null;
      ConfigureInternal(parent_body, true);
    }
    #endregion

    #region JointSlider_Support_Extension
    /// <summary>
    /// Create CCWeldableJoint constraint and WeldableJointController component
    /// outside a play session
    /// </summary>
    /// <param name="client">Portal to an RalmeTor</param>
    /// <remarks>This operation is required to support joint slider in the unity
    /// editor
    /// </remarks>
    /// <returns></returns>
    public virtual Task CreateInNoPlayModeAsync(XdeClient client)
    {
      // Editor path: builds the client object directly from the given client instead of through
      // the manager, sharing the same static welder as play mode.
      m_icc = (WeldableJoint)client.CreateComponent(WeldableJoint.Type);

      if (m_welder == null)
      {
        m_welder = (Welder)client.CreateComponent(Welder.Type);
        m_welder_references = 1;
      }
      else
      {
        ++m_welder_references;
      }
      m_icc.controller = m_welder;

      return Task.FromResult(0);
    }
    /// <summary>
    /// Configure client object outside a play session
    /// </summary>
    /// <remarks>This operation is required to support joint slider in the unity
    /// editor
    /// </remarks>
    public virtual void ConfigureInNoPlayMode()
    {
      IClientComponent parent
       = XdeBehaviour.EnabledInHierarchy(m_behaviour.parentBody) ?
        m_behaviour.parentBody.GetClientComponentForResolve() :
         null;

      ConfigureInternal(parent as RigidBody, false);

      // Outside play mode the joint always starts welded, whatever weldAtStart says.
      m_icc.p_weld_at_start = true;
    }
    #endregion

    #region UserAPI
    /// <summary>
    /// \note synchronous operation with the RalmeTor
    /// </summary>
    public async Task<bool> WeldAsync()
    {
      bool task_return = m_icc != null;
      if (task_return)
      {
        task_return = await m_icc.call_weldAsync();
      }
      return task_return;
    }

    /// <summary>
    /// \note synchronous operation with the RalmeTor
    /// </summary>
    public async Task<bool> UnweldAsync()
    {
      bool task_return = m_icc != null;
      if (task_return)
      {
        task_return = await m_icc.call_unweldAsync();
      }
      return task_return;
    }
    /// <summary>
    /// \note synchronous operation with the RalmeTor
    /// </summary>
    public async Task<bool> WeldedAsync()
    {
      return m_icc != null ? await m_icc.call_weldedAsync() : false;
    }
    /// <summary>
    /// \note synchronous operation with the RalmeTor
    /// </summary>
    public async Task<bool> ReweldAsync(XdeRigidBody rb)
    {
      // A null body is sent as id -1.
      long id = rb != null ? rb.Component.getId() : -1;
      bool task_return = m_icc != null;
      if (task_return)
      {
        task_return = await m_icc.call_reweldAsync(id);
      }
      return task_return;
    }

    /// <summary>
    /// \note synchronous operation with the RalmeTor
    /// </summary>
    public async Task<bool> SetParentAsync(XdeRigidBody rb)
    {
      // Unlike the other calls there is no check on m_icc here, so it must exist before this is
      // called.
      long id = rb != null ? rb.Component.getId() : -1;
      return await m_icc.call_setParentAsync(id);
    }

    public async Task<bool> SetAutomaticWeldingEnabledAsync(bool value)
    {
      bool task_return = m_icc != null;
      if (task_return)
      {
        task_return = await m_icc.call_setAutomaticWeldingEnabledAsync(value);
      }
      return task_return;
    }
    #endregion

    xde_types.vector_ref SetupInteractingBodiesIds()
    {
      List<XdeRigidBody> interacting_bodies = GetInteractingBodies();
      xde_types.vector_ref ids = new xde_types.vector_ref();
      ids.data = new XSMList<long>();
      // Capacity is an upper bound; bodies that are null or have no component are left out.
      ids.data.Capacity = interacting_bodies.Count;
      for (int k = 0; k < interacting_bodies.Count; k++)
      {
        if ((interacting_bodies[k] != null)
          && (interacting_bodies[k].Component != null))
        {
          ids.data.Add(interacting_bodies[k].Component.getId());
        }
      }
      return ids;
    }

    /// <summary>
    /// Update the constraint in the engine
    /// </summary>
    public async Task UpdateInteractionAsync()
    {
      // update the list of interacting bodies
      var ids = SetupInteractingBodiesIds();

      // and send it to the constraint in the Engine
      await m_icc.call_addInteractionsAsync(ids);
    }

    /// <summary>
    /// Retrieve the components that may interact with the controlled Rigid
    /// Body
    /// </summary>
    /// <returns>The list of interacting bodies</returns>
    /// <remarks>This operation is public, but is also used in other Component
    /// scripts.
    /// </remarks>
    /// <remarks>Do not Directly call the WeldableJoint::Interact method. Prefer
    /// calling \c UpdateInteractionAsync after changing the layer configuration
    /// </remarks>
    public List<XdeRigidBody> GetInteractingBodies()
    {
      // With no child body there is nothing to interact with, so an empty list is returned.
      XdeRigidBody gear = m_behaviour.ChildBody;
      if (gear == null)
        return new List<XdeRigidBody>();

      List<XdeRigidBody> bodies = new List<XdeRigidBody>();

      // A collision rule set in the scene takes precedence over the layer matrices.
      XdeCollisionRuleSet ruleset = UnityEngine.Object.FindObjectOfType(typeof(XdeCollisionRuleSet))
        as XdeCollisionRuleSet;

      if (ruleset != null)
      {
        var groups = ruleset.UniqueGroups;
        for (int k_i = 0; k_i < gear.collisionGroups.Count; k_i++)
        {
          int id_i = ruleset.GroupId(gear.collisionGroups[k_i]);
          if (id_i < 0)
            continue;

          for (int k_j = 0; k_j < groups.Count; k_j++)
          {
            // Groups whose mode with this body's group is enabled are skipped; only the remaining
            // relations collect bodies.
            if (ruleset.GetMode(id_i, k_j) == collision_mode.CONTACT)
              continue; // Skip 'enabled' relations

            if (ruleset.GroupMap == null)
              continue;

            var candidates = ruleset.GroupMap[groups[k_j]];
            foreach (var body in candidates)
            {
              var rb = body as XdeRigidBody;
              // The child body itself is never listed; a body reached through several groups or
              // layers may appear more than once.
              if ((rb != null) && (rb != gear))
              {
                bodies.Add(rb);
              }
            }
          }
        }
      }
      else // Fallback to legacy layers interaction matrix
      {
        // Retrieve the corresponding layer interaction matrix (XdeLayers)
        for (int k = 0; k < gear.layers.refs.Count; ++k)
        {
          var layer_ref = gear.layers.refs[k];
          var layers = layer_ref.matrix;
          if (layers == null)
            continue;

          // retrieve all the bodies in contact with those of 'gear'
          int layer = layer_ref.layer;  // id of this layer
          int num_layer = layers.NumLayers;
          // A layer index outside the matrix is reported and ignored rather than indexed.
          if (layer >= num_layer)
          {
            Debug.LogWarning(gear.name + " contains an invalid layer.");
            continue;
          }

          for (int j = 0; j < num_layer; j++)
          {
            // Unlike the rule set branch, here only enabled interactions are collected.
            if (layers.GetLayerInteraction(j, layer).interaction == LayerInteraction.Contact)
            {
              // retrieve all the bodies in this j-th layer
              List<XdeBody> interacting_bodies =
                layers.GetBodiesFromLayer(j);
              for (int i = 0; i < interacting_bodies.Count; ++i)
              {
                var rb = interacting_bodies[i] as XdeRigidBody;
                if ((rb != null) && (rb != gear))
                {
                  bodies.Add(rb);
                }
              }
            }
          }
        }
      }
      return bodies;
    }
  }
}
