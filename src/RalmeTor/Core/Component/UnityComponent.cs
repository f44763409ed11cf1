/*
 * Generic base that pairs a TBehaviour with a TClient component. RegisterBehaviour comes first: it
 * stores the behaviour and registers this adapter when injection provided a manager. Create then
 * builds the component through that manager's client, keyed by the behaviour's Id. Subclasses
 * supply Configure and the Read and Write hooks, and Destroy drops only the component reference.
 */
using System;
using Zenject;
using xde.client;

namespace RalmeTor.Core.Component
{
    public abstract class UnityComponent<TClient, TBehaviour> : IUnityComponent
       where TClient : class, IClientComponent
       where TBehaviour : XdeBehaviour
    {
        [Inject]
        protected XsmSceneManager m_manager;
        
        protected TBehaviour m_behaviour;

        protected TClient m_icc;

        public abstract void Configure();

        public virtual TClient ClientComponent
        {
          get {return m_icc;}
          set
          {
            m_icc = value;
          }
        }

        public virtual IClientComponent ICComponent
        {
          get {return m_icc;}
          // An object that is not a TClient leaves m_icc null through the as cast.
          set {m_icc=value as TClient;}
        }

        public virtual void RegisterBehaviour(TBehaviour behaviour)
        {
            m_behaviour = behaviour;
            if (m_manager != null)
                m_manager.RegisterComponent(this);

        }

        /// <summary>
        /// Unregisters before dropping the behaviour; the client component is kept until Destroy.
        /// </summary>
        public virtual void UnregisterBehaviour()
        {
            if (m_manager != null)
                m_manager.UnRegisterComponent(this);
            m_behaviour = null;
        }

        public virtual void Create()
        {
            // TClient needs a public static Type property; reflection reads the type string from
            // it.
            string type = typeof(TClient).GetProperty("Type").GetValue(null, null) as string;
            m_icc = (TClient)m_manager.Client.CreateComponentWithExternalID(type, m_behaviour.Id);
        }

        public void GenericConfigure()
        {
          m_icc.FillComponentData(m_behaviour.GetComponentData());
        }

        public virtual void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, System.Collections.Generic.Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
        }

        public virtual void Destroy()
        {
          m_icc = null;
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
   }
}
