/*
 * Adapts an AutoParamMode client component as a joint: CreateInNoPlayModeAsync creates it directly
 * on the given client and reports success at once, and both configure paths delegate to
 * JointComponent.ConfigureJoint, passing true in play mode and false otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client.core;
using xde.client;
using xde.unity.math;
using UnityEngine;

namespace RalmeTor.Core.Component
{
  public class UCAutoParamMode
    : UnityComponent<AutoParamMode, XdeAutoParamMode>
    , IJointComponent
    , IUnityEditorComponent
  {
    public Joint Joint
    {
      get
      {
        return this.m_icc;
      }
    }

    public override void Configure()
    {
      JointComponent.ConfigureJoint(this, true);
    }

    public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
    {
    }

    /// <summary>
    /// Unlike the base Create, no external id from the behaviour is given to the component.
    /// </summary>
    public virtual Task CreateInNoPlayModeAsync(XdeClient client)
    {
      m_icc = (AutoParamMode)client.CreateComponent(xde.client.core.AutoParamMode.Type);
      return Task.FromResult((int)XC_RetType.XC_SUCCESS);
    }

    public virtual void ConfigureInNoPlayMode()
    {
      JointComponent.ConfigureJoint(this, false);
    }
  }//UCAutoParamMode
}
