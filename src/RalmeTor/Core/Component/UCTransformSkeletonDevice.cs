/*
 * Adapts a displacement skeleton behaviour to a TransformSkeletonDevice client component.
 * RegisterBehaviour stores the behaviour in both the typed and the base field and registers with
 * the injected manager, and Create then relies on that manager's client and the behaviour's Id.
 * Write copies the current displacements into a reused list and sends them.
 */
using System;
using UnityEngine;
using Zenject;
using xde.client.core;
using xde.client;
using xde.unity.math;

using xde_types;

namespace RalmeTor.Core.Component
{
  public class UCTransformSkeletonDevice
     : UCSkeletonDeviceComponent
  {
    private XdeDisplacementSkeletonDevice m_transform_behaviour;
    private TransformSkeletonDevice m_transform;

    /// <summary>
    /// Reused across writes; its list is created once and cleared on each write.
    /// </summary>
    private vector_displacementf data=new vector_displacementf();

     public override SkeletonDevice ClientComponent
     {
         get
         {
             return m_transform;
         }
     }

      public override IClientComponent ICComponent
      {
          get
          {
              return this.m_transform;
          }

          set
          {
              // A value of another type leaves the component null through the as cast.
              this.m_transform =value as TransformSkeletonDevice;
          }
      }


      public override long GetDeviceId()
      {
          return m_transform.getId();
      }

      public void RegisterBehaviour(XdeDisplacementSkeletonDevice behaviour)
      {
          m_transform_behaviour = behaviour;
          this.m_behaviour = behaviour;
          if (m_manager != null)
          {
              m_manager.RegisterComponent(this);
          }
      }


      public override void Create()
      {
          m_transform = (TransformSkeletonDevice)m_manager.Client.CreateComponentWithExternalID(TransformSkeletonDevice.Type, m_behaviour.Id);
      }

      public override void Configure()
      {
      }

      public override void GenericConfigure()
      {
          this.m_transform.FillComponentData(m_behaviour.GetComponentData());
      }

      public override void Destroy()
      {
          base.Destroy();
          m_transform = null;
      }

      public override void Write()
      {
          // m_transform_behaviour is set only by RegisterBehaviour, so Write needs that call
          // first, even when no component exists.
          if (this.m_transform_behaviour.CheckPermission()==false)
              return;
          if (m_transform != null)
          {
              if (data.positions == null)
              {
                  data.positions = new XSMList<Displacement>();
              }
              // Cleared each time so only this call's displacements are sent, e.g. 3 entries in
              // DeviceData give exactly 3 positions.
              data.positions.Clear();

              var pos = m_transform_behaviour.DeviceData;
              for (int i = 0; i < pos.Count; i++)
              {
                  data.positions.Add(pos[i]);
              }


             m_transform.write_positions(data, false);
          }
      }
  }
}
