/*
 * Joint behaviour that wraps an injected UCAutoParamMode component and forwards position and
 * velocity commands to its client. The injected Register hands the behaviour to the component and
 * to the base joint only when it is enabled in an active hierarchy. A second, separately created
 * component serves resolve. GetComponentForResolve creates and registers it, and
 * GetClientComponentForResolve reads it afterwards.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

using xde.client.core;
using xde.unity.math;

using RalmeTor.Core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
  [AddComponentMenu("XDE/Joints/Xde Auto Param Mode")]
  public class XdeAutoParamMode : XdeJoint,
    IXdeEditorBehaviour
  {
    /* What UnitJoint use internally and returns through the 'Component' property */
    [Inject]
    UCAutoParamMode m_component;

    public override IUnityComponent UnityComponent => m_component;

    [Inject]
    void Register()
    {
      // When the object is disabled or inactive, nothing is registered, and the component stays
      // without this behaviour.
      if(EnabledInHierarchy(this))
      {
        m_component.RegisterBehaviour(this);
        base.Register(m_component);
      }
    }

    public UCAutoParamMode Component
    {
      get {return  m_component;}
    }

    public new void Reset()
    {
      base.Reset();
    }

    /// <summary>
    /// As an async void wrapper, this cannot be awaited by the caller, and exceptions from the call
    /// do not reach a returned task.
    /// </summary>
    public async void SetPosition(Displacement value)
    {
       await SetPositionAsync(value);
    }

    public async Task SetPositionAsync(Displacement value)
    {
      // With no injected component the command does nothing. The position is converted through
      // Displacementd.CastAndNormalize, while the velocity Twist is passed unchanged.
      if(m_component != null)
        await m_component.ClientComponent.call_setPositionAsync(Displacementd.CastAndNormalize(value));
    }

    public async void SetVelocity(Twist value)
    {
       await SetVelocityAsync(value);
    }

    public async Task SetVelocityAsync(Twist value)
    {
      if(m_component != null)
        await m_component.ClientComponent.call_setVelocityAsync(value);
    }

    #region resolve

    UCAutoParamMode m_component_for_resolve;

    public UCAutoParamMode ComponentForResolve
    {
      get { return m_component_for_resolve;}
    }
    
    public override xde.client.IClientComponent GetClientComponentForResolve()
    {
      // Requires GetComponentForResolve to have run first. Until then m_component_for_resolve is
      // null and this line throws.
      return m_component_for_resolve.ClientComponent;
    }

    public IUnityEditorComponent GetComponentForResolve()
    {
      m_component_for_resolve = new UCAutoParamMode();
      m_component_for_resolve.RegisterBehaviour(this);
      return m_component_for_resolve;
    }
    #endregion 
  }
}
