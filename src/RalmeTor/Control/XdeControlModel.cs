using System.Collections.Generic;
using System;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Control.Component;
using xde.unity.math;
using xde.client;
using Zenject;
using XdeNetwork;
using System.Threading.Tasks;

/**
 * \file XdeControlModel.cs
 * \brief Implementation of the robot model with Jacobian
 */

namespace RalmeTor.Control
{
    /**
     * \class XdeControlModel
     * \brief Controlled model of a kinematic chain, used for Jacobian computation and such...
     *
     * A component that allows users to define kinematic chains for further mathematical modeling. This component is necessary to compute the robot Jacobian and analyze its singularities (see the XdeControlRobotMonitor class).
     */
    [AddComponentMenu("XDE/Control/Control Model")]
    public class XdeControlModel : XdeBehaviour, IXdeEditorBehaviour
    {
        public bool useGravity = true;  //!< Defines if the gravity should be taken into account in this model

        [HideInInspector]
        [SerializeField] private List<XdeRigidBody> bodies = new List<XdeRigidBody>();   //!< All the bodies that composes the kinematic chain

        [HideInInspector]public List<string> bodyNames = new List<string>();
        [HideInInspector]public Dictionary<string, XdeRigidBody> bodyNameToRB = new Dictionary<string, XdeRigidBody>();

        [Inject] private UCControlModel m_component = null;
        [NonSerialized]
        private UCControlModel m_component_for_resolve = null;

        public XdeRigidBody rootBody = null;            //!< The root body of the XDE model

        /**
         * \brief Gets the Unity interface to this XDE component.
         * \return The Unity interface.
         */
        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        /**
        * \brief Gets the Unity interface to this XDE component.
        * \return The Unity interface to this control model component.
        */
        public UCControlModel Component
        {
            get { return m_component; }
        }

        /**
        * \brief Gets the Unity interface to this XDE component for resolve editor.
        * \return The Unity interface to this control model component.
        */
        public UCControlModel ComponentForResolve
        {
            get { return m_component_for_resolve; }
        }

        /**
        * \brief Get the Unity interface for resolve editor.
        * \return Unity editor interface.
        */
        public IUnityEditorComponent GetComponentForResolve()
        {
            // A fresh component is created on every call, replacing any previous one used by the
            // resolve editor.
            m_component_for_resolve = new UCControlModel();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        /**
         * \brief Get the Unity XDE client interface for resolve editor.
         * \return Unity XDE client interface.
         */
        public IClientComponent GetClientComponentForResolve()
        {
            // Valid only after GetComponentForResolve has been called; otherwise this dereferences
            // null.
            return m_component_for_resolve.ClientComponent;
        }

        [Inject]
        void Register()
        {
            if(EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }


        /**
         * \brief Gets the bodies that composes the kinematic chain.
         * \return The bodies that composes the kinematic chain.
         */
        public List<XdeRigidBody> Bodies
        {
            get { return bodies; }
        }

        /**
         * \brief Updates the elements in the kinematic chain.
         *
         * Call this function to refresh the kinematic chain. This should be called when the dynamic structure of the simulated robot changes.
         */
        public void UpdateBodies()
        {
            // With no rootBody the chain stays empty after this call.
            bodies.Clear();

            if (rootBody != null)
            {
                // Not awaited, so bodies may still be filling when this returns and callers
                // iterating it can see a partial list.
                XdeRigidBody.GetAllSubRigidBodiesAsync(rootBody, bodies);
            }
        }

        /**
         * \brief Handler for the simulation start event.
         *
         * This event is emitted once the simulator begins its work. The model updates the name of the bodies composing the kinematic chain.
         */
        public async Task OnSimulationStarted()
        {
            await UpdateModelBodyNamesAsync();
        }

        public async void UpdateModelBodyNames()
        {
            await UpdateModelBodyNamesAsync();
        }

        //GENERATE LIST OF BODYNAMES SO WE CAN DRAG AND DROP
        //TRICKY BECAUSE LISTS ARE UPDATED FROM a lot OF PLACE
        //ON START, ON CHANGE, ON CONFIG (rename), etc.
        public async Task UpdateModelBodyNamesAsync()
        {
            // Both collections are rebuilt together so names and bodies stay index-aligned.
            bodyNames.Clear();
            bodyNameToRB.Clear();

            for (int i = 0; i < Bodies.Count; ++i)
            {
                var name = await Bodies[i].Body.GetRBName();
                bodyNames.Add(name);
                // Two bodies with the same name make Add throw, leaving the lists partially
                // filled.
                bodyNameToRB.Add(name, Bodies[i]);
            }

        }

        public async void UpdateConfiguration()
        {
            await UpdateConfigurationAsync();
        }

        public async Task UpdateConfigurationAsync()
        {
            if(m_component != null)
            {
                await m_component.UpdateConfiguration();
            }
        }
    }
}
