using System.Collections.Generic;
using xde.unity.math;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Control.Component;
using Zenject;
using System.Threading.Tasks;
using XdeNetwork;

/**
 * \file XdeControlEfforts.cs
 * \brief Implementation of the control efforts component.
 */

namespace RalmeTor.Control
{
    /**
     * \class XdeControlEfforts
     * \brief Component that measures the control efforts of the simulator.
     *
     * This class is used to get the various control efforts applied to the robot
     * so the user can add artificial forces to bodies.
     */
    [AddComponentMenu("XDE/Control/Control Efforts")]
    public class XdeControlEfforts : XdeBehaviour
    {
        /// <summary>
        /// Filled by the component side from the simulator; this class only allocates the
        /// container, and Start gives it an empty data list.
        /// </summary>
        [HideInInspector]public xde_types.vector_pair_string_vector_double efforts = new xde_types.vector_pair_string_vector_double();        //!< The current control efforts
        /// <summary>
        /// Rebuilt by RefreshBodyEfforts with one empty list per body of the model, so any entry
        /// for a body that left the chain is dropped.
        /// </summary>
        public Dictionary<XdeRigidBody, XSMList<double>> bodyEfforts = new Dictionary<XdeRigidBody, XSMList<double>>();   //!< Dictionary of body efforts

        /// <summary>
        /// Index into this list is the extWrenchId used by SetWext, SetHext and
        /// RemoveExtWrenchBody; removing an entry shifts the ids of all later entries down by one.
        /// </summary>
        [HideInInspector] public List<XdeControlWrench> extWrench = new List<XdeControlWrench>();

        [System.Serializable]
        public class XdeControlWrench
        {
            public XdeRigidBody body;
            public Wrench wrench;
            /// <summary>
            /// Created lazily by SetHext as a child of the body when still null.
            /// </summary>
            public Transform frame = null;

            public XdeControlWrench(XdeRigidBody b, Wrench w, Transform f)
            {
                body = b;
                wrench = w;
                frame = f;
            }
        }

        [Inject] private ClientConfig m_config;
        [Inject] private UCControlEfforts m_component = null;

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public UCControlEfforts Component
        {
            get { return m_component; }
        }

        [Inject]
        void Register()
        {
            // Behaviours disabled in the hierarchy at injection time are never registered with
            // their component.
            if(EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        public XdeControlModel model;      //!< Model that is being used

        /**
		 * \brief Handler for the simulation start event.
		 *
		 * This event is emitted once the simulator begins its work. The body efforts are refreshed to acount for the new dynamic of the model.
		 */
        public async Task OnSimulationStarted()
        {
            RefreshBodyEfforts();
            await Task.FromResult(0);
        }

        /**
         * \brief Unity initializer.
         */
        public void Reset()
        {
            model = GetComponent<XdeControlModel>();
        }

        /**
         * \brief Unity initializer.
         */
        void Start()
        {
            efforts.data = new XSMList<xde_types.pair_string_vector_double>();
            RefreshBodyEfforts();
        }

        /**
         * \brief Refreshes the body efforts.
         *
         * Refreshes the body efforts in the XdeControlEfforts.bodyEfforts dictionary. This method builds a vector of doubles (efforts) for each rigid body of the model. It should be called each time the structure of the simulated robot changes. Note that XdeControlEfforts.OnSimulationStarted already calls this method.
         */
        public void RefreshBodyEfforts()
        {
            // Clearing first means the dictionary holds exactly the current bodies, with no
            // leftovers from an earlier chain.
            bodyEfforts.Clear();
            // The body list is rebuilt from the root body before it is read, so model must be
            // assigned or this throws.
            model.UpdateBodies();

            for (int i = 0; i < model.Bodies.Count; ++i)
            {
                XdeRigidBody body = model.Bodies[i];
                bodyEfforts.Add(body, new XSMList<double>());
            }
        }

        /**
		 * \brief Unity frame update.
		 *
		 * Sets efforts according to control input.
		 */
        void LateUpdate()
        {
            // Only the primary client pushes efforts; other clients skip writing entirely.
            if (m_config != null && m_config.isPrimary && m_component != null)
            {
                m_component.Write();
            }
        }

        /**
         * \brief Sets the wrench applied by an efforts control.
         * \param extWrenchId   : Index of the ext wrench controler in extWrench vector.
         * \param wrench        : Wrench I want to set.
         */
        public void SetWext( int extWrenchId, Wrench wrench ) 
        {
            // Out-of-range ids are ignored silently rather than throwing.
            if ( extWrenchId >= 0 && extWrenchId < extWrench.Count)
            {
                extWrench[extWrenchId].wrench = wrench;
            }
        }

        /**
         * \brief Sets the reference frame at which the ext wrench will be applied.
         * \param extWrenchId   : Index of the ext wrench controler in extWrench vector.
         * \param frame         : Reference frame where the wrench will be applied in local body coordinates.
         */
        public void SetHext( int extWrenchId, Displacement frame ) 
        {
            if (extWrenchId < 0 || extWrenchId >= extWrench.Count)
            {
                return;
            }

            // If the frame is not set, create an empty GameObject
            if ( extWrench[extWrenchId].frame == null) 
            {
                // Create the frame only if the body is not null
                if (extWrench[extWrenchId].body == null) 
                {
                    // Without a body there is no parent to attach the frame to, so the call does
                    // nothing.
                    return;
                }

                GameObject frameObj = new GameObject("Control Frame");
                // Parenting to the body makes the frame follow the body, which keeps the wrench
                // frame expressed relative to it.
                frameObj.transform.parent = extWrench[extWrenchId].body.transform;
                extWrench[extWrenchId].frame = frameObj.transform;
            }

            // Set the frame in body local coordinates
            frame.ToTransformWorld( extWrench[extWrenchId].frame );
        }

        public async void RemoveExtWrenchBody(int extWrenchId)
        {
            await RemoveExtWrenchBodyAsync(extWrenchId);
        }

        public async Task RemoveExtWrenchBodyAsync(int extWrenchId)
        {
            if (extWrenchId < 0 || extWrenchId >= extWrench.Count)
            {
                return;
            }
            // Later wrenches move down one index, so the component is resynchronised right after.
            extWrench.RemoveAt( extWrenchId );
            await UpdateExtWrenchBodiesAsync();
        }

        public async void UpdateExtWrenchBodies()
        {
            await UpdateExtWrenchBodiesAsync();
        }

        public async Task UpdateExtWrenchBodiesAsync()
        {
            if(m_component != null)
            {
                await m_component.UpdateExtWrenchBodiesAsync();
            }
        }
    }
}
