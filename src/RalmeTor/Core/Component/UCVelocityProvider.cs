/*
 * Exposes a velocity behaviour as a ClientVelocityProvider device: Create builds the component
 * through the base class and then sets p_right_handed_inputs to false, and each Write sends the
 * behaviour's velocity while a component exists.
 */
using UnityEngine;
using Zenject;
using xde.client.core;
using xde.client;

namespace RalmeTor.Core.Component
{
    public class UCVelocityProvider
        : UnityComponent<ClientVelocityProvider, XdeVelocityProvider>
         , IVelocityDeviceComponent
    {
      public long GetDeviceId()
      {
          return m_icc.getId();
      }

      public VelocityProvider GetDeviceComponent()
      {
        return m_icc;
      }

      public override void Create()
      {
        base.Create();
        this.m_icc.p_right_handed_inputs = false;
      }

      public override void Configure()
      {
      }

      public override void Write()
      {
        if (m_icc!=null)
          m_icc.write_velocity(m_behaviour.velocity, false);
      }
    }
}
