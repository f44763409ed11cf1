using UnityEngine;
using Zenject;
using System.Runtime.InteropServices;
using RalmeTor.Core.Component;
using xde.client;
using xde_types.core;
using XdeNetwork;

namespace RalmeTor.Core
{
    // Base type for all serial hinges. 
    [AddComponentMenu("")]
    public abstract class XdeSerialHinge : XdeJoint
    {
        /// <summary>
        /// Returns the number of hinges in the chain: 2 or 3 in the classes below.
        /// </summary>
        public abstract int GetNumHinge();
    }

    
    // class to create a simple joint with two links using N degrees of freedom
    // each degree is materialized via target body associated to Rigidbody compent
    // the motion type of each segment must be 'auto' and no constraint is required. 
    // For CAO version, a computed material point located on the pitch axis must be set for each secondary link
    // In engine version, The Dofdata list associated to the header must be completed accordingly. 
    [AddComponentMenu("XDE/Joints/Xde Serial Hinge 2")]
    public class XdeSerialHinge2 : XdeSerialHinge, IXdeEditorBehaviour
    {
        [Inject]
        UCSerialHinge2 m_component = null;
        UCSerialHinge2 m_component_for_resolve = null;

        public UCSerialHinge2 ComponentForResolve { get { return m_component_for_resolve; } }

        /// <summary>
        /// Builds a fresh component every call and stores it, so GetClientComponentForResolve
        /// returns null-based results until this has run.
        /// </summary>
        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCSerialHinge2();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        // inject XdeComponent
        [Inject]
        void Register()
        {
            // The joint base is registered only after the component has been bound to this
            // behaviour.
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                base.Register(m_component);
            }
        }

        // public access to component
        public UCSerialHinge2 Component { get { return m_component; } }

        void Reset()
        {
            base.Reset();
        }

        public override int GetNumHinge(){
            return 2;
        }
    }
    
    // class to create a simple joint with three links using N degrees of freedom
    // each degree is materialized via target body associated to RigidBody component
    // the motion type of each segment must be 'auto' and no constraint is required.
    // For CAO version, a computed material point located on the pitch axis must be set for each secondary link
    // In engine version, the Dofdata list associated to the header must be completed accordingly. 
    [AddComponentMenu("XDE/Joints/Xde Serial Hinge 3")]
    public class XdeSerialHinge3 : XdeSerialHinge, IXdeEditorBehaviour
    {
        [Inject]
        UCSerialHinge3 m_component = null;
        UCSerialHinge3 m_component_for_resolve = null;

        public UCSerialHinge3 ComponentForResolve { get { return m_component_for_resolve; } }

        /// <summary>
        /// Builds a fresh component every call and stores it, so GetClientComponentForResolve
        /// depends on this having run first.
        /// </summary>
        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCSerialHinge3();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        // inject XdeComponent
        [Inject]
        void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                base.Register(m_component);
            }
        }

        // public access to component
        public UCSerialHinge3 Component { get { return m_component; } }

        void Reset()
        {
            base.Reset();
        }

        public override int GetNumHinge(){
            return 3;
        }
    }
}
