/*
 * Base for skeleton device adapters that carries no generic client type: subclasses supply the
 * device id, the SkeletonDevice component and the generic configure step, while the lifecycle and
 * read/write hooks default to doing nothing.
 */
using System;
using System.Collections.Generic;
using Zenject;
using xde.client;

namespace RalmeTor.Core.Component
{
  public abstract class UCSkeletonDeviceComponent
        : IUnityComponent
  {
      /// <summary>
      /// Supplied by Zenject; subclasses register through it and reach its client.
      /// </summary>
      [Inject]
      protected XsmSceneManager m_manager;

      protected XdeSkeletonDevice m_behaviour;

      public abstract long GetDeviceId();

      public abstract xde.client.core.SkeletonDevice ClientComponent
      {
          get;
      }

      public abstract void GenericConfigure();

      /// <summary>
      /// Throws unless a subclass overrides it, so reading ICComponent through this base needs such
      /// a subclass.
      /// </summary>
      public virtual IClientComponent ICComponent
      {
          get {throw new Exception("not implemented");}
          set{throw new Exception("not implemented");}
      }

      public virtual void Create()
      {
      }

      public virtual void Configure()
      {
      }

      public virtual void Destroy()
      {
      }

      public void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
      {
      }

      public XdeBehaviour GetBehaviour()
      {
          return m_behaviour;
      }

      public virtual void Read()
      {
      }

      public virtual void Write()
      {
      }
  }//UCSkeletonDeviceComponent
}
